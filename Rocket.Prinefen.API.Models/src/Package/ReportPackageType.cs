/*
 * Chooses which packages a report covers; All is 0, so an unset value covers both.
 */
namespace Rocket.Prinefen.API.Models.Package
{
    public enum ReportPackageType
    {
        All = 0,
        Send = 1,
        Receive = 2
    }
}
