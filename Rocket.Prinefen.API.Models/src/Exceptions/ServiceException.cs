/*
 * An exception carrying an HTTP-style status code, an optional reason phrase and an application
 * error code. Every constructor funnels into the last, five-argument one. The constants match
 * common HTTP statuses, and StatusCode casts the stored int back to HttpStatusCode.
 */
using System;
using System.Net;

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

        /// <summary>
        /// The message ends up as Message while ReasonPhrase stays empty and AppErrorCode is 0, by
        /// way of the reason-first constructor below.
        /// </summary>
        public ServiceException(HttpStatusCode statusCode, String message) : this(message, (int)statusCode, null) { }

        public ServiceException(HttpStatusCode statusCode, String message, int appErrorCode) : this((int)statusCode, message, String.Empty, null, appErrorCode) { }

        public ServiceException(int statusCode, String message, int appErrorCode) : this(statusCode, message, String.Empty, null, appErrorCode) { }

        public ServiceException(int statusCode, String message, string reason) : this(statusCode, message, reason, null, 0) { }

        public ServiceException(HttpStatusCode statusCode, String message, String reason, int appErrorCode) : this((int)statusCode, message, reason, null, appErrorCode) { }

        public ServiceException(int statusCode, String message) : this(message, statusCode, null) { }

        public ServiceException(int statusCode, Exception cause) : this(string.Empty, statusCode, cause) { }


        /// <summary>
        /// The reason argument becomes the exception's Message, and ReasonPhrase stays empty.
        /// </summary>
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

        /// <summary>
        /// Any int is cast, so a code outside the enum, such as 0, comes back as a bare numeric
        /// HttpStatusCode value.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return (HttpStatusCode)this.iStatusCode;
            }
        }

        public int iStatusCode { get; set; }

        public String ReasonPhrase { get; set; }

        /// <summary>
        /// Never null: a missing message reads as an empty string.
        /// </summary>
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
            // Produces "Status: 404", a newline, then "Reason: " with the phrase, followed
            // directly by the base text with no separator.
            return "Status: " + iStatusCode + Environment.NewLine + "Reason: " + ReasonPhrase + base.ToString();
        }

        public int AppErrorCode { get; set; }
    }
}
