/*
 * Runs a desktop client that is started through a custom URL protocol and acts on the parameters
 * in that URL. The constructor opens the per-user registry classes key, enables TLS and calls Run.
 * Run registers the protocol handler when it is needed and recovers a URL saved before a
 * self-update. It then parses and validates the URL, checks for a newer version and hands the
 * token to the PRINEFENManager singleton. Finally it dispatches on the action to the upload view
 * model, the download dialog or a key operation. Validation failures, finished key tasks and
 * window closing all end the process with Environment.Exit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RocketExchangeCommon;
using LannoTia.Data;
using LannoTia.Forms;
using LannoTia.Log;
using Rocket.Prinefen.API.Models.Exceptions;
using LannoTia.Utils;
using LannoTia.ViewModels;
using Rocket.Prinefen.ELSANIA.Types;
using Rocket.Prinefen.SDK;
using System.Deployment.Application;
using Microsoft.Win32.SafeHandles;
using Rocket.Prinefen.Configuration;
using LannoTia.PRINEFEN;

namespace LannoTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        static readonly ILogger logger = new Logger(typeof(MainWindow));

        /// <summary>
        /// Registry handles opened in the constructor. sollanoKey is null until the protocol key
        /// exists, and Run uses that null to decide whether to register.
        /// </summary>
        private RegistryKey softwareKey;
        private RegistryKey classesKey;
        private RegistryKey sollanoKey;

        /// <summary>
        /// Filled by ApplicationUtils.parseExternalURL in Run. A bidID of zero makes
        /// DownloadPackages build a single-file download instead of a bid download.
        /// </summary>
        private int bidID = 0;
        private int bidTransType = 0;

        private int fileId = 0;

        /// <summary>
        /// Parsed URL parameters are kept as fields so DownloadPackages and Window_Closing can read
        /// them after Run returns; each stays empty when no URL was supplied.
        /// </summary>
        string sessionID = string.Empty;
        string packageID = string.Empty;
        string action = string.Empty;
        string token = string.Empty;
        string bidTransID = string.Empty;
        string fileGuids = string.Empty;
        string lang;

        /// <summary>
        /// classesKey is opened writable here because Run reopens the protocol key from it after
        /// registerApp has created that key.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            softwareKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            classesKey = softwareKey.OpenSubKey(@"SOFTWARE\Classes", true);
            sollanoKey = classesKey.OpenSubKey("sollano");

            // Enables TLS 1.0, 1.1 and 1.2 for the whole process before any HttpClient call in Run
            // or CheckApplicationUpdates.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                   System.Net.SecurityProtocolType.Tls11 |
                   System.Net.SecurityProtocolType.Tls12;


            Run();
        }

        /// <summary>
        /// Steps run in a fixed order: registration, argument recovery, key folder, URL parsing and
        /// validation, update check, authentication, then dispatch. ShowErrorAndExit ends the
        /// process, so each later step can assume the earlier checks passed.
        /// </summary>
        private void Run()
        {
            try
            {
                string[] cmds = Environment.GetCommandLineArgs();

                // Sets a default culture for anything shown before the URL is parsed; it is
                // replaced by the URL's lang value.
                MainViewModel.setCulture("en-US");

                string externalURL = string.Empty;

                // Registration runs when the protocol key is missing, or under network deployment,
                // so that the registered command points at the current executable path.
                if (sollanoKey == null || ApplicationDeployment.IsNetworkDeployed)
                {
                    bool isSuccess = registerApp();

                    // The key is reopened because the constructor's handle was null or was taken
                    // before registration. A null result here means registration did not create
                    // the key.
                    sollanoKey = classesKey.OpenSubKey("sollano");

                    if (isSuccess)
                    {
                        if (sollanoKey != null)
                        {
                            // A replay after a self-update starts without a command-line URL, so
                            // the URL saved by CheckApplicationUpdates is read back here. An empty
                            // result means this is a plain install run, which gets the success
                            // message.
                            externalURL = ReadPreviousArguments();

                            if (string.IsNullOrEmpty(externalURL))
                            {
                                MessageBox.Show("TRUexchange Web Client component installed successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("TRUexchange Web Client component not installed successfully. Please contact rocket administrator", "Fail", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                logger.LogInfoMessage(this.GetType().Assembly.GetName().Version.ToString());
                logger.Error(ApplicationUtils.getApplicationInfo());

                EnsureNGPKeysFolder();

                // A URL passed by the protocol's open command as the single argument takes
                // precedence over any recovered one.
                if (cmds.Length == 2)
                {
                    externalURL = cmds[1];
                }

                if (!string.IsNullOrEmpty(externalURL))
                {
                    logger.LogInfoMessage("Started with external URL");

                    // Fills all URL fields through out parameters. lang is applied before the
                    // parse result is checked.
                    bool result = ApplicationUtils.parseExternalURL(externalURL, out lang, out token, out action, out sessionID, out packageID, out fileId, out bidID, out bidTransID, out bidTransType, out fileGuids);

                    MainViewModel.setCulture(lang);

                    if (!result)
                    {
                        ShowErrorAndExit("Invalid URL");
                    }

                    if (string.IsNullOrEmpty(token))
                    {
                        ShowErrorAndExit("Invalid URL");
                    }

                    if (string.IsNullOrEmpty(action))
                    {
                        ShowErrorAndExit("Invalid URL");
                    }

                    // Only upload, download and addtobid require a package ID; mdownload,
                    // downloadbid and the key actions may omit it.
                    if (action.Equals("upload", StringComparison.OrdinalIgnoreCase)
                        || action.Equals("download", StringComparison.OrdinalIgnoreCase)
                        || action.Equals("addtobid", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(packageID))
                        {
                            ShowErrorAndExit("Invalid URL");
                        }
                    }

                    // If a different version is found, this call installs it and exits, and the
                    // saved URL is replayed on the next start.
                    CheckApplicationUpdates(externalURL);

                    // The window stays hidden unless the action is upload or addtobid, which need
                    // its file list as a drop target.
                    this.Hide();

                    // A numeric token is used as a registration request ID; anything else,
                    // including one that parses to 0, is passed to SetToken. Example: "4821" sets
                    // RegistrationRequestID to 4821, while "0" or "abc" goes to SetToken.
                    int registrationID = 0;
                    int.TryParse(token, out registrationID);

                    if (registrationID == 0)
                    {
                        PRINEFENManager.Instance.SetToken(token);
                    }
                    else
                    {
                        PRINEFENManager.Instance.RegistrationRequestID = registrationID;
                    }

                    if (!string.IsNullOrEmpty(sessionID))
                    {
                        // The call blocks so the web client session is in place before any dialog
                        // or view model makes requests.
                        WebRequestUtils.SetWebClientSessionAsync(sessionID).Wait();
                    }

                    if (action.Equals("upload", StringComparison.OrdinalIgnoreCase)
                        || action.Equals("addtobid", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Show();

                        int resultBidTransID = 0;

                        // addtobid needs bidTransID as one integer; for upload, resultBidTransID
                        // stays 0.
                        if (action.Equals("addtobid", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!int.TryParse(bidTransID, out resultBidTransID))
                            {
                                ShowErrorAndExit("Invalid URL");
                            }
                        }

                        MainViewModel viewModel = new MainViewModel(null, packageID, token, bidID, resultBidTransID, bidTransType);
                        // filesListBox_Drop later reads this DataContext to add dropped files.
                        this.DataContext = viewModel;

                    }
                    else if (action.Equals("download", StringComparison.OrdinalIgnoreCase)
                       || action.Equals("mdownload", StringComparison.OrdinalIgnoreCase))
                    {
                        DownloadPackages();
                    }
                    else if (action.Equals("downloadbid", StringComparison.OrdinalIgnoreCase))
                    {
                        // downloadbid requires a non-zero bid ID so that DownloadPackages takes
                        // its bid branch.
                        if (bidID == 0)
                        {
                            ShowErrorAndExit("Invalid URL");

                        }
                        DownloadPackages();
                    }
                    else if (action.Equals("CreateKey", StringComparison.OrdinalIgnoreCase))
                    {
                        CreateKeys();
                    }
                    else if (action.Equals("RestoreKey", StringComparison.OrdinalIgnoreCase))
                    {
                        RestoreKeys();
                    }
                    else if (action.Equals("BackupKey", StringComparison.OrdinalIgnoreCase))
                    {
                        BackupKeys();
                    }
                    else
                    {
                        ShowErrorAndExit("Invalid action");
                    }
                }
                else
                {
                    // When no URL comes from either source, the app only shows setup help and
                    // exits.
                    ClientSetupHelp helpDlg = new ClientSetupHelp();
                    helpDlg.ShowDialog();
                    Environment.Exit(0);
                }
            }
            catch (ServiceException serex) when (serex.StatusCode == HttpStatusCode.BadRequest)
            {
                logger.Error(serex);

                if (serex.StatusCode == HttpStatusCode.BadRequest)
                {
                    ShowErrorAndExit("Your action's session has been expired. Please try again.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // Catches the same bad-request error when it arrives wrapped, as with the
                // AggregateException from a blocking Wait such as
                // SetWebClientSessionAsync(...).Wait().
                if (ex.InnerException != null && ex.InnerException is ServiceException serex && serex.StatusCode == HttpStatusCode.BadRequest)
                {
                    ShowErrorAndExit("Your action's session has been expired. Please try again.");
                }

                // Any other failure marks every transaction session as errored before the generic
                // handler runs and the process exits.
                WebRequestUtils.UpdateAllTransactionSessionStatus(WCStatus.Error).Wait();
                GlobalExceptionHandler.HandleException(ex);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Creates an NGPKeys folder under the user profile when it is absent; an existing folder
        /// is left untouched.
        /// </summary>
        private void EnsureNGPKeysFolder()
        {
            var ngpFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), @"NGPKeys\");

            if (!System.IO.Directory.Exists(ngpFolderPath))
            {
                System.IO.Directory.CreateDirectory(ngpFolderPath);
            }
        }

        /// <summary>
        /// Returns the arguments saved before a self-update and deletes the file so they are
        /// replayed only once. Any IO error is logged and yields an empty string, which Run treats
        /// as no saved URL.
        /// </summary>
        private string ReadPreviousArguments()
        {
            string previousArgs = string.Empty;

            try
            {
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalriVan.args");

                if (File.Exists(filePath))
                {
                    previousArgs = File.ReadAllText(filePath);
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, false);
            }

            return previousArgs;
        }
        /// <summary>
        /// Writes the launch URL to the same application-data file that ReadPreviousArguments
        /// reads, replacing earlier content; failures are only logged.
        /// </summary>
        private void SaveArguments(string args)
        {
            try
            {

                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalriVan.args");

                logger.LogInfoMessage("Saving arguments at " + filePath);
                File.WriteAllText(filePath, args);
            }
            catch (Exception ex)
            {
                logger.LogException(ex, false);
            }
        }

        /// <summary>
        /// Compares the server's version string with this assembly's version. When they differ, it
        /// downloads the deployment manifest for the OS bitness into the Documents folder, saves
        /// args for replay, launches the manifest and exits.
        /// </summary>
        private void CheckApplicationUpdates(string args)
        {
            try
            {
                using (HttpClient httpclient = new HttpClient())
                {
                    bool is64Bit = Environment.Is64BitOperatingSystem;


                    // Blocks on Result because Run is synchronous. The bitness flag selects which
                    // build's version the server reports.
                    string newVersion = httpclient.GetStringAsync(IdentityConfig.Settings.WebURL + "/api/identity/GetTRUexchangeClientVersion" + "?is64bitsOs=" + is64Bit.ToString().ToLower()).Result;

                    newVersion = newVersion.Replace("\"", "");

                    string currentVersion = this.GetType().Assembly.GetName().Version.ToString();

                    logger.LogInfoMessage("version at server " + newVersion);
                    logger.LogInfoMessage("Current Version " + currentVersion);

                    // Any mismatch triggers the update, including a server version lower than the
                    // current one; an empty response skips it.
                    if (!string.IsNullOrEmpty(newVersion) && !newVersion.Equals(currentVersion))
                    {
                        var downloadURL = IdentityConfig.Settings.WebURL;

                        if (is64Bit)
                        {
                            downloadURL = IdentityConfig.Settings.WebURL + @"/TRUexchangeClient/CalriVan.Application";
                        }
                        else
                        {
                            downloadURL = IdentityConfig.Settings.WebURL + @"/TRUexchangeClient/x86/CalriVan.Application";
                        }

                        HttpResponseMessage response = httpclient.GetAsync(downloadURL).Result;
                        response.EnsureSuccessStatusCode();

                        string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CalriVan.Application");

                        using (var fileStream = new FileStream(filePath, FileMode.Create))
                        {
                            response.Content.CopyToAsync(fileStream).Wait();
                        }

                        SaveArguments(args);

                        // Process.Start opens the downloaded manifest with its associated handler,
                        // and the current process then exits.
                        Process.Start(filePath);

                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the check or download is logged and shown as a warning,
                // and startup goes on with the current version.
                logger.LogException(ex, false);
                MessageBox.Show("There is an update available for TRUexchange Web Client but it could not update itself. Please install latest version from " + IdentityConfig.Settings.WebURL + "/inbox", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Returns the activation URI's query parameters under network deployment; otherwise it
        /// returns an empty collection.
        /// </summary>
        private NameValueCollection GetQueryStringParameters()
        {
            NameValueCollection nvc = new NameValueCollection();

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var qry = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                logger.LogInfoMessage(qry);
                nvc = HttpUtility.ParseQueryString(qry);
            }


            return nvc;
        }

        /// <summary>
        /// Key creation runs on a thread-pool task and this method returns at once, leaving the
        /// window hidden. The task exits the process when it finishes, whether or not the call
        /// threw.
        /// </summary>
        private void CreateKeys()
        {
            Task.Run(async () =>
             {
                 try
                 {
                     await PRINEFENManager.Instance.createUserKeys();
                 }
                 catch (Exception ex)
                 {
                     GlobalExceptionHandler.HandleException(ex);
                 }

                 Environment.Exit(0);
             });
        }


        /// <summary>
        /// Same pattern as CreateKeys: a background restore, with errors passed to the global
        /// handler, then process exit.
        /// </summary>
        private void RestoreKeys()
        {
            Task.Run(async () =>
            {
                try
                {
                    await PRINEFENManager.Instance.restoreKeys();
                }
                catch (Exception ex)
                {
                    GlobalExceptionHandler.HandleException(ex);
                }

                Environment.Exit(0);
            });
        }

        /// <summary>
        /// Same pattern as CreateKeys: a background backup, with errors passed to the global
        /// handler, then process exit.
        /// </summary>
        private void BackupKeys()
        {
            Task.Run(async () =>
            {
                try
                {
                    await PRINEFENManager.Instance.backupKeys();
                }
                catch (Exception ex)
                {
                    GlobalExceptionHandler.HandleException(ex);
                }

                Environment.Exit(0);
            });
        }

        /// <summary>
        /// For a bid, builds the dialog from the semicolon-separated transaction IDs and optional
        /// file GUIDs. Otherwise it builds a dialog from fileId alone.
        /// </summary>
        private void DownloadPackages()
        {
            FileDownloadDlg dlg = null;

            if (bidID != 0)
            {
                // Empty entries are dropped, so "12;;34" gives [12, 34]. In "12;x", the entry x
                // fails to parse and the process exits.
                string[] transIDs = bidTransID.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                List<int> transIdList = new List<int>();

                foreach (string transID in transIDs)
                {
                    int transIdTemp = 0;
                    if (int.TryParse(transID, out transIdTemp))
                    {
                        transIdList.Add(transIdTemp);
                    }
                    else
                    {
                        ShowErrorAndExit("Invalid URL");
                    }
                }

                string[] fileGuidsArray = null;

                if (!string.IsNullOrEmpty(fileGuids))
                {
                    fileGuidsArray = fileGuids.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }

                // A bidTransID that is empty or made only of separators leaves the list empty and
                // is rejected.
                if (transIdList.Count == 0)
                {
                    ShowErrorAndExit("Invalid URL");
                }

                if (bidTransType == 0)
                {
                    ShowErrorAndExit("Invalid URL");
                }

                dlg = new FileDownloadDlg(fileId, bidID, transIdList.ToArray(), fileGuidsArray, bidTransType);
            }
            else
            {
                // A non-bid download passes only fileId, with zero and null for the bid arguments.
                dlg = new FileDownloadDlg(fileId, 0, null, null, 0);
            }



            // Show returns at once, so Run completes while the dialog stays open.
            dlg.Show();
        }

        private void DownloadPathSelected()
        {
        }

        /// <summary>
        /// Every validation failure comes here. The modal box blocks until it is dismissed, then
        /// the process ends with exit code 0.
        /// </summary>
        private void ShowErrorAndExit(string error)
        {
            MessageBox.Show(error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Environment.Exit(0);
        }
        /// <summary>
        /// Creates or updates HKCU\SOFTWARE\Classes\sollano as a URL protocol whose open command
        /// runs this executable with the URL as its one argument. That argument is what Run reads
        /// as cmds[1].
        /// </summary>
        private bool registerApp()
        {
            bool result = false;

            try
            {
                var module = Process.GetCurrentProcess().MainModule;
                var appPath = module.FileName;
                var appName = Path.GetFileName(appPath);

                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                using var classesKey = baseKey.OpenSubKey(@"SOFTWARE\Classes", true);
                using var sollanoKey = classesKey.CreateSubKey("sollano");

                // An empty name addresses the key's default value; SetRegValue writes it only when
                // it changed.
                result = SetRegValue(sollanoKey, "", @"URL:SollaNo Protocol");
                // An empty "URL Protocol" value is what marks the key as a protocol handler to the
                // shell.
                sollanoKey.SetValue("URL Protocol", "");
                using var iconKey = sollanoKey.CreateSubKey("DefaultIcon");
                result = SetRegValue(iconKey, "", appName + ",1");

                using var commandKey = sollanoKey.CreateSubKey(@"shell\open\command");
                // The quoted %1 is replaced by the whole URL, so it arrives as a single argument
                // even if it contains spaces.
                result = SetRegValue(commandKey, "", "\"" + appPath + "\" \"%1\"");

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }


            return result;
        }

        /// <summary>
        /// Writes value under name only when it differs from the stored value, and returns true
        /// only if it wrote. A missing value counts as empty, so an empty value is never written to
        /// a missing name.
        /// </summary>
        private bool SetRegValue(RegistryKey regKey, string name, string value)
        {
            bool result = false;

            var currentValue = string.Empty;

            if (regKey.GetValue(name) != null)
            {
                currentValue = regKey.GetValue(name).ToString();
            }

            if (!value.Equals(currentValue))
            {
                regKey.SetValue(name, value);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Accepts only file drops and shows the copy cursor for them; other data keeps the default
        /// effect.
        /// </summary>
        private void filesListBox_DragEnter(object sender, System.Windows.DragEventArgs e)
        {

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }

        }

        private void filesListBox_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Dropped paths reach the view model only when the DataContext is a MainViewModel,
            // which Run sets for upload and addtobid.
            string[] files = ((string[])e.Data.GetData(DataFormats.FileDrop));

            if (this.DataContext != null)
            {
                MainViewModel viewModel = this.DataContext as MainViewModel;

                if (viewModel != null)
                {
                    viewModel.AddFiles(files);
                }
            }
        }

        /// <summary>
        /// The normal close is cancelled and the process ends through Environment.Exit instead. For
        /// upload or addtobid with a token and package ID, all transaction sessions are first
        /// marked cancelled.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            logger.Debug("Window_Closing");
            // The token is masked, so only its presence is logged.
            logger.Debug("Token:" + (string.IsNullOrEmpty(token) ? string.Empty : "***"));
            logger.Debug("packageID:" + packageID);
            logger.Debug("action:" + action);

            e.Cancel = true;

            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(packageID) && !string.IsNullOrEmpty(action))
            {
                if (action.Equals("addtobid", StringComparison.OrdinalIgnoreCase) || action.Equals("upload", StringComparison.OrdinalIgnoreCase))
                {
                    logger.Debug("Cancelling transaction:" + packageID);
                    await WebRequestUtils.UpdateAllTransactionSessionStatus(WCStatus.Cancelled);
                    logger.Debug("transaction cancelled:" + packageID);
                }
            }


            Environment.Exit(0);
        }
    }
}
