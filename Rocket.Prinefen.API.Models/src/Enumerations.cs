/*
 * Declares the numeric vocabulary shared by the models: enums with explicit, often non-contiguous
 * values, and static classes of integer constants. Each member carries a fixed number, and that
 * number is what an integer cast yields or accepts. Reordering a member's declaration is harmless,
 * but changing its number changes what existing values mean. ErrorMessages pairs integer codes
 * with user-facing text only through a shared name stem. The Common and Identity namespaces at the
 * end hold protocol, proxy, user-filter and out-of-office options.
 */
using System;
using System.Linq;
using Rocket.Prinefen.API.Models.Common;

namespace Rocket.Prinefen.API.Models
{
    /// <summary>
    /// Numbering starts at 1, so default(CommunityEncryptionType), which is 0, matches no named
    /// member.
    /// </summary>
    public enum CommunityEncryptionType
    {
        NoEncryption = 1,
        CommunityKeyEncryption = 2,
        UserkeystoredontheServer = 3,
        UserkeystoredonUserMachine = 4
    }

    /// <summary>
    /// Invited is 0, so an unset value reads as Invited.
    /// </summary>
    public enum CommunityMembershipStatus
    {
        Invited = 0,
        PendingApproval = 1,
        Accepted = 2,
        Rejected = 3,
        DuplicateUsers = 4,
        Error =5
    }

    public enum CommunityRequestType
    {
        Invitation = 0,
        Request = 1
    }

    /// <summary>
    /// NULL = 0 gives the default value a name of its own, so an unset DataTypes is never mistaken
    /// for Int.
    /// </summary>
    public enum DataTypes
    {
        NULL = 0,
        Int = 1,
        Float = 2,
        Text = 3
    }
    /// <summary>
    /// These are const fields, so their values are copied into calling assemblies at compile time:
    /// changing a number takes effect there only after those callers are rebuilt. Codes run upward
    /// from 1000.
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// A code and its text are matched only by name, for example USER_NOT_FOUND (1025) with
        /// USER_NOT_FOUND_MESSAGE.
        /// </summary>
        public const int USER_ALREADY_MEMBER_OF_COMMUNITY_CODE = 1000;
        public const string USER_ALREADY_MEMBER_OF_COMMUNITY_MESSAGE = "User with the following email(s) are already members of the community and cannot be invited again.";

        public const int MULTIPLE_USERS_WITH_EMAIL_CODE = 1001;
        public const string MULTIPLE_USERS_WITH_EMAIL_MESSAGE = "Multiple usres found with this email please invite this user by user id.";

        public const int CANNOT_INVITE_USER_CODE = 1002;
        public const string CANNOT_INVITE_USER_MESSAGE = "Cannot invite this user please contact Contoso Support Team.";

        public const int USER_ALREADY_INVITED_TO_COMMUNITY_CODE = 1003;
        public const string USER_ALREADY_INVITED_TO_COMMUNITY_MESSAGE = "User already invited to community.";

        public const int USER_FROM_ORIGINATOR_COMMUNITY_CODE = 1004;
        public const string USER_FROM_ORIGINATOR_COMMUNITY_MESSAGE = "User is from originator community.";

        public const int CANNOT_ADD_OEM_EXTERNAL_USER_AS_EMG_TP = 1005;
        public const string CANNOT_ADD_OEM_EXTERNAL_USER_AS_EMG_TP_MESSAGE = "Cannot add OEM external user as emergency contact.";

        public const int CANNOT_ADD_EMG_TP = 1006;
        public const string CANNOT_ADD_EMG_TP_MESSAGE = "Cannot add unregistered trading partner.";

        public const int CANNOT_ADD_EMG_TP_MULTIPLE_USER_EXIST = 1007;
        public const string CANNOT_ADD_EMG_TP_MULTIPLE_USER_EXIST_MESSAGE = "Company already exists and associated with your Community. Use normal send to exchange files with this company.";

        public const int COMPANY_ALREADY_EXISTS_AND_IN_COMMUNITY = 1008;
        public const string COMPANY_ALREADY_EXISTS_AND_IN_COMMUNITY_MESSAGE = "Company already exists and associated with community.";

        public const int USER_ALREADY_ADDED = 1009;
        public const string USER_ALREADY_ADDED_MESSAGE = "User already added.";

