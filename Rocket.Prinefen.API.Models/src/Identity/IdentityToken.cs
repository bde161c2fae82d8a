using Rocket.Prinefen.API.Models.Identity.Interfaces;

namespace Rocket.Prinefen.API.Models.Identity
{
    /// <summary>
    /// A signed-in user's token: the JWT sent as "Authorization: Bearer", and the refresh token that renews it
    /// </summary>
    public class IdentityToken : IIdentityToken
    {
        public const string HeaderName = "Authorization";

        public string AuthenticationToken { get; set; }

        public string JWT { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// This is virtual, and RegistrationRequestToken returns its own header name. Reading the
        /// HeaderName constant directly would send a registration token under Authorization.
        /// </summary>
        public virtual string GetHeaderName()
        {
            return HeaderName;
        }
    }

    /// <summary>
    /// An unregistered recipient's registration request: its id is sent in a header of its own
    /// </summary>
    public class RegistrationRequestToken : IdentityToken
    {
        public const string RegistrationRequestHeaderName = "RegistrationRequestID";

        public override string GetHeaderName()
        {
            return RegistrationRequestHeaderName;
        }
    }
}
