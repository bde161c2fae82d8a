/*
 * Collects the downloads before the window is used. In bid mode it makes one package per bid
 * transaction, copied from the bid and narrowed to the chosen file GUIDs; otherwise it takes the
 * session's transactions, narrowed to one file id. Each package goes into downloads and the list
 * box with its payloads. Download checks the folder and busy files, saves the folder, hides the
 * window and runs every non-empty transfer on the thread pool; finish counts them down through
 * running and exits the process at zero. Closing before started is set cancels the session's
 * transactions and exits.
 */
using LannoTia.Data;
using LannoTia.PRINEFEN;
using LannoTia.Transfer.Manager;
using LannoTia.Utils;
using Newtonsoft.Json;
using Rocket.Prinefen.API.Models.Package;
using RocketExchangeCommon;
using RocketExchangeProgressBarControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LannoTia.Forms
{
    /// <summary>
    /// Downloads the web client session's transactions, or a bid's transactions, into the folder the user picks;
    /// the program ends when every download is done
    /// </summary>
    public partial class FileDownloadDlg : Window
    {
        private readonly int fileId;
        private readonly int bidID;
        private readonly int[] bidTransIDs;
        private readonly string[] fileGuids;
        private readonly int bidTransType;
        /// <summary>
        /// Pairs of a package and the payloads to fetch for it; a pair can have no payloads, and
        /// the download button skips such pairs.
        /// </summary>
        private readonly List<KeyValuePair<Package, List<PackagePayload>>> downloads = new List<KeyValuePair<Package, List<PackagePayload>>>();
        /// <summary>
        /// Transfers not yet over; finish decrements it from several threads.
        /// </summary>
        private int running;
        /// <summary>
        /// Set once downloads begin; from then on closing no longer cancels the session.
        /// </summary>
        private bool started;

        /// <param name="fileId">only this file of the transaction, or 0 for all</param>
        /// <param name="fileGuids">only these files of the bid transactions, or null for all</param>
        public FileDownloadDlg(int fileId, int bidID, int[] bidTransIDs, string[] fileGuids, int bidTransType)
        {
            InitializeComponent();
            this.fileId = fileId;
            this.bidID = bidID;
            this.bidTransIDs = bidTransIDs;
            this.fileGuids = fileGuids;
            this.bidTransType = bidTransType;
            folderTextBox.Text = CommonUtils.getDownloadPath()?.FullName ?? string.Empty;
            // TransferManager may report progress from any thread, so the text update is sent to
            // the window's dispatcher.
            TransferManager.UpdateUIProgressAction = info => Dispatcher.InvokeAsync(() => statusText.Text = info);
            // Loading waits for the window, and the continuations after each await in loadAsync
            // add list box items on the window's thread.
            Loaded += async (sender, e) => await loadAsync();
        }

        private async Task loadAsync()
        {
            try
            {
                // A nonzero bid id selects bid mode; the web client session is not read then.
                if (bidID != 0)
                {
                    var bid = await PRINEFENManager.Instance.GetBidPacakgeAsync(bidID);
                    foreach (int bidTransID in bidTransIDs)
                    {
                        var files = await PRINEFENManager.Instance.GetBidTransactionFilesAsync(bidID, bid.PackageID, bidTransID, bidTransType);
                        // The JSON round trip gives each bid transaction its own copy of the bid,
                        // so setting its IDs and ref number leaves bid and the other copies
                        // unchanged; e.g. ref R and transaction 7 give R-7.
                        var package = JsonConvert.DeserializeObject<BidPackage>(JsonConvert.SerializeObject(bid));
                        package.BidTransactionID = bidTransID;
                        package.BidTransactionType = bidTransType;
                        package.TransactionRefNumber = bid.TransactionRefNumber + "-" + bidTransID;
                        package.Payloads = files.Where(f => fileGuids == null || fileGuids.Contains(f.FileGuid)).ToList();
                        add(package, package.Payloads);
                    }
                }
                else
                {
                    // This mode has nothing to download without a web client session; the thrown
                    // error is shown and ends the program through the catch below.
                    if (WebRequestUtils.Session == null)
                    {
                        throw new InvalidOperationException((string)Application.Current.Resources["NoDownloadSession"]);
                    }
                    foreach (var transaction in WebRequestUtils.Session.Transactions)
                    {
                        var package = await PRINEFENManager.Instance.getPackage(transaction.TransactionId);
                        // A fileId of 0 keeps every payload; otherwise only that file is kept, so
                        // a package may end up with none.
                        add(package, package.Payloads.Where(p => fileId == 0 || p.FileId == fileId).ToList());
                    }
                }
                statusText.Text = (string)Application.Current.Resources["SelectDownloadFolder"];
                // The button stays disabled when no package has any payload, e.g. a fileId that
                // matches nothing.
                downloadButton.IsEnabled = downloads.Any(d => d.Value.Count > 0);
            }
            catch (Exception ex)
            {
                // Any load failure is shown, then the process exits with code 0.
                GlobalExceptionHandler.HandleException(ex);
                Environment.Exit(0);
            }
        }

        private void add(Package package, List<PackagePayload> payloads)
        {
            downloads.Add(new KeyValuePair<Package, List<PackagePayload>>(package, payloads));
            foreach (var payload in payloads)
            {
                filesListBox.Items.Add(package.TransactionRefNumber + ": " + payload.FileName);
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = folderTextBox.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    folderTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private async void downloadButton_Click(object sender, RoutedEventArgs e)
        {
            string folder = folderTextBox.Text;
            if (!Directory.Exists(folder))
            {
                CustomMessageBox.Show((string)Application.Current.Resources["InvalidDownloadFolder"], false);
                return;
            }
            var transfers = downloads.Where(d => d.Value.Count > 0).ToList();
            // Keyed by transaction ref number; a non-null result names a file already in transfer,
            // and nothing starts.
            string busyFile = CommonUtils.isAnyFileInProcess(transfers.ToDictionary(d => d.Key.TransactionRefNumber, d => d.Value));
            if (busyFile != null)
            {
                CustomMessageBox.Show(string.Format((string)Application.Current.Resources["FileInTransfer"], busyFile), false);
                return;
            }

            // The folder is remembered only once a download really starts.
            UserSettings.Default.DownloadPath = folder;
            UserSettings.Default.Save();
            // After this, Window_Closing no longer cancels; running starts at the number of
            // transfers that finish counts down.
            started = true;
            running = transfers.Count;
            Hide();
            // off the window's thread: none of them may wait on it while another holds the progress window
            await Task.WhenAll(transfers.Select(d => Task.Run(() => downloadAsync(d.Key, d.Value, folder))));
        }

        private async Task downloadAsync(Package package, List<PackagePayload> payloads, string folder)
        {
            try
            {
                // finish is handed to TransferManager together with the package.
                await TransferManager.Instance.startDownloadTransfer(package, payloads, folder, finish);
                // a key problem the user did not resolve took the transfer's row away: it is over too
                if (string.IsNullOrEmpty(ProgressManager.Instance.getActionStatus(package.TransactionRefNumber)))
                {
                    finish();
                }
            }
            catch (Exception ex)
            {
                // A failed transfer still counts down, so the remaining transfers can still end
                // the program.
                GlobalExceptionHandler.HandleException(ex);
                finish();
            }
        }

        /// <summary>
        /// A download completed or was cancelled; after the last one the program ends
        /// </summary>
        private void finish()
        {
            // Interlocked keeps the count right when transfers end on different thread-pool
            // threads; only the call that reaches zero exits, e.g. with 3 transfers the third
            // finish does.
            if (Interlocked.Decrement(ref running) == 0)
            {
                Environment.Exit(0);
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!started)
            {
                // Before any download, closing is held back until every session transaction is
                // marked Cancelled, then the process exits; after start, the window closes
                // normally.
                e.Cancel = true;
                await WebRequestUtils.UpdateAllTransactionSessionStatus(WCStatus.Cancelled);
                Environment.Exit(0);
            }
        }
    }
}
