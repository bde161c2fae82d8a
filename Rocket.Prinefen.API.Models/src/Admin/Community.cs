using Newtonsoft.Json.Serialization;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Annotations;
using Rocket.Prinefen.API.Models.Identity;
using System.ComponentModel.DataAnnotations;

namespace Rocket.Prinefen.API.Models.Admin
{
    /// <summary>
    /// Each MappingPropertyName string records the source name a property is matched by, and it
    /// often differs from the C# name (Name is recorded as VirtualNetworkName). Renaming a property
    /// leaves that string unchanged; editing the string changes the name recorded.
    /// </summary>
    public class Community
    {
        /// <summary>
        /// Both metadata lists start empty, so callers can add to them without a null check. A
        /// setter can still replace them with null.
        /// </summary>
        public Community()
        {
            MetaDataFields = new System.Collections.Generic.List<MetaDataField>();
            TransactionMetaDataFields = new System.Collections.Generic.List<MetaDataField>();
        }

        /// <summary>
        /// The recorded name keeps the VirtualNetwork wording, while the property uses Community.
        /// </summary>
        [MappingPropertyName("VirtualNetworkID")]
        public int CommunityID { get; set; } // Required. Primary Key.

        private string _communityUniqueID;
        [MappingPropertyName("CommunityUniqueID")]
        public string CommunityUniqueID { get => _communityUniqueID; set => _communityUniqueID = value; } // Required. Primary Key.



