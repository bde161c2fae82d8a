using System.Linq;

namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// Status codes when communicating with file service
    /// </summary>
    public class FileTransferCodes
    {
        /// <summary>
        /// Request to upload file to file service
        /// </summary>
        public const short UPLOAD = 1;
        /// <summary>
        /// Request to the download file from file service
        /// </summary>
        public const short DOWNLOAD = 2;
        /// <summary>
        /// Provided token is not valid token
        /// </summary>
        public const short INVALID_TOKEN = 3;
        /// <summary>
        /// User authenticated successfully
        /// </summary>
        public const short AUTHENTICATION_OK = 4;
        /// <summary>
        /// Authentication failed because of invalid credentials
        /// </summary>
        public const short AUTHENTICATION_FAILED = 5;
        /// <summary>
        /// Initial heandshake data is invalid
        /// </summary>
        public const short INVALID_HEADER = 6;
        /// <summary>
        /// Package ID provided is invalid
        /// </summary>
        public const short INVALID_PACKAGE_ID = 7;
        /// <summary>
        /// Filename specified in handshake data coveys explicit file path
        /// </summary>
        public const short INVALID_FILE_NAME = 8;
        /// <summary>
        /// Either token or valid credentials have to be specified
        /// </summary>
        public const short TOKEN_REQUIRED = 9;
        /// <summary>
        /// Indicates that command field specified in handshake is neither DOWNLOAD nor UPLOAD
        /// </summary>
        public const short INVALID_COMMAND = 10;
        /// <summary>
        /// File specified in download command was not found on the server
        /// </summary>
        public const short FILE_NOT_FOUND = 11;
        /// <summary>
        /// Indicates that file size provided in chunk data structure is invalid
        /// </summary>
        public const short INVALID_FILE_SIZE = 12;
        /// <summary>
        /// File that was about to be uploaded already exists on the server
        /// </summary>
        public const short FILE_ALREADY_EXISTS = 13;
        /// <summary>
        /// Upload to service completed successfully
        /// </summary>
        public const short UPLOAD_COMPLETED = 14;
        /// <summary>
        /// Server initiates the transfer
        /// </summary>
        public const short START_TRANSFER = 15;
    }
}
