namespace Rocket.PRINEFEN.ELSANIA
{
    /// <summary>
    /// Represents Actions ElsaNia can trigger upon.
    /// </summary>
    public enum Actions
    {
        /// <summary>
        /// Start Uploading File
        /// </summary>
        Uploading = 1,

        /// <summary>
        /// File Upload Completed
        /// </summary>
        UploadCompleted,

        /// <summary>
        /// Start Downloading File.
        /// </summary>
        Downloading,

        /// <summary>
        /// File Download Completed.
        /// </summary>
        DownloadCompleted,

        /// <summary>
        /// Start Encryption.
        /// </summary>
        Encrypting,

        /// <summary>
        /// File Encryption Completed.
        /// </summary>
        EncryptionCompleted,

        /// <summary>
        /// Start Decryption.
        /// </summary>
        Decrypting,

        /// <summary>
        /// File Decryption Completed.
        /// </summary>
        DecryptionCompleted,

        /// <summary>
        /// Start Compression.
        /// </summary>
        Compressing,

        /// <summary>
        /// File Compression Completed.
        /// </summary>
        CompressionCompleted,

        /// <summary>
        /// Start UnCompression.
        /// </summary>
        UnCompressing,

        /// <summary>
        /// File UnCompression Completed.
        /// </summary>
        UnCompressionCompleted,

        /// <summary>
        /// Download or Upload retrying.
        /// </summary>
        Retrying,

        /// <summary>
        /// Changing The Protocol.
        /// </summary>
        ChangingProtocol,

        /// <summary>
        /// FIle download from excluded region was intiiated
        /// </summary>
        CopyingFromRemoteRegion,

        /// <summary>
        /// Error in File Download / Copy from excluded region.
        /// </summary>
        ErrorInCopyingFromRemoteRegion,

        /// <summary>
        /// Start file chunks exist and combine
        /// </summary>
        Combining
    }
}
