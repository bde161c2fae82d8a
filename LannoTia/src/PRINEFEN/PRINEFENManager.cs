using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.SDK;
using Rocket.Prinefen.Common.Utilities;
using RocketExchangeCommon;
using CommunityEncryptionType = Rocket.Prinefen.API.Models.CommunityEncryptionType;
using KeyType = Rocket.Prinefen.API.Models.KeyType;
using Application = System.Windows.Application;

namespace LannoTia.PRINEFEN
{
    /// <summary>
    /// PRINEFENManager class 
    /// </summary>
    public class PRINEFENManager
    {
        private static Log.ILogger logger = new Log.Logger(typeof(PRINEFENManager));

        /// <summary>
        /// singleton instance variable
        /// </summary>
        private static PRINEFENManager instance = null;

        /// <summary>
        /// Identity token
        /// </summary>
        private IIdentityToken _token = null;

        /// <summary>
        /// User profile
        /// </summary>
        private UserProfile _userProfile = null;

        /// <summary>
        /// Child thread dispatcher object
        /// </summary>
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// User Key locker
        /// </summary>
        private static SemaphoreSlim lockKeys = new SemaphoreSlim(1);

        /// <summary>
        /// User token locker
        /// </summary>
        private static SemaphoreSlim lockToken = new SemaphoreSlim(1);

        /// <summary>
        /// User Profile locker
        /// </summary>
        private static SemaphoreSlim lockUserProfile = new SemaphoreSlim(1);

        /// <summary>
        /// Private Key locker
        /// </summary>
        private static SemaphoreSlim lockPrivateKey = new SemaphoreSlim(1);

        /// <summary>
        /// Public Key Locker
        /// </summary>
        private static SemaphoreSlim lockPublicKey = new SemaphoreSlim(1);

        /// <summary>
        /// User Community List locker
        /// </summary>
        private static SemaphoreSlim lockCommunities = new SemaphoreSlim(1);

        /// <summary>
        /// locker unique instance
        /// </summary>
        private static object lockInstance = new object();

        /// <summary>
        /// locker connection
        /// </summary>
        private static object lockConnection = new object();

        /// <summary>
        /// User Communities List
        /// </summary>
        private List<Community> communitiesList = null;

        /// <summary>
        /// Contacts Locker
        /// </summary>
        private static SemaphoreSlim lockContacts = new SemaphoreSlim(1);

        /// <summary>
        /// Connection Error Flag
        /// </summary>
        private bool isConnectionLost = false;

        /// <summary>
        /// Created once in the constructor and shared by every call; idClient is the one used for
        /// token refresh, while other methods here build their own identity client per call.
        /// </summary>
        private TRUShareClient shareClient = null;
        private IdentityClient idClient = null;

        /// <summary>
        /// Holds the task of the latest refresh round; each round replaces it with the next.
        /// </summary>
        private Task refreshTokenTask = null;

        /// <summary>
        /// Creates the unique instance of the PRINEFENManager class.
        /// </summary>
        private PRINEFENManager()
        {
            shareClient = WebRequestUtils.createTrushareClient();
            idClient = WebRequestUtils.createIdentityClient();
        }

