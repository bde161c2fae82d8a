/*
 * Runs one package's download through PRINEFENManager. Its progress row is created on the first
 * start and reused on resume or retry. Files are registered with TransferManager under ref number
 * plus file name for the run and removed in finally. onNotify keeps completedFiles up to date, and
 * the list is passed into each run. On success the work folder is deleted and finishAction runs.
 * Cancel or pause goes to stopped, a key error on a first start removes the row and rethrows, and
 * other errors mark the row and the session transaction as Error.
 */
using LannoTia.Data;
using LannoTia.Log;
using LannoTia.PRINEFEN;
using LannoTia.Transfer.Data;
using LannoTia.Transfer.Manager;
using LannoTia.Utils;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.ELSANIA.Types.Models;
using Rocket.PRINEFEN.ELSANIA;
using RocketExchangeProgressBarControl;
using RocketExchangeProgressBarControl.ProgressTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LannoTia.Transfer.Item
{
    /// <summary>
    /// A transaction's download into the chosen folder through a temporary folder, shown as a row of the progress window
    /// that can pause, resume, retry and cancel it
    /// </summary>
    public class DownloadTransferItem : TransferItem
    {
        private static readonly ILogger logger = new Logger(typeof(DownloadTransferItem));

        private readonly string localPath;
        private readonly List<PackagePayload> payloads;
        private readonly string newFileName;
        private readonly List<string> completedFiles = new List<string>();
        private Progress<ProgressInfo> progress;

        public DownloadTransferItem(Package package, string localPath, List<PackagePayload> payloads, Action finish, string newFileName) : base(package)
        {
            this.localPath = localPath;
            this.payloads = payloads;
            this.finishAction = finish;
            this.newFileName = newFileName;
            // One work folder per transaction under local app data, e.g. ref R1 gives
            // ...\Temp\NGPDownloads\R1.
            workFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "NGPDownloads", package.TransactionRefNumber);
        }

        /// <param name="Resume">started again from the progress window: key errors are shown there instead of being handed to TransferManager</param>
        public override async Task start(bool Resume = false)
        {
            // A new source on each start, because the previous one may already be cancelled.
            tokenSource = new CancellationTokenSource();
            active = true;
            if (progress == null)
            {
                var files = payloads.Select(p => new FileProgressItem { FileName = p.FileName }).ToList();
                // The row's resume callback blocks on a new start with Resume true; its cancel
                // callback ignores its argument.
                progress = await ProgressManager.Instance.createDownloadProgress(files, package.TransactionRefNumber, onNotify, () => start(true).Wait(), _ => cancel()).ConfigureAwait(false);
                // FileSize is multiplied by 1024 for the row's total, e.g. files of 100 and 50
                // give 153600; each size is cast to long before the sum.
                ProgressManager.Instance.changeProgressTotalSize(payloads.Sum(p => (long)p.FileSize) * 1024, package.TransactionRefNumber);
                await ProgressManager.Instance.ShowProgressWindow().ConfigureAwait(false);
            }
            // two files of one name (a bid's, from different companies) are one name in transfer
            var fileNames = payloads.Select(p => p.FileName).Distinct().ToList();
            foreach (var fileName in fileNames)
            {
                TransferManager.Instance.addFile(package.TransactionRefNumber + fileName, new FileProgressData());
            }
            try
            {
                await PRINEFENManager.Instance.downloadFiles(localPath, package, payloads, completedFiles, progress, workFolder, tokenSource, newFileName).ConfigureAwait(false);
                deleteTemporaryFolder();
                finishAction?.Invoke();
            }
            catch (OperationCanceledException)
            {
                // Pause and cancel both end up here; stopped tells them apart by the row's status.
                await stopped().ConfigureAwait(false);
            }
            catch (DataExchangeException e) when (!Resume && (e.ErrorCode == ErrorMessages.PRIVATE_KEY_NOT_FOUND || e.ErrorCode == ErrorMessages.INVALID_KEY_PAIR))
            {
                // On a first start, a key error removes the row and rethrows so the caller can
                // resolve the keys; on a resumed start the same error goes to the Error handling
                // below.
                await ProgressManager.Instance.removeProgress(package.TransactionRefNumber).ConfigureAwait(false);
                throw;
            }
            catch (Exception e)
            {
                logger.LogException(e);
                // The row stays in place, marked Error, and the session transaction is marked
                // Error too.
                ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Error);
                await setSessionStatus(package.PackageID, WCStatus.Error).ConfigureAwait(false);
            }
            finally
            {
                // Runs on every outcome, including a pause, so the files leave TransferManager; a
                // resumed start adds them again.
                foreach (var fileName in fileNames)
                {
                    TransferManager.Instance.removeFile(package.TransactionRefNumber + fileName);
                }
                active = false;
            }
        }

        private void onNotify(ProgressInfo info)
        {
            if (info.Action == Actions.Downloading)
            {
                // Only the byte counts of the Downloading phase reach TransferManager.
                TransferManager.Instance.fileBytesRead(package.TransactionRefNumber + info.FileName, info.BytesExchanged);
            }
            // the file is in the chosen folder once its decryption or decompression completed (an extraction that
            // follows decryption has not): a resumed or retried download goes on with the others
            if (info.Action == Actions.UnCompressing)
            {
                completedFiles.Remove(info.FileName);
            }
            else if ((info.Action == Actions.UnCompressionCompleted || info.Action == Actions.DecryptionCompleted) && !completedFiles.Contains(info.FileName))
            {
                completedFiles.Add(info.FileName);
            }
            CommonUtils.updateAutoProtocolPort(info);
        }

        private void deleteTemporaryFolder()
        {
            // Deleted recursively, together with any partial files left in it.
            if (Directory.Exists(workFolder))
            {
                Directory.Delete(workFolder, true);
            }
        }
    }
}
