using System;

namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// A failed file exchange, with its error code: an HTTP status, a native transfer client's code,
    /// or one of ErrorMessages' codes (1010 invalid key pair, 1012 private or public key not usable)
    /// </summary>
    public class DataExchangeException : Exception
    {
        /// <summary>
        /// Settable after construction, so a handler can replace the code the exception was thrown
        /// with.
        /// </summary>
        public int ErrorCode { get; set; }

        public DataExchangeException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
