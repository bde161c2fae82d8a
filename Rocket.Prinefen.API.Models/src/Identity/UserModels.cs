/*
 * Defines the user-related data shapes for identity handling: the main User record, a UserProfile
 * that extends it, and smaller records for email lists, groups, history rows, MFA tokens,
 * credentials and notification settings. Validation is declared through DataAnnotations
 * attributes, whose regex, required and resource-message rules apply when a validator checks an
 * instance. Most properties also carry a MappingPropertyName attribute, and its name often differs
 * from the property's own, as with LocationName for Location or VirtualNetworkID for CommunityID.
 * Constructors pre-create the list and nested-object properties, so fresh instances can be
 * enumerated without null checks.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using log4net;
using Rocket.Prinefen.API.Models.Annotations;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Configuration;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Rocket.Prinefen.API.Models.Identity
{
    public class User
    {
        private Name name;

        /// <summary>
        /// Pre-creates every collection plus the OFTP connection object, and sets DepartmentName to
        /// an empty string rather than null. IsMFAEnabled depends on EnrolledMFATokens being
        /// non-null, which holds only until a caller assigns null through the setter.
        /// </summary>
        public User()
        {
            Departments = new List<Department>();
            this.OFTPConnection = new Package.OFTPConnectionDetails();
            this.DepartmentName = string.Empty;
            this.Roles = new List<Role>();
            this.EnrolledMFATokens = new List<UserMFAToken>();
        }

        [MappingPropertyName(name: "UserID")]
        public Int32 UserID { get; set; }

        /// <summary>
        /// Allows 1 to 50 characters drawn from letters, digits, dot, underscore, at-sign and
        /// hyphen. RegularExpressionAttribute treats a null or empty value as valid, and this
        /// property has no Required attribute, so a missing username passes validation.
        /// </summary>
        [RegularExpression(@"^[a-zA-Z0-9._@-]{1,50}$",
         ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgnotalloweduserid")]
        [MappingPropertyName(name: "UserName")]
        public String Username { get; set; }

        /// <summary>
        /// The character class admits letters, apostrophe, whitespace, dot and hyphen, with a
        /// length of 1 to 50. The range ''-' runs from apostrophe to apostrophe, so it adds only
        /// that one character.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "reqFirst")]
        [RegularExpression(@"^[a-zA-Z''-'\s.-]{1,50}$",
               ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "rvFirst")]
        [MappingPropertyName(name: "FirstName")]
        public String FirstName { get; set; }

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "reqLast")]
        [RegularExpression(@"^[a-zA-Z''-'\s.-]{1,50}$",
            ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "rvLast")]
        [MappingPropertyName(name: "LastName")]
        public String LastName { get; set; }

        /// <summary>
        /// Required rejects null, empty or whitespace-only values, and the regex then checks the
        /// shape: word characters, an at-sign, then a domain with at least one dot.
        /// RegularExpressionAttribute accepts a match only when it covers the whole value, so the
        /// pattern behaves as if anchored even without ^ and $.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "regEmail")]
        [RegularExpression(@"\w+([-+.']\w*)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
            ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "regEmail")]
        [MappingPropertyName(name: "Email")]
        public String Email { get; set; }

        /// <summary>
        /// Accepts 1 to 90 characters: letters, digits, whitespace, apostrophe, double quote,
        /// comma, parentheses, square brackets, and the symbols @ $ . # _ &amp; + -. In the
        /// verbatim string, "" stands for one double-quote character.
        /// </summary>
        [RegularExpression(@"^[a-zA-Z0-9''-'\s@()','""'\[\]$.#_&+-]{1,90}$",
             ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgnotallowedcomp")]
        [MappingPropertyName(name: "CompanyName")]
        public String CompanyName { get; set; }

        [RegularExpression(@"^[a-zA-Z0-9''-'\s@()','""'\[\]$.#_&+-]{1,90}$",
               ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgnotallowedloc")]
        [MappingPropertyName(name: "LocationName")]
        public String Location { get; set; }


        /// <summary>
        /// The lookaheads require a total length of 8 to 13, no space, at least one lowercase
        /// letter, one uppercase letter, one digit and one non-alphanumeric character, and none of
        /// &lt; &gt; % ` ' or ". For example, Abcdef1! (8 characters) passes, while abcdef1! fails
        /// because it lacks an uppercase letter. An empty or null password passes because the
        /// attribute skips empty values.
        /// </summary>
        [RegularExpression(@"^(?=.{8,13}$)(?!.* )(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[^a-zA-Z0-9])(?!.*[<>%`'""]).*",
            ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "PassRule")]
        public String Password { get; set; }

        //Property for CompanyID
        [MappingPropertyName(name: "CompanyID")]
        public Int32 CompanyId { get; set; }

        //Property for LocationID
        [MappingPropertyName(name: "LocationID")]
        public Int32 LocationID { get; set; }

        //Property for Language Code
        [MappingPropertyName(name: "LanguageCode")]
        public String LanguageCode { get; set; }

        [MappingPropertyName(name: "UserUniqueRowId")]
        public String UserUniqueID { get; set; }

        [MappingPropertyName(name: "CompanyUniqueRowId")]
        public String CompanyUniqueID { get; set; }

        [MappingPropertyName(name: "LocationUniqueRowId")]
        public String LocationUniqueID { get; set; }

        /// <summary>
        /// The status name of the record, e.g. Opened, Read, etc.
        /// </summary>
        [MappingPropertyName(name: "RecipientTransactionStatus")]
        public String StatusName { get; set; }

        /// <summary>
        /// The Unique Identifier of the transaction status.
        /// </summary>
        [MappingPropertyName(name: "StatusID")]
        public Int32 StatusID { get; set; }

        [MappingPropertyName(name: "Phone")]
        public String Phone { get; set; }

        [MappingPropertyName(name: "Fax")]
        public String Fax { get; set; }

        [MappingPropertyName(name: "TimeZoneId")]
        public String TimeZoneID { get; set; }

        [MappingPropertyName(name: "DateFormat")]
        public String DateFormat { get; set; }

        /// <summary>
        /// Builds a Name from UserUniqueID on the first call, caches it in the private field and
        /// returns that same instance afterwards. Changing UserUniqueID after the first call
        /// therefore does not change the result. A call made before UserUniqueID is set caches a
        /// Name built from null.
        /// </summary>
        public Name GetName()
        {
            if (name == null)
                name = new Name(UserUniqueID);

            return name;
        }

        /// <summary>
        /// These Get methods return the matching property unchanged, so each reflects the current
        /// property value at the time of the call.
        /// </summary>
        public String GetFirstName()
        {
            return FirstName;
        }

        public String GetLastName()
        {
            return LastName;
        }

        public String GetEmail()
        {
            return Email;
        }

        public String GetPassword()
        {
            return Password;
        }

        public String GetCompanyName()
        {
            return CompanyName;
        }

        public String GetLocationName()
        {
            return this.Location;
        }

        public String GetUsername()
        {
            return Username;
        }

        public String GetLanguageCode()
        {
            return LanguageCode;
        }


        [MappingPropertyName(name: "PublicKey")]
        public String PublicKey { get; set; }


        /// <summary>
        /// Carries the same mapping name as the PublicKey property it returns.
        /// </summary>
        [MappingPropertyName(name: "PublicKey")]
        public String GetPublicKey()
        {
            return PublicKey;
        }

        /// <summary>
        /// Flag that identifies if a user can invite a supplier to a community.
        /// </summary>
        public Boolean CanInviteToCommunity { get; set; }

        public Int32 ErrorCode { get; set; }
        public String ErrorMessage { get; set; }

        public Int32 RegistrationRequestID { get; set; }

        public String SupplierCode { get; set; }

        /// <summary>
        /// Separate from the flat Location, LocationID and LocationUniqueID values. Nothing in this
        /// class keeps the two in step.
        /// </summary>
        public Location UserLocation { get; set; }

        [MappingPropertyName(name: "UserRoutingAddress")]
        public String RoutingAddress { get; set; }

        /// <summary>
        /// The primary Department that the user belongs to.
        /// </summary>
        [MappingPropertyName(name: "DepartmentID")]
        public Int32 DepartmentID { get; set; }

        [MappingPropertyName(name: "DepartmentUniqueRowId")]
        public String DepartmentUniqueID { get; set; }

        [MappingPropertyName(name: "DepartmentName")]
        public String DepartmentName { get; set; }

        public Boolean IsTechnicalUser { get; set; }

        /// <summary>
        /// Holds the user's full set of departments, while DepartmentID, DepartmentUniqueID and
        /// DepartmentName describe the primary one.
        /// </summary>
        public List<Department> Departments { get; set; }

        public Boolean IsDeactivated { get; set; }

        public Package.OFTPConnectionDetails OFTPConnection { get; set; }

        public string FullName { get; set; }

        /// <summary>
        /// A single string rather than a list, while CommunityID and CommunityName hold one
        /// community.
        /// </summary>
        [MappingPropertyName(name: "VirtualNetworkIDList")]
        public string CommunityIDList { get; set; }

        [MappingPropertyName(name: "VirtualNetworkID")]
        public int CommunityID { get; set; }

        [MappingPropertyName(name: "VirtualNetworkName")]
        public string CommunityName { get; set; }

        [MappingPropertyName(name: "IsPolicyAccepted")]
        public bool IsPolicyAccepted { get; set; }

        public string Token { get; set; }

        public int TitleId { get; set; }
        [MappingPropertyName(name: "JobDescription")]
        public string JobDescription { get; set; }

        [MappingPropertyName(name: "TimeFormatId")]
        public string TimeFormatId { get; set; }

        [MappingPropertyName(name: "PasswordChangedDate")]
        public DateTime PasswordChangedDate { get; set; }

        public List<Role> Roles { get; set; }

        [MappingPropertyName(name: "UseJava")]
        public bool UseJava { get; set; }

        [MappingPropertyName(name: "LocationTypeID")]
        public int LocationTypeID { get; set; }

        public bool CommunityRequireMFA { get; set; }

        [MappingPropertyName(name: "DonotShowMFAMessage")]
        public bool DonotShowMFAMessage { get; set; }

        public List<UserMFAToken> EnrolledMFATokens { get; set; }

        /// <summary>
        /// Counts enrolled tokens only, so one token of any type is enough to return true. It does
        /// not consult CommunityRequireMFA or any token's IsDefault flag. It throws if
        /// EnrolledMFATokens has been set to null.
        /// </summary>
        public bool IsMFAEnabled()
        {
            return EnrolledMFATokens.Count >= 1;
        }

        public string JWT { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// This property identifies the subscription status for one-to-many users in the community 
        /// </summary>
        [MappingPropertyName("SubscriptionStatusID")]
        public int SubscriptionStatusID { get; set; }

        /// <summary>
        /// Notifies if the user is part of any community.
        /// </summary>
        public bool IsMemberOfAnyCommunity { get; set; }
    }

    /// <summary>
    /// Pre-creates EmailsList so callers can add to it directly. PrimaryEmail is kept separately,
    /// and nothing here requires it to appear in EmailsList.
    /// </summary>
    public class UserEmails
    {
        public UserEmails()
        {
            EmailsList = new List<string>();
        }
        //Field for the all user emails 
        public List<string> EmailsList { get; set; }

        /// <summary>
        /// The Current User Primary home email Address
        /// </summary>
        public String PrimaryEmail { get; set; }
        //Field for the UserID 
        public Int32 UserID { get; set; }
    }

    public class UserGroup
    {
        [MappingPropertyName(name: "GroupId")]
        public int GroupId { get; set; }

        /// <summary>
        /// Declared as int? so that Required can reject a missing community. On a plain int, the
        /// default 0 would always satisfy Required.
        /// </summary>
        [MappingPropertyName(name: "VirtualNetworkId")]
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgCommunity")]
        public int? CommunityID { get; set; }

        [MappingPropertyName(name: "VirtualNetworkName")]
        public String CommunityName { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only group names, and reports the
        /// msgGroupName resource message.
        /// </summary>
        [MappingPropertyName(name: "GroupName")]
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgGroupName")]
        public String GroupName { get; set; }

        [MappingPropertyName(name: "Description")]
        public String Description { get; set; }

        [MappingPropertyName(name: "isShared")]
        public Boolean IsShared { get; set; }

        [MappingPropertyName(name: "StatusId")]
        public int StatusID { get; set; }

        [MappingPropertyName(name: "StatusName")]
        public string StatusName { get; set; }

        [MappingPropertyName(name: "GroupOwner")]
        public int GroupOwner { get; set; }

        [MappingPropertyName(name: "CreatedDate")]
        public DateTime CreatedDate { get; set; }

        [MappingPropertyName(name: "CreatedBy")]
        public int CreatedBy { get; set; }

        [MappingPropertyName(name: "ModifiedDate")]
        public DateTime ModifiedDate { get; set; }

        [MappingPropertyName(name: "ModifiedBy")]
        public int ModifiedBy { get; set; }

        [MappingPropertyName(name: "UserCount")]
        public int UserCount { get; set; }

        [MappingPropertyName(name: "IsTPAlreadyAdded")]
        public Boolean IsTPAlreadyAdded { get; set; }

    }

    /// <summary>
    /// A read-only history row of one action on a user. StatusName, CreatedDate and CreatedBy have
    /// no mapping attribute, and the created date is held as text rather than a DateTime.
    /// </summary>
    public class UserHistory
    {
        [MappingPropertyName(name: "ActionName")]
        public String ActionName { get; set; }

        [MappingPropertyName(name: "FirstName")]
        public String FirstName { get; set; }

        [MappingPropertyName(name: "LastName")]
        public String LastName { get; set; }

        [MappingPropertyName(name: "Email")]
        public String Email { get; set; }

        [MappingPropertyName(name: "RoleName")]
        public String RoleName { get; set; }

        public String StatusName { get; set; }

        [MappingPropertyName(name: "CompanyName")]
        public String CompanyName { get; set; }

        [MappingPropertyName(name: "LocationName")]
        public String Location { get; set; }

        public String CreatedDate { get; set; }

        public String CreatedBy { get; set; }

        [MappingPropertyName(name: "UserID")]
        public int UserID { get; set; }

    }

    /// <summary>
    /// Holds the details of the user enrolled mfa tokens.
    /// </summary>
    public class UserMFAToken
    {
        /// <summary>
        /// unique identifier for user
        /// </summary>
        [MappingPropertyName("UserID")]
        public int UserID { get; set; }

        /// <summary>
        /// respective token type
        /// </summary>
        [MappingPropertyName("MFATokenType")]
        public string MFATokenType { get; set; }

        /// <summary>
        /// identifies whether this token is default for post-login challenge or not.
        /// </summary>
        [MappingPropertyName("IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// identifies the particular token asset.
        /// </summary>
        [MappingPropertyName("Serial")]
        public string Serial { get; set; }
    }

    /// <summary>
    /// Extends Credentials with a username, the current password and a NewPassword for change
    /// requests. Unlike User.Password, none of these carries the password-rule regex, so no format
    /// check is declared here.
    /// </summary>
    public class UsernamePasswordCredentials : Credentials
    {
        public String Username { get; set; }
        public String Password { get; set; }

        public String NewPassword { get; set; }
    }

    public class UserNotification
    {
        /// <summary>
        /// Mapped from a notification-off flag, so true means the notification is switched off, not
        /// that it is enabled.
        /// </summary>
        [MappingPropertyName(name: "Isnotificationoff")]
        public Boolean IsDisabled { get; set; }

        [MappingPropertyName(name: "Notificationid")]
        public int NotificationID { get; set; }

        [MappingPropertyName(name: "Notificationdescription")]
        public String Description { get; set; }
    }
    /// <summary>
    /// Inherits every User property, validation attribute and list initialisation. The base
    /// constructor runs first, so both the User lists and the two lists set here are non-null on
    /// creation.
    /// </summary>
    public class UserProfile : User
    {
        public UserProfile()
        {
            Notifications = new List<UserNotification>();
            CCEmailList = new List<string>();
        }

        //Property for userGuid
        [MappingPropertyName(name: "UniqueRowId")]
        public Guid UserGuid { get; set; }

        //Property for TimeFormat
        public int TimeFormat { get; set; }
        [MappingPropertyName(name: "TimeZoneName")]
        public string TimeZoneName { get; set; }

        [MappingPropertyName(name: "UserComments")]
        public String Comments { get; set; }

        //Property for LanguageID
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "reqLanguageID")]
        [MappingPropertyName(name: "LanguageID")]
        public String LanguageID { get; set; }

        [MappingPropertyName(name: "LanguageName")]
        public String LanguageName { get; set; }

        [MappingPropertyName(name: "UserSecretQuestion")]
        public String SecrectQuestion { get; set; }

        /// <summary>
        /// Nullable, so a profile can have no secret question chosen. The question text and the
        /// answer are held in the two neighbouring properties.
        /// </summary>
        [MappingPropertyName(name: "UserSecretQuestionID")]
        public int? SecretQuestionID { get; set; }

        [MappingPropertyName(name: "UserSecretAnswer")]
        public String SecretQuestionAnswer { get; set; }

        public List<UserNotification> Notifications { get; set; }

        [MappingPropertyName(name: "DonotShowOwlMessage")]
        public bool DonotShowOwlMessage { get; set; }

        public int TimeZoneOffset { get; set; }

        [MappingPropertyName("CCEmailList")]
        public List<string> CCEmailList { get; set; }
    }
}
