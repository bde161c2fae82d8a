using SollaNo.Crypto;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.API.Models.Logging;
using Rocket.Prinefen.Repository.Factory;
using Rocket.Prinefen.Repository.Interface;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SollaNo.Client
{
	public static class ELSANIAClientUtil
	{
		/// <summary>
		/// Levels the native libraries pass through LogOutput; Log4netOutput maps each one to the
		/// logger method of the same level.
		/// </summary>
		public enum LOG_LEVEL
		{
			LOG_ERROR,
			LOG_INFO,
			LOG_DEBUG
		}

		public delegate void LogOutput(LOG_LEVEL level, [MarshalAs(UnmanagedType.LPTStr)] string log);
		/// <summary>
		/// Held in a static field so the delegate handed to native SetLog stays reachable for the
		/// life of the process. A collected delegate would leave native code calling a dangling
		/// pointer.
		/// </summary>
		public static LogOutput LogOutputDelegate = new LogOutput(Log4netOutput);
		static ELSANIAKeyPair serviceUserKeyPair;
		static EncryptionKey serviceUserPrivateKey;
		static EncryptionKey serviceUserPublicKey;

		/// <summary>
		/// If the chunk size is proper, we can get a better network transfer performance.
		/// Creating too many chunks for a file could run out of memory,
		/// so the max chunk number is limited to 10000.
		/// The min chunk size is 5M. If a file is bigger than 5M, the chunk size
		/// is increased by 1K until the chunk count is not more than 10000.
		/// If a file is not bigger than 5M, use the file size as chunk size, and one chunk per file.
		/// </summary>
		/// <param name="fileSize"></param>
		/// <returns></returns>
		public static long GetChunkSizeForTransfer(long fileSize)
		{
			int maxCount = 10000;
			int chunkSize = 5 * 1024 * 1024;// 5Mbyte;

			// Files up to 5 MiB go in a single chunk of their own size, so an empty file yields 0.
			if (fileSize <= chunkSize)
			{
				return fileSize;
			}
			else
			{
				// Ceiling division: 5,242,881 bytes gives a count of 2.
				long count = (fileSize + chunkSize - 1) / chunkSize;
				// Example: 60,000,000,000 bytes starts at 11,445 chunks. After 740 steps the size
				// is 6,000,640 and the count is 9,999.
				while (count > maxCount)
				{
					chunkSize += 1024;// increase 1024byte, A little performance is fine
					count = (fileSize + chunkSize - 1) / chunkSize;
				}
				return chunkSize;
			}
		}

		/// <summary>
		/// Builds the shared key pair on first use; later calls return at once.
		/// </summary>
		private static async Task EnsureKeysAsync(IIdentityToken token, ProxySettings proxySettings)
		{
			// A fetch or decode that throws leaves the field null, so the next call tries again.
			if (serviceUserKeyPair == null)
			{
				EncryptionKey publicKey = await GetServiceUserPublicKeyAsync(token, proxySettings);
				EncryptionKey privateKey = await GetServiceUserPrivateKeyAsync(token, proxySettings);
				privateKey.KeyPassphrase = "1";
				IMFXCrypto crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
				// published only once it holds its private key
				ELSANIAKeyPair pair = crypto.DecodeRSAPublicKey(publicKey.KeyString);
				pair.PrivateKey = crypto.DecodeRSAPrivateKey(privateKey.KeyString, privateKey.KeyPassphrase).PrivateKey;
				serviceUserKeyPair = pair;
			}
		}

		/// <summary>
		/// Fetched once and cached for all callers. A fetch that throws leaves the cache empty, so
		/// the next call retries.
		/// </summary>
		public static async Task<EncryptionKey> GetServiceUserPublicKeyAsync(IIdentityToken token, ProxySettings proxySettings)
		{
			if (serviceUserPublicKey == null)
			{
				KeyData publicKeyInfo = new KeyData();
				publicKeyInfo.KeyType = KeyType.System;
				publicKeyInfo.Username = "ServiceUser";
				serviceUserPublicKey = await KeyStoreFactory.GetInstance().GetKeyStore(KeyStoreType.TRUCore, proxySettings).GetPublicKeyAsync(token, publicKeyInfo);
				// Need to keep password for the IMFXCrypto implementation
				serviceUserPublicKey.KeyPassphrase = "1";
			}

			return serviceUserPublicKey;
		}

		/// <summary>
		/// Same caching rule as the public key.
		/// </summary>
		public static async Task<EncryptionKey> GetServiceUserPrivateKeyAsync(IIdentityToken token, ProxySettings proxySettings)
		{
			if (serviceUserPrivateKey == null)
			{
				KeyData privateKeyInfo = new KeyData();
				privateKeyInfo.KeyType = KeyType.System;
				privateKeyInfo.Username = "ServiceUser";
				serviceUserPrivateKey = await KeyStoreFactory.GetInstance().GetKeyStore(KeyStoreType.TRUCore, proxySettings).GetPrivateKeyAsync(token, privateKeyInfo);
				// Need to keep password for the IMFXCrypto implementation
				serviceUserPrivateKey.KeyPassphrase = "1";
			}
			return serviceUserPrivateKey;
		}

		public static async Task<ELSANIAKeyPair> GetServiceUserKeyPairAsync(IIdentityToken token, ProxySettings proxySettings)
		{
			await EnsureKeysAsync(token, proxySettings);
			return serviceUserKeyPair;
		}

		static void Log4netOutput(LOG_LEVEL level, string log)
		{
			ILog logger = LogProvider.GetLogger();
			switch (level)
			{
				case LOG_LEVEL.LOG_ERROR:
					logger.Error(log);
					break;
				case LOG_LEVEL.LOG_INFO:
					logger.Info(log);
					break;
				case LOG_LEVEL.LOG_DEBUG:
					logger.Debug(log);
					break;
				// Unknown levels fall back to Debug rather than being dropped.
				default:
					logger.Debug(log);
					break;
			}
		}
	}

}
