/*
 * Wraps the service SDK clients in static helpers for identity, profile, company, community,
 * contact and package calls, and runs the multi-step upload and download of package files. Each
 * SDK call builds a fresh client through a create method that reads the saved proxy choice from
 * UserSettings, so a change to the manual proxy takes effect on the next request. The
 * automatic-script proxy is resolved once through the PAC file and then cached in a static field.
 * Uploads pick keys through GetKeysForUploadAsync, prepare each file in a local temp folder,
 * upload it and then tell the share service to send or activate the package. Downloads mirror
 * this: GetRecipientKeyInfoForDownloadAsync picks the key, each file is fetched to a temp folder
 * and decrypted or decompressed into the target folder, and the share service is told of the
 * download; the static Session holds the web-client session that the download path and the session
 * helpers read and post back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.Configuration;
using Rocket.PRINEFEN.ELSANIA;
using Rocket.Prinefen.ELSANIA.Types.Models;
using Rocket.Prinefen.SDK;
using Rocket.Prinefen.SDK.Common;
using LannoTia.Data;
using LannoTia.Log;
using LannoTia.Utils;
using Newtonsoft.Json;
using RocketExchangeProgressBarControl;
using TimeZone = Rocket.Prinefen.API.Models.Identity.TimeZone;
using System.Windows;

namespace LannoTia.PRINEFEN
{
    public static class WebRequestUtils
    {
        /// <summary>
        /// Shared logger for the class; proxy probe failures and failed session progress posts are
        /// recorded here without stopping the caller.
        /// </summary>
        private static readonly ILogger logger = new Logger(typeof(WebRequestUtils));

        /// <summary>
        /// Cache behind AutomaticScriptProxy. It stays null until a PAC candidate is either direct
        /// or answers a test request, and it is reset only through the property setter.
        /// </summary>
        private static Proxy _automaticScriptProxy;

        /// <summary>
        /// Web client session
        /// </summary>
        public static WebClientSession Session { get; set; }

        /// <summary>
        /// Gets the allowed time zones
        /// </summary>
        /// <param name="token">Authentication token</param>
        public static async Task<IList<TimeZone>> getTimeZones(IIdentityToken token)
        {
            // A new profile client is built on every call, so the current proxy settings apply;
            // the list is returned as the service sends it.
            return await createUserProfileClient().GetTimeZonesAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the allowed languages
        /// </summary>
        /// <param name="token">Authentication token</param>
        public static async Task<List<Language>> getProfileLanguages(IIdentityToken token)
        {
            return await createUserProfileClient().GetLanguagesAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the user companies
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="filter">Companies filter</param>
        public static async Task<List<Company>> getUserCompanies(IIdentityToken token, Filter<Company> filter = null)
        {
            // With no filter, the companies are read in pages of 10 until the service returns an
            // empty page. With a caller filter, exactly one request is made, and its paging is
            // left to the caller.
            CompanyAdminClient comAdminClient = createCompanyAdminClient();
            // Get all the companies from the user, if no filter is provided.
            if (filter == null)
            {
                List<Company> resultList = new List<Company>();
                filter = new Filter<Company>();
                // The page size here and the step added to startIndex below must stay equal, or
                // records are skipped or read twice.
                filter.MaxRecords = 10;
                filter.SearchFilter = new Company();
                int startIndex = 0;
                List<Company> searchResult = new List<Company>();
                // Worked case: 23 companies give requests at StartRecord 0, 10, 20 and 30,
                // returning 10, 10, 3 and 0 entries, so four calls and 23 results. The loop ends
                // only on an empty page, not on a short one.
                do
                {
                    filter.StartRecord = startIndex;
                    searchResult = await comAdminClient.GetCompaniesAsync(token, filter).ConfigureAwait(false);
                    resultList.AddRange(searchResult);
                    startIndex = startIndex + 10;
                } while (searchResult.Count != 0);
                return resultList;
            }

            return await comAdminClient.GetCompaniesAsync(token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the current user's subscriptions
        /// </summary>
        /// <param name="token">Authentication token</param>
        public static async Task<List<Feature>> getSubscriptions(IIdentityToken token)
        {
            return await createSubscriptionAdminClient().GetMySubscriptionsAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the api version
        /// </summary>
        public static async Task<APIVersion> getApiVersion()
        {
            return await createIdentityClient().GetAPIVersionAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Get additional emails added list
        /// </summary>
        /// <param name="token">Authentication token</param> 
        public static async Task<UserEmails> getAdditionalEmails(IIdentityToken token)
        {
            return await createUserProfileClient().GetAdditionalEmailsAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Change password method
        /// </summary>
        /// <param name="token">Authentication token</param> 
        /// <param name="password">Authentication password</param> 
        public static async Task changeUserPassword(IIdentityToken token, string password)
        {
            await createUserProfileClient().ChangeUserPasswordAsync(token, password).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves additional emails to Data base.
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="emails">Emails list</param>
        public static async Task saveAdditionalEmails(IIdentityToken token, List<string> emails)
        {
           await createUserProfileClient().SaveAdditionalEmailsAsync(token, emails).ConfigureAwait(false);
            
        }

        /// <summary>
        /// Gets the user info by id
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="userID">User id</param>
        public static async Task<User> getUserByID(IIdentityToken token, int userID)
        {
            // The admin API takes the user id as a string, so the int is converted with ToString
            // before the call.
            return await createUserAdminClient().GetUserAsync(token, userID.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the roles for current user
        /// </summary>
        /// <param name="userProfile">UserProfile</param>
        public static async Task<List<Role>> getUserRoles(UserProfile userProfile)
        {
            // Uses the token held by PRINEFENManager instead of taking one as a parameter, so the
            // manager must already hold a token. userProfile must be non-null, since its
            // UserUniqueID is read directly.
            return await createUserAdminClient().GetUserRolesAsync(PRINEFENManager.Instance.GetToken(), userProfile.UserUniqueID).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the user profile
        /// </summary>
        /// <param name="token">Authentication token</param>
        public static async Task<UserProfile> getUserProfile(IIdentityToken token)
        {
            return await createUserProfileClient().GetMyProfileAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the user communities.
        /// </summary>
        public static async Task<List<Community>> getUserCommunities()
        {
            // Like getUserRoles, this reads the token from PRINEFENManager at call time.
            return await createCommunityAdminClient().GetMyTRUexchangeCommunitiesAsync(PRINEFENManager.Instance.GetToken()).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the community by ID
        /// </summary>
        /// <param name="communityID">Community ID</param>
        public static async Task<Community> GetCommunityByIDAsync(int communityID)
        {
            // The community is looked up by numeric id with the manager's current token.
            return await createCommunityAdminClient().GetCommunityByIDAsync(PRINEFENManager.Instance.GetToken(), communityID).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the user keys
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="userName">Username</param>
        public static async Task createUserKeys(IIdentityToken token, string userName)
        {
            // Asks the identity service to create a user key pair for the given username; nothing
            // is returned or cached here.
            await createIdentityClient().CreateKeyAsync(token, new KeyData { KeyType = KeyType.User, Username = userName }).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates private key backup for the user.
        /// </summary>
        /// <param name="token">Authentication token.</param>
        /// <param name="backupLocalFilePath">File path for backup key.</param>
        public static async Task backupUserPrivateKey(IIdentityToken token, string backupLocalFilePath, UserProfile userProfile)
        {
            // With a null profile the method does nothing and completes normally; otherwise it
            // reads the private key from the manager before the identity client writes the backup
            // file to backupLocalFilePath.
            if (userProfile != null)
            {
                IdentityClient idClient = createIdentityClient();
                EncryptionKey privateKey = await PRINEFENManager.Instance.getPrivateKey().ConfigureAwait(false);
                KeyData keyData = new KeyData
                {
                    KeyType = KeyType.User,
                    UserUniqueID = userProfile.UserUniqueID,
                    PrivateKey = privateKey
                };

                keyData.PublicKey = new EncryptionKey()
                {
                    KeyString = userProfile.PublicKey,
                    KeyPassphrase = userProfile.Username
                };

                keyData.Username = userProfile.Username;

                await idClient.CreatePrivateKeyBackupAsync(token, backupLocalFilePath).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Validate Input provided by user for Key Pair
        /// </summary>
        /// <param name="token">Authentication token.</param>       
        /// <param name="keyData">Key Data</param>
        public static async Task<bool> isKeyPairValid(IIdentityToken token, KeyData keyData)
        {
            // The transfer client is built without a default protocol for this check, and its
            // answer is passed through unchanged.
            return await createElsaniaClient().IsKeyPairValidAsync(token, keyData).ConfigureAwait(false);
        }

        /// <summary>
        /// Restore private key for the user.
        /// </summary>
        /// <param name="token">Authentication token.</param>
        /// <param name="backupLocalFilePath">File path for backup key.</param>
        public static async Task restoreUserPrivateKey(IIdentityToken token, string backupLocalFilePath)
        {
            // Restores the private key from the backup file at backupLocalFilePath through a fresh
            // identity client.
            IdentityClient idClient = createIdentityClient();
            KeyData keyData = new KeyData();
            keyData.KeyType = KeyType.User;
            await idClient.RestorePrivateKeyAsync(token, backupLocalFilePath).ConfigureAwait(false);
        }

        /// <summary>
        /// Accept Prinefen Policy.
        /// </summary>
        /// <param name="token">Authentication token.</param>
        /// <param name="isAccepted">User policy.</param>
        public static async Task updateUserPolicy(IIdentityToken token, bool isAccepted )
        {
            // The accept or decline flag is sent to the identity service exactly as given.
            await createIdentityClient().UpdateUserPolicyAsync(token, isAccepted).ConfigureAwait(false);
        }

        /// <summary>
        /// Log Out from the server.
        /// </summary>
        /// <param name="token">token.</param>
        public static async Task<bool> logOut(IIdentityToken token)
        {
            // Returns true whenever the logout call finishes; a failing call throws instead of
            // returning false.
            await createIdentityClient().LogoutAsync(token).ConfigureAwait(false);
            return true;
        }



        /// <summary>
        /// Get HTTP proxy settings
        /// </summary>
        /// <returns></returns>
        private static ProxySettings GetHttpProxySettings()
        {
            // The manual proxy wins when both options are set. The automatic-script branch is used
            // only when the PAC lookup produced a non-direct proxy, and null is returned
            // otherwise, including when the script resolves to a direct connection.
            if (UserSettings.Default.IsProxy)
            {
                return new ProxySettings
                {
                    Address = UserSettings.Default.HttpProxyAddress,
                    Port = UserSettings.Default.HttpProxyPort,
                    UserName = UserSettings.Default.HttpProxyUserName,
                    Password = EncryptionUtils.decrypt(UserSettings.Default.HttpProxyPassword),
                    Protocol = Protocols.HTTPS,
                };
            }
            else if (UserSettings.Default.IsProxyAutomaticScript && AutomaticScriptProxy != null && AutomaticScriptProxy.ProxyType != LannoTia.Utils.ProxyType.Direct)
            {
                return new ProxySettings
                {
                    Address = AutomaticScriptProxy.proxyURL,
                    Port = AutomaticScriptProxy.proxyPort,
                    UserName = UserSettings.Default.ProxyAutomaticScriptUsername,
                    Password = EncryptionUtils.decrypt(UserSettings.Default.ProxyAutomaticScriptPassword),
                    Protocol = Protocols.HTTPS,
                };
            }

            // Null means no HTTP proxy. The create methods still pass this null to the client
            // constructor whenever either proxy flag is on.
            return null;
        }

        /// <summary>
        /// Automatic Script Proxy
        /// </summary>
        public static Proxy AutomaticScriptProxy
        {
            get
            {
                // Resolution runs only while the script option is on and nothing is cached. Once a
                // proxy is stored, it is returned even if the option is later turned off, until
                // the setter replaces it.
                if (UserSettings.Default.IsProxyAutomaticScript && _automaticScriptProxy == null)
                {
                    var ieProxySettings = ProxyUtils.GetIEProxySettings();
                    // The PAC file named in the system proxy settings is evaluated for the
                    // configured web URL, which gives the candidates in the order the script lists
                    // them.
                    var proxiesCollection = ProxyUtils.GetProxyForUrlUsingPac(IdentityConfig.Settings.WebURL, ieProxySettings.lpszAutoConfigUrl);

                    foreach (var item in proxiesCollection)
                    {
                        // A direct candidate is accepted without testing and ends the search, so
                        // candidates after it are never probed.
                        if (item.ProxyType.Equals(LannoTia.Utils.ProxyType.Direct))
                        {
                            _automaticScriptProxy = item;
                            break;
                        }

                        WebResponse response = null;

                        try
                        {
                            // Each non-direct candidate is probed with a real request to the web
                            // URL through that proxy; the first that returns a response without
                            // throwing is cached.
                            var webRequest = WebRequest.Create(IdentityConfig.Settings.WebURL);
                            webRequest.Proxy = new WebProxy(
                                item.proxyURL,
                                item.proxyPort
                                );
                            // Credentials are attached when either the saved username or the saved
                            // password is non-empty; with both empty, the probe goes out
                            // unauthenticated.
                            var usingAuthentication = (!String.IsNullOrEmpty(UserSettings.Default.ProxyAutomaticScriptUsername) || !String.IsNullOrEmpty(UserSettings.Default.ProxyAutomaticScriptPassword));
                            if (usingAuthentication)
                            {
                                var proxyCredentials = new NetworkCredential(UserSettings.Default.ProxyAutomaticScriptUsername, EncryptionUtils.decrypt(UserSettings.Default.ProxyAutomaticScriptPassword));
                                webRequest.Proxy.Credentials = proxyCredentials;
                            }

                            // GetResponse throws for connection errors and also for HTTP error
                            // statuses. A proxy that answers with an error code therefore counts
                            // as failed, and the next candidate is tried.
                            response = webRequest.GetResponse();

                            _automaticScriptProxy = item;
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Probe failures are logged and swallowed. If every candidate fails,
                            // the cache stays null and the next read of the property runs the
                            // whole probe again.
                            logger.LogException(ex, false);
                        }
                        finally
                        {
                            if (response != null)
                            {
                                // The response is closed in finally, so a successful probe does
                                // not keep its connection open after the break.
                                response.Close();
                            }
                        }
                    }
                }
                return _automaticScriptProxy;
            }
            // Assigning the property replaces the cache. Assigning null makes the next read
            // resolve the PAC candidates again.
            set { _automaticScriptProxy = value; }
        }

        /// <summary>
        /// Creates the identity client
        /// </summary>
        public static IdentityClient createIdentityClient()
        {
            IdentityClient identityClient;
            // Either proxy flag sends the client to the proxy constructor, even when
            // GetHttpProxySettings returns null. With both flags off, the parameterless
            // constructor is used.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                identityClient = new IdentityClient(GetHttpProxySettings());
            }
            else
            {
                identityClient = new IdentityClient();
            }
            return identityClient;
        }

        /// <summary>
        /// Creates the trushare client
        /// </summary>
        public static TRUShareClient createTrushareClient()
        {
            TRUShareClient truShareClient;
            // Same proxy rule as createIdentityClient. A new share client is made per call, so
            // callers never share one instance.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                truShareClient = new TRUShareClient(GetHttpProxySettings());
            }
            else
            {
                truShareClient = new TRUShareClient();
            }
            return truShareClient;
        }

        /// <summary>
        /// Creates the UserProfile client
        /// </summary>
        public static UserProfileClient createUserProfileClient()
        {
            UserProfileClient userProfileClient;
            // Same proxy rule as createIdentityClient; the profile helpers above all go through
            // here.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                userProfileClient = new UserProfileClient(GetHttpProxySettings());
            }
            else
            {
                userProfileClient = new UserProfileClient();
            }
            return userProfileClient;
        }

        /// <summary>
        /// Creates the CommunityAdmin client
        /// </summary>
        public static CommunityAdminClient createCommunityAdminClient()
        {
            CommunityAdminClient communityAdminClient;
            // Same proxy rule as createIdentityClient, applied to the community admin client.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                communityAdminClient = new CommunityAdminClient(GetHttpProxySettings());
            }
            else
            {
                communityAdminClient = new CommunityAdminClient();
            }
            return communityAdminClient;
        }

        /// <summary>
        /// Creates the CompanyAdminClient client
        /// </summary>
        public static CompanyAdminClient createCompanyAdminClient()
        {
            CompanyAdminClient companyAdminClient;
            // Same proxy rule as createIdentityClient; getUserCompanies reuses the one instance
            // from here across all its pages.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                companyAdminClient = new CompanyAdminClient(GetHttpProxySettings());
            }
            else
            {
                companyAdminClient = new CompanyAdminClient();
            }
            return companyAdminClient;
        }

        /// <summary>
        /// Creates the UserAdmin client
        /// </summary>
        public static UserAdminClient createUserAdminClient()
        {
            UserAdminClient userAdminClient;
            // Same proxy rule as createIdentityClient, applied to the user admin client.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                userAdminClient = new UserAdminClient(GetHttpProxySettings());
            }
            else
            {
                userAdminClient = new UserAdminClient();
            }
            return userAdminClient;
        }

        /// <summary>
        /// Creates the client that represents the prinefen service.
        /// </summary>
        public static SubscriptionAdminClient createSubscriptionAdminClient()
        {
            SubscriptionAdminClient subscriptionAdminClient;
            // Same proxy rule as createIdentityClient, applied to the subscription client.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                subscriptionAdminClient = new SubscriptionAdminClient(GetHttpProxySettings());
            }
            else
            {
                subscriptionAdminClient = new SubscriptionAdminClient();
            }
            return subscriptionAdminClient;
        }

        /// <summary>
        /// Sends a package with the specified files
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="files">Files to send</param>
        /// <param name="package">Package to send</param>
        /// <param name="encryptedFiles">Encrypted files</param>
        /// <param name="progress">IProgress for update user interface.</param>
        /// <param name="tokenSource">Cancellation token source for cancelling upload.</param>
        /// <returns>Task that sends the package</returns>
        public static async Task<bool> sendPackage(
                IIdentityToken token,
                List<FileInfo> files,
                Package package,
                List<string> encryptedFiles,
                Progress<ProgressInfo> progress,
                CancellationTokenSource tokenSource)
        {
            string targetPath = string.Empty;
            // The saved default protocol is read once, and the transfer client uses it for every
            // file in the package.
            string defaultProtocol = UserSettings.Default.DefaultProtocol;
            TRUShareClient truShareClient;
            PRINEFENManager manager = PRINEFENManager.Instance;

            // Key validity for the package's encryption type decides the argument to
            // getUserProfile: an invalid pair passes true and a valid one passes false.
            bool isKeyPairValid = await manager.isKeyPairValid(package.CommunityEncryptionType).ConfigureAwait(false);

            var userProfile = await manager.getUserProfile(!isKeyPairValid).ConfigureAwait(false);
            // Item1 is the sender key data. Item2 maps a passphrase or username to a recipient
            // public key, and Item3 says whether encryption is needed. This call throws when the
            // recipient mix is not allowed for the encryption type, before any file is touched.
            var keysForUpload = await GetKeysForUploadAsync(userProfile, package);
            var senderPrivateKeyInfo = keysForUpload.Item1;
            var recipientPassphraseKeys = keysForUpload.Item2;
            var isEncryptionRequired = keysForUpload.Item3;



            ELSANIAClient elsaniaClient = createElsaniaClient(defaultProtocol);

            // Prepared files go to LocalApplicationData\Temp\NGPTransactions\<PackageID>, so each
            // package has its own folder and files are found there by name.
            targetPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\NGPTransactions\" + package.PackageID;

            // CreateDirectory does nothing when the folder already exists, so files left there
            // from an earlier attempt are kept.
            Directory.CreateDirectory(targetPath);

            foreach (FileInfo file in files)
            {
                // Files named in encryptedFiles are not prepared again; whatever already sits in
                // the temp folder under that name is uploaded.
                if (!encryptedFiles.Contains(file.Name))
                {
                    // Compression without encryption happens only when no recipient key was
                    // collected and encryption is not required. For example, a NoEncryption
                    // package with only registered recipients yields an empty map and false, so
                    // its files are compressed.
                    if (recipientPassphraseKeys.Count == 0 && !isEncryptionRequired)
                    {
                        await elsaniaClient.CompressFilesAsync(token, new List<FileInfo>() { file }, targetPath, progress, tokenSource.Token).ConfigureAwait(false);
                    }
                    else
                    {
                        // Each file is encrypted on its own call, with the sender key and every
                        // collected recipient key.
                        await elsaniaClient.EncryptFilesAsync(
                        token,
                        senderPrivateKeyInfo,
                        new List<FileInfo> { file },
                        recipientPassphraseKeys,
                        targetPath,
                        progress,
                        tokenSource.Token).ConfigureAwait(false);
                    }
                }

                // The prepared file keeps the source file's name inside targetPath, and the upload
                // reads it from there.
                FileInfo fi = new FileInfo(targetPath + @"\" + file.Name);
                if (package is BidPackage)
                {
                    // Bid uploads are keyed by payload FileGuid. The first payload whose FileName
                    // matches ignoring case is used, so two payloads with the same name always map
                    // to the first one.
                    Dictionary<string, FileInfo> uploadBid = new Dictionary<string, FileInfo>();
                    foreach (PackagePayload payload in package.Payloads)
                    {
                        if (payload.FileName.Equals(file.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            uploadBid.Add(payload.FileGuid, fi);
                            break;
                        }
                    }

                    if (uploadBid.Count == 0)
                    {
                        // A file with no matching payload stops the whole send with this
                        // exception. Files already uploaded stay uploaded, and the temp folder is
                        // not deleted.
                        throw new InvalidOperationException("File not found in package.");
                    }

                    await elsaniaClient.UploadAsync(
                        token,
                        uploadBid,
                        package.PackageID,
                        progress,
                        tokenSource.Token).ConfigureAwait(false);
                }
                else
                {
                    // Regular packages upload by file list and PackageID, without payload guids.
                    await elsaniaClient.UploadAsync(
                        token,
                        new List<FileInfo> { fi },
                        package.PackageID,
                        progress,
                        tokenSource.Token).ConfigureAwait(false);
                }
            }

            // The share service is told only once, after every file is uploaded: bid packages
            // activate their uploaded files, and other packages get a Send action.
            truShareClient = createTrushareClient();
            if (package is BidPackage)
            {
               await truShareClient.ActivateUploadedBidFilesAsync(token, (BidPackage)package);
            }
            else
            {
                PackageActionsDetail shareRequest = new PackageActionsDetail();
                // ClientApp joins the configured client name and the application info with one
                // space.
                shareRequest.ClientApp = IdentityConfig.Settings.ClientApp + " " + ApplicationUtils.getApplicationInfo();
                shareRequest.PackageID = package.PackageID;
                shareRequest.Action = ShareActions.Send;
                await truShareClient.ActionPackageAsync(token, shareRequest).ConfigureAwait(false);
            }

            // The package is marked completed only after the server action succeeds; a throw
            // anywhere above skips both this step and the folder cleanup.
            ProgressManager.Instance.setActionStatus(
                package.TransactionRefNumber,
                ProgressActions.Completed);

            // The recursive delete removes the prepared copies only; the source files in files are
            // not touched.
            Directory.Delete(targetPath, true);

            // Always true when it returns normally; failures surface as exceptions.
            return true;
        }

        /// <summary>
        /// Returns if the current user can add not registerd users to contact list
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <returns></returns>
        public static async Task<bool> canAddUnregistered(IIdentityToken token)
        {
            // The answer comes from the share service for the given token and is passed through
            // unchanged.
            return await createTrushareClient().CanAddUnRegisteredContactAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the current user contacts
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <returns></returns>
        public static async Task<List<Recipient>> getContacts(IIdentityToken token)
        {
            // Returns the full contact list of the token's user in one call, with no paging.
            return await createTrushareClient().GetAllMyContactsAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Pulls webclient session details
        /// </summary>
        /// <param name="wcSessionid">Webclient Session id</param>
        /// <returns></returns>
        public static async Task SetWebClientSessionAsync(string wcSessionid)
        {
            // A new HttpClient is used here without the proxy settings from UserSettings that the
            // SDK clients get.
            using (HttpClient httpClient = new HttpClient())
            {
                // wcSessionid is appended to the query string exactly as given.
                HttpResponseMessage responseMsg = await httpClient.GetAsync(IdentityConfig.Settings.WebURL + "/api/share/GetUpdatedOnWebClientSession?wcSessionid=" + wcSessionid).ConfigureAwait(false);
                responseMsg.CustomEnsureSuccessStatusCode();
                // Session is replaced only after both the status check and the JSON read complete,
                // so a failure leaves the previous session in place.
                Session = await responseMsg.Content.ReadAsAsync<WebClientSession>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Updates the current transaction session progress
        /// </summary>
        public static async Task UpdateWebClientSessionProgressAsync()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    var response = await httpClient.PostAsJsonAsync(IdentityConfig.Settings.WebURL + "/api/share/UpdateWebClientSessionProgress", Session).ConfigureAwait(false);
                    response.CustomEnsureSuccessStatusCode();
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so callers continue as if the update had
                    // been sent.
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Updates all the session transactions status
        /// </summary>
        /// <param name="status">Status to update</param>
        public static async Task UpdateAllTransactionSessionStatus(WCStatus status)
        {
            // With no session this does nothing. Otherwise every transaction gets the same status,
            // the session is posted once and then dropped.
            if (Session != null)
            {
                foreach (WCTran transaction in Session.Transactions)
                {
                    transaction.Status = status;
                }
                await UpdateWebClientSessionProgressAsync();
                // Once Session is cleared, later progress updates and the final loop of
                // downloadFiles need a new session from SetWebClientSessionAsync.
                Session = null;
            }
        }

        /// <summary>
        /// Adds contacts to the user's list
        /// </summary>
        /// <param name="token">Authentication token</param>
        ///<param name="users">Users to add</param>
        public static async Task AddContacts(IIdentityToken token, List<Recipient> users)
        {
            // Only UserUniqueID and DepartmentUniqueID are copied into new Recipient objects, so
            // no other field of the input is sent.
            List<Recipient> contactsToAdd = new List<Recipient>();
            foreach (Recipient recip in users)
            {
                contactsToAdd.Add(new Recipient
                {
                    UserUniqueID = recip.UserUniqueID,
                    DepartmentUniqueID = recip.DepartmentUniqueID
                });
            }
            await createTrushareClient().SaveTPContactsAsync(token, contactsToAdd).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds an unregistered contact to the user's list
        /// </summary>
        /// <param name="token">Authentication token</param>
        ///<param name="recipient">Contact to add</param>
        public static async Task<int> SaveUnRegisteredContact(IIdentityToken token, Recipient recipient)
        {
            // The returned int is the service's reply for the saved contact, passed through
            // unchanged.
            return await createTrushareClient().SaveUnRegisteredTPContactAsync(token, recipient).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes recipients from user's contact list
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="recipients">Recipients to remove</param>
        public static async Task removeContacts(IIdentityToken token, List<Recipient> recipients)
        {
            // An empty list makes no service call.
            if (recipients.Count > 0)
            {
                await createTrushareClient().RemoveContactsAsync(token, recipients).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the number of community users
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="community">Community to filter by</param>
        /// <param name="tokenSource">Cancellation token.</param>
        public static async Task<int> getCommunityUsersNumber(
            IIdentityToken token,
            Community community,
            CancellationTokenSource tokenSource,
            string companyName,
            string location,
            string department,
            string firstName,
            string lastName,
            string eMail,
            string group)
        {
            // An empty CommunityUniqueID is sent as null. community itself must be non-null here,
            // because its property is read directly.
            string communityUID = string.IsNullOrEmpty(community.CommunityUniqueID) ? null : community.CommunityUniqueID;
            return await createTrushareClient().FindPartnersCountAsync(token, communityUID, companyName, location, department, firstName, lastName, eMail, null, group).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the list of community users
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="startIndex">Beginning element of the dictionary.</param>
        /// <param name="recordsNumber">Number of elements to display.</param>
        /// <param name="community">Community to filter by</param>
        /// <param name="tokenSource">Cancellation token.</param>
        public static async Task<List<Recipient>> getCommunityUsers(
            IIdentityToken token,
            int startIndex,
            int recordsNumber,
            Community community,
            CancellationTokenSource tokenSource,
            string companyName,
            string location,
            string department,
            string firstName,
            string lastName,
            string eMail,
            string group)
        {
            // A null community is sent as a null id. Results are ordered by company name ascending
            // and paged by startIndex and recordsNumber.
            string communityUID = community == null ? null : community.CommunityUniqueID;
            return await createTrushareClient().FindPartnersAsync(token, communityUID, companyName, location, department, firstName, lastName, eMail, null, group, "CompanyName ASC", startIndex, recordsNumber).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancel the transaction with the specified ID
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="packageId">ID of the package to cancel</param>
        /// <param name="comments">Cancellation comments</param>
        public static async Task cancelTransaction(IIdentityToken token, string packageId, string comments)
        {
            await createTrushareClient().CancelPackageActionAsync(token, packageId, comments).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the sent packages
        /// </summary>
        /// <param name="token">Authentication token</param>
        public static async Task<List<Package>> getSentPackages(IIdentityToken token, string filter)
        {
            TRUShareClient client = createTrushareClient();
            PackageFilters packageFilters = new PackageFilters();
            // The kind string SENT selects sent packages. getReceivedPackages uses RECEIVED and
            // getTransactionsReport uses REPORT with the same client call.
            return await client.GetPackagesAsync(token, packageFilters, "SENT").ConfigureAwait(false);
        }

        public static async Task<List<Package>> getTransactionsReport(IIdentityToken token, PackageFilters filter)
        {
            // The caller's filters are used with the kind REPORT.
            return await createTrushareClient().GetPackagesAsync(token, filter, "REPORT").ConfigureAwait(false);
        }


        public static async Task<int> getTransactionsReportCount(IIdentityToken token, PackageFilters filter)
        {
            // Returns the count for the same filters that getTransactionsReport takes.
            return await createTrushareClient().GetPackageReportCountAsync(token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the package recipient history
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="packageId">Package id</param>
        public static async Task<List<PackageRecipientHistory>> getPackageRecipientHistory(IIdentityToken token, string packageId)
        {
            return await createTrushareClient().GetPackageRecipientHistoryAsync(token, packageId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the received packages
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="filter">Package filters</param>
        public static async Task<List<Package>> getReceivedPackages(IIdentityToken token, string filter)
        {
            TRUShareClient client = createTrushareClient();
            PackageFilters packageFilters = new PackageFilters();
            return await client.GetPackagesAsync(token, packageFilters, "RECEIVED").ConfigureAwait(false);
        }

        /// <summary>
        /// Searches the current user on the recipients list
        /// </summary>
        /// <param name="recipients">Recipients</param>
        public static async Task<Recipient> getCurrentUserRecipent(List<Recipient> recipients)
        {
            // The profile is loaded with false, and the first recipient whose UserUniqueID matches
            // ignoring case is returned; null when none matches.
            var userProfile = await PRINEFENManager.Instance.getUserProfile(false).ConfigureAwait(false);
            foreach (Recipient recipient in recipients)
            {
                if (recipient.UserUniqueID.Equals(userProfile.UserUniqueID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return recipient;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the package by id
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="packageId">Package ID</param>
        /// <param name="recipientID">Current recipient id</param>
        /// <returns></returns>
        public static async Task<Package> getPackage(IIdentityToken token, string packageId, int? recipientID = null)
        {
            // recipientID is optional and passed through unchanged, including null.
            return await createTrushareClient().GetPackageAsync(token, packageId, recipientID).ConfigureAwait(false);
        }

        /// <summary>
        /// Fills the package with the necessary information
        /// </summary>
        /// <param name="package">Package to fill</param>
        /// <param name="files">Package files to fill with</param>
        /// <param name="directories">Package directories to fill with</param>
        public static Package fillPackage(Package package, List<FileInfo> files, List<DirectoryInfo> directories)
        {
            // Package files
            foreach (FileInfo file in files)
            {
                package.Payloads.Add(new PackagePayload
                {
                    FileName = file.Name,
                    FilePath = file.FullName,
                    FileSize = file.Length / 1024,
                    IsFolder = false
                });
            }

            // Package directories
            foreach (DirectoryInfo directory in directories)
            {
                package.Payloads.Add(new PackagePayload
                {
                    FileName = directory.Name,
                    FilePath = directory.FullName,
                    FileSize = getDirectorySize(directory) / 1024,
                    IsFolder = true
                });
            }
            // Payloads are added to the same package object that is returned, files first and then
            // folders. Sizes are kilobytes by integer division, so 1500 bytes gives 1 and 1023
            // bytes gives 0.
            return package;
        }

        /// <summary>
        /// Gets the directory size
        /// </summary>
        /// <param name="dir">Directory</param>
        public static long getDirectorySize(DirectoryInfo dir)
        {
            // Sums the bytes of every file in the folder and, through recursion, in all its
            // subfolders; an empty folder tree gives 0.
            long size = 0;
            // Add file sizes.
            FileInfo[] fis = dir.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = dir.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                // Each subfolder's total is added to its parent's. An access error in any
                // subfolder throws out of the whole call.
                size += getDirectorySize(di);
            }
            return size;
        }

        /// <summary>
        /// Creates the ELSANIA client.
        /// </summary>
        /// <param name="defaultProtocol">Default protocol for transfers.</param>
        public static ELSANIAClient createElsaniaClient(string defaultProtocol = null)
        {
            ELSANIAClient elsaniaClient;

            // The transfer client takes a list, so it can receive both an HTTP entry and a TCP
            // entry together.
            List<ProxySettings> proxySettings = new List<ProxySettings>();

            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                var httpSettings = GetHttpProxySettings();
                // The HTTP entry is added only when one was built. When the script resolves to a
                // direct connection, the list can stay empty.
                if (httpSettings != null)
                {
                    proxySettings.Add(httpSettings);
                }

                // The TCP proxy is added only in manual mode with an address and a non-zero port.
                // Enabling the automatic script leaves it out even if IsProxy is also on.
                if (!UserSettings.Default.IsProxyAutomaticScript &&
                    !string.IsNullOrEmpty(UserSettings.Default.TcpProxyAddress) &&
                    UserSettings.Default.TcpProxyPort != 0)
                {
                    proxySettings.Add(new ProxySettings
                    {
                        Address = UserSettings.Default.TcpProxyAddress,
                        Port = UserSettings.Default.TcpProxyPort,
                        UserName = UserSettings.Default.TcpProxyUserName,
                        Password = EncryptionUtils.decrypt(UserSettings.Default.TcpProxyPassword),
                        Protocol = Protocols.TCPMS,
                        Type = UserSettings.Default.TcpProxyType
                    });
                }
            }

            // Either proxy flag selects the list constructor, even for an empty list. Otherwise
            // only the protocol is passed, and a null protocol is passed as it is.
            if (UserSettings.Default.IsProxy || UserSettings.Default.IsProxyAutomaticScript)
            {
                elsaniaClient = new ELSANIAClient(defaultProtocol, proxySettings);
            }
            else
            {
                elsaniaClient = new ELSANIAClient(defaultProtocol);
            }
			return elsaniaClient;
            
        }

        /// <summary>
        /// Generates a file or folder name that does not exist yet in the directory.
        /// </summary>
        /// <param name="filePath">Path to download.</param>
        /// <param name="fileName">Filename.</param>
        /// <param name="isFolder">Is the file actually a folder</param>
        /// <returns>The new name</returns>
        private static string generateNewFileName(string filePath, string fileName, bool isFolder)
        {
            // Numbering starts at 2, because the loop increments before the first existence check.
            int copyNumber = 1;
            if (isFolder)
            {
                do
                {
                    // The loop also stops at Int32.MaxValue, and that name is returned even if it
                    // exists.
                    copyNumber++;
                }
                while (Directory.Exists(String.Format("{0}\\{1} ({2})", filePath, fileName, copyNumber)) && copyNumber != Int32.MaxValue);

                // Example: with "Docs (2)" present and "Docs (3)" absent, the loop stops at 3 and
                // returns "Docs (3)". Only the new name is returned, not the full path.
                return String.Format("{0} ({1})", fileName, copyNumber);
            }
            else
            {
                var name = Path.GetFileNameWithoutExtension(fileName);
                var extension = Path.GetExtension(fileName);
                do
                {
                    copyNumber++;
                }
                while (File.Exists(String.Format("{0}\\{1} ({2}){3}", filePath, name, copyNumber, extension)) && copyNumber != Int32.MaxValue);

                // For files the number goes before the extension: with "report (2).pdf" present,
                // "report.pdf" becomes "report (3).pdf".
                return String.Format("{0} ({1}){2}", name, copyNumber, extension);
            }
        }

        /// <summary>
        /// Dowload Auto files for specified token
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="localPath">Path to download</param>
        ///  <param name="package">Package to download</param>
        public static async Task downloadFilesAuto(IIdentityToken token, string localPath, Package package, string tempPath, CancellationTokenSource tokenSource)
        {
            // The key is chosen first. Null means the payloads are only compressed and get
            // decompressed; otherwise they are decrypted with this key.
            KeyData recipientPrivateKeyInfo = await GetRecipientKeyInfoForDownloadAsync(package);
            PRINEFENManager manager = PRINEFENManager.Instance;
            bool isKeyPairValid = await manager.isKeyPairValid(package.CommunityEncryptionType).ConfigureAwait(false);
            // The profile is kept to find this user among the package recipients once the files
            // are out.
            var userProfile = await manager.getUserProfile(!isKeyPairValid).ConfigureAwait(false);
            ELSANIAClient elsaniaClient = createElsaniaClient(UserSettings.Default.DefaultProtocol);

            // tempPath is created if missing, and it is deleted recursively after all payloads are
            // processed.
            if (!System.IO.Directory.Exists(tempPath))
            {
                System.IO.Directory.CreateDirectory(tempPath);
            }

            foreach (var payload in package.Payloads)
            {
                string updatedFileName = payload.FileName;
                // The temp file path is built and checked before the download, so a payload name
                // that climbs out of tempPath throws and nothing is fetched for it.
                var filePath = combineInsideFolder(tempPath, updatedFileName);
                // Downloads one payload at a time into tempPath without progress reporting; the
                // total package size is passed on every call.
                await elsaniaClient.DownloadFilesAsync(token, package.PackageID, new List<string> { updatedFileName }, package.TotalSizeInBytes, tempPath, null, true, tokenSource.Token, true).ConfigureAwait(false);
                // Only the parent of localPath is created here; localPath itself is the
                // destination handed to decompress or decrypt.
                var directory = Path.GetDirectoryName(localPath);
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }

                if (recipientPrivateKeyInfo == null)
                {
                    await elsaniaClient.DecompressFilesAsync(token, new List<string> { filePath }, localPath, null, tokenSource.Token, false).ConfigureAwait(false);
                }
                else
                {
                    await elsaniaClient.DecryptFilesAsync(
                    token,
                    recipientPrivateKeyInfo,
                    new List<string> { filePath },
                    localPath,
                    null,
                    tokenSource.Token, false).ConfigureAwait(false);
                }
            }
            // the next payload downloads into the same temporary folder: it goes once all are out
            System.IO.Directory.Delete(tempPath, true);
            PackageActionsDetail shareRequest = new PackageActionsDetail();
            Recipient recipient = null;
            // The loop has no break, so with several matches the last one wins. If none matches,
            // null is still added to Recipients.
            foreach (Recipient recip in package.Recipients)
            {
                if (userProfile.UserUniqueID.Equals(recip.UserUniqueID, StringComparison.InvariantCultureIgnoreCase))
                {
                    recipient = recip;
                }
            }

            shareRequest.ClientApp = IdentityConfig.Settings.ClientApp + " " + ApplicationUtils.getApplicationInfo();
            shareRequest.Recipients.Add(recipient);
            shareRequest.Action = ShareActions.Download;
            shareRequest.PackageID = package.PackageID;
            // All package payloads are reported as downloaded.
            shareRequest.Payloads = package.Payloads;
            // The Download action is sent only after every payload was processed and tempPath
            // deleted; a failure earlier means no action is sent.
            await createTrushareClient().ActionPackageAsync(token, shareRequest).ConfigureAwait(false);
        }



        /// <summary>
        /// Downloads the specified files
        /// </summary>
        /// <param name="token">Authentication token</param>
        /// <param name="payloads">Payloads to download</param>
        /// <param name="package">Package to download</param>
        /// <param name="completedFiles">Files already decompressed or decrypted, which are not downloaded again</param>
        public static async Task downloadFiles(
                IIdentityToken token,
                string localPath,
                Package package,
                List<PackagePayload> payloads,
                List<string> completedFiles,
                Progress<ProgressInfo> progress,
                string tempPath,                
                CancellationTokenSource tokenSource,
                string newFileName = null)
        {
            // The key is resolved once for all payloads. It depends on RegistrationRequestID and
            // the package's encryption type.
            KeyData recipientPrivateKeyInfo = await GetRecipientKeyInfoForDownloadAsync(package);
            ELSANIAClient elsaniaClient = createElsaniaClient(UserSettings.Default.DefaultProtocol);

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // payloads must hold at least one entry, since the first is read here. The Decrypting
            // status is set once, for that first file only, before the loop.
            if (!completedFiles.Contains(payloads[0].FileName))
            {
                ProgressManager.Instance.setFileStatus(package.TransactionRefNumber, payloads[0].FileName, ProgressActions.Decrypting);
            }

            foreach (PackagePayload payload in payloads)
            {
                // decompressed or decrypted before the download was paused or failed
                if (completedFiles.Contains(payload.FileName))
                {
                    continue;
                }
                var updatedTempPath = tempPath;
                var updatedLocalPath = localPath;

                var isUTB = true;
                
                // With a registration request active, the token is replaced by one built from the
                // request id. The replacement is also used for the service calls after the loop.
                if (PRINEFENManager.Instance.RegistrationRequestID != 0)
                {
                    token = new RegistrationRequestToken() { AuthenticationToken = PRINEFENManager.Instance.RegistrationRequestID.ToString() };                    
                    // isUTB affects only the non-bid download call; the bid call always passes
                    // true.
                    isUTB = false;
                }
                if (string.IsNullOrEmpty(payload.FileGuid))
                {
                    // Called for its check only: it throws before the download if the file name
                    // leaves the temp folder.
                    combineInsideFolder(updatedTempPath, payload.FileName);
                    await elsaniaClient.DownloadFilesAsync(token, package.PackageID, new List<string> { payload.FileName }, package.TotalSizeInBytes, updatedTempPath , progress, true, tokenSource.Token, isUTB).ConfigureAwait(false);
                }
                else
                {
                    // Bid files are requested by guid, paired with their expected file name.
                    Dictionary<string, string> bidFile = new Dictionary<string, string> { { payload.FileGuid, payload.FileName } };
                    // Files created by a named company go into a subfolder with that name in both
                    // the temp and the local folder. combineInsideFolder rejects a company name
                    // that points outside them.
                    if (!string.IsNullOrEmpty(payload.CreatedByCompanyName))
                    {
                        updatedTempPath = combineInsideFolder(tempPath, payload.CreatedByCompanyName);
                        updatedLocalPath = combineInsideFolder(localPath, payload.CreatedByCompanyName);
                    }
                    combineInsideFolder(updatedTempPath, payload.FileName);
                    await elsaniaClient.DownloadFilesAsync(token, package.PackageID, bidFile, package.TotalSizeInBytes, updatedTempPath, progress, true, tokenSource.Token, true).ConfigureAwait(false);
                }
                // fileName is the downloaded temp file. It is decrypted or decompressed into the
                // local folder and then deleted.
                var fileName = combineInsideFolder(updatedTempPath, payload.FileName);
                if (newFileName != null)
                {
                    // With newFileName, the temp file is renamed to newFileName plus the original
                    // extension; for example data.zip with newFileName "copy" becomes copy.zip.
                    var newFilePath = $"{updatedTempPath}\\{ newFileName }{Path.GetExtension(fileName)}";
                    // File.Move throws if a file with the new name already exists in the temp
                    // folder.
                    File.Move(fileName, newFilePath);
                    var tempFilePath = $"{updatedLocalPath}\\{ newFileName }{Path.GetExtension(fileName)}";
                    // An existing file with the new name in the local folder is deleted before
                    // extraction.
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                    fileName = newFilePath;
                }
                if (recipientPrivateKeyInfo == null)
                {

                    await elsaniaClient.DecompressFilesAsync(token, new List<string> { fileName }, updatedLocalPath, progress, tokenSource.Token, false).ConfigureAwait(false);

                }
                else
                {
                    await elsaniaClient.DecryptFilesAsync(
                    token,
                    recipientPrivateKeyInfo,
                    new List<string> { fileName },
                    updatedLocalPath,
                    progress,
                    tokenSource.Token, false).ConfigureAwait(false);

                }
                // The temp copy is deleted once its output is written, so finished payloads do not
                // stay in the temp folder.
                File.Delete(fileName);
            }

            TRUShareClient shareClient = createTrushareClient();
            // Regular packages report a Download action for the payloads given to this call; bid
            // packages call DownloadRFQAsync instead.
            if (package is BidPackage == false)
            {
                PackageActionsDetail shareRequest = new PackageActionsDetail();
                Recipient recipient = null;
                foreach (Recipient recip in package.Recipients)
                {
                    // Registered users are matched by UserID, with the profile fetched again on
                    // each pass. Registration-request users are matched by RegistrationRequestID.
                    // There is no break, so the last match wins, and null is sent when none
                    // matches.
                    if (PRINEFENManager.Instance.RegistrationRequestID == 0)
                    {
                        if ((await PRINEFENManager.Instance.getUserProfile(false)).UserID == recip.UserID)
                        {
                            recipient = recip;
                        }
                    }
                    else
                    {
                        if (recip.RegistrationRequestID == PRINEFENManager.Instance.RegistrationRequestID)
                        {
                            recipient = recip;
                        }
                    }
                }

                shareRequest.ClientApp = IdentityConfig.Settings.ClientApp + " " + ApplicationUtils.getApplicationInfo();
                shareRequest.Recipients.Add(recipient);
                shareRequest.Action = ShareActions.Download;
                shareRequest.PackageID = package.PackageID;
                // Only the payloads passed in are reported, including those skipped because they
                // were already completed.
                shareRequest.Payloads = payloads;
                await shareClient.ActionPackageAsync(token, shareRequest).ConfigureAwait(false);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
              
                // Guids of every payload in the package are joined with semicolons, including ones
                // not downloaded in this call.
                foreach (PackagePayload payload in package.Payloads)
                {

                    sb.Append(payload.FileGuid).Append(@";");
                }
                // The trailing semicolon is trimmed: guids a and b give "a;b;" and then "a;b".
                // With no payloads, the string stays empty.
                if (sb.Length > 1)
                {
                    sb.Length = sb.Length - 1;
                }
                await shareClient.DownloadRFQAsync(token, package.PackageID, sb.ToString());
            }

            // Marked completed only after the server was told of the download.
            ProgressManager.Instance.setActionStatus(
                package.TransactionRefNumber,
                ProgressActions.Completed);

            // Session must be set here, since its transactions are read without a null check. Each
            // transaction whose id matches the PackageID ignoring case is marked Completed, and
            // the session is posted.
            foreach (WCTran tran in Session.Transactions)
            {
                if (tran.TransactionId.Equals(package.PackageID, StringComparison.OrdinalIgnoreCase))
                {
                    tran.Status = WCStatus.Completed;
                    // The post happens inside the loop, once per matching transaction. Its errors
                    // are logged by UpdateWebClientSessionProgressAsync and do not fail the
                    // download.
                    await UpdateWebClientSessionProgressAsync();
                }
            }
        }

        /// <summary>
        /// Joins a folder and a name, requiring the result to lie within the folder.
        /// </summary>
        private static string combineInsideFolder(string baseFolder, string name)
        {
            // The raw join is returned, not the normalized path, so callers get the name under
            // baseFolder exactly as given.
            string path = baseFolder + @"\" + name;
            // root ends with exactly one backslash, so a sibling folder such as C:\Temp2 cannot
            // pass as inside C:\Temp. An empty baseFolder resolves against the root of the current
            // drive.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? @"\" : baseFolder).TrimEnd('\\') + @"\";
            string fullPath = Path.GetFullPath(path);
            // Example: baseFolder C:\Temp with name ..\x.txt resolves to C:\x.txt, which does not
            // start with C:\Temp\, so it throws. The name sub\x.txt resolves to C:\Temp\sub\x.txt
            // and passes. Case is ignored in the comparison.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("File name is outside the download folder.");
            }
            return path;
        }

        /// <summary>
        /// Gets the system announcements for the logged in user
        /// </summary>
        /// <param name="token">Authentication token</param>
        public static async Task<List<AnnouncementsModel>> getAnnouncement(IIdentityToken token)
        {
            // Returns the service's messages for the logged-in user as they are sent.
            return await createUserProfileClient().GetSystemMessagesForLogin(token);
        }

        public static async Task<int> getUnreadAnnouncementCount(IIdentityToken token)
        {
            var data =await createUserProfileClient().GetUnReadMessageCountForLoginUser(token);
            // Only the TotalMessages count from the service reply is returned.
            return data.TotalMessages;
        }

        public static async Task updateAnnouncmentStatus(IIdentityToken token, int announcementID)
        {
            // Updates the status of one announcement, by id, through the profile client.
            await createUserProfileClient().UpdateAnnouncmentStatusByMessageByUserAsync(token, announcementID);
        }

        /// <summary>
        /// Returns the dictionary of recipients and their public keys if the sender requires encryption
        /// </summary>
        private static async Task<Tuple<KeyData, Dictionary<string, string>, bool>> GetKeysForUploadAsync(UserProfile sender, Package package)
        {
            // A positive RegistrationRequestID marks a recipient who is not registered, and zero
            // marks a registered one. Each flag is true when at least one recipient of that kind
            // exists, so both can be true.
            var isEmgUserAvailable = package.Recipients.Exists(r => r.RegistrationRequestID > 0);
            var isRegisteredExists = package.Recipients.Exists(r => r.RegistrationRequestID == 0);
            // The sender key starts empty. When no branch fills it, it is returned with default
            // values, and isEncryptionRequired stays false.
            var senderPrivateKeyInfo = new KeyData();
            Dictionary<string, string> recipientPassphraseKeys = new Dictionary<string, string>();
            var isEncryptionRequired = false;

            if (package.CommunityEncryptionType == CommunityEncryptionType.CommunityKeyEncryption)
            {
                // Mixing registered and unregistered recipients is refused here unless
                // AdhocTranEncReq is set.
                if ((isEmgUserAvailable) && (isRegisteredExists) && (!package.AdhocTranEncReq))
                {
                    throw new DataExchangeException("Cannot send same transaction to registered and unregistered recipient.", (int)DataExchangeErrors.DEC_IS_EMG_EXISTS);
                }

                // The community key pair is used when all recipients are registered or ad hoc
                // encryption is requested. With only unregistered recipients and no ad hoc
                // request, nothing is filled, and sendPackage compresses instead.
                if ((!isEmgUserAvailable) || ((isEmgUserAvailable) && (package.AdhocTranEncReq)))
                {
                    senderPrivateKeyInfo.KeyType = KeyType.Community;
                    senderPrivateKeyInfo.CommunityUniqueID = package.CommunityUniqueID;
                    senderPrivateKeyInfo.PublicKey = new EncryptionKey
                    {
                        KeyString = package.CommunityPublicKey,
                        KeyPassphrase = package.CommunityCode
                    };
                    senderPrivateKeyInfo.PrivateKey = new EncryptionKey
                    {
                        KeyString = package.CommunityPrivateKey,
                        KeyPassphrase = package.CommunityCode
                    };
                    // The single recipient entry is keyed by the community code, the same
                    // passphrase used for both halves of the community key.
                    recipientPassphraseKeys[package.CommunityCode] = package.CommunityPublicKey;
                    isEncryptionRequired = true;
                }
                
            }
            else if (package.CommunityEncryptionType == CommunityEncryptionType.UserkeystoredonUserMachine)
            {
                if ((isEmgUserAvailable) && (isRegisteredExists) && (!package.AdhocTranEncReq))
                {
                    throw new DataExchangeException("Cannot send same transaction to registered and unregistered recipient.", (int)DataExchangeErrors.DEC_IS_EMG_EXISTS);
                }

                // When unregistered recipients are present and ad hoc encryption is requested, the
                // shared service public key is added under its passphrase.
                if ((isEmgUserAvailable) && (package.AdhocTranEncReq))
                {
                    var serviceKeyInfo = await GetAdhocServiceKeysAsync();
                    recipientPassphraseKeys[serviceKeyInfo.PublicKey.KeyPassphrase] = serviceKeyInfo.PublicKey.KeyString;
                    isEncryptionRequired = true;
                }

                // Each registered recipient's public key is fetched and stored under its Username,
                // and a null key is skipped. Encryption is still required whenever any registered
                // recipient exists. Two recipients with the same Username leave one entry, the
                // later one.
                if (isRegisteredExists)
                {
                    foreach (Recipient recipient in package.Recipients)
                    {
                        if (recipient.RegistrationRequestID == 0)
                        {
                            var result = await PRINEFENManager.Instance.getRecipientPublicKey(recipient).ConfigureAwait(false);
                            if (result != null)
                            {
                                recipientPassphraseKeys[recipient.Username] = result.KeyString;
                            }
                        }
                    }
                    isEncryptionRequired = true;
                }

                // In this branch the sender always uses the user's own key pair, whatever the mix
                // of recipients.
                senderPrivateKeyInfo.KeyType = KeyType.User;
                senderPrivateKeyInfo.UserUniqueID = sender.UserUniqueID;
                senderPrivateKeyInfo.PrivateKey = await PRINEFENManager.Instance.getPrivateKey().ConfigureAwait(false);
                senderPrivateKeyInfo.PublicKey = new EncryptionKey { KeyString = sender.PublicKey, KeyPassphrase = sender.Username };
            }
            else if (package.CommunityEncryptionType == CommunityEncryptionType.NoEncryption)
            {
                // Here the mixed case is refused only when AdhocTranEncReq is set, which is the
                // opposite condition from the two branches above.
                if ((isEmgUserAvailable) && (isRegisteredExists) && (package.AdhocTranEncReq))
                {
                    throw new DataExchangeException("Cannot send same transaction to registered and unregistered recipient.", (int)DataExchangeErrors.DEC_IS_EMG_EXISTS);
                }
                // With unregistered recipients and ad hoc encryption, the service key pair serves
                // as both the sender key and the only recipient key; otherwise the package goes
                // out compressed only.
                if ((isEmgUserAvailable) && (package.AdhocTranEncReq))
                {
                    var serviceKeyInfo = await GetAdhocServiceKeysAsync();
                    recipientPassphraseKeys[serviceKeyInfo.PublicKey.KeyPassphrase] = serviceKeyInfo.PublicKey.KeyString;
                    senderPrivateKeyInfo.KeyType = KeyType.AdhocServiceUser;                    
                    senderPrivateKeyInfo.PublicKey = new EncryptionKey { KeyString = serviceKeyInfo.PublicKey.KeyString, KeyPassphrase = serviceKeyInfo.PublicKey.KeyPassphrase };
                    senderPrivateKeyInfo.PrivateKey = new EncryptionKey { KeyString = serviceKeyInfo.PrivateKey.KeyString, KeyPassphrase = serviceKeyInfo.PublicKey.KeyPassphrase };
                    isEncryptionRequired = true;
                }
            }
            // Any other encryption type returns the empty key, an empty map and false.
            return Tuple.Create(senderPrivateKeyInfo, recipientPassphraseKeys, isEncryptionRequired);
        }

        /// <summary>
        /// Process-wide cache of the ad hoc service key pair. It is filled on first use and kept
        /// for the life of the process.
        /// </summary>
        private static KeyData adhocServiceKeys;
        public static async Task<KeyData> GetAdhocServiceKeysAsync()
        {
            // A null reply leaves the cache empty, so the next call asks the identity service
            // again.
            if (adhocServiceKeys == null)
            {
                adhocServiceKeys = await createIdentityClient().GetAdhocServiceKeyPairAsync();
            }

            return adhocServiceKeys;
        }

        private static async Task<KeyData> GetRecipientKeyInfoForDownloadAsync(Package package)
        {
            // Returns the key that decrypts the package for the current reader, or null when the
            // files are only compressed.
            UserProfile userProfile = null;
            var isEmg = false;

            // A registered session loads the profile. A registration-request session has no
            // profile and is treated as unregistered.
            if (PRINEFENManager.Instance.RegistrationRequestID == 0)
            {
                var manager = PRINEFENManager.Instance;
                bool isKeyPairValid = await manager.isKeyPairValid(package.CommunityEncryptionType).ConfigureAwait(false);
                userProfile = await manager.getUserProfile(!isKeyPairValid).ConfigureAwait(false);
            }
            else
            {
                isEmg = true;
            }

            KeyData keyData = null;

            if (userProfile != null)
            {
                // If the user is found among the recipients by UserID, that entry's
                // RegistrationRequestID decides whether the user counts as unregistered; if not
                // found, isEmg stays false.
                var recipient = package.Recipients.Find(r => r.UserID == userProfile.UserID);
                if (recipient != null)
                {
                    isEmg = recipient.RegistrationRequestID > 0;
                }
            }

            if (package.CommunityEncryptionType == CommunityEncryptionType.UserkeystoredonUserMachine)
            {
                // Unregistered readers get the ad hoc service key only when the package requested
                // it, and null otherwise; registered readers get their own key pair built from the
                // profile.
                if (isEmg)
                {
                    if (package.AdhocTranEncReq)
                    {
                        keyData = await GetAdhocServiceKeysAsync();
                    }
                }
                else if (userProfile != null)
                {                    
                    EncryptionKey privateKey = await PRINEFENManager.Instance.getPrivateKey().ConfigureAwait(false);
                    keyData = new KeyData()
                    {
                        KeyType = KeyType.User,
                        UserUniqueID = userProfile.UserUniqueID,
                        PrivateKey = privateKey,
                        PublicKey = new EncryptionKey()
                        {
                            KeyString = userProfile.PublicKey,
                            KeyPassphrase = userProfile.Username
                        }
                    };
                }
            }
            else if (package.CommunityEncryptionType == CommunityEncryptionType.CommunityKeyEncryption)
            {
                // Community packages give the community key pair to registered readers, and to
                // unregistered readers only with ad hoc encryption.
                if ((!isEmg) ||
                    ((isEmg) && (package.AdhocTranEncReq)))
                {
                    keyData = new KeyData()
                    {
                        KeyType = KeyType.Community,
                        CommunityUniqueID = package.CommunityUniqueID,
                        PublicKey = new EncryptionKey
                        {
                            KeyString = package.CommunityPublicKey,
                            KeyPassphrase = package.CommunityCode
                        },
                        PrivateKey = new EncryptionKey
                        {
                            KeyPassphrase = package.CommunityCode,
                            KeyString = package.CommunityPrivateKey
                        }
                    };
                }                
            }
            else if (package.CommunityEncryptionType == CommunityEncryptionType.NoEncryption)
            {
                // NoEncryption packages need a key only for unregistered readers with ad hoc
                // encryption.
                if (isEmg &&
                    package.AdhocTranEncReq)
                {
                    keyData = await GetAdhocServiceKeysAsync();
                }
            }

            // A null result sends downloadFiles and downloadFilesAuto down the decompress path.
            return keyData;
        }
    }
}
