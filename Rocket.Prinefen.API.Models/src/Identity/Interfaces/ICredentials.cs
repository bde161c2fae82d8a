namespace Rocket.Prinefen.API.Models.Identity.Interfaces
{
    /// <summary>
    /// What identifies a caller to the TRUexchange services: login credentials or a token
    /// </summary>
    public interface ICredentials
    {
    }
}
