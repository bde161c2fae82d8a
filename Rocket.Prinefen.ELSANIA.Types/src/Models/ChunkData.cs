using System;

namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// This object represents information about currently transfering file
    /// </summary>
    public class ChunkData
    {
        /// <summary>
        /// ID of package (folder) where file should be saved or fetched
        /// </summary>
        public string PackageID
        {
            // Status holds the code name as text, such as "START_TRANSFER" or "UPLOAD_COMPLETED",
            // and not the short value from FileTransferCodes.
            get;
            set;
        }

        /// <summary>
        /// Status of transfer. Either "START_TRANSFER" when download or "UPLOAD_COMPLETED" when upload.
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Starting bite for next chunk of data.
        /// </summary>
        public long StartByte
        {
            // StartByte is the offset of the next chunk. For a 1000-byte file with 400 bytes
            // already sent, it is 400.
            get;
            set;
        }

        /// <summary>
        /// Name of the file
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Size of the file
        /// </summary>
        public long FileSize
        {
            get;
            set;
        }

        /// <summary>
        /// Guid of file
        /// </summary>
        public string FileGuid
        {
            get;
            set;
        }
    }
}
