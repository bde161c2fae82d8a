using LannoTia.Data;
using LannoTia.Forms;
using LannoTia.Log;
using LannoTia.PRINEFEN;
using LannoTia.Transfer.Manager;
using LannoTia.Utils;
using Newtonsoft.Json;
using Rocket.Prinefen.API.Models.Package;
using RocketExchangeCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LannoTia.ViewModels
{
    /// <summary>
    /// The upload window: the transaction's (or bid's) files, and the files dropped on it, which are sent at once
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private static readonly ILogger logger = new Logger(typeof(MainViewModel));
        private const string MessagesPath = "pack://application:,,,/LannoTia;component/src/Messages/Messages.{0}.xaml";
        private static ResourceDictionary localizedMessages;

        private readonly Task<Package> loading;
        private string title = string.Empty;
        private string status = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="owner">not used: the window sets the view model as its DataContext</param>
        public MainViewModel(object owner, string packageID, string token, int bidID, int bidTransID, int bidTransType)
        {
            // UpdateUIProgressAction is static, so progress text goes to the most recently created
            // view model.
            Files = new ObservableCollection<FileItem>();
            TransferManager.UpdateUIProgressAction = info => Status = info;
            // Loading starts at once. The task is kept so drops made before it ends wait for the
            // package.
            loading = loadAsync(packageID, bidID, bidTransID, bidTransType);
        }

        public ObservableCollection<FileItem> Files { get; }

        public string Title
        {
            get { return title; }
            set { title = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title))); }
        }

        public string Status
        {
            get { return status; }
            set { status = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status))); }
        }

        /// <summary>
        /// The thread's culture, and the messages of the language when there are any (else English)
        /// </summary>
        public static void setCulture(string lang)
        {
            try
            {
                // An unknown language returns before anything changes, so the previous culture and
                // messages stay.
                var culture = new CultureInfo(lang);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
                logger.LogWarningMessage("Unknown language " + lang);
                return;
            }

            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (localizedMessages != null)
            {
                // At most one localized dictionary stays merged, so the old one is removed before
                // a new one is tried.
                dictionaries.Remove(localizedMessages);
            }
            localizedMessages = null;
            // The full name is tried first, then the neutral one: "de-AT" tries
            // Messages.de-AT.xaml, then Messages.de.xaml. Distinct avoids loading "en" twice.
            foreach (string name in new[] { lang, lang.Split('-')[0] }.Distinct())
            {
                try
                {
                    localizedMessages = new ResourceDictionary { Source = new Uri(string.Format(MessagesPath, name)) };
                    dictionaries.Add(localizedMessages);
                    return;
                }
                catch (IOException)
                {
                    // no messages in this language
                }
            }
        }

        private async Task<Package> loadAsync(string packageID, int bidID, int bidTransID, int bidTransType)
        {
            try
            {
                Package package;
                if (bidID != 0)
                {
                    var bid = await PRINEFENManager.Instance.GetBidPacakgeAsync(bidID).ConfigureAwait(false);
                    // The bid transaction ID and type come from the URL, not from the server's
                    // reply.
                    bid.BidTransactionID = bidTransID;
                    bid.BidTransactionType = bidTransType;
                    package = bid;
                }
                else
                {
                    package = await PRINEFENManager.Instance.getPackage(packageID).ConfigureAwait(false);
                }
                // The awaits above may resume off the window's thread, so bound properties and
                // Files are set through the dispatcher.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Title = string.Format((string)Application.Current.Resources["UploadTitle"], package.TransactionRefNumber);
                    Status = (string)Application.Current.Resources["DropFilesHere"];
                    foreach (var payload in package.Payloads)
                    {
                        Files.Add(new FileItem(payload.FileName, package.PackageID, payload.FileGuid, payload.CreatedByCompanyName));
                    }
                });
                return package;
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.HandleException(ex);
                // A package that cannot be loaded ends the process, so the null return is never
                // seen by AddFiles.
                Environment.Exit(0);
                return null;
            }
        }

        /// <summary>
        /// Adds the dropped files and folders to the transaction (a bid gives each a FileGuid) and sends them
        /// </summary>
        public async void AddFiles(string[] files)
        {
            // An exception escaping an async void method would reach the dispatcher unhandled, so
            // everything is caught here.
            try
            {
                var package = await loading;
                // a file still in transfer is refused before the transaction's payloads change, as the download dialog does
                string busyFile = CommonUtils.isAnyFileInProcess(new Dictionary<string, List<PackagePayload>>
                {
                    [package.TransactionRefNumber] = files.Select(f => new PackagePayload { FileName = Path.GetFileName(f) }).ToList()
                });
                if (busyFile != null)
                {
                    CustomMessageBox.Show(string.Format((string)Application.Current.Resources["FileInTransfer"], busyFile), false);
                    return;
                }
                // Entries that are neither an existing file nor a folder are left out of the
                // payload request.
                var fileInfos = files.Where(File.Exists).Select(f => new FileInfo(f)).ToList();
                var folders = files.Where(Directory.Exists).Select(f => new DirectoryInfo(f)).ToList();
                if (package is BidPackage bid)
                {
                    var request = (BidPackage)WebRequestUtils.fillPackage(new BidPackage
                    {
                        BidID = bid.BidID,
                        BidTransactionID = bid.BidTransactionID,
                        BidTransactionType = bid.BidTransactionType,
                        PackageID = bid.PackageID
                    }, fileInfos, folders);
                    // ConfigureAwait(true) keeps the code on the window's thread, because Files is
                    // changed right after.
                    var added = await PRINEFENManager.Instance.AddFilesToBidAsync(request).ConfigureAwait(true);
                    // the drop's own copy of the bid: an upload still running keeps the payloads it sends and activates
                    package = JsonConvert.DeserializeObject<BidPackage>(JsonConvert.SerializeObject(bid));
                    package.Payloads = added.Payloads;
                }
                else
                {
                    WebRequestUtils.fillPackage(package, fileInfos, folders);
                    await PRINEFENManager.Instance.UpdatePackagePayloads(package).ConfigureAwait(true);
                }
                foreach (var file in files)
                {
                    Files.Add(new FileItem(Path.GetFileName(file), package.PackageID));
                }
                // compressing, encrypting and sending run off the window's thread
                await Task.Run(() => TransferManager.Instance.startUploadTransfer(files.ToList(), package, notifySending)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Called from the upload's thread, so the status is set through the dispatcher.
        /// </summary>
        private void notifySending()
        {
            Application.Current.Dispatcher.InvokeAsync(() => Status = (string)Application.Current.Resources["FilesSent"]);
        }
    }
}
