using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.ELSANIA.Types.Models;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SollaNo.Crypto;

namespace Rocket.Prinefen.ELSANIA.Types.Interfaces
{
    /// <summary>
    /// Initialize must run before any upload or download, because it supplies the address, port,
    /// proxy settings and the key pair whose public part encrypts the data. Callers are told to
    /// handle ArgumentNullException from it. Each upload and download comes in two overloads. The
    /// overloads with fileGuid let the caller name the file's key, and the others take no key.
    /// Progress has no default, so every caller must pass one. Leaving out ct gives
    /// CancellationToken.None, which never signals, so that call is not stopped by a token. Cancel
    /// is a separate way to stop transfers. Ping only reports connectivity as true or false, and
    /// GetProtocol returns whatever protocol is set.
    /// </summary>
    public interface IFileTransferClient
    {
        /// <summary>
        /// Uploads file to file storage
        /// </summary>
        /// <param name="authenticationToken">token credentials</param>
        /// <param name="file">FileInfo of the file to be uploaded</param>
        /// <param name="packageID">Folder ID where it should be saved</param>
        /// <param name="progress">delegate for progress reports</param>
        /// <param name="ct">task cancellation token</param>
        /// <returns>task</returns>
        Task UploadFileAsync(IIdentityToken authenticationToken, FileInfo file, string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default);

        /// <summary>
        /// Uploads file to file storage
        /// </summary>
        /// <param name="authenticationToken">token credentials</param>
        /// <param name="file">FileInfo of the file to be uploaded</param>
        /// <param name="fileGuid">unique save syntethic key of the file</param>
        /// <param name="packageID">Folder ID where it should be saved</param>
        /// <param name="progress">delegate for progress reports</param>
        /// <param name="ct">task cancellation token</param>
        /// <returns>task</returns>
        Task UploadFileAsync(IIdentityToken authenticationToken, FileInfo file, string fileGuid, string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default);

        /// <summary>
        /// Downloads file from file storage
        /// </summary>
        /// <param name="authenticationToken">token credentials</param>
        /// <param name="packageID">Folder ID where the file is placed</param>
        /// <param name="fileName">File name</param>
        /// <param name="targetDir">Directory where file should be placed</param>
        /// <param name="progress">delegate for progress reports</param>
        /// <param name="ct">task cancellation token</param>
        /// <returns>task</returns>
        Task DownloadFileAsync(IIdentityToken authenticationToken, string packageID, string fileName, string targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default);

        /// <summary>
        /// Downloads file from file storage
        /// </summary>
        /// <param name="authenticationToken">token credentials</param>
        /// <param name="packageID">Folder ID where the file is placed</param>
        /// <param name="fileName">File name</param>
        /// <param name="fileGuid">unique save syntethic key of the file</param>
        /// <param name="targetDir">Directory where file should be placed</param>
        /// <param name="progress">delegate for progress reports</param>
        /// <param name="ct">task cancellation token</param>
        /// <returns>task</returns>
        Task DownloadFileAsync(IIdentityToken authenticationToken, string packageID, string fileName, string fileGuid, string targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default);

        /// <summary>
        /// This methods initializes binding context for client. It should be 
        /// run before any of the upload or download functions. Function validates the connection at runtime.
        /// Please handle .NET exceptions for <see cref="ArgumentNullException"/>
        /// </summary>
        /// <param name="address">remote server address</param>
        /// <param name="port">remote server port</param>
        /// <param name="serviceUserKeyPair">Public part of <see cref="ELSANIAKeyPair"/>. It will be used for encrypting data.</param>
        /// <param name="proxySettings">Settings for proxy server</param>
        void Initialize(string address, int port, ELSANIAKeyPair serviceUserKeyPair, ProxySettings proxySettings);

        /// <summary>
        /// Performs connectivity check to Rocket.Prinefen.ELSANIA.Server.
        /// </summary>
        /// <returns><b>true</b> if connectivity check has succeeded</returns>
        bool Ping();

        /// <summary>
        /// Stops transfering
        /// </summary>
        void Cancel();

        /// <summary>
        /// Obtains set protocol
        /// </summary>
        /// <returns></returns>
        Protocols GetProtocol();
    }
}
