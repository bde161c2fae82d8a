/*
 * Moves a transaction's files between local disk and the file transfer service. Key pairs are
 * decoded and checked first, and files are compressed, encrypted, decrypted or decompressed one by
 * one through the crypto object. Each upload or download goes through TransferAsync, which takes
 * protocols from the elsania configuration section and creates each protocol's client by
 * reflection. In Auto mode it falls over to the next protocol when setup fails or a connection
 * error occurs. Report merges crypto and transfer progress into one ProgressInfo stream and stamps
 * each report with the protocol last used, which is state shared by every call on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.ELSANIA.Types.Interfaces;
using Rocket.Prinefen.ELSANIA.Types.Models;
using SollaNo.Client;
using SollaNo.Crypto;

namespace Rocket.PRINEFEN.ELSANIA
{
    /// <summary>
    /// Compresses, encrypts, uploads, downloads, decrypts and decompresses a transaction's files. The transfers go through
    /// the file transfer client of the configured protocol that defaultProtocol names; "Auto" (or none) tries the
    /// configured protocols in their order and moves on when one does not answer or loses its connection.
    /// </summary>
    public class ELSANIAClient
    {
        /// <summary>
        /// Matched case-insensitively, and a null or empty defaultProtocol also selects this mode,
        /// so "auto", "" and null all try every configured protocol in turn.
        /// </summary>
        public const string AutoProtocol = "Auto";

        private readonly string defaultProtocol;
        private readonly List<ProxySettings> proxySettings;
        private readonly IMFXCrypto crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
        /// <summary>
        /// This is the protocol name put on progress reports that give none. TransferAsync
        /// overwrites it with the protocol each attempt runs on, so it reflects the last attempt
        /// started on this instance.
        /// </summary>
        private string protocolName;

        public ELSANIAClient(string defaultProtocol) : this(defaultProtocol, new List<ProxySettings>()) { }

        public ELSANIAClient(string defaultProtocol, List<ProxySettings> proxySettings)
        {
            this.defaultProtocol = defaultProtocol;
            // A null proxy list becomes an empty one, so the proxy lookup in TransferAsync needs
            // no null check.
            this.proxySettings = proxySettings ?? new List<ProxySettings>();
            // In Auto mode this is the first configured protocol, or null when the section or its
            // list is missing; otherwise it is the given name, even if no such protocol is
            // configured.
            protocolName = IsAuto ? ELSANIAConfig.Settings?.Protocols?.FirstOrDefault()?.Name : defaultProtocol;
        }

        private bool IsAuto => string.IsNullOrEmpty(defaultProtocol) || AutoProtocol.Equals(defaultProtocol, StringComparison.OrdinalIgnoreCase);

        private List<ProtocolElement> Protocols()
        {
            // A missing section gives an empty list, which ends in the ArgumentException below.
            var configured = ELSANIAConfig.Settings?.Protocols?.ToList() ?? new List<ProtocolElement>();
            // Named mode keeps every entry whose name matches case-insensitively, in configuration
            // order. With UDT and TCP configured, "tcp" gives [TCP], "Auto" gives [UDT, TCP] and
            // "FTP" throws.
            var protocols = IsAuto ? configured : configured.Where(p => p.Name.Equals(defaultProtocol, StringComparison.OrdinalIgnoreCase)).ToList();
            if (protocols.Count == 0)
                throw new ArgumentException("No file transfer protocol is configured as " + (IsAuto ? AutoProtocol : defaultProtocol) + ".");
            return protocols;
        }

        #region Keys

        /// <summary>
        /// Runs GetKeyPair synchronously and turns only its DataExchangeException into false; any
        /// other exception still reaches the caller.
        /// </summary>
        public async Task<bool> IsKeyPairValidAsync(IIdentityToken token, KeyData keyData)
        {
            try
            {
                GetKeyPair(keyData);
                return true;
            }
            catch (DataExchangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// The key pair of a KeyData: the public key string, and the private key as the bytes of the user's key file
        /// or as the string of a key the service holds. 1012: no usable public key or no private key; 1010: the private
        /// key cannot be opened or is not the public key's pair.
        /// </summary>
        private ELSANIAKeyPair GetKeyPair(KeyData keyData)
        {
            var pair = GetPublicKey(keyData?.PublicKey?.KeyString);
            var privateKey = keyData.PrivateKey;
            if (privateKey == null || (privateKey.KeyBytes == null && string.IsNullOrEmpty(privateKey.KeyString)))
                throw new DataExchangeException(ErrorMessages.PRIVATE_KEY_NOT_FOUND_MESSAGE, ErrorMessages.PRIVATE_KEY_NOT_FOUND);
            // The private key's own passphrase wins. The public key's passphrase is used only when
            // the private one is null, so an empty private passphrase is kept as given.
            string passphrase = privateKey.KeyPassphrase ?? keyData.PublicKey.KeyPassphrase;
            try
            {
                // Key file bytes take precedence, so when both KeyBytes and KeyString are set the
                // string is ignored.
                pair.PrivateKey = (privateKey.KeyBytes != null
                    ? crypto.DecryptAndDecodeRSAPrivateKeyFromBytes(privateKey.KeyBytes, passphrase)
                    : crypto.DecodeRSAPrivateKey(privateKey.KeyString, passphrase)).PrivateKey;
            }
            catch (Exception e)
            {
                // Any failure while decoding becomes the invalid-pair error, with the underlying
                // message appended so the cause stays visible.
                throw new DataExchangeException(ErrorMessages.INVALID_KEY_PAIR_MESSAGE + ": " + e.Message, ErrorMessages.INVALID_KEY_PAIR);
            }
            // A private key that decodes but belongs to another public key is caught only by this
            // check, after decoding succeeded.
            if (!crypto.ValidateELSANIAKeyPair(pair))
                throw new DataExchangeException(ErrorMessages.INVALID_KEY_PAIR_MESSAGE, ErrorMessages.INVALID_KEY_PAIR);
            return pair;
        }

        private ELSANIAKeyPair GetPublicKey(string publicKey)
        {
            try
            {
                return crypto.DecodeRSAPublicKey(publicKey);
            }
            catch (Exception e)
            {
                throw new DataExchangeException("Invalid public key: " + e.Message, ErrorMessages.PRIVATE_KEY_NOT_FOUND);
            }
        }

        #endregion

        #region Compression and encryption

        public async Task CompressFilesAsync(IIdentityToken token, List<FileInfo> files, string targetDir, Progress<ProgressInfo> progress, CancellationToken ct)
        {
            // Files are handled one after another and keep their own names in targetDir. The first
            // failure stops the loop and leaves earlier outputs in place.
            foreach (var file in files)
                await crypto.CompressFileAsync(new CryptoData(file.FullName, Path.Combine(targetDir, file.Name), CryptoProgress(progress), ct)).ConfigureAwait(false);
        }

        /// <summary>
        /// Encrypts each file to targetDir for the recipients (passphrase, public key string), the sender's key pair in its header
        /// </summary>
        public async Task EncryptFilesAsync(IIdentityToken token, KeyData sender, List<FileInfo> files, Dictionary<string, string> recipients,
            string targetDir, Progress<ProgressInfo> progress, CancellationToken ct)
        {
            // The sender pair and every recipient key are decoded before any file is written, so
            // one bad key fails the whole call up front.
            var senderPair = GetKeyPair(sender);
            // Only the dictionary's values, the public key strings, are used here; the passphrase
            // keys play no part in this call.
            var recipientKeys = recipients.Values.Select(GetPublicKey).ToList();
            foreach (var file in files)
            {
                await crypto.EncryptFileAsync(recipientKeys, senderPair, new CryptoData(file.FullName, Path.Combine(targetDir, file.Name), CryptoProgress(progress), ct)).ConfigureAwait(false);
                // A completion report with zero sizes follows each file; the compress, decrypt and
                // decompress methods here send no such report themselves.
                Report(progress, Actions.EncryptionCompleted, file.Name, 0, 0);
            }
        }

        public async Task DecryptFilesAsync(IIdentityToken token, KeyData recipient, List<string> files, string targetDir,
            Progress<ProgressInfo> progress, CancellationToken ct, bool isOverwrite)
        {
            var pair = GetKeyPair(recipient);
            foreach (var file in files)
                await crypto.DecryptFileAsync(pair, new CryptoData(file, Path.Combine(targetDir, Path.GetFileName(file)), CryptoProgress(progress), ct), isOverwrite).ConfigureAwait(false);
        }

        public async Task DecompressFilesAsync(IIdentityToken token, List<string> files, string targetDir,
            Progress<ProgressInfo> progress, CancellationToken ct, bool isOverwrite)
        {
            foreach (var file in files)
                await crypto.DecompressFileAsync(new CryptoData(file, Path.Combine(targetDir, Path.GetFileName(file)), CryptoProgress(progress), ct), isOverwrite).ConfigureAwait(false);
        }

        private IProgress<CryptoProgressInfo> CryptoProgress(IProgress<ProgressInfo> progress)
        {
            // The crypto action is mapped to Actions by its name. Each crypto action therefore
            // needs a same-named Actions member, or Enum.Parse throws ArgumentException inside the
            // report call.
            return new ForwardProgress<CryptoProgressInfo>(info =>
                Report(progress, (Actions)Enum.Parse(typeof(Actions), info.Action.ToString()), info.FileName, info.FileSize, info.BytesExchanged));
        }

        #endregion

        #region Transfers

        public async Task UploadAsync(IIdentityToken token, List<FileInfo> files, string packageID, Progress<ProgressInfo> progress, CancellationToken ct)
        {
            // Uploads always fetch the service user's key pair (withServiceKey is true) and run
            // one file at a time, each with its own protocol selection.
            foreach (var file in files)
                await TransferAsync(token, true, Actions.Uploading, progress, ct,
                    (client, clientProgress) => client.UploadFileAsync(token, file, packageID, clientProgress, ct), file.Name).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads bid files, each under the FileGuid the service gave it
        /// </summary>
        public async Task UploadAsync(IIdentityToken token, Dictionary<string, FileInfo> files, string packageID, Progress<ProgressInfo> progress, CancellationToken ct)
        {
            // The dictionary key is the FileGuid, and it is passed to the client's upload overload
            // that takes it.
            foreach (var file in files)
                await TransferAsync(token, true, Actions.Uploading, progress, ct,
                    (client, clientProgress) => client.UploadFileAsync(token, file.Value, file.Key, packageID, clientProgress, ct), file.Value.Name).ConfigureAwait(false);
        }

        /// <param name="resume">continue from a partial file left in targetDir; otherwise it is downloaded anew</param>
        /// <param name="isUTB">the token is a user's token: the UDT and TCP handshakes are encrypted with the service user's key pair</param>
        public async Task DownloadFilesAsync(IIdentityToken token, string packageID, List<string> fileNames, long totalSize, string targetDir,
            Progress<ProgressInfo> progress, bool resume, CancellationToken ct, bool isUTB)
        {
            // A null key marks a file without a FileGuid, which makes the shared method use the
            // name-only download overload.
            await DownloadFilesAsync(token, packageID, fileNames.Select(f => new KeyValuePair<string, string>(null, f)), targetDir, progress, resume, ct, isUTB).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads bid files by their FileGuid
        /// </summary>
        public async Task DownloadFilesAsync(IIdentityToken token, string packageID, Dictionary<string, string> files, long totalSize, string targetDir,
            Progress<ProgressInfo> progress, bool resume, CancellationToken ct, bool isUTB)
        {
            await DownloadFilesAsync(token, packageID, files.AsEnumerable(), targetDir, progress, resume, ct, isUTB).ConfigureAwait(false);
        }

        private async Task DownloadFilesAsync(IIdentityToken token, string packageID, IEnumerable<KeyValuePair<string, string>> files, string targetDir,
            Progress<ProgressInfo> progress, bool resume, CancellationToken ct, bool isUTB)
        {
            // Ensures targetDir exists before any File.Delete or download; CreateDirectory does
            // nothing when the directory is already there.
            Directory.CreateDirectory(targetDir);
            foreach (var file in files)
            {
                string fileName = Path.GetFileName(file.Value);
                // Without resume, any existing local copy is removed so the client starts from
                // zero; File.Delete does not throw when the file is absent.
                if (!resume)
                    File.Delete(Path.Combine(targetDir, fileName));
                await TransferAsync(token, isUTB, Actions.Downloading, progress, ct, (client, clientProgress) => file.Key == null
                    ? client.DownloadFileAsync(token, packageID, fileName, targetDir, clientProgress, ct)
                    : client.DownloadFileAsync(token, packageID, fileName, file.Key, targetDir, clientProgress, ct), fileName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs one file's transfer on the protocols in turn until one completes it
        /// </summary>
        private async Task TransferAsync(IIdentityToken token, bool withServiceKey, Actions action, IProgress<ProgressInfo> progress,
            CancellationToken ct, Func<IFileTransferClient, IProgress<FileTransferProgress>, Task> transfer, string fileName)
        {
            var protocols = Protocols();
            Exception lastError = null;
            for (int i = 0; i < protocols.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                var protocol = protocols[i];
                // The new protocol's name is passed explicitly because protocolName still holds
                // the previous one at this point.
                if (i > 0)
                    Report(progress, Actions.ChangingProtocol, fileName, 0, 0, protocol.Name);
                IFileTransferClient client;
                try
                {
                    client = FileTransferClientFactory.CreateFTC(protocol.Assembly, protocol.ClassName);
                    // The proxy is chosen by the protocol the client itself reports, and is null
                    // when no entry matches.
                    var proxy = proxySettings.FirstOrDefault(p => p.Protocol == client.GetProtocol());
                    // The service user's key pair is fetched only for uploads and for downloads
                    // with a user's token.
                    var serviceKey = withServiceKey ? await ELSANIAClientUtil.GetServiceUserKeyPairAsync(token, proxy).ConfigureAwait(false) : null;
                    client.Initialize(protocol.Address, protocol.Port, serviceKey, proxy);
                    // The ping happens only in Auto mode, and in named mode setup errors are not
                    // caught at all because the catch filter is false. For example, with UDT and
                    // TCP configured, an unanswered UDT ping records an E_MS_PING error as
                    // lastError and the loop moves on to TCP.
                    if (IsAuto && !client.Ping())
                        throw new DataExchangeException("The " + protocol.Name + " file transfer server does not answer.", (int)TransferResult.E_MS_PING);
                }
                catch (Exception e) when (IsAuto && !ct.IsCancellationRequested)
                {
                    // a client that cannot be made here (no vendor library) is passed over like a server that does not answer
                    lastError = e;
                    continue;
                }

                // Set before the transfer starts, so every progress report of this attempt carries
                // the protocol actually in use.
                protocolName = protocol.Name;
                try
                {
                    // While the transfer runs, cancellation calls client.Cancel. Disposing the
                    // registration afterwards stops later cancellations from reaching this client.
                    using (ct.Register(client.Cancel))
                        await transfer(client, new ForwardProgress<FileTransferProgress>(p =>
                            Report(progress, action, Path.GetFileName(p.FileName), p.FileSize, p.BytesExchanged))).ConfigureAwait(false);
                    // Without this, a client that returns normally after Cancel would be reported
                    // as completed; instead it becomes an OperationCanceledException.
                    ct.ThrowIfCancellationRequested();
                    Report(progress, action == Actions.Uploading ? Actions.UploadCompleted : Actions.DownloadCompleted, fileName, 0, 0);
                    return;
                }
                catch (Exception e) when (IsAuto && IsConnectionError(e) && !ct.IsCancellationRequested)
                {
                    // Only connection errors in Auto mode reach this point; other errors, and
                    // every error in named mode, leave the method at once. The next protocol
                    // restarts the file through the same delegate.
                    lastError = e;
                    Report(progress, Actions.Retrying, fileName, 0, 0);
                }
            }
            // This is reached only in Auto mode after every protocol failed, because named mode
            // never catches. lastError is then the failure of the last protocol tried.
            throw lastError;
        }

        private static bool IsConnectionError(Exception e)
        {
            // Socket and IO errors, web errors with no response, and transfer codes from E_MS_PING
            // to E_UDT_SOCKET_CLOSE count as connection errors, as does any of these in the
            // InnerException chain. An exception wrapping an IOException counts, but a
            // WebException that carries an HTTP response does not.
            return e is SocketException || e is IOException || (e is WebException web && web.Response == null)
                || (e is DataExchangeException exchange && exchange.ErrorCode >= (int)TransferResult.E_MS_PING && exchange.ErrorCode <= (int)TransferResult.E_UDT_SOCKET_CLOSE)
                || (e.InnerException != null && IsConnectionError(e.InnerException));
        }

        #endregion

        private void Report(IProgress<ProgressInfo> progress, Actions action, string fileName, long fileSize, long bytesExchanged, string protocol = null)
        {
            // A null progress drops the report, and the protocol falls back to protocolName when
            // none is given.
            progress?.Report(new ProgressInfo
            {
                Action = action,
                FileName = fileName,
                FileSize = fileSize,
                BytesExchanged = bytesExchanged,
                Protocol = protocol ?? protocolName
            });
        }

        /// <summary>
        /// Hands each report on at once, on the reporting thread
        /// </summary>
        private class ForwardProgress<T> : IProgress<T>
        {
            /// <summary>
            /// Callers pass a Progress&lt;ProgressInfo&gt; behind this, which still posts to its
            /// own captured context; only an extra hop for the crypto and transfer progress types
            /// is avoided.
            /// </summary>
            private readonly Action<T> report;

            public ForwardProgress(Action<T> report)
            {
                this.report = report;
            }

            public void Report(T value)
            {
                report(value);
            }
        }
    }
}