        /// <summary>
        /// Returns the object that the refresh loop updates in place; it stays null until SetToken
        /// has succeeded.
        /// </summary>
        public Rocket.Prinefen.API.Models.Identity.Interfaces.IIdentityToken GetToken()
        {
            return _token;
        }
        /// <summary>
        /// This function sets the token value
        /// </summary>
        public void SetToken(string token)
        {
            // The value may hold parts separated by '|'; the second part is used as the refresh
            // token, and a single part is used as it is. Example: "a|b" yields "b", and "b" yields
            // "b". An empty string, or one made only of separators, leaves no part and ends the
            // process below. A null value throws here.
            string[] tokenArray = token.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string refreshToken = string.Empty;
            if (tokenArray.Length > 1)
            {
                refreshToken = tokenArray[1];
            }
            else if (tokenArray.Length == 1)
            {
                refreshToken = tokenArray[0];
            }
            else
            {
                logger.Error("Invalid token");
                System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form { TopMost = true }, RocketExchangeCommon.Properties.Resources.InvalidToken, RocketExchangeCommon.Properties.Resources.Error,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // Environment.Exit ends the process, so the refresh loop below never starts
                // without a token.
                Environment.Exit(1);
            }

            try
            {
                // Task.Run moves the call onto the thread pool, so blocking on Result here does
                // not wait on a continuation that needs the calling thread's synchronization
                // context. A failure arrives wrapped in an AggregateException and is caught below.
                _token = Task.Run(() => idClient.RefreshJwtAsync(refreshToken)).Result;
            }
            catch (Exception ex)
            {
                logger.Error("Invalid token", ex);
                System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form { TopMost = true }, RocketExchangeCommon.Properties.Resources.InvalidToken, RocketExchangeCommon.Properties.Resources.Error,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Environment.Exit(1);
            }

            // The loop runs synchronously up to its first await inside this call, and it reads
            // _token.JWT at once, so it must start only after the token is set. The task is not
            // awaited; it keeps running beside the caller.
            refreshTokenTask = StartRefreshTokenTaskAsync();
        }

        private async Task StartRefreshTokenTaskAsync()
        {
            // Time left on the current JWT, negative when it has already expired. Example: with 60
            // minutes left the round waits 58 minutes and then refreshes; with 1.5 minutes, or
            // less than zero, left it refreshes at once.
            TimeSpan expiringAt = CommonMethods.ReadJWT(_token.JWT).ValidTo.Subtract(DateTime.UtcNow);
            logger.Debug("Token expiring after minutes: " + expiringAt.TotalMinutes.ToString());

            IIdentityToken refreshedToken = null;
            try
            {
                if (expiringAt.TotalMinutes < 2)
                {
                    logger.Debug("Calling refresh token expiringAt.TotalMinutes < 2");
                    refreshedToken = await idClient.RefreshJwtAsync(_token.RefreshToken);
                }
                else
                {
                    TimeSpan wait = TimeSpan.FromMinutes(expiringAt.TotalMinutes - 2); //2 min before expiring
                    await Task.Delay(wait);
                    logger.Debug("Calling refresh token after wait of " + wait.TotalMinutes.ToString());
                    refreshedToken = await idClient.RefreshJwtAsync(_token.RefreshToken);
                }
            }
            catch (Exception ex)
            {
                // one failed call (no network after sleep, say) does not end the refreshing: it is tried again a minute later
                logger.Error("Refreshing the token failed", ex);
                await Task.Delay(TimeSpan.FromMinutes(1));
                // Each retry is a new call of this method that reads _token afresh, so the field
                // always holds the task of the latest round.
                refreshTokenTask = StartRefreshTokenTaskAsync();
                return;
            }

            // A null result ends the refreshing: no further round is scheduled, and the token
            // keeps its old values until it expires.
            if (refreshedToken != null)
            {
                // The refreshed values are copied into the existing token object instead of
                // replacing _token, so every holder of that reference, such as callers of GetToken
                // or a method that captured it earlier, sees the new JWT without asking again.
                _token.JWT = refreshedToken.JWT;
                _token.RefreshToken = refreshedToken.RefreshToken;
                refreshTokenTask = StartRefreshTokenTaskAsync();
            }
        }

        /// <summary>
        /// EMG Registration request ID
        /// </summary>
        public int RegistrationRequestID { get; set; }

