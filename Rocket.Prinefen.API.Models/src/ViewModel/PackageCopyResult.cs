/*
 * Reports whether the package can be downloaded and gives the status of its copy job.
 */
namespace Rocket.Prinefen.API.Models.ViewModel
{
    public class PackageCopyResult
    {
        public bool CanDownloadPackage { get; set; }
        public JobStatus CopyJobStatus { get; set; }
    }
}
