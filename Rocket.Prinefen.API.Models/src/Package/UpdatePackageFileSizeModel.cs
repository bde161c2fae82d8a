/*
 * Names a file in a package by PackageID and FileName and carries its new size as a long.
 */
namespace Rocket.Prinefen.API.Models.Package
{
    public class UpdatePackageFileSizeModel
    {
        public string PackageID { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
    }
}