        /// <summary>
        /// The Required attribute rejects both null and empty strings. ModelValidation reports this
        /// using the reqVNName resource message.
        /// </summary>
        [MappingPropertyName("VirtualNetworkName")]
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "reqVNName")]
        public string Name { get; set; } // Required.
        [MappingPropertyName("VirtualNetworkDescription")]
        public string Description { get; set; } // Optional.

        [MappingPropertyName("OriginatorCompanyID")]
        public int CompanyID { get; set; } // Required for linking.

        [MappingPropertyName("CompanyUniqueID")]
        public string CompanyUniqueID { get; set; }

        /// <summary>
        /// Visibility and Communications have no mapping attribute, unlike most of their
        /// neighbours.
        /// </summary>
        public Visibility Visibility { get; set; } // Required. Directory privacy.
        public Communications Communications { get; set; } // Required.

        [MappingPropertyName("CommunityEncryptionTypeId")]
        public CommunityEncryptionType EncryptionType { get; set; } // Required. Encryption requirement.

        [MappingPropertyName("AllowMultipleRecipient")]
        public bool AllowMultipleRecipients { get; set; }

        [MappingPropertyName("IsExternal")]
        public bool External { get; set; } // Required. Do not leave to legacy default.

        [MappingPropertyName("IsOEM")]
        public bool OEM { get; set; }

        [MappingPropertyName("SubscriptionReassignmentPeriod")]
        public int SubscriptionReassignmentPeriod { get; set; } // in DAYS. Required.

        #region Need To Verify
         

        /// <summary>
        /// RegularExpression checks the int in its string form, so any negative value fails. For
        /// example, -5 becomes "-5", which does not match ^\d+$. Zero and positive values pass.
        /// </summary>
        [MappingPropertyName("SubscriptionRemovalDays")]
        [RegularExpression(@"^\d+$", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "SubDays")]
        public int SubscriptionRemovalDays { get; set; } // in DAYS. Required.

        /// <summary>
        /// This is kept as a raw int. GetSubscriptionRemovalUserType casts it to the enum without
        /// checking, so an undefined number comes back as an undefined enum value.
        /// </summary>
        [MappingPropertyName("SubscriptionRemovalUserType")]
        public int SubscriptionRemovalUserType { get; set; } // Required.

        /// <summary>
        /// This is a single string rather than a list, and its getter returns it exactly as stored.
        /// Its recorded name drops the SubscriptionRemoval prefix.
        /// </summary>
        [MappingPropertyName("WarningEmailDays")]
        public string SubscriptionRemovalWarningEmailDays { get; set; } // Required.

        #endregion

        [MappingPropertyName("UnRegUserUrl")]
        public string UnRegUserUrl { get; set; } // Required.

        [MappingPropertyName("IsUserCanAddUnReg")]
        public bool UserCanAddUnRegUser { get; set; } // Required.

        [MappingPropertyName("IsApprovalRequired")]
        public bool UnRegUserApprovalRequired { get; set; } // Required.

        #region Unused Properties
        /// <summary>
        /// These two flags and MetaDataFields carry no mapping attribute.
        /// </summary>
        public bool EncryptionRequiredForEmergencyPackages { get; set; }

        public bool SendEmergencyTransactionToInternalUser { get; set; }

        // MetaData fields assigned to the community.
        public System.Collections.Generic.List<MetaDataField> MetaDataFields { get; set; }
        #endregion

        [MappingPropertyName("NewLoginFlag")]
        public string NewLoginFlag { get; set; }

        [MappingPropertyName("SendMail")]
        public bool SendMail { get; set; }

        [MappingPropertyName("OriginatorLocationIDs")]
        public string OriginatorLocationIDs { get; set; }
        /// <summary>
        /// OriginatorLocationUniqueID has no mapping attribute, unlike OriginatorLocationIDs above
        /// it.
        /// </summary>
        public string OriginatorLocationUniqueID { get; set; }

        [MappingPropertyName("CanSupportUserApprove")]
        public bool CanSupportUserApprove { get; set; }

        [MappingPropertyName("IsAutoForwardAllowed")]
        public bool IsAutoForwardAllowed { get; set; }

        [MappingPropertyName("Subscriptionautoremoval")]
        public bool Subscriptionautoremoval { get; set; }

        [MappingPropertyName("NewRegApprovalRequired")]
        public bool NewRegApprovalRequired { get; set; }

        [MappingPropertyName("AdhocTranEncReq")]
        public bool AdhocTranEncReq { get; set; }

        [MappingPropertyName("AdhocTranToInternalUser")]
        public bool AdhocTranToInternalUser { get; set; }

        [MappingPropertyName("CanForwardToAnyOne")]
        public bool CanForwardToAnyOne { get; set; }

        [MappingPropertyName("ForwardTransactionNumber")]
        public int ForwardTransactionNumber { get; set; }

        /// <summary>
        /// The recorded name is plural, "isApprovalDates", while the property is singular. Each
        /// must keep its own spelling.
        /// </summary>
        [MappingPropertyName("isApprovalDates")]
        public bool isApprovalDate { get; set; }

        [MappingPropertyName("VirtualNetworkCode")]
        public string CommunityCode { get; set; }

        /// <summary>
        /// Returns the particular community's short code name, which is
        /// used as a reference point externally for both legacy, and 
        /// future systems that need to identify and associate themselves
        /// with a specific community. Must follow the standard defined
        /// in your system.
        /// </summary>
        /// <returns></returns>
        // ===================================================================
        // ************************* LEAVE THIS FOR LEGACY *********************
        // ===================================================================
        public string GetCommunityCode() { return CommunityCode; }

        //This method returns visibility which will determine what organizations will be visible with in Community for finding TRUEn- One connections. 
        public Visibility GetVisibility()
        {
            return Visibility;
        }


        //This method returns 4 settings for user to manage  communcation between Originator and Responders.
        public Communications GetCommunications()
        {
            return Communications;
        }


        //Returns encryption type for community transactions.
        public CommunityEncryptionType GetEncryptionType()
        {
            return EncryptionType;
        }
        public bool GetAllowMultipleRecipients()
        {
            return AllowMultipleRecipients;
        }


        //Returns if this community is external community or not
        public bool IsExternal()
        {
            return External;
        }
        public bool IsOEM()
        {
            return OEM;
        }

        //This method returns how long supllier company(Company is supplier only when already exists in the system)can dissociate its Users subscripiton from one community and associate with another community.
        //This deadline shoould be standardized.
        public int GetSubscriptionReassignmentPeriod()
        {
            return SubscriptionReassignmentPeriod;
        }

        //Returns the Number of days for which subscription should be valid for the particular user before he is removed automatically by the system.
        public int GetSubscriptionRemovalDays()
        {
            return SubscriptionRemovalDays;
        }

        //Returns the subscription removal setting for User based on user type defined on community(either internal or external- Internal implies User belongs to ENTITY = Organization and External implies User is Retail User)
        public SubscriptionRemovalUserType GetSubscriptionRemovalUserType()
        {
            // The cast accepts any int, including values outside the defined members of
            // SubscriptionRemovalUserType.
            return (SubscriptionRemovalUserType)this.SubscriptionRemovalUserType;
        }

        //Returns list of dates in format DD/MM/YY DD/MM/YY..etc which should be used to send warning emails to the user before his subscription is removed.
        public string GetSubscriptionRemovalWarningEmailDays()
        {
            return SubscriptionRemovalWarningEmailDays;
        }


        // This method is used to determine where a user can send the link for the page used to add an un registered user
        // The page may be an internal staging environment that runs on this provider
        // or the publicly exposed endpoint that hosts the given UI
        public string GetUnRegUserUrl()
        {
            return UnRegUserUrl;
        }

        public bool CanUserAddUnRegUser()
        {
            return UserCanAddUnRegUser;
        }

        public bool IsUnRegUserApprovalRequired()
        {
            return UnRegUserApprovalRequired;
        }

        public bool IsEncryptionRequiredForEmergencyPackages()
        {
            return EncryptionRequiredForEmergencyPackages;
        }

        public bool CanSendEmergencyTransactionToInternalUser()
        {
            return SendEmergencyTransactionToInternalUser;
        }
        public string GetName()
        {
            return Name;
        }


        public string GetDescription()
        {
            return Description;
        }

        public string IconUrl { get; set; }

        #region Rocket.Prinefen.API Specific

        /// <summary>
        /// This name is carried alongside the EncryptionType enum. Nothing here keeps the two
        /// consistent.
        /// </summary>
        [MappingPropertyName("CommunityEncryptionTypeName")]
        public string CommunityEncryptionTypeName { get; set; }

        [MappingPropertyName("CompanyName")]
        public string CompanyName { get; set; }
        private Company _originatorCompany;

        [MappingPropertyName("SyncOrgContactsForTRUEn")]
        public bool SyncOrgContactsForTRUEn { get; set; }

        [MappingPropertyName("SyncResContactsForTRUEn")]
        public bool SyncResContactsForTRUEn { get; set; }


        [MappingPropertyName("NotAllowFolderUpload")]
        public bool NotAllowFolderUpload { get; set; }

        //MetaDataField file contains types of properties a community has along with its values.
        public System.Collections.Generic.List<MetaDataField> TransactionMetaDataFields { get; set; }

        [MappingPropertyName("IsPolicyAccepted")]
        public bool IsPolicyAccepted { get; set; }

        [MappingPropertyName("AllTranToAdminOnly")]
        public bool AllTranToAdminOnly { get; set; }
        #endregion
    }
}
