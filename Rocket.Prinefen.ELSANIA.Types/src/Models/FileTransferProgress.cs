using System;
using System.Linq;

namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// Object is used by <see cref="Interfaces.IFileTransferClient.UploadFileAsync(Rocket.Prinefen.API.Models.Identity.Interfaces.IIdentityToken, System.IO.FileInfo, string, IProgress{FileTransferProgress}, System.Threading.CancellationToken)"/> and <see cref="Interfaces.IFileTransferClient.DownloadFileAsync(Rocket.Prinefen.API.Models.Identity.Interfaces.IIdentityToken, string, string, string, IProgress{FileTransferProgress}, System.Threading.CancellationToken)"/> to provide transfer status.
    /// </summary>
    public class FileTransferProgress
    {
        /// <summary>
        /// Number of bytes send from ClientFileTransfer, or received from FileServiceAPI
        /// </summary>
        public long BytesExchanged
        {
            // BytesExchanged and FileSize give the share done. For example, 250 of 1000 is 25%.
            // FileSize is 0 for an empty file, so check it before dividing.
            get;
            set;
        }

        /// <summary>
        /// Size of the file being transfered
        /// </summary>
        public long FileSize
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the file being transfered
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Action being performed by the client
        /// </summary>
        public FileProgressAction Action
        {
            // Action tells what cancelling now does. TRANSFER discards the partial data, while
            // COMBINING finishes the combining step.
            get;
            set;
        }
    }
}
