/*
 * Names a file in a package by its old name and gives the new name to use.
 */
namespace Rocket.Prinefen.API.Models.Package
{
    public class UpdatePackageModel
    {
        public string PackageID { get; set; }
        public string NewFileName { get; set; }
        public string OldFileName { get; set; }
    }

}