        public const int INVALID_KEY_PAIR = 1010;
        public const string INVALID_KEY_PAIR_MESSAGE = "Invalid Key Pair";

        public const int PACKAGE_ID_NULL = 1011;
        public const string PACKAGE_ID_NULL_MESSAGE = "Package ID is null.";

        public const int USER_LOCKED = 1011;

        public const int PRIVATE_KEY_NOT_FOUND = 1012;
        public const string PRIVATE_KEY_NOT_FOUND_MESSAGE = "Private key does not exist.";

        public const int MESSAGE_NULL = 1013;
        public const string MESSAGE_NULL_MESSAGE = "Message is null.";

        public const int MESSAGE_SHORTCUT_NULL = 1014;
        public const string MESSAGE_SHORTCUT_NULL_MESSAGE = "MessageShortcut is null.";

        public const int ACTION_NULL = 1015;
        public const string ACTION_NULL_MESSAGE = "Action is null.";

        public const int MODEL_VALIDATION_FAILED = 1016;
        public const string MODEL_VALIDATION_FAILED_MESSAGE = "Some fields are invalid.";

        public const int USERNAME_ALREADY_EXISTS = 1017;
        public const string USERNAME_ALREADY_EXISTS_MESSAGE = "Username already exists.";

        public const int USER_DENIED_BY_COMPLIANCE = 1018;
        public const string USER_DENIED_BY_COMPLIANCE_MESSAGE = "User has been denied by compliance service.";

        public const int COMPANY_NOT_EXIST = 1019;
        public const string COMPANY_NOT_EXIST_MESSAGE = "Company does not exist.";

        public const int LOCATION_NAME_EXISTS = 1020;
        public const string LOCATION_NAME_EXISTS_MESSAGE = "Location Name already exists.";

        public const int COMPANY_ALREADY_EXISTS = 1021;
        public const string COMPANY_ALREADY_EXISTS_MESSAGE = "Company already exists and associated with community.";

        public const int PRIVATE_KEY_ALREADY_EXISTS = 1022;
        public const string PRIVATE_KEY_ALREADY_EXISTS_MESSAGE = "Private already exists.";

        public const int COMMUNITY_KEYS_ALREADY_EXISTS = 1023;
        public const string COMMUNITY_KEYS_ALREADY_EXISTS_MESSAGE = "Community keys already exist.";

        public const int SYSTEM_KEYS_ALREADY_EXISTS = 1024;
        public const string SYSTEM_KEYS_ALREADY_EXISTS_MESSAGE = "Community keys already exist.";

        public const int USER_NOT_FOUND = 1025;
        public const string USER_NOT_FOUND_MESSAGE = "User not found.";

        public const int MISSING_OR_INVALID_TOKEN = 1026;
        public const string MISSING_OR_INVALID_TOKEN_MESSAGE = "Missing or invalid authentication token.";

        public const int SDK_VERSION_MISMATCH = 1027;
        public const string SDK_VERSION_MISMATCH_MESSAGE = "SDK Version mismatch.";

        public const int INVALID_COMMUNITY_ID = 1028;
        public const string INVALID_COMMUNITY_ID_MESSAGE = "Invalid Community ID.";

        public const int INVALID_COMPANY_ID = 1029;
        public const string INVALID_COMPANY_ID_MESSAGE = "Invalid Company ID.";

        public const int COMPANY_NOT_FOUND = 1030;
        public const string COMPANY_NOT_FOUND_MESSAGE = "Company not found.";

        public const int LOCATION_NOT_FOUND = 1031;
        public const string LOCATION_NOT_FOUND_MESSAGE = "Location not found.";

        public const int INVALID_LOCATION_ID = 1032;
        public const string INVALID_LOCATION_ID_MESSAGE = "Invalid Location ID.";

        public const int INVALID_USER_ID = 1033;
        public const string INVALID_USER_ID_MESSAGE = "Invalid User ID.";

        /// <summary>
        /// In this group the message is declared before its code; the order inside a pair has no
        /// effect.
        /// </summary>
        public const string SENDER_NOT_FROM_YOUR_COMPANY_MESSAGE = "Sender is not from your company.";
        public const int SENDER_NOT_FROM_YOUR_COMPANY = 1034;

