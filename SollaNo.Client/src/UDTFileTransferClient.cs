/*
 * Moves one file at a time between local disk and a server through a native UDT library called via
 * P/Invoke. Initialize stores the server address, port and an optional service-user key pair. Each
 * upload or download then builds an authorization string and a package ID, encrypting the header
 * name and package ID when a key pair is present. It then creates a native client, registers the
 * transfer details and callbacks, runs the blocking DoTransfer on a thread-pool thread and deletes
 * the client afterwards. Progress and errors come back through callbacks that write to instance
 * fields, and each new transfer resets those fields and overwrites them.
 */
using SollaNo.Crypto;
using Rocket.Prinefen.API.Models.Common;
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
	public class UDTFileTransferClient : IFileTransferClient
	{
		private string address;
		private int port;
		private ProxySettings proxySettings;
		private EncryptDelegate encryptDelegate;
		private DecryptDelegate decryptDelegate;

		private ILog logger = LogProvider.GetLogger();
		private ELSANIAKeyPair serviceUserKeyPair;
		private IProgress<FileTransferProgress> currentProgress;
		/// <summary>
		/// The native library calls this with the total size and the bytes exchanged so far, and it
		/// is forwarded as a progress report.
		/// </summary>
		private delegate void Callback(long total, long exchange, [MarshalAs(UnmanagedType.LPTStr)] string packageID,
		   [MarshalAs(UnmanagedType.LPTStr)] string filename);
		private delegate void NotifyException(int code, [MarshalAs(UnmanagedType.LPTStr)]string what, [MarshalAs(UnmanagedType.LPTStr)] string packageID,
			[MarshalAs(UnmanagedType.LPTStr)] string filename);
		/// <summary>
		/// The native side calls these to encrypt and decrypt strings with the service-user key
		/// pair.
		/// </summary>
		[return: MarshalAs(UnmanagedType.LPTStr)]
		private delegate string EncryptDelegate([MarshalAs(UnmanagedType.LPTStr)]string data);
		[return: MarshalAs(UnmanagedType.LPTStr)]
		private delegate string DecryptDelegate([MarshalAs(UnmanagedType.LPTStr)]string data);
		/// <summary>
		/// Delegates handed to native code are kept in fields so the garbage collector cannot
		/// reclaim them while the library still holds their function pointers.
		/// </summary>
		Callback transferNotificationDelegate;
		NotifyException notifyExceptionDelegate;
		/// <summary>
		/// Set by Cancel so that progress reports arriving after a cancel are dropped.
		/// </summary>
		private bool isCanceled;
		/// <summary>
		/// Last error reported by the native callback; it is cleared at the start of every transfer
		/// and rethrown when DoTransfer fails.
		/// </summary>
		private DataExchangeException notifiedException;
		/// <summary>
		/// Handle of the current native client, used by DoTransfer, Cancel and DeleteClient.
		/// </summary>
		private int clientID;
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int InitNetLibrary();
		/// <summary>
		/// Runs once per type, before any instance is created or any static member is used, so the
		/// native library is initialized before the first transfer.
		/// </summary>
		static UDTFileTransferClient()
		{
			InitNetLibrary();
		}
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int SetDownloadInfo(int id,
			 [MarshalAs(UnmanagedType.LPTStr)] string server, int port, [MarshalAs(UnmanagedType.LPTStr)] string authenticationToken,
			 [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string file, int encryptFileName,
			 [MarshalAs(UnmanagedType.LPTStr)] string targetDir, Callback callback, NotifyException notifyException, EncryptDelegate encrypt,
			 DecryptDelegate decrypt);
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int SetUploadInfo(int id,
			 [MarshalAs(UnmanagedType.LPTStr)] string server, int port, [MarshalAs(UnmanagedType.LPTStr)] string authenticationToken,
			 [MarshalAs(UnmanagedType.LPTStr)] string packageID, [MarshalAs(UnmanagedType.LPTStr)] string file, int encryptFileName, Callback callback, NotifyException notifyException,
			 EncryptDelegate encrypt,
			 DecryptDelegate decrypt);
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int DoTransfer(int id);
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CancelTransfer(int id);
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int Finalize();
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int Ping([MarshalAs(UnmanagedType.LPTStr)] string server, int port);
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CreateClient();
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int DeleteClient(int id);
		[DllImport("UDTClient.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void SetLog(ELSANIAClientUtil.LogOutput log);
		/// <summary>
		/// SetLog is static on the native side, so every new instance registers the same
		/// process-wide log delegate again.
		/// </summary>
		public UDTFileTransferClient()
		{
			transferNotificationDelegate = TransferNotification;
			notifyExceptionDelegate = NotifyExceptionCB;
			encryptDelegate = Encrypt;
			decryptDelegate = Decrypt;
			SetLog(ELSANIAClientUtil.LogOutputDelegate);
		}

		/// <summary>
		/// Relies on serviceUserKeyPair from Initialize; the transfer methods only call this
		/// themselves when that key pair is non-null.
		/// </summary>
		string Encrypt(string data)
		{
			return ELSANIAUtil.Encrypt(this.serviceUserKeyPair, data);
		}

		string Decrypt(string data)
		{
			return  ELSANIAUtil.Decrypt(this.serviceUserKeyPair, data);
		}
		public async Task UploadFileAsync(IIdentityToken authenticationToken, 
			FileInfo file, string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
		{
			await InternalUploadFileAsync(authenticationToken, file, null, packageID, progress, ct);
		}

		private async Task InternalUploadFileAsync(IIdentityToken idToken, 
			FileInfo file, string fileGuid,string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
		{
			isCanceled = false;
			notifiedException = null;
			currentProgress = progress;
			// The native API takes this flag as an int: 1 encrypts, and 0 is used when no key pair
			// was given.
			int encryptionRequired = 1;

			if (serviceUserKeyPair == null)
				encryptionRequired = 0;

			// The file GUID is appended to the package ID: "P1" with GUID "G7" becomes "P1:G7".
			if (!string.IsNullOrEmpty(fileGuid))
			{
				packageID = packageID + ":" + fileGuid;
			}

			string  authenticationToken = "Authorization:Bearer " + idToken.JWT;

			if (encryptionRequired == 1)
			{
				// Split on ':' with empty entries removed turns "Authorization:Bearer abc" into
				// ["Authorization", "Bearer abc"], so only the header name is encrypted and the
				// bearer value stays as it is.
				string[] tokenParts = authenticationToken.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				authenticationToken = Encrypt(tokenParts[0]) + ":" + tokenParts[1];
				logger.Info("ET: authentication token encrypted.");
				packageID = Encrypt(packageID);
				logger.Info("Encrypted packageID:" + packageID);
			}

			// The native client is created only after the token and package ID are final, because
			// SetUploadInfo takes them as they stand.
			clientID = CreateClient();
			SetUploadInfo(clientID, address, port, authenticationToken, 
				packageID, file.FullName, encryptionRequired,
				this.transferNotificationDelegate, this.notifyExceptionDelegate, 
				encryptDelegate, decryptDelegate);

			try
			{
				// DoTransfer blocks until the transfer ends, so it runs on the thread pool. E_OK
				// and E_CANCEL complete normally; any other code throws the exception stored by
				// the callback, or else a generic one carrying the code.
				await Task.Run(() =>
				{
					int ret = DoTransfer(clientID);
					if (ret != (int)TransferResult.E_OK && ret != (int)TransferResult.E_CANCEL)
						throw notifiedException ?? new DataExchangeException("Error occurred in transferring the file.", ret);
				});
			}
			finally
			{
				// Frees the native client whether the transfer succeeded or threw.
				DeleteClient(clientID);
			}
		}

		/// <summary>
		/// Invoked from the native library's thread; nothing is reported when no progress sink was
		/// given or after Cancel.
		/// </summary>
		private void TransferNotification(long total, long exchange, string packageID, 
			string filename)
		{
			if (currentProgress != null)
			{
				if (!isCanceled)
				{
					currentProgress.Report(new FileTransferProgress() {
						BytesExchanged =exchange, FileName= filename, FileSize= total });
				}				
			}
		}

		public async Task DownloadFileAsync(IIdentityToken authenticationToken, string packageID,
			string fileName, string targetDir, IProgress< FileTransferProgress> progress,
			CancellationToken ct = default(CancellationToken))
		{
			await InternalDownloadFileAsync(authenticationToken, packageID, fileName, 
				null, targetDir, progress, ct);
		}

		/// <summary>
		/// Mirrors the upload path, with two differences: a registration token supplies its own
		/// header and value, and only the file's name part is sent.
		/// </summary>
		public async Task InternalDownloadFileAsync(IIdentityToken idToken, string packageID,
			string fileName,string fileGuid, string targetDir, IProgress<FileTransferProgress> progress,
			CancellationToken ct = default(CancellationToken))
		{
			isCanceled = false;
			notifiedException = null;
			currentProgress = progress;
			int encryptionRequired = 1;

			if (serviceUserKeyPair == null)
				encryptionRequired = 0;

			if (!string.IsNullOrEmpty(fileGuid))
			{
				packageID = packageID + ":" + fileGuid;
			}

			string  authenticationToken = "Authorization:Bearer " + idToken.JWT;

			// A registration token replaces the bearer JWT with its own header name and token,
			// joined by ':' so the same split below applies.
			if (idToken is Rocket.Prinefen.API.Models.Identity.RegistrationRequestToken)
				authenticationToken = idToken.GetHeaderName() + ":" + idToken.AuthenticationToken;

			if (encryptionRequired == 1)
			{
				string[] tokenParts = authenticationToken.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				authenticationToken = Encrypt(tokenParts[0]) + ":" + tokenParts[1];
				logger.Info("ET: authentication token encrypted.");
				packageID = Encrypt(packageID);
				logger.Info("Encrypted packageID:" + packageID);
			}

			clientID = CreateClient();
			// Path.GetFileName strips any directories, so "C:\in\a.txt" is sent as "a.txt";
			// targetDir says where the file is written.
			SetDownloadInfo(clientID, address, port, authenticationToken, packageID,
				Path.GetFileName(fileName), encryptionRequired, targetDir,
				this.transferNotificationDelegate, this.notifyExceptionDelegate,
				encryptDelegate, decryptDelegate);

			try
			{
				await Task.Run(() =>
				{
					int ret = DoTransfer(clientID);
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
		/// Must be called before any transfer; passing a null key pair turns off encryption of the
		/// token and package ID.
		/// </summary>
		public void Initialize(string address, int port, ELSANIAKeyPair serviceUserKeyPair,
			ProxySettings proxySettings)
		{
			this.address = address;
			this.port = port;
			this.serviceUserKeyPair = serviceUserKeyPair;
			this.proxySettings = proxySettings;
		}

		/// <summary>
		/// Only records the code and message; if more than one error is reported, the latest one is
		/// what gets thrown.
		/// </summary>
		private void NotifyExceptionCB(int code, string what, string packageID, string filename)
		{
			// thrown by the transfer once the native call has returned: an exception must not cross the native frames
			notifiedException = new DataExchangeException(what, code);
		}

		/// <summary>
		/// True only when the native Ping returns 0; every other code counts as unreachable.
		/// </summary>
		public bool Ping()
		{
			int rt = Ping(address, this.port);
			if (rt == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Acts on the clientID of the most recent transfer; if DoTransfer then returns E_CANCEL,
		/// the awaiting task completes without an exception.
		/// </summary>
		public void Cancel()
		{
			CancelTransfer(clientID);
			this.isCanceled = true;
		}

		/// <summary>
		/// Tells callers that this client speaks the UDT protocol.
		/// </summary>
		public Protocols GetProtocol()
		{
			return Protocols.UDT;
		}

		/// <summary>
		/// These overloads pass a file GUID, which is appended to the package ID before any
		/// encryption.
		/// </summary>
		public async Task UploadFileAsync(IIdentityToken authenticationToken, FileInfo file,
			string fileGuid, string packageID, IProgress<FileTransferProgress> progress,
			CancellationToken ct = default(CancellationToken))
		{
			await InternalUploadFileAsync(authenticationToken, file, fileGuid, packageID,
				progress, ct);
		}

		public async Task DownloadFileAsync(IIdentityToken authenticationToken, string packageID,
			string fileName, string fileGuid, string targetDir,
			IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
		{
			await InternalDownloadFileAsync(authenticationToken, packageID, fileName,
				fileGuid, targetDir, progress, ct);
		}
	}
}
