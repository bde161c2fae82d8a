/*
 * Keeps a user's encrypted private key in a file under the local user profile and fetches or saves
 * other keys and user data through the identity web API. Every server call goes through the
 * inherited PostAsJsonAsync, relative to the identity base URL built in the constructors. A saved
 * user key file holds the upper-cased username bytes followed by the key bytes. GetPrivateKeyAsync
 * reads that file back as it is, and the backup and restore methods connect these parts. Restore
 * first asks the server who the user is, validates the rebuilt key against the user's public key,
 * and only then writes the file.
 */
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Exceptions;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Repository.Interface;
using Rocket.Prinefen.SDK.Common;
using Rocket.Prinefen.Configuration;
using SollaNo.Crypto;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Rocket.Prinefen.RemoteRepository
{
    public class TRUCoreKeyStore : AbstractApiClient, IKeyStore
    {
        /// <summary>
        /// Holds the same base URL that each constructor passes to the base client.
        /// </summary>
        private readonly string identityUrl ;

        public TRUCoreKeyStore()
            : base(IdentityConfig.Settings.IdentityAPIUrl + "api/identity/")
        {
            identityUrl = IdentityConfig.Settings.IdentityAPIUrl + "api/identity/";
        }

        /// <summary>
        /// Same as the default constructor, but also hands the proxy settings to the base client.
        /// </summary>
        public TRUCoreKeyStore(ProxySettings proxySettings)
            : base(IdentityConfig.Settings.IdentityAPIUrl + "api/identity/", proxySettings)
        {
            identityUrl = IdentityConfig.Settings.IdentityAPIUrl + "api/identity/";
        }

        /// <summary>
        /// Only User keys are handled, and they are written to disk and never sent to the server.
        /// </summary>
        public async Task SavePrivateKeyAsync(IIdentityToken token, KeyData keyInfo)
        {
            switch (keyInfo.KeyType)
            {
                case KeyType.User:
                    var username = keyInfo.Username;
                    var keysDir = GetPrivateKeysDir();

                    if (!Directory.Exists(keysDir))
                        Directory.CreateDirectory(keysDir);

                    // FileMode.Create replaces any earlier key file for this username.
                    using (var stream = new FileStream(GetPrivateKeyFilePath(token, username),
                        FileMode.Create, FileAccess.Write))
                    {
                        var preFinalPrivateKey = keyInfo.PrivateKey.KeyBytes;
                        // For username "ann" and a 100-byte key, the result is 103 bytes: "ANN" in
                        // bytes 0 to 2, then the key in bytes 3 to 102.
                        var keyIDArray = System.Text.Encoding.UTF8.GetBytes(username.ToUpper());
                        var finalPrivateKey = new byte[preFinalPrivateKey.Length + keyIDArray.Length];
                        System.Array.Copy(keyIDArray, 0, finalPrivateKey, 0, keyIDArray.Length);
                        System.Array.Copy(preFinalPrivateKey, 0, finalPrivateKey, keyIDArray.Length,
                            preFinalPrivateKey.Length);

                        await stream.WriteAsync(finalPrivateKey, 0, finalPrivateKey.Length);
                    }

                    break;
                case KeyType.Master:
                    // Master and System are refused with BadRequest, and Community falls to the
                    // default branch.
                    throw new ServiceException(HttpStatusCode.BadRequest, "Not Supported.");
                case KeyType.System:
                    throw new ServiceException(HttpStatusCode.BadRequest, "Not Supported.");
                default:
                    throw new ServiceException(HttpStatusCode.BadRequest, "Invalid KeyType");
            }
        }

        /// <summary>
        /// Writes the same file layout as the User branch of SavePrivateKeyAsync, taking the
        /// username from the supplied user instead of from keyInfo.
        /// </summary>
        private async Task SavePrivateKeyLocallyAsync(IIdentityToken token, User user, KeyData keyInfo)
        {
            var keysDir = GetPrivateKeysDir();

            if (!Directory.Exists(keysDir))
                Directory.CreateDirectory(keysDir);

            using (var stream = new FileStream(GetPrivateKeyFilePath(token, user.Username),
                FileMode.Create, FileAccess.Write))
            {
                var finalPrivateKey = GetFinalKeyBytes(keyInfo.PrivateKey.KeyBytes, user.Username);
                await stream.WriteAsync(finalPrivateKey, 0, finalPrivateKey.Length);
            }
        }
        /// <summary>
        /// Builds the upper-cased UTF-8 username prefix followed by the key bytes, the same layout
        /// that SavePrivateKeyAsync builds inline.
        /// </summary>
        private byte[] GetFinalKeyBytes(byte[] keyBytes, string username)
        {
            var keyIDArray = System.Text.Encoding.UTF8.GetBytes(username.ToUpper());
            var finalPrivateKey = new byte[keyBytes.Length + keyIDArray.Length];
            System.Array.Copy(keyIDArray, 0, finalPrivateKey, 0, keyIDArray.Length);
            System.Array.Copy(keyBytes, 0, finalPrivateKey, keyIDArray.Length, keyBytes.Length);

            return finalPrivateKey;
        }
        public string hexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; ++i)
            {

                // The high nibble is written first as an uppercase hex digit, so byte 0x3C gives
                // "3C" and the output is always twice the input length.
                int x1 = bytes[i] >> 4 & 0xf;
                sb.Append((char)(x1 >= 10 ? x1 + 'A' - 10 : x1 + '0'));
                int x2 = bytes[i] & 0xf;
                sb.Append((char)(x2 >= 10 ? x2 + 'A' - 10 : x2 + '0'));
            }

            return sb.ToString();

        }

        /// <summary>
        /// Only User public keys are posted to the server, and every other type throws BadRequest.
        /// </summary>
        public async Task SavePublicKeyAsync(IIdentityToken token, KeyData keyInfo)
        {
            switch (keyInfo.KeyType)
            {
                case KeyType.User:
                    await base.PostAsJsonAsync<KeyData>("SaveUserPublicKey", token, keyInfo);
                    break;
                case KeyType.Master:
                    throw new ServiceException(HttpStatusCode.BadRequest, "Not Supported.");
                case KeyType.System:
                    throw new ServiceException(HttpStatusCode.BadRequest, "Not Supported.");
                default:
                    throw new ServiceException(HttpStatusCode.BadRequest, "Invalid KeyType");
            }
        }

        private async Task<User> GetUserAsync(IIdentityToken token)
        {
            // The token is sent both as the credential and as the JSON body.
            return await base.PostAsJsonAsync<User, IIdentityToken>("Whois", token, token);
        }

        private string GetPrivateKeysDir()
        {
            // The folder is joined with "/" under the profile path and is created on demand by the
            // save methods.
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/NGPKeys";
        }

        private string GetPrivateKeyFilePath(IIdentityToken token, string username)
        {
            // The path depends only on the username as given, so "ann" maps to
            // NGPKeys/NgpPrivateann.key while the bytes inside carry "ANN".
            return Path.Combine(GetPrivateKeysDir(), string.Format("NgpPrivate{0}.key", username));
        }

        /// <summary>
        /// User keys come from the local file, while Master, System and Community keys come from
        /// the server.
        /// </summary>
        public async Task<EncryptionKey> GetPrivateKeyAsync(IIdentityToken token, KeyData keyInfo)
        {
            EncryptionKey key=new EncryptionKey();
            switch (keyInfo.KeyType)
            {
                case KeyType.User:
                    var filePath = GetPrivateKeyFilePath(token, keyInfo.Username);
                    if (File.Exists(filePath))
                        key.KeyBytes = File.ReadAllBytes(filePath);
                    // The passphrase is set to the username even when no file exists, and the
                    // final check below ignores it.
                    key.KeyPassphrase = keyInfo.Username;
                    break;
               case KeyType.Master:
                case KeyType.System:
                case KeyType.Community:
                    key = await base.PostAsJsonAsync<EncryptionKey, KeyData>("GetPrivateKey", token, keyInfo);
                    // Removes double quotes from the string returned by the server.
                    key.KeyString = key.KeyString?.Replace("\"", "");
                    break;
                default:
                    throw new ServiceException(HttpStatusCode.BadRequest, "Invalid KeyType");
            }

            // Returns null when neither a key string nor key bytes ended up set, for example when
            // a User key file is absent.
            return key.KeyString == null && key.KeyBytes == null ? null : key;
        }

        public async Task<EncryptionKey> GetPublicKeyAsync(IIdentityToken token, KeyData keyInfo)
        {
            // Sent for any key type, and an empty or null key string gives null.
            var key = await base.PostAsJsonAsync<EncryptionKey, KeyData>("GetPublicKey", token, keyInfo);
            if (string.IsNullOrEmpty(key.KeyString))
                return null;

            key.KeyString = key.KeyString.Replace("\"", "");
            return key;
        }

        public async Task CreatePrivateKeyBackupAsync(IIdentityToken token, string backupFilePath)
        {
            // The username comes from the server, so the backup covers the key file of the user
            // that the token identifies.
            var user = await GetUserAsync(token);
            var keyInfo = new KeyData { KeyType = KeyType.User, Username = user.Username };
            var key = await GetPrivateKeyAsync(token, keyInfo);
            if (key == null)
                throw new InvalidOperationException("Private key does not exist for the user.");

            var crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
            // Passes the stored file bytes, including the username prefix, with the username as
            // the passphrase.
            var privateKey = crypto.DecryptAndDecodeRSAPrivateKeyFromBytes(key.KeyBytes, user.Username);
            var backupKey = crypto.ConvertKeyForBackup(privateKey);

            // The path is checked only after the key is loaded and converted, so a missing key is
            // reported before a bad path.
            if (string.IsNullOrEmpty(backupFilePath))
                throw new ArgumentNullException("backupFilePath is null or empty.");
            FileInfo backupFile;
            try
            {
                backupFile = new FileInfo(backupFilePath);
                if (!backupFile.Directory.Exists)
                    backupFile.Directory.Create();
            }
            catch (Exception e)
            {
                // Errors while creating the target folder are wrapped as ArgumentException.
                throw new ArgumentException("Invalid backupFilePath", e);
            }

            // Overwrites any existing file at the backup path.
            File.WriteAllBytes(backupFilePath, backupKey);
        }

        public async Task RestorePrivateKeyAsync(IIdentityToken token, string backupFilePath)
        {
            byte[] backupKey;
            try
            {
                backupKey = File.ReadAllBytes(backupFilePath);
            }
            catch (Exception e)
            {
                // Any read failure is rethrown as ArgumentException with the original as the inner
                // exception.
                throw new ArgumentException("Invalid backup file.", e);
            }

            var user = await GetUserAsync(token);
            var crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
            var privateKey = crypto.GetPrivateKeyFromBackup(user.Username, backupKey);
            // Uses the username as passphrase, as GetPrivateKeyAsync does for local keys.
            privateKey.Passphrase = user.Username;

            KeyData keyData = new KeyData
            {
                KeyType = KeyType.User,
            };
            keyData.PrivateKey.KeyBytes = crypto.EncodeAndEncryptRSAPrivateKeyToBytes(privateKey);


            // The prefix is added before validation so the check sees the same bytes that the file
            // will hold.
            var finalPrivateKey = GetFinalKeyBytes(keyData.PrivateKey.KeyBytes, user.Username);
            // Writes the key to disk only if it matches the public key the server returned for the
            // user.
            if (crypto.ValidateELSANIAKeyPair(finalPrivateKey, user.PublicKey, user.Username))
                await SavePrivateKeyLocallyAsync(token, user, keyData);
            else
                throw new ArgumentException("Invalid Key Pair.");
        }
        public async Task SaveUserKeysPair(IIdentityToken token, KeyData keyInfo)
        {
            // Posts the whole KeyData without checking its key type.
            await base.PostAsJsonAsync<KeyData>("SaveUserKeysPair", token, keyInfo);
        }
    }
}
