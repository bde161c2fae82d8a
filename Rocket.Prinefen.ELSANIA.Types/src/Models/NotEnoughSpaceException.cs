using System;

namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// Represents disk exception when file being uploaded is larger than remaining space on the disk.
    /// </summary>
    public class NotEnoughSpaceException : ApplicationException
    {
        /// <summary>
        /// Necessary space to finish upload
        /// </summary>
        public long RequiredSpace { get; set; }

        /// <summary>
        /// Initializes new instance of NotEnoughSpaceException
        /// </summary>
        /// <param name="message">Custom message</param>
        /// <param name="requiredSpace">Necessary space to finish upload</param>
        public NotEnoughSpaceException(string message, long requiredSpace) : base(message)
        {
            // RequiredSpace keeps a public setter, so a handler can change it after construction.
            // Being an ApplicationException, it is also caught by ApplicationException handlers.
            RequiredSpace = requiredSpace;
        }
    }
}
