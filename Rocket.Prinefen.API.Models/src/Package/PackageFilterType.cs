/*
 * Names the package lists that a filter can select; SENT and RECEIVED have the same values as
 * PackageTypes.
 */
namespace Rocket.Prinefen.API.Models.Package
{
    public class PackageFilterType
    {
        public const string SENT = "SENT";
        public const string RECEIVED = "RECEIVED";
        public const string REPORT = "REPORT";
        public const string QUEUED = "QUEUED";
        public const string EXTERNAL = "EXTERNAL";
    }
}
