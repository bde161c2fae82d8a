/*
 * Wraps the native library MsTCPClient.dll so that single files can be uploaded to or downloaded
 * from a server through the IFileTransferClient interface. Initialize stores the server address,
 * the port, an optional key pair and optional proxy settings. Each transfer builds an
 * authorization string and encrypts its header name and the package ID when a key pair is present.
 * It then creates a native client handle, registers the transfer details and managed callbacks
 * with it, runs the blocking DoTransfer on a thread-pool task, and deletes the handle afterwards.
 * Native callbacks write progress and error details into instance fields that the running transfer
 * reads.
 */
using SollaNo.Crypto;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.API.Models.Logging;
using Rocket.Prinefen.ELSANIA.Types;
using Rocket.Prinefen.ELSANIA.Types.Interfaces;
using Rocket.Prinefen.ELSANIA.Types.Models;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace SollaNo.Client
{
    /// <summary>
    /// The values are positional, so they line up with the integer codes returned by DoTransfer and
    /// Ping: E_OK is 0, E_CANCEL is 2 and E_FILE_NOT_EXIST is 4.
    /// </summary>
    public enum TransferResult
    {
        E_OK,                       // OK
        E_GENERIC,                  // unkown error 
        E_CANCEL,                   // canceled from caller
        E_UNAUTHORIZE,              // unauthorized, token expired
        E_FILE_NOT_EXIST,           // file not found on the Prinefen MS file system
        E_FILE_NOT_VALID,           // encountered checksum error
        E_MS_PING,                  // cannot ping the Prinefen MS  
        E_MS_INVALID_SUB,           // invalid sub folder name provided by the Prinefen MS
        E_SSL_SEND_FAILED,          // ssl send failed
        E_SSL_RECV_FAILED,          // ssl recv failed
        E_SSL_BIND_FAILED,          // ssl bind failed
        E_SSL_LISTEN_FAILED,        // ssl listen failed
        E_SSL_ACCEPT_FAILED,        // ssl accept failed
        E_SSL_CONNECT_FAILED,       // ssl connect failed
        E_SSL_ADDR_FAILED,          // ssl getpeeraddr failed
        E_SSL_SOCKET_CLOSE,         // ssl socket closed
        E_SSL_CERT_FAILED,          // ssl load cert or key failed
        E_SSL_HANDSHAKE_FAILED,     // ssl client hello failed
        E_PROXY_GENERIC,            // proxy error
        E_UDT_SEND_FAILED,          // udt send failed
        E_UDT_RECV_FAILED,          // udt recv failed
        E_UDT_BIND_FAILED,          // udt bind failed
        E_UDT_LISTEN_FAILED,        // udt listen failed
        E_UDT_ACCEPT_FAILED,        // udt accept failed
        E_UDT_CONNECT_FAILED,       // udt connect failed
        E_UDT_ADDR_FAILED,          // udt getpeeraddr failed
        E_UDT_SOCKET_CLOSE,         // udt socket closed 
        E_MS_GENERIC,               // MSTransfer Agent generic error
        E_MS_DOWNLOADIND,           // another download in progress
        E_MS_UPLOADIND,             // anoter upload in progress
    }

    /// <summary>
    /// Holds the state of the transfer most recently started: its handle, progress target, cancel
    /// flag and reported error.
    /// </summary>
    public class WSMSFileTransferClient : IFileTransferClient
    {
        [DllImport("MsTCPClient.dll", EntryPoint = "InitNetLibrary")]
        static extern int InitNetLibrary();

        /// <summary>
        /// The static constructor runs before the first instance is created, so the native library
        /// is initialized before any CreateClient call; the return code is not checked.
        /// </summary>
        static WSMSFileTransferClient()
        {
            InitNetLibrary();
        }

        /// <summary>
        /// These signatures must match the callback types the native library calls; LPTStr marshals
        /// each string as a platform text pointer.
        /// </summary>
        private delegate void NotifyException(int code, [MarshalAs(UnmanagedType.LPTStr)]string what, [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string filename);
        private delegate void Callback(long total, long exchange, [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string filename);

        /// <summary>
        /// The native side calls back through these delegates to encrypt or decrypt strings with
        /// the key pair held by this instance.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPTStr)]
        private delegate string DecryptDelegate([MarshalAs(UnmanagedType.LPTStr)] string data);
        [return: MarshalAs(UnmanagedType.LPTStr)]
        private delegate string EncryptDelegate([MarshalAs(UnmanagedType.LPTStr)] string data);

        #region DllImport

        /// <summary>
        /// Registers a download on the handle id; encryptFileName is 1 or 0, and targetDir is the
        /// local folder the file is written to.
        /// </summary>
        [DllImport("MsTCPClient.dll", EntryPoint = "SetDownloadInfo")]
        private static extern int SetDownloadInfo(Int32 id, [MarshalAs(UnmanagedType.LPTStr)] string server, int port, [MarshalAs(UnmanagedType.LPTStr)] string authenticationToken, [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string file, Int32 encryptFileName, [MarshalAs(UnmanagedType.LPTStr)] string targetDir,
             Callback callback, NotifyException notifyException, EncryptDelegate encrypt, DecryptDelegate decrypt);

        [DllImport("MsTCPClient.dll", EntryPoint = "SetUploadInfo")]
        private static extern int SetUploadInfo(Int32 id, [MarshalAs(UnmanagedType.LPTStr)] string server, int port, [MarshalAs(UnmanagedType.LPTStr)] string authenticationToken, [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string file, Int32 encryptFileName, Callback callback, NotifyException notifyException, EncryptDelegate encrypt, DecryptDelegate decrypt);

        /// <summary>
        /// Blocks until the transfer on the handle ends and returns a TransferResult code.
        /// </summary>
        [DllImport("MsTCPClient.dll", EntryPoint = "DoTransfer")]
        private static extern int DoTransfer(Int32 id);

        [DllImport("MsTCPClient.dll", EntryPoint = "CancelTransfer")]
        private static extern int CancelTransfer(Int32 id);

        [DllImport("MsTCPClient.dll", EntryPoint = "Finalize")]
        private static extern int Finalize();

        /// <summary>
        /// Checks reachability with its own connection and proxy arguments, without needing a
        /// client handle.
        /// </summary>
        [DllImport("MsTCPClient.dll", EntryPoint = "Ping")]
        private static extern int Ping([MarshalAs(UnmanagedType.LPTStr)]string server, int port, [MarshalAs(UnmanagedType.LPTStr)]string proxyserver, [MarshalAs(UnmanagedType.LPTStr)]string proxyport, [MarshalAs(UnmanagedType.LPTStr)]string username, [MarshalAs(UnmanagedType.LPTStr)]string password, ProxyType type);

        /// <summary>
        /// Returns the integer handle that SetUploadInfo, SetDownloadInfo, SetProxy, DoTransfer,
        /// CancelTransfer and DeleteClient take.
        /// </summary>
        [DllImport("MsTCPClient.dll", EntryPoint = "CreateClient")]
        private static extern int CreateClient();

        [DllImport("MsTCPClient.dll", EntryPoint = "DeleteClient")]
        private static extern int DeleteClient(Int32 id);

        [DllImport("MsTCPClient.dll", EntryPoint = "SetProxy")]
        private static extern int SetProxy(Int32 id, [MarshalAs(UnmanagedType.LPTStr)]string server, [MarshalAs(UnmanagedType.LPTStr)]string port, [MarshalAs(UnmanagedType.LPTStr)]string username, [MarshalAs(UnmanagedType.LPTStr)]string password, ProxyType type);

        [DllImport("MsTCPClient.dll", EntryPoint = "SetLog")]
        private static extern void SetLog(ELSANIAClientUtil.LogOutput log);

        #endregion

        private string address;
        private int port;
        private ProxySettings proxySettings;
        /// <summary>
        /// The delegates are kept in fields so they stay reachable while native code holds function
        /// pointers to them; a delegate collected by the garbage collector would leave the native
        /// side calling freed code.
        /// </summary>
        private EncryptDelegate encryptDelegate;
        private DecryptDelegate decryptDelegate;
        private ELSANIAClientUtil.LogOutput logOutputDelegate;
        private ELSANIAKeyPair serviceUserKeyPair;

        private ILog logger = LogProvider.GetLogger();
        /// <summary>
        /// Handle of the transfer most recently started; Cancel acts on this value.
        /// </summary>
        private Int32 clientID;

        private IProgress<FileTransferProgress> currentProgress;

        private Callback transferNotificationDelegate;
        private NotifyException notifyExceptionDelegate;

        /// <summary>
        /// Set by Cancel so that progress callbacks arriving after cancellation are not reported.
        /// </summary>
        private Boolean isCanceled;
        /// <summary>
        /// Filled by the native error callback during DoTransfer and thrown in place of the generic
        /// exception.
        /// </summary>
        private DataExchangeException notifiedException;

        /// <summary>
        /// The delegates are created once per instance and reused for every transfer. SetLog
        /// registers the shared log callback with the native library each time an instance is
        /// built.
        /// </summary>
        public WSMSFileTransferClient()
        {
            transferNotificationDelegate = new Callback(TransferNotification);
            notifyExceptionDelegate = new NotifyException(NotifyExceptionCB);
            encryptDelegate = new EncryptDelegate(Encrypt);
            decryptDelegate = new DecryptDelegate(Decrypt);
            SetLog(ELSANIAClientUtil.LogOutputDelegate);
        }

        #region Encryption/decryption

        /// <summary>
        /// Used both by the transfer methods, which only call it when a key pair is set, and by the
        /// native side through encryptDelegate.
        /// </summary>
        private String Encrypt(String data)
        {
            return ELSANIAUtil.Encrypt(serviceUserKeyPair, data);
        }

        private String Decrypt(String data)
        {
            return ELSANIAUtil.Decrypt(this.serviceUserKeyPair, data);
        }

        #endregion

        public async Task UploadFileAsync(IIdentityToken authenticationToken, FileInfo file, String packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await InternalUploadFileAsync(authenticationToken, file, null, packageID, progress, ct);
        }

        /// <summary>
        /// Prepares the credentials, registers the file with a new native handle and awaits the
        /// blocking transfer on the thread pool. It throws a DataExchangeException on any result
        /// other than E_OK or E_CANCEL.
        /// </summary>
        public async Task InternalUploadFileAsync(IIdentityToken idToken, FileInfo file, String fileGuid, String packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            // Resets the per-transfer state so that a cancel or error from an earlier transfer
            // does not affect this one.
            isCanceled = false;
            notifiedException = null;

            currentProgress = progress;

            // The flag is 1 when Initialize received a key pair and 0 otherwise; it also tells the
            // native side whether to encrypt the file name.
            Int32 encryptionRequired = 1;
            if (serviceUserKeyPair == null) encryptionRequired = 0;

            // With package "P1" and guid "G7", the identifier sent becomes "P1:G7".
            if (!String.IsNullOrEmpty(fileGuid))
            {
                packageID = packageID + ":" + fileGuid;
            }

            // Produces the form "Authorization:Bearer <jwt>".
            String authenticationToken = "Authorization:Bearer " + idToken.JWT;

            if (encryptionRequired == 1)
            {
                // Splitting "Authorization:Bearer abc" on ':' gives "Authorization" and "Bearer
                // abc"; only the header name is encrypted, and the value is reattached after a
                // colon.
                String[] tokenParts = authenticationToken.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                authenticationToken = Encrypt(tokenParts[0]) + ":" + tokenParts[1];
                logger.Info("ET: authentication token prepared");

                // The whole identifier is encrypted, including any guid suffix added above.
                packageID = Encrypt(packageID);
                logger.Info("Encrypted packageID:" + packageID);
            }

            // A fresh native handle is created for each transfer.
            clientID = CreateClient();

            // The full local path of the file is passed, together with the callbacks the native
            // side uses during DoTransfer.
            SetUploadInfo(clientID, address, port, authenticationToken, packageID, file.FullName, encryptionRequired, transferNotificationDelegate, notifyExceptionDelegate, encryptDelegate, decryptDelegate);
            try
            {
                // The proxy is applied on the same worker thread just before DoTransfer, so the
                // caller's thread is not blocked by the native calls.
                await Task.Run(() =>
                { 
                    if (proxySettings != null)
                    {
                        SetProxy(clientID, proxySettings.Address, proxySettings.Port.ToString(), proxySettings.UserName, proxySettings.Password, proxySettings.Type);
                    }

                    Int32 ret = DoTransfer(clientID);
                    // A cancelled transfer completes without an exception. For example, a return
                    // of 4 (E_FILE_NOT_EXIST) throws a DataExchangeException with code 4 unless
                    // the error callback already supplied one.
                    if (ret != (int)TransferResult.E_OK && ret != (int)TransferResult.E_CANCEL)
                        throw notifiedException ?? new DataExchangeException("Error occurred in transferring the file.", ret);
                });
            }
            finally
            {
                // The handle is released whether the transfer succeeded, was cancelled or threw.
                DeleteClient(clientID);
            }
        }

        /// <summary>
        /// Called from native code during DoTransfer with the total size and the bytes moved so
        /// far. Nothing is reported when no progress target was given or after Cancel.
        /// </summary>
        private void TransferNotification(Int64 total, Int64 exchange, [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string filename)
        {
            if (currentProgress != null)
            {
                if (!isCanceled)
                {
                    currentProgress.Report(new FileTransferProgress
                    {
                        BytesExchanged = exchange,
                        FileName = filename,
                        FileSize = total,
                        Action = FileProgressAction.TRANSFER
                    });
                }
            }
        }

        public async Task DownloadFileAsync(IIdentityToken authenticationToken, String packageID, String fileName, String targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await InternalDownloadFileAsync(authenticationToken, packageID, fileName, null, targetDir, progress, ct);
        }

        /// <summary>
        /// Follows the same steps as the upload. The differences are that registration request
        /// tokens use their own header, and that the file is named by file name plus a target
        /// folder.
        /// </summary>
        public async Task InternalDownloadFileAsync(IIdentityToken idToken, String packageID, String fileName, String fileGuid, String targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            isCanceled = false;
            notifiedException = null;
            currentProgress = progress;

            Int32 encryptionRequired = 1;
            if (serviceUserKeyPair == null) encryptionRequired = 0;

            if (!String.IsNullOrEmpty(fileGuid))
            {
                packageID = packageID + ":" + fileGuid;
            }

            String authenticationToken = "Authorization:Bearer " + idToken.JWT;
            // A RegistrationRequestToken replaces the bearer form with its own header name and
            // token value, which are then split and encrypted in the same way.
            if (idToken is RegistrationRequestToken) authenticationToken = idToken.GetHeaderName() + ":" + idToken.AuthenticationToken;

            if (encryptionRequired == 1)
            {
                String[] tokenParts = authenticationToken.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                authenticationToken = Encrypt(tokenParts[0]) + ":" + tokenParts[1];
                logger.Info("ET: authentication token prepared");

                packageID = Encrypt(packageID);
                logger.Info("Encrypted packageID:" + packageID);
            }


            clientID = CreateClient();

            // Only the name part of fileName is sent, so "C:\data\report.txt" becomes
            // "report.txt"; targetDir chooses where it is stored locally.
            SetDownloadInfo(clientID, address, port, authenticationToken, packageID, System.IO.Path.GetFileName(fileName), encryptionRequired, targetDir, transferNotificationDelegate, notifyExceptionDelegate, encryptDelegate, decryptDelegate);
            try
            {
                await Task.Run(() =>
                {
                    if (proxySettings != null)
                    {
                        SetProxy(clientID, proxySettings.Address, proxySettings.Port.ToString(), proxySettings.UserName, proxySettings.Password, proxySettings.Type);
                    }

                    Int32 ret = DoTransfer(clientID);
                    if (ret != (int)TransferResult.E_OK && ret != (int)TransferResult.E_CANCEL)
                        throw notifiedException ?? new DataExchangeException("Error occurred in transferring the file.", ret);
                });
            }
            finally
            {
                DeleteClient(clientID);
            }
        }

        /// <summary>
        /// Must be called before any transfer or Ping. A null key pair turns off encryption for
        /// later transfers, and null proxy settings mean a direct connection.
        /// </summary>
        public void Initialize(String address, Int32 port, ELSANIAKeyPair serviceUserKeyPair, ProxySettings proxySettings)
        {
            this.address = address;
            this.port = port;
            this.serviceUserKeyPair = serviceUserKeyPair;
            this.proxySettings = proxySettings;
        }

        /// <summary>
        /// Each call replaces any error stored earlier in the same transfer, so the last reported
        /// error is the one thrown.
        /// </summary>
        private void NotifyExceptionCB(int code, [MarshalAs(UnmanagedType.LPTStr)]string what, [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string filename)
        {
            // thrown by the transfer once the native call has returned: an exception must not cross the native frames
            notifiedException = new DataExchangeException(what, code);
        }

        /// <summary>
        /// Returns true only when the native result is E_OK (0).
        /// </summary>
        public Boolean Ping()
        {
            int res = 0;
            // Without proxy settings, null strings and ProxyType.NONE are passed so the native
            // side connects directly.
            if( proxySettings == null)
                res = Ping(address, port, null, null, null, null, ProxyType.NONE);
            else
                res = Ping(address, port, proxySettings.Address, proxySettings.Port.ToString(), proxySettings.UserName, proxySettings.Password, proxySettings.Type);

            if (res == (int)TransferResult.E_OK)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Asks the native library to stop the transfer on the current handle. DoTransfer then
        /// returns, and an E_CANCEL result ends the transfer task without an exception.
        /// </summary>
        public void Cancel()
        {
            CancelTransfer(clientID);
            isCanceled = true;
        }

        /// <summary>
        /// Identifies this client as the TCP transfer variant.
        /// </summary>
        public Protocols GetProtocol()
        {
            return Protocols.TCPMS;
        }

        /// <summary>
        /// This overload and the download overload below pass fileGuid through so that it is
        /// appended to the package ID.
        /// </summary>
        public async Task UploadFileAsync(IIdentityToken authenticationToken, FileInfo file, String fileGuid, String packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await InternalUploadFileAsync(authenticationToken, file, fileGuid, packageID, progress, ct);
        }

        public async Task DownloadFileAsync(IIdentityToken authenticationToken, String packageID, String fileName, String fileGuid, String targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await InternalDownloadFileAsync(authenticationToken, packageID, fileName, fileGuid, targetDir, progress, ct);
        }
    }
}
