/*
 * Two package direction constants with the same values as PackageFilterType.SENT and RECEIVED.
 */
namespace Rocket.Prinefen.API.Models
{
    public class PackageTypes
    {
        public const string RECEIVED = "RECEIVED";
        public const string SENT = "SENT";
    }
}