        public const string SENDER_ID_REQUIRED_MESSAGE = "SenderID is required.";
        public const int SENDER_ID_REQUIRED = 1035;

        public const string COMMUNITY_NOT_FOUND_MESSAGE = "Community not found.";
        public const int COMMUNITY_NOT_FOUND = 1036;

        public const string FILE_SIZE_EXCEEDS_LIMIT_MESSAGE = "One or more files size exceed maximum allowed file size limit. Please remove these files.";
        public const int FILE_SIZE_EXCEEDS_LIMIT = 1037;

        public const int INVALID_CREDENTIALS = 1038;

        public const int INVALID_ANTIFORGERY_TOKEN = 1039;

        public const int SUBSCRIPTION_DEACTIVATED_DISABLED = 1040;

        public const int END_DATE_REQUIRED = 1041;

        public const int INVALID_END_DATE = 1042;

        public const int CANNOT_ASSIGN_SUBSCRIPTION_USER_EXCEEDED = 1043;

        public const int USER_NOT_IN_COMMUNITY = 1044;
        public const int GROUP_NAME_ALREADY_EXISTS = 1045;

        public const string RESPONSE_OBTAIN_ERROR_MESSAGE = "The response could not be obtained. This problem might be caused by your antivirus blocking TruExchangeDesktopClient.exe.";
        public const int RESPONSE_OBTAIN_ERROR_ID = 1046;

    }
    /// <summary>
    /// Item Trasfer Direction i.e., Upload or Download
    /// </summary>
    public enum ItemTransferDirection
    {
        /// <summary>
        /// Starts at 1, so default(ItemTransferDirection) names neither direction.
        /// </summary>
        Upload = 1,
        Download = 2
    }

    /// <summary>
    /// Values are sparse (39 to 129) and do not follow the job lifecycle; Created is 129, higher
    /// than Completed's 47. Compare against named members rather than with &lt; or &gt;.
    /// </summary>
    public enum JobStatus
    {
        Cancelled = 39,
        Stopped = 41,
        Started = 42,
        Error = 44,
        Completed = 47,
        Created = 129
    }

    /// <summary>
    /// Values run contiguously from 1 to 7, and 0 is unnamed.
    /// </summary>
    public enum KeyType
    {
        User = 1,
        Community = 2,
        System = 3,
        UserPrivateKeyOnServer = 4,
        AdhocServiceUser = 5,
        Master = 6,
        MYTPA_CAC = 7
    }

    /// <summary>
    /// MetaDataField.GetFieldType casts its int FieldType to this enum, so a stored 3 reads as
    /// RadioButton and an unset 0 reads as Null.
    /// </summary>
    public enum MetaDataFieldType
    {
        Null = 0,
        FreeText = 1,
        SingleSelect = 2,
        RadioButton = 3
    }

    /// <summary>
    /// Null = 0 names the unset state; the other values run from 1 to 3.
    /// </summary>
    public enum MetaDataType
    {
        Null = 0,
        MessageManager = 1,
        VirtualNetwork = 2,
        User = 3
    }

    /// <summary>
    /// Numbers are not in declaration order: JOB_MANAGER_PROCESSING is 13 but listed last, and
    /// numbers such as 3, 4 and 6 name no member. Code must switch on members, not on position or
    /// range.
    /// </summary>
    public enum PackageStatus
    {
        Delivered = 1,
        Received = 2,
        Intransit = 5,
        Items_Not_Available = 8,
        Invalidated_Due_To_Sender = 10,
        Invalidated_Due_To_Receiver = 11,
        Canceled = 14,
        Expired = 15,
        Error = 16,
        Forwarded = 18,
        JOB_MANAGER_PROCESSING = 13
    }

    /// <summary>
    /// Values start at 101, so 0 and small integers match no recipient type.
    /// </summary>
    public enum RecipientTypes
    {
        User = 101,
        UnRegisteredUser = 106,
        UserGroups = 107
    }

    /// <summary>
    /// From 1 upward, severity falls: Critical is 1 and Internal is 6. A numerically smaller value
    /// is therefore the more severe, and None sits at 0.
    /// </summary>
    public enum Severity
    {
        None = 0,
        Critical = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5,
        Internal = 6
    }

    /// <summary>
    /// Values run contiguously from 0, so an unset ShareActions reads as Send.
    /// </summary>
    public enum ShareActions
    {
        Send = 0,
        DelaySend = 1,
        ReSend = 2,
        Forward = 3,
        Download = 4,
        Error = 5,
        OFTPDelivered = 6,
        Delivered = 7
    }

    /// <summary>
    /// All is a separate member, not a flag combination; there is no Flags attribute, and Suppliers
    /// | Originators is 1, which is Originators.
    /// </summary>
    public enum SubscriptionRemovalUserType
    {
        Suppliers = 0,
        Originators = 1,
        All = 2
    }

    /// <summary>
    /// Active is 0, so an unset SubscriptionStatus reads as Active rather than as a neutral state.
    /// </summary>
    public enum SubscriptionStatus
    {
        Active = 0,
        InActive = 1,
        Disable = 2,
        Renewed = 3,
        AwaitingPurchaseOrder = 4,
        AwaitingPayment = 5,
        PaymentReceived = 6,
        Enable = 7,
        SubscriptionDisabled = 8,
        Pending = 9,
        Deleted = 10,
        Expired = 11
    }

    public enum UserAction
    {
        SecretQuestion = 0,
        ChangePW = 1,
        ForgotPW = 2,
        ResetPW = 3,
        ForgotUN = 4
    }

    /// <summary>
    /// Role numbers are sparse, for example 7, 8, 9 and then 12, so a role cannot be found by
    /// counting positions.
    /// </summary>
    public enum UserRole
    {
        NgpAdministrator = 1,
        SupportAdministrator = 2,
        SupportUser = 3,
        CompanyAdministrator = 7,
        LocationAdministrator = 8,
        VirtualNetworkAdministrator = 9,
        RegisteredUser = 12,
        BillingContact = 14,
        SupportCommunity = 29,
        SystemUser = 30
    }

    /// <summary>
    /// Values are sparse: Locked is 7, and ResetPassword and TempPassword are 22 and 23. There is
    /// no member for 0.
    /// </summary>
    public enum UserStatus
    {
        Active = 1,
        InActive = 2,
        Disable = 3,
        Locked = 7,
        ResetPassword = 22,
        TempPassword = 23
    }

    /// <summary>
    /// Starts at 1, so default(Visibility) is neither Public nor Private.
    /// </summary>
    public enum Visibility
    {
        Public = 1,
        Private = 2
    }
}

