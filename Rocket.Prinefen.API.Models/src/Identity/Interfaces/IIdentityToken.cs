/*
 * Extends ICredentials with three settable token strings and a GetHeaderName method that returns a
 * header name.
 */
namespace Rocket.Prinefen.API.Models.Identity.Interfaces
{
    public interface IIdentityToken : ICredentials
    {
        string GetHeaderName();
        
        string AuthenticationToken { get; set; }
        
        string JWT { get; set; }

        string RefreshToken { get; set; }

    }
}
