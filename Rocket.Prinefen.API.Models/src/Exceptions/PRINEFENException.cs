/*
 * A base exception built from a message and a cause, which ServiceException extends.
 */
using System;

namespace Rocket.Prinefen.API.Models.Exceptions
{
    [Serializable]
    public class PRINEFENException : Exception
    {
        public PRINEFENException(string message, Exception cause) : base(message, cause) { }
    }
}
