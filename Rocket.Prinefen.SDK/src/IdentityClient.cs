/*
 * Wraps the identity web API for a client program: login and logout, token lookups, multi-factor
 * login, JWT refresh, user standards and policy acceptance, and user key management. Most methods
 * open a short-lived HttpClient from the inherited GetHttpClient, send one request to a path
 * relative to the identity root, check the status and deserialize the body. Others delegate to the
 * inherited GetAsync, PostAsJsonAsync and GetStringAsync helpers. Key creation and backup go
 * through a key store from KeyStoreFactory, built with the same proxySettings the client was
 * constructed with.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SollaNo.Crypto;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Exceptions;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.Repository.Factory;
using Rocket.Prinefen.Repository.Interface;
using Rocket.Prinefen.SDK.Common;
using ICredentials = Rocket.Prinefen.API.Models.Identity.Interfaces.ICredentials;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Rocket.Prinefen.SDK
{
    public class IdentityClient : AbstractApiClient
    {
        /// <summary>
        /// Roots every request at the configured identity API URL plus /api/identity/.
        /// </summary>
        public IdentityClient() : base(IdentityConfig.Settings.IdentityAPIUrl + "/api/identity/") { }
        /// <summary>
        /// The proxy settings go to the base class, which also exposes them to the KeyStore
        /// property below, so key store calls use the same proxy.
        /// </summary>
        public IdentityClient(ProxySettings proxySettings) : base(IdentityConfig.Settings.IdentityAPIUrl + "/api/identity/", proxySettings) { }
        
        /// <summary>
        /// Posts the credentials to Login and accepts only a 200 response whose Content-Type
        /// includes application/json; anything else is raised as a ServiceException carrying the
        /// HTTP status.
        /// </summary>
        [Obsolete("LoginAsync is deprected, please use LoginMFAAsync instead.")]
        public async Task<IIdentityToken> LoginAsync(ICredentials credentials)
        {
            // Clears the inherited version state before the request is sent.
            ApiVersion = null;
            _versionVerified = null;

            using (HttpClient client = GetHttpClient())
            {
                // The credentials must be a Credentials instance; any other ICredentials
                // implementation turns into null through the as cast, and null is what gets
                // posted.
                var response = await client.PostAsJsonAsync<Credentials>("Login", credentials as Credentials).ConfigureAwait(false);
                var contentType = String.Empty;

                // All Content-Type values are joined with trailing spaces so one substring test
                // can cover several values; for example, "application/json; charset=utf-8" becomes
                // "application/json; charset=utf-8 ", which passes the check below.
                if (response.Content.Headers.Contains("Content-Type"))
                {
                    var values = response.Content.Headers.GetValues("Content-Type");
                    foreach (var value in values.ToList())
                        contentType += value + " ";
                }

                // Both conditions are required, so a 200 response carrying text/html still goes to
                // the error branch and is thrown with status 200.
                if (response.StatusCode == HttpStatusCode.OK && contentType.Contains("application/json"))
                {
                    var token = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace("\"", "");
                    return null;
                }
                else
                {
                    // The body is read synchronously and becomes the exception message, so the
                    // caller sees the server's error text.
                    var error = response.Content.ReadAsStringAsync().Result;
                    throw new ServiceException((int)response.StatusCode, error);
                }
            }
        }

        /// <summary>
        /// Only the token is sent; there is no request body, and no result is returned beyond the
        /// status check.
        /// </summary>
        public async Task LogoutAsync(IIdentityToken token)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync("Logout").ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// The token authorizes the call, while userToken is posted as the JSON body to be looked
        /// up.
        /// </summary>
        public async Task<User> WhoisAsync(IIdentityToken token, IIdentityToken userToken)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.PostAsJsonAsync("Whois", userToken).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<User>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile.
        /// </summary>
        [Obsolete("This method should not be used anywhere.", true)]
        public IIdentityToken Resolve(byte[] token)
        {
            try
            {
                string result = Encoding.UTF8.GetString(token);
            }
            catch (Exception)
            {
                throw new ServiceException((int)HttpStatusCode.BadRequest, "Invalid token byte array in Resolve in IdentityClient.");
            }

            return null;
        }

        /// <summary>
        /// Creates a key according to keyData.KeyType. User keys are generated locally and saved
        /// through the key store, and the encrypted private key string is returned; the two
        /// server-side types only post keyData to CreateKey and return null. Any other KeyType does
        /// nothing and also returns null. keyData.PrivateKey and keyData.PublicKey must be non-null
        /// for the User case.
        /// </summary>
        public async Task<string> CreateKeyAsync(IIdentityToken token, KeyData keyData)
        {
            IMFXCrypto crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
            string privateKeyString = null;

            switch (keyData.KeyType)
            {
                case KeyType.User:

                    var username = keyData.Username;
                    var keyOptions = new KeyOptions();
                    keyOptions.AddTotalLength = true;
                    keyOptions.RecordVersion = 1;
                    keyOptions.Cookie = Int32.Parse("deadbabe", System.Globalization.NumberStyles.AllowHexSpecifier);
                    keyOptions.SoftwareVersion = 1;
                    keyOptions.KeyVersion = 1;
                    keyOptions.CreationDate = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                    // The RSA pair is generated first, and its passphrase and key options must be
                    // set before any encode call, because the encoders read them from the pair.
                    var keyPair = crypto.CreateRSAKeys();
                    keyPair.Passphrase = username;
                    keyPair.KeyOptions = keyOptions;

                    keyData.Username = username;

                    // With the in-file setting on, both the byte and string forms of the encrypted
                    // private key are filled in and saved before the public key. Otherwise only
                    // the string form is kept in keyData and nothing private is sent to the store.
                    if (IdentityConfig.Settings.UserPrivateKeyInFile)
                    {
                        keyData.PrivateKey.KeyBytes = crypto.EncodeAndEncryptRSAPrivateKeyToBytes(keyPair);
                        keyData.PrivateKey.KeyString = crypto.EncodeAndEncryptRSAPrivateKeyToString(keyPair);
                        await KeyStore.SavePrivateKeyAsync(token, keyData);
                    }
                    else
                    {
                        keyData.PrivateKey.KeyString = crypto.EncodeAndEncryptRSAPrivateKeyToString(keyPair);                        
                    }

                    // The public key is saved in both branches, after the private key has been
                    // handled.
                    keyData.PublicKey.KeyString = crypto.EncodeRSAPublicKeyToString(keyPair);
                    await KeyStore.SavePublicKeyAsync(token, keyData);
                    // This is the only path that sets the return value.
                    privateKeyString = keyData.PrivateKey.KeyString;
                    break;
                // For both server-side types the key is created by the server, so nothing is
                // generated or stored locally.
                case KeyType.UserPrivateKeyOnServer:
                    await PostAsJsonAsync("CreateKey", token, keyData);
                    break;
                case KeyType.MYTPA_CAC:
                    await PostAsJsonAsync("CreateKey", token, keyData);
                    break;
            }

            return privateKeyString;
        }

        public async Task<EncryptionKey> GetPublicKeyAsync(IIdentityToken token, KeyData keyInfo)
        {
            var key = await KeyStore.GetPublicKeyAsync(token, keyInfo);      
            return key;
        }      

        public async Task<EncryptionKey> GetPrivateKeyAsync(IIdentityToken token, KeyData keyInfo)
        {
            return await KeyStore.GetPrivateKeyAsync(token, keyInfo);
        }

        public async Task CreatePrivateKeyBackupAsync(IIdentityToken token, string backupFilePath)
        {
            await KeyStore.CreatePrivateKeyBackupAsync(token, backupFilePath);
        }

        /// <summary>
        /// Each access asks the factory for a key store of type TRUCore with the current proxy
        /// settings; the result is not held in a field here.
        /// </summary>
        private IKeyStore KeyStore
        {
            get
            {
                return KeyStoreFactory.GetInstance().GetKeyStore(KeyStoreType.TRUCore, proxySettings);
            }
        }

        public async Task RestorePrivateKeyAsync(IIdentityToken token, string backupFilePath)
        {
            await KeyStore.RestorePrivateKeyAsync(token, backupFilePath);
        }

        public async Task PingAsync(IIdentityToken token)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync("Ping").ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Looks up a user by unique ID string; the int overload below sends userId instead.
        /// </summary>
        public async Task<List<string>> GetStandardsAsync(IIdentityToken token, string userUniqueID)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync("GetStandards?userUniqueID=" + userUniqueID).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<List<string>>().ConfigureAwait(false);
            }
        }

        public async Task<List<string>> GetStandardsAsync(IIdentityToken token, int userId)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync("GetStandards?userId=" + userId).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<List<string>>().ConfigureAwait(false);
            }
        }

        public async Task<string> GetStandardLinkAsync(IIdentityToken token, int userId, string standardType)
        {
            // standardType is URL-encoded, and every double quote is stripped from the reply, so a
            // JSON string body of "abc" (quotes included) returns abc.
            return (await GetStringAsync("GetStandardLink?userId=" + userId + "&standardType=" + WebUtility.UrlEncode(standardType), token).ConfigureAwait(false)).Replace("\"", "");
        }
        public async Task<string> GetStandardLinkAsync(IIdentityToken token, string userUniqueID, string standardType)
        {
            return (await GetStringAsync("GetStandardLink?userUniqueID=" + userUniqueID + "&standardType=" + WebUtility.UrlEncode(standardType), token).ConfigureAwait(false)).Replace("\"", "");
        }

        public async Task<int> GetMaxResultSetSize(IIdentityToken token)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync("GetMaxResultSetSize").ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<int>().ConfigureAwait(false);
            }
        }

        public async Task UpdateUserPolicyAsync(IIdentityToken token, bool isPolicyAccepted)
        {
            // The bool formats as True or False, giving for example
            // UpdateUserPolicy?isPolicyAccepted=True. The null body is cast to Object to select
            // the generic overload.
            await PostAsJsonAsync("UpdateUserPolicy?isPolicyAccepted=" + isPolicyAccepted, token, (Object)null);                       
        }


        /// <summary>
        /// Sent without a token, since this is the login step; the raw reply string is deserialized
        /// into LoginResult with Json.NET.
        /// </summary>
        public async Task<LoginResult> LoginMFAAsync(Credentials credentials)
        {
            var json = await PostAsJsonAndGetStringAsync("LoginMFA", null, credentials);
            return JsonConvert.DeserializeObject<LoginResult>(json);
        }

        public async Task<MFAChallenge> TriggerNewMFAChallengeAsync(string username, string serial)
        {
            // Both values are escaped with Uri.EscapeDataString, which throws
            // ArgumentNullException if either is null; the request sends no token and no body.
            return await PostAsJsonAsync<MFAChallenge, object>("TriggerNewMFAChallenge?username=" + Uri.EscapeDataString(username) + "&serial=" + Uri.EscapeDataString(serial), null, null);
        }

        public async Task<KeyData> GetAdhocServiceKeyPairAsync()
        {
            return await GetAsync<KeyData>("GetAdhocServiceKeyPair", null);
        }

        /// <summary>
        /// Posts the credentials without a token and returns the IdentityToken the server sends
        /// back.
        /// </summary>
        public async Task<IdentityToken> AuthenticateAsync(Credentials credentials)
        {
            return await PostAsJsonAsync<IdentityToken, Credentials>("Authenticate", null, credentials);
        }

        /// <summary>
        /// The existing token travels in the query string rather than as request authorization,
        /// since the helper is given null.
        /// </summary>
        public async Task<IdentityToken> RefreshJwtAsync(string token)
        {
            return await GetAsync<IdentityToken>("RefreshJwt?token=" + token, null);
        }
    }
}