        /// <summary>
        /// Gets the unique PRINEFENManager instance
        /// </summary>
        /// <returns>The unique PRINEFENManager instance</returns>
        public static PRINEFENManager Instance
        {
            get
            {
                // The lock makes threads that read Instance for the first time at the same moment
                // still share one object.
                lock (lockInstance)
                {
                    if (instance == null)
                    {
                        instance = new PRINEFENManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// This function returns api Version
        /// </summary>
        public async Task<APIVersion> getApiVersion()
        {
            return await WebRequestUtils.getApiVersion().ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns user private key
        /// </summary>
        public async Task<EncryptionKey> getPrivateKey()
        {
            // Wait blocks the calling thread instead of awaiting. The semaphore has a single slot
            // and is not reentrant, so nothing run while it is held may take lockPrivateKey again;
            // getUserProfile takes a different semaphore.
            lockPrivateKey.Wait();
            try
            {
                if (_userProfile == null)
                {
                    _userProfile = await this.getUserProfile(true);
                }

                IdentityClient client = WebRequestUtils.createIdentityClient();
                KeyData privateKeyInfo = new KeyData()
                {
                    KeyType = KeyType.User,
                    Username = _userProfile.Username
                };
                // The private key is looked up by Username, while getRecipientPublicKey looks keys
                // up by UserUniqueID.
                return await client.GetPrivateKeyAsync(_token, privateKeyInfo).ConfigureAwait(false);
            }
            finally
            {
                lockPrivateKey.Release();
            }
        }

        /// <summary>
        /// This function returns recipient public key
        /// </summary>
        public async Task<EncryptionKey> getRecipientPublicKey(Recipient recipient)
        {
            IdentityClient client = WebRequestUtils.createIdentityClient();
            KeyData publicKeyInfo = new KeyData()
            {
                KeyType = KeyType.User,
                UserUniqueID = recipient.UserUniqueID
            };
            return await client.GetPublicKeyAsync(_token, publicKeyInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets Dispatcher Property
        /// </summary>
        /// <param name="dispatcher">Child Therad Dispatcher object</param>
        public void setDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }
        public async Task<Community> getCommunityByID(int communityID)
        {
            lockCommunities.Wait();
            try
            {
                // The list is loaded once and then reused; an empty result counts as not loaded,
                // so it is fetched again on every call until the server returns at least one
                // community.
                if (communitiesList == null || communitiesList.Count == 0)
                {
                    communitiesList = await WebRequestUtils.getUserCommunities().ConfigureAwait(false);
                }
                foreach (Community community in communitiesList)
                {
                    if (community.CommunityID == communityID)
                    {
                        return community;
                    }
                }
                // A community absent from the cached list is fetched on its own and is not added
                // to the cache, so asking for it again goes to the server again.
                return await WebRequestUtils.GetCommunityByIDAsync(communityID).ConfigureAwait(false);
            }
            finally
            {
                lockCommunities.Release();
            }
        }

        /// <summary>
        /// This function returns Community by unique ID
        /// </summary>
        /// <param name="communityUniqueID">Community Unique ID</param>
        public async Task<Community> getCommunityByUniqueID(string communityUniqueID)
        {
            lockCommunities.Wait();
            try
            {
                if (communitiesList == null || communitiesList.Count == 0)
                {
                    communitiesList = await WebRequestUtils.getUserCommunities().ConfigureAwait(false);
                }
                foreach (Community community in communitiesList)
                {
                    // string.Equals(string) compares ordinally and case-sensitively; a community
                    // whose CommunityUniqueID is null throws here.
                    if (community.CommunityUniqueID.Equals(communityUniqueID))
                    {
                        return community;
                    }
                }
            }
            finally
            {
                lockCommunities.Release();
            }
            // Unlike getCommunityByID there is no server lookup for an unknown ID; it yields null.
            return null;
        }

        /// <summary>
        /// This function restores user private key
        /// </summary>
        /// <param name="backupFilePath">Back up file path</param>
        public async Task restoreUserPrivateKey(string backupFilePath)
        {
            await WebRequestUtils.restoreUserPrivateKey(_token, backupFilePath).ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns User profile
        /// </summary>
        public async Task<UserProfile> getUserProfile(bool doExplicitly = false)
        {
            lockUserProfile.Wait();
            try
            {
                // Get the same instance of IIdentityToken - Fix issue with OS deep sleep mode.
                IIdentityToken token = this._token;
                // doExplicitly forces a reload from the server even when a profile is cached, and
                // the new profile replaces the cached one for every later caller.
                if (_userProfile == null || doExplicitly)
                {
                    _userProfile = await WebRequestUtils.getUserProfile(token).ConfigureAwait(false);
                }
                return _userProfile;
            }
            finally
            {
                lockUserProfile.Release();
            }

        }

        /// <summary>
        /// This function creates a new Key pair
        /// </summary>
        public async Task<bool> createUserKeys()
        {
            // No key work starts while the progress manager reports any item in progress; the user
            // is told to try later and false is returned.
            if (RocketExchangeProgressBarControl.ProgressManager.Instance.isAnyItemInProgress())
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    System.Windows.MessageBox.Show(((string)Application.Current.Resources["TryLaterMessage"]));
                }));
                return false;
            }
            _userProfile = await getUserProfile(false).ConfigureAwait(false);

            IdentityClient idClient = WebRequestUtils.createIdentityClient();
            KeyData privateKeyInfo = new KeyData()
            {
                KeyType = KeyType.User,
                Username = _userProfile.Username
            };
            EncryptionKey key = await idClient.GetPrivateKeyAsync(_token, privateKeyInfo).ConfigureAwait(false);

            if (key != null)   // If PrivateKey is alreay exists, We may have to ask user if he wants to proceed to creation again
            {
                if (System.Windows.Forms.MessageBox.Show(((string)Application.Current.Resources["NewKeysCreatingWarning"]),
                    ((string)Application.Current.Resources["Warning"]), System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Cancel)
                {
                    return false;
                }
            }

            if (System.Windows.Forms.MessageBox.Show(((string)Application.Current.Resources["GenarateSaveKeys"]),
                ((string)Application.Current.Resources["KeyRegistration"]),
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
            {
                // Keys are created only after the user confirms; cancelling either prompt returns
                // false and makes no creation call.
                await WebRequestUtils.createUserKeys(_token, _userProfile.Username).ConfigureAwait(false);

                // Refresh user profile to show updated key creation date
                await this.getUserProfile(true).ConfigureAwait(false);

                // Show backup dialog.
                if (System.Windows.Forms.MessageBox.Show(((string)Application.Current.Resources["BackupKeySavePrompt"]), ((string)Application.Current.Resources["SelectOption"]),
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.OK)
                {
                    // After the ConfigureAwait(false) awaits above, this code may run on a pool
                    // thread, so the WPF dialog is created through the application's dispatcher.
                    await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        Forms.BackupKeySaveDlg backupKeySaveDlg = new Forms.BackupKeySaveDlg(_userProfile);
                        // The Cancel button is hidden and the Closing handler refuses to close
                        // until the dialog sets AllowClose, so after new keys are created the user
                        // cannot simply dismiss the backup dialog.
                        backupKeySaveDlg.btnCancel.Visibility = System.Windows.Visibility.Hidden;
                        backupKeySaveDlg.Closing += BackupKeySaveDlg_Closing;
                        backupKeySaveDlg.ShowDialog();
                    }));
                }
                return true;
            }
            return false;
        }

        private void BackupKeySaveDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Forms.BackupKeySaveDlg closedDialog = sender as Forms.BackupKeySaveDlg;
            // Only a BackupKeySaveDlg is held open; any other sender closes normally.
            if (closedDialog != null && !closedDialog.AllowClose)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// This function creates a new Key pair silently
        /// </summary>
        public async Task<bool> createUserKeysSilently()
        {
            // Unlike createUserKeys this neither checks for items in progress nor asks for
            // confirmation; it returns true whenever the server call does not throw.
            await WebRequestUtils.createUserKeys(_token, (await getUserProfile().ConfigureAwait(false)).Username).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        ///  This function restores user keys
        /// </summary>
        public async Task restoreKeys()
        {
            if (RocketExchangeProgressBarControl.ProgressManager.Instance.isAnyItemInProgress())
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    LannoTia.Forms.CustomMessageBox.Show(((string)Application.Current.Resources["TryLaterMessage"]), false);
                }));
                return;
            }
            _userProfile = await getUserProfile(false).ConfigureAwait(false);

            IdentityClient idClient = WebRequestUtils.createIdentityClient();
            KeyData privateKeyInfo = new KeyData()
            {
                KeyType = KeyType.User,
                Username = _userProfile.Username
            };
            EncryptionKey key = await idClient.GetPrivateKeyAsync(_token, privateKeyInfo).ConfigureAwait(false);

            if (key == null)   // If No key exists, then call restore Dialog
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    Forms.KeyRestoreDlg keyRestore = new Forms.KeyRestoreDlg();
                    keyRestore.ShowDialog();
                }));
                return;
            }

            // Reached only when a private key already exists, so nothing is restored and the user
            // is only informed.
            await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                System.Windows.Forms.MessageBox.Show(((string)Application.Current.Resources["PrivateKeyExists"]),
                    ((string)Application.Current.Resources["Message"]),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }));

        }

        /// <summary>
        ///  This function backs up user keys
        /// </summary>
        public async Task backupKeys()
        {
            if (RocketExchangeProgressBarControl.ProgressManager.Instance.isAnyItemInProgress())
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    LannoTia.Forms.CustomMessageBox.Show(((string)Application.Current.Resources["TryLaterMessage"]), false);
                }));
                return;
            }
            _userProfile = await getUserProfile(false).ConfigureAwait(false);

            IdentityClient idClient = WebRequestUtils.createIdentityClient();
            KeyData privateKeyInfo = new KeyData()
            {
                KeyType = KeyType.User,
                Username = _userProfile.Username
            };
            EncryptionKey key = await idClient.GetPrivateKeyAsync(_token, privateKeyInfo).ConfigureAwait(false);

            if (key != null)   // If PrivateKey exists, then call backup dialog
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    Forms.BackupKeySaveDlg backupKeySaveDlg = new Forms.BackupKeySaveDlg(_userProfile);
                    backupKeySaveDlg.ShowDialog();
                }));
            }
            else
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    System.Windows.Forms.MessageBox.Show(((string)Application.Current.Resources["PrivateKeyNotExist"]),
                        ((string)Application.Current.Resources["Message"]),
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }));
            }

        }

        /// <summary>
        /// This function backs up the user private key at the given path.
        /// </summary>
        public async Task backupPrivateKey(string backupLocalFilePath)
        {
            // The token reference is taken before any await, so the backup uses the same token
            // object as the checks below.
            IIdentityToken token = this._token;

            bool isKeyPairValid = await PRINEFENManager.Instance.isKeyPairValid(CommunityEncryptionType.UserkeystoredontheServer).ConfigureAwait(false);

            // When the key pair does not validate, the profile is reloaded from the server instead
            // of taken from the cache before it is written to the backup.
            UserProfile profile = await getUserProfile(!isKeyPairValid).ConfigureAwait(false);

            await WebRequestUtils.backupUserPrivateKey(token, backupLocalFilePath, profile).ConfigureAwait(false);
        }

        /// <summary>
        /// This function prompts user key option form
        /// </summary>
        /// <param name="doShowCreateButton">boolean flag to identify whether to show create new Key</param>
        /// <param name="isInvalidKeyPair">Private key part is of valid key pair</param>
        public async Task<bool> resolveKeys(bool doShowCreateButton, bool isInvalidKeyPair)
        {
            bool isKeysCorrect;
            // lockKeys stays held while the modal dialog is open, so isUserKeyCorrect in another
            // flow waits until the user closes it.
            lockKeys.Wait();
            try
            {
                isKeysCorrect = false;

                await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    Forms.UserKeysDialog userKeysDialog = new Forms.UserKeysDialog(doShowCreateButton, isInvalidKeyPair);
                    userKeysDialog.ShowDialog();
                    // The result is written inside the UI-thread delegate; awaiting InvokeAsync
                    // makes sure it is set before it is returned.
                    isKeysCorrect = userKeysDialog.IsKeysCorrect;
                }));
                return isKeysCorrect;
            }
            finally
            {
                lockKeys.Release();
            }
        }

        /// <summary>
        /// This fucntion returns whether user key is correct or not
        /// </summary>
        public async Task<bool> isUserKeyCorrect(CommunityEncryptionType encryptionType)
        {
            lockKeys.Wait();
            try
            {
                // isKeyPairValid does not take lockKeys itself, so calling it while this semaphore
                // is held cannot block on it.
                return await isKeyPairValid(encryptionType).ConfigureAwait(false);
            }
            finally
            {
                lockKeys.Release();
            }
        }

        /// <summary>
        /// This function returns whether key pair is Valid or not.
        /// </summary>
        public async Task<bool> isKeyPairValid(CommunityEncryptionType encryptionType)
        {

            // Only the two user-key encryption types need a key pair; any other type counts as
            // valid without a server call.
            if (encryptionType != CommunityEncryptionType.UserkeystoredontheServer && encryptionType != CommunityEncryptionType.UserkeystoredonUserMachine)
            {
                return true;
            }

            UserProfile userProfile = await getUserProfile(false).ConfigureAwait(false);

            // The public key part comes from the cached profile and uses the Username as its
            // passphrase, while the private key is fetched from the server.
            KeyData recipientPrivateKeyInfo = new KeyData()
            {
                KeyType = KeyType.User,
                UserUniqueID = userProfile.UserUniqueID,
                PrivateKey = await getPrivateKey().ConfigureAwait(false),
                PublicKey = new EncryptionKey
                {
                    KeyString = userProfile.PublicKey,
                    KeyPassphrase = userProfile.Username
                }
            };

            return await WebRequestUtils.isKeyPairValid(_token, recipientPrivateKeyInfo);
        }

        /// <summary>
        /// This function dowonloads the files in background without prompting
        /// </summary>
        /// <param name="localPath">local Path</param>
        /// <param name="package">package object</param>
        /// <param name="cancellationTokenSource">cancellation token</param>
        public async Task downloadFilesAuto(string localPath, Package package, string tempPath, System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            await WebRequestUtils.downloadFilesAuto(_token, localPath, package, tempPath, cancellationTokenSource).ConfigureAwait(false);
        }

        /// <summary>
        /// This function dowonloads the files
        /// </summary>
        /// <param name="localPath">local Path</param>
        /// <param name="package">package object</param>
        /// <param name="payloads">payload object</param>
        /// <param name="completedFiles">files already decompressed or decrypted</param>
        /// <param name="progress">progress bar</param>
        public async Task downloadFiles(string localPath, Package package, List<PackagePayload> payloads, List<string> completedFiles, Progress<Rocket.PRINEFEN.ELSANIA.ProgressInfo> progress, string tempPath,
            System.Threading.CancellationTokenSource cancellationTokenSource, string newFileName = null)
        {
            await WebRequestUtils.downloadFiles(_token, localPath, package, payloads, completedFiles, progress, tempPath, cancellationTokenSource, newFileName).ConfigureAwait(false);
        }

        /// <summary>
        /// This function sends the package
        /// </summary>
        /// <param name="fileInfoList">selected File Info List</param>
        /// <param name="package">package object</param>
        /// <param name="encryptedFiles">encrypted file list</param>
        /// <param name="uploadProgress">upload progress object</param>
        public async Task sendPackage(List<FileInfo> fileInfoList, Package package, List<string> encryptedFiles, Progress<Rocket.PRINEFEN.ELSANIA.ProgressInfo> uploadProgress, System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            await WebRequestUtils.sendPackage(_token, fileInfoList, package, encryptedFiles, uploadProgress, cancellationTokenSource).ConfigureAwait(false);
        }

        public async Task UpdatePackagePayloads(Package package)
        {
            await shareClient.UpdatePackagePayloadsAsync(_token, package).ConfigureAwait(false);
        }

        public async Task<BidPackage> AddFilesToBidAsync(BidPackage bidPackage)
        {
            return await shareClient.AddFilesToBidAsync(_token, bidPackage);
        }

        public async Task<BidPackage> GetBidPacakgeAsync(int bidID)
        {
            return await shareClient.GetBidPackageAsync(_token, bidID);
        }


        /// <summary>
        /// This function adds selected users in the user contact list
        /// </summary>
        /// <param name="users">selected recipients list</param>
        public async Task addContacts(List<Recipient> users)
        {
            await WebRequestUtils.AddContacts(_token, users).ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns options whether user is allowed to add contact for unregistered users
        /// </summary>
        public async Task<bool> canAddUnregistered()
        {
            return await WebRequestUtils.canAddUnregistered(_token).ConfigureAwait(false);
        }

        /// <summary>
        /// This function saves unregistered contact recipient object in the user contact list
        /// </summary>
        /// <param name="recipient">Unregisted user recipient</param>
        public async Task<int> saveUnregisteredContact(Recipient recipient)
        {
            return await WebRequestUtils.SaveUnRegisteredContact(_token, recipient).ConfigureAwait(false);
        }

        /// <summary>
        /// This function removes selected users from user contact list
        /// </summary>
        /// <param name="contacts">selected recipients list</param>
        public async Task removeContacts(List<Recipient> contacts)
        {
            await WebRequestUtils.removeContacts(_token, contacts).ConfigureAwait(false);
        }

        /// <summary>
        /// This function saves list of additional email id in the user profile
        /// </summary>
        /// <param name="emails">email id list</param>
        public async Task saveAdditionalEmails(List<string> emails)
        {
            await WebRequestUtils.saveAdditionalEmails(_token, emails).ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns user addiotnal emails lists eliminating primary email entry
        /// </summary>
        /// <returns>emails in the form of list</returns>
        public async Task<UserEmails> getAdditionalEmails()
        {
            return await WebRequestUtils.getAdditionalEmails(_token).ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns Current User as recipeint object
        /// </summary>
        /// <param name="recipients">list of all recipients</param>
        public async Task<Recipient> getCurrentUserObject(List<Recipient> recipients)
        {
            return await WebRequestUtils.getCurrentUserRecipent(recipients).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets package details along with all the recipients
        /// </summary>
        /// <param name="packageId">package id</param>
        public async Task<Package> getPackage(string packageId, int? recipientID = default(int?))
        {
            // A RegistrationRequestID of 0 takes the normal path with the user's token; any other
            // value fetches the package through the shared client by that request ID, without the
            // token, and recipientID is not used.
            if (RegistrationRequestID == 0)
            {
                return await WebRequestUtils.getPackage(_token, packageId, recipientID).ConfigureAwait(false);
            }
            else
            {
                return await shareClient.GetEMGPackageAsycn(packageId, RegistrationRequestID);
            }
        }

        /// <summary>
        /// This function gets all received packages with filter criteria
        /// </summary>
        /// <param name="filter">Filter string</param>
        public async Task<List<Package>> getReceivedPackages(string filter)
        {
            return await WebRequestUtils.getReceivedPackages(_token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// This function creates user profile client
        /// </summary>
        public UserProfileClient createUserProfileClient()
        {
            return WebRequestUtils.createUserProfileClient();
        }

        /// <summary>
        /// This function updates the User profile
        /// </summary>
        /// <param name="profileClient">User profile client</param>
        /// <param name="userProfile">User Profile object</param>
        public async Task updateUserProfile(UserProfileClient profileClient, UserProfile userProfile)
        {
            await profileClient.UpdateUserProfileAsync(_token, userProfile).ConfigureAwait(false);
        }

        /// <summary>
        /// This function cancels the specified transaction
        /// </summary>
        /// <param name="packageId">package Id</param>
        /// <param name="comments">Cancel transaction comments</param>
        public async Task cancelTransaction(string packageId, string comments)
        {
            await WebRequestUtils.cancelTransaction(_token, packageId, comments).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets total count of packages
        /// </summary>
        /// <param name="filter">filter object</param>
        public async Task<int> getTransactionReportsCount(PackageFilters filter)
        {
            return await WebRequestUtils.getTransactionsReportCount(_token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets package recipient history
        /// </summary>
        /// <param name="packageId">packageId</param>
        public async Task<List<PackageRecipientHistory>> getPackageRecipientHistory(string packageId)
        {
            return await WebRequestUtils.getPackageRecipientHistory(_token, packageId).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets transaction report packages
        /// </summary>
        /// <param name="filter"> Filter object</param>
        public async Task<List<Package>> getTransactionsReport(PackageFilters filter)
        {
            return await WebRequestUtils.getTransactionsReport(_token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets all sent packages with filter criteria
        /// </summary>
        /// <param name="filter">packages static filter</param>
        public async Task<List<Package>> getSentPackages(string filter)
        {
            return await WebRequestUtils.getSentPackages(_token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns all the subscription features for current user
        /// </summary>
        public async Task<List<Feature>> getMySubscriptions()
        {
            return await WebRequestUtils.getSubscriptions(_token).ConfigureAwait(false);
        }

        /// <summary>
        /// This function returns all the sender users company list
        /// </summary>
        public async Task<List<Company>> getUserCompanies()
        {
            return await WebRequestUtils.getUserCompanies(_token, null).ConfigureAwait(false);
        }

        /// <summary>
        /// This functions updates the user new policy acceptance
        /// </summary>
        /// <param name="isAccepted"> boolean flag wheter to mark updated</param>
        public async Task updateUserPolicy(bool isAccepted)
        {
            await WebRequestUtils.updateUserPolicy(_token, isAccepted).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets all languages
        /// </summary>
        public async Task<List<Language>> getProfileLanguages()
        {
            return await WebRequestUtils.getProfileLanguages(_token).ConfigureAwait(false);
        }

        /// <summary>
        /// This function gets all timeZones
        /// </summary>
        public async Task<List<Rocket.Prinefen.API.Models.Identity.TimeZone>> getTimeZones()
        {
            // The result is copied into a List so callers get the declared type whatever
            // collection the service returns.
            return (await WebRequestUtils.getTimeZones(_token).ConfigureAwait(false)).ToList();
        }

        /// <summary>
        /// This function gets files uploaded as part of Bid Proposl and/or Agreement Package
        /// </summary>
        /// <param name="bidID">Responsive bid ID</param>
        /// <param name="transactionID">Transacion ID</param>
        /// <param name="bidTransactionID">Bid transaction ID</param>
        /// <param name="bidTransType">Bid Transmit type</param>
        public async Task<List<PackagePayload>> GetBidTransactionFilesAsync(int bidID, string transactionID, int bidTransactionID, int bidTransType)
        {
            return await this.shareClient.GetBidTransactionFilesAsync(_token, bidID, transactionID, bidTransactionID, bidTransType);
        }

        public async Task<List<PackagePayload>> GetBidTransactionFilesToEditAsync(int bidID, string transactionID, int bidTransType, int bidTransactionID)
        {
            return await this.shareClient.GetBidTransactionFilesToEditAsync(_token, bidID, transactionID, bidTransType, bidTransactionID);
        }
    }
}
