/*
 * Holds plain models shared by the API. These cover version numbers read from configuration
 * strings, a paging filter capped by the MaxRecords app setting, proxy and reCAPTCHA data, a
 * report wrapper, and string constants for captcha and web client actions. ModelValidation runs
 * data-annotation validation, either for one property set from a string or for chosen properties,
 * and returns messages or results.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Rocket.Prinefen.API.Models.Annotations;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Configuration;

namespace Rocket.Prinefen.API.Models.Common
{
    /// <summary>
    /// Adds a release flag and a shutdown time to the parsed Major and Minor; those two are set
    /// only through their setters.
    /// </summary>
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

    /// <summary>
    /// A paging filter whose page size cannot exceed the MaxRecords app setting when that setting
    /// exists.
    /// </summary>
    public class Filter<T>
    {
        private int maxRecords;

        private int startRecord;

        public Filter()
        {
            this.startRecord = 0;

            // Without the setting, maxRecords stays 0 until MaxRecords is set. A non-numeric
            // setting makes int.Parse throw FormatException here.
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
            // The setter reads the app setting again and clamps only from above. With MaxRecords
            // at 500, a value of 1000 becomes 500, while 200 or a negative value is kept. Without
            // the setting, any value is accepted.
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

            // Returns one error message per line, each ending in a newline, or an empty string
            // when the entity is valid.
            StringBuilder sb = new StringBuilder();

            // A null entity is replaced by a fresh T, so a single value can be checked without
            // building a model first.
            if (entity == null) entity = new T();

            ValidationContext miValidationContext = new ValidationContext(entity, null, null);

            List<ValidationResult> lstValidationResults = new List<ValidationResult>();

            if (!string.IsNullOrEmpty(propertyName))
            {
                // The named property is overwritten on the caller's entity, so it must be a
                // writable string property or SetValue throws.
                PropertyInfo pInfo = entity.GetType().GetProperty(propertyName);
                if (pInfo != null)
                    pInfo.SetValue(entity, value);
                else
                    throw new Exception("Property Name not found in Validate<T>");

            }

            // All properties and all attributes are validated. When a name was given, the loop
            // then keeps only results whose first member name matches it case-insensitively, so
            // "email" keeps the messages for Email.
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

        /// <summary>
        /// Unlike the string overload, this one validates only the named properties when any are
        /// given, and returns the results themselves, which are empty when the entity is valid.
        /// </summary>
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
                    // TryValidateProperty finds the property's attributes through MemberName, so
                    // it has to be set before each call.
                    miValidationContext.MemberName = sProperty;
                    Validator.TryValidateProperty(pInfo.GetValue(entity), miValidationContext, lstValidationResults);
                }
            }
            else
            {
                // With no names given, every property is checked against all its attributes, not
                // only Required.
                Validator.TryValidateObject(entity, miValidationContext, lstValidationResults, true);
            }

            return lstValidationResults;
        }


    }


    /// <summary>
    /// ELSANIAClient picks the entry whose Protocol matches the protocol the file transfer client
    /// reports.
    /// </summary>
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
        /// <summary>
        /// JsonProperty maps the lower-case and hyphenated JSON names, such as error-codes, onto
        /// these properties.
        /// </summary>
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
            // Data starts as an empty list rather than null. TotalRecords is set separately and
            // need not equal Data.Count.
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

        /// <summary>
        /// Takes the first two dot-separated numbers found anywhere in the string, so "2.15.3"
        /// gives 2.15 and "v3.1-beta" gives 3.1.
        /// </summary>
        protected void SetVersion(string configString)
        {
            int major = 1;
            int minor = 0;
            // A string without such numbers, or null, makes parsing throw and leaves the default
            // 1.0. An overflowing minor keeps the parsed major with a minor of 0.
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