namespace Rocket.Prinefen.API.Models.Common
{
    /// <summary>
    /// Protocol
    /// </summary>
    public enum Protocols
    {
        /// <summary>
        /// HTTPS is 0 and is therefore the default.
        /// </summary>
        HTTPS = 0,
        TCPMS = 1,
        UDT = 2
    }

    /// <summary>
    /// Proxy Type
    /// </summary>
    public enum ProxyType
    {
        /// <summary>
        /// NONE is 2, not 0, so an unset ProxyType reads as SOCKS5 rather than as no proxy.
        /// </summary>
        SOCKS5 = 0,
        HTTP = 1,
        NONE = 2
    }

    /// <summary>
    /// User Filter
    /// </summary>
    public static class UserFilter
    {
        /// <summary>
        /// These are plain int constants, not an enum, so any integer can be passed where one is
        /// expected; ALL is 0.
        /// </summary>
        public const int ALL = 0;
        public const int COMPANY_USERS = 1;
        public const int PARTNER_USERS = 2;
    }

    /// <summary>
    /// User Subscription Status Filter
    /// </summary>
    public static class UserSubscriptionStatusFilter
    {
        /// <summary>
        /// Like UserFilter, this uses int constants, with ALL as 0.
        /// </summary>
        public const int ALL = 0;
        public const int USERS_WITH_ACTIVE_SUBSCRIPTION = 1;
        public const int USERS_WITH_OUT_SUBSCRIPTION = 2;
    }
}

namespace Rocket.Prinefen.API.Models.Identity
{
    /// <summary>
    /// These are not flags: option 2 means both actions, yet EmailNotificationOnly |
    /// TransactionForwardingOnly is 3, which is TransactionForwardingOnly.
    /// </summary>
    public enum OutOfOfficeNotificationOptions
    {
        NULL = 0,
        EmailNotificationOnly = 1,
        EmailNotificationAndTransactionForwarding = 2,
        TransactionForwardingOnly = 3
    }
}
