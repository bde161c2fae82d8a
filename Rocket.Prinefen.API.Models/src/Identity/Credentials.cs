/*
 * An ICredentials implementation with no members.
 */
using Rocket.Prinefen.API.Models.Identity.Interfaces;

namespace Rocket.Prinefen.API.Models.Identity
{
    public class Credentials : ICredentials
    {
    }
}
