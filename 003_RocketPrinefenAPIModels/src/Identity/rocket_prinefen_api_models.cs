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

        [RegularExpression(@"^[a-zA-Z0-9._@-]{1,50}$",
         ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgnotalloweduserid")]
        [MappingPropertyName(name: "UserName")]
        public String Username { get; set; }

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

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "regEmail")]
        [RegularExpression(@"\w+([-+.']\w*)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
            ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "regEmail")]
        [MappingPropertyName(name: "Email")]
        public String Email { get; set; }

        [RegularExpression(@"^[a-zA-Z0-9''-'\s@()','""'\[\]$.#_&+-]{1,90}$",
             ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgnotallowedcomp")]
        [MappingPropertyName(name: "CompanyName")]
        public String CompanyName { get; set; }

        [RegularExpression(@"^[a-zA-Z0-9''-'\s@()','""'\[\]$.#_&+-]{1,90}$",
               ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgnotallowedloc")]
        [MappingPropertyName(name: "LocationName")]
        public String Location { get; set; }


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

        public Name GetName()
        {
            if (name == null)
                name = new Name(UserUniqueID);

            return name;
        }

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

        public List<Department> Departments { get; set; }

        public Boolean IsDeactivated { get; set; }

        public Package.OFTPConnectionDetails OFTPConnection { get; set; }

        public string FullName { get; set; }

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

        [MappingPropertyName(name: "VirtualNetworkId")]
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "msgCommunity")]
        public int? CommunityID { get; set; }

        [MappingPropertyName(name: "VirtualNetworkName")]
        public String CommunityName { get; set; }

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

    public class UsernamePasswordCredentials : Credentials
    {
        public String Username { get; set; }
        public String Password { get; set; }

        public String NewPassword { get; set; }
    }

    public class UserNotification
    {
        [MappingPropertyName(name: "Isnotificationoff")]
        public Boolean IsDisabled { get; set; }

        [MappingPropertyName(name: "Notificationid")]
        public int NotificationID { get; set; }

        [MappingPropertyName(name: "Notificationdescription")]
        public String Description { get; set; }
    }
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

namespace Rocket.Prinefen.API.Models.Exceptions
{
    [Serializable]
    public class ServiceException : PRINEFENException
    {
        public const int NotImplemented = 501;

        public const int General = 500;

        public const int NotAuthroized = 403;

        public const int BadRequest = 400;

        public const int NotFound = 404;

        public const int PaymentRequired = 402;

        private const long serialVersionUID = 1L;

        public ServiceException(HttpStatusCode statusCode, String message) : this(message, (int)statusCode, null) { }

        public ServiceException(HttpStatusCode statusCode, String message, int appErrorCode) : this((int)statusCode, message, String.Empty, null, appErrorCode) { }

        public ServiceException(int statusCode, String message, int appErrorCode) : this(statusCode, message, String.Empty, null, appErrorCode) { }

        public ServiceException(int statusCode, String message, string reason) : this(statusCode, message, reason, null, 0) { }

        public ServiceException(HttpStatusCode statusCode, String message, String reason, int appErrorCode) : this((int)statusCode, message, reason, null, appErrorCode) { }

        public ServiceException(int statusCode, String message) : this(message, statusCode, null) { }

        public ServiceException(int statusCode, Exception cause) : this(string.Empty, statusCode, cause) { }


        public ServiceException(String reason, int statusCode, Exception cause) : this(statusCode, reason, cause, 0)
        {
        }

        public ServiceException(int statusCode, String message, Exception cause, int appErrorCode)
            : this(statusCode, message, string.Empty, cause, appErrorCode)
        {
        }

        public ServiceException(int statusCode, String message, String reason, Exception cause, int appErrorCode)
            : base(message, cause)
        {
            this.iStatusCode = statusCode;
            this.ReasonPhrase = reason;
            this.AppErrorCode = appErrorCode;
        }

        public virtual int GetStatusCode()
        {
            return this.iStatusCode;
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                return (HttpStatusCode)this.iStatusCode;
            }
        }

        public int iStatusCode { get; set; }

        public String ReasonPhrase { get; set; }

        public override String Message
        {
            get
            {
                return (base.Message != null) ? base.Message : string.Empty;
            }
        }


        /**
         * Output official status code followed by custom reason (if present) followed by human-readable message (if present).
         */
        public override String ToString()
        {
            return "Status: " + iStatusCode + Environment.NewLine + "Reason: " + ReasonPhrase + base.ToString();
        }

        public int AppErrorCode { get; set; }
    }
}

namespace Rocket.Prinefen.API.Models.Common
{
    public class APIVersion : Version
    {
        public bool IsNextMajorVersionReleased { get; set; }
        public DateTime ShutDownAt { get; set; }

        public APIVersion() : base() { }

        public APIVersion(string configString) : base(configString) { }
    }

    public class CaptchaActions
    {
        public const string FORGOT_USER_NAME = "forgot_username";
        public const string FORGOT_PASSWORD = "forgot_password";
        public const string TRIGGER_CHALLENGE = "trigger_challenge";
    }

    public class Filter<T>
    {
        private int maxRecords;

        private int startRecord;

        public Filter()
        {
            this.startRecord = 0;

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxRecords"]))
            {
                this.maxRecords = int.Parse(ConfigurationManager.AppSettings["MaxRecords"]);
            }
        }

        public int MaxRecords
        {
            get
            {
                return this.maxRecords;
            }
            set
            {
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxRecords"]))
                {
                    int iMaxRecords = int.Parse(ConfigurationManager.AppSettings["MaxRecords"]);
                    if (value > iMaxRecords)
                        value = iMaxRecords;
                }
                this.maxRecords = value;
            }
        }

        public int StartRecord
        {
            get
            {
                return this.startRecord;
            }
            set
            {
                this.startRecord = value;
            }
        }

        public T SearchFilter { get; set; }

    }

    public class Language
    {
        [MappingPropertyName(name: "LanguageId")]
        public String LanguageID { get; set; }

        [MappingPropertyName(name: "LanguageCode")]
        public String Code { get; set; }

        [MappingPropertyName(name: "LanguageName")]
        public String Name { get; set; }
    }


    public static class ModelValidation
    {
        /// <summary>
        /// Validates a model using the Data Model attributes loaded from the Identity Library
        /// </summary>
        public static string ValidateModel<T>(string propertyName, string value, T entity) where T : new()
        {

            StringBuilder sb = new StringBuilder();

            if (entity == null) entity = new T();

            ValidationContext miValidationContext = new ValidationContext(entity, null, null);

            List<ValidationResult> lstValidationResults = new List<ValidationResult>();

            if (!string.IsNullOrEmpty(propertyName))
            {
                PropertyInfo pInfo = entity.GetType().GetProperty(propertyName);
                if (pInfo != null)
                    pInfo.SetValue(entity, value);
                else
                    throw new Exception("Property Name not found in Validate<T>");

            }

            bool isValid = Validator.TryValidateObject(entity, miValidationContext, lstValidationResults, true);

            if (!isValid)
            {
                foreach (ValidationResult vr in lstValidationResults)
                {
                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        if (vr.MemberNames.First().ToLower() == propertyName.ToLower())
                            sb.Append(vr.ErrorMessage + Environment.NewLine);
                    }
                    else
                    {
                        sb.Append(vr.ErrorMessage + Environment.NewLine);
                    }

                }

            }

            return sb.ToString();

        }

        public static List<ValidationResult> ValidateModel<T>(T entity, params string[] propertiesToValidate) where T : new()
        {

            StringBuilder sb = new StringBuilder();


            ValidationContext miValidationContext = new ValidationContext(entity, null, null);

            List<ValidationResult> lstValidationResults = new List<ValidationResult>();

            if (entity == null) throw new ArgumentNullException("entity");


            if (propertiesToValidate != null && propertiesToValidate.Length > 0)
            {
                foreach (string sProperty in propertiesToValidate)
                {
                    PropertyInfo pInfo = entity.GetType().GetProperty(sProperty);
                    if (pInfo == null) throw new ArgumentException("{0} property not found ", sProperty);
                    miValidationContext.MemberName = sProperty;
                    Validator.TryValidateProperty(pInfo.GetValue(entity), miValidationContext, lstValidationResults);
                }
            }
            else
            {
                Validator.TryValidateObject(entity, miValidationContext, lstValidationResults, true);
            }

            return lstValidationResults;
        }


    }


    public class ProxySettings
    {
        public Protocols Protocol { get; set; }

        public String Address { get; set; }


        public int Port { get; set; }

        /// <summary>
        /// UserName is used for NTLM proxy
        /// </summary>
        public String UserName { get; set; }
        /// <summary>
        /// Password is used for NTLM proxy
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// NTLM proxy type.
        /// </summary>
        public ProxyType Type { get; set; }

    }

    public class ReCaptchaResponse
    {
        public bool Success { get; set; }

        public String ErrorCode { get; set; }

        public String Error { get; set; }
    }

    public class GoogleReCaptchaResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("score")]
        public float Score { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("challenge_ts")]
        public DateTime ChallengeTs { get; set; }
        [JsonProperty("hostname")]
        public String HostName { get; set; }
        [JsonProperty("error-codes")]
        public String[] ErrorCodes { get; set; }
    }

    /// <summary>
    /// This class wraps a collection of items that
    /// represents report view model.
    /// </summary>
    public class ReportViewModel<T> where T : new()
    {
        public ReportViewModel()
        {
            Data = new List<T>();
        }
        public List<T> Data { get; set; }
        public int TotalRecords { get; set; }
    }

    public class SDKVersion : Version
    {
        public SDKVersion() : base() { }

        public SDKVersion(string configString) : base(configString) { }
    }

    public class ValueObject<T>
    {
        public T Value { get; set; }
    }

    public class Version
    {
        public Version() { }
        public Version(string configString)
        {
            SetVersion(configString);
        }
        public int Major { get; set; }

        public int Minor { get; set; }

        protected void SetVersion(string configString)
        {
            int major = 1;
            int minor = 0;
            try
            {
                Regex regex = new Regex(@"(\d+)\.(\d+)");
                GroupCollection groups = regex.Match(configString).Groups;
                major = int.Parse(groups[1].ToString());
                minor = int.Parse(groups[2].ToString());
            }
            catch (Exception)
            {
            }
            Major = major;
            Minor = minor;
        }
    }

    public class WebClientActions
    {
        public const string UPLOAD = "upload";
        public const string DOWNLOAD = "download";

        public const string CREATE_KEY = "CreateKey";
        public const string RESTORE_KEY = "RestoreKey";
        public const string BACKUP_KEY = "BackupKey";

        public const string ADD_TO_BID = "addtobid";
        public const string DOWNLOAD_BID = "downloadbid";
        public const string EMG_DOWNLOAD = "emgdownload";
        public const string M_DOWNLOAD = "mdownload";
        public const string EMG_M_DOWNLOAD = "emgmdownload";
    }
}
