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
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LannoTia.Transfer.Item
{
    /// <summary>
    /// Sends files to a transaction or a bid (compressed or encrypted, uploaded, the transaction marked sent or the bid
    /// files activated), shown as a row of the progress window that can pause, resume, retry and cancel it
    /// </summary>
    public class UploadTransferItem : TransferItem
    {
        private static readonly ILogger logger = new Logger(typeof(UploadTransferItem));

        /// <summary>
        /// The drops' uploads share the transaction's work folder and row: each holds this from its start until it
        /// completes, fails or is cancelled (a paused one keeps it), so they run one after another
        /// </summary>
        private static readonly SemaphoreSlim sending = new SemaphoreSlim(1);

        private readonly List<string> files;
        private readonly Action notifySending;
        private readonly List<string> encryptedFiles = new List<string>();
        private Progress<ProgressInfo> progress;
        /// <summary>
        /// True while this item holds the sending slot. release clears it, so each wait is released
        /// only once.
        /// </summary>
        private bool holding;

        /// <param name="files">paths of the files and folders to send</param>
        /// <param name="notifySending">called once the files are sent</param>
        public UploadTransferItem(List<string> files, Package package, Action notifySending) : base(package)
        {
            this.files = files;
            this.notifySending = notifySending;
            // the compressed or encrypted copies that WebRequestUtils.sendPackage makes
            workFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "NGPTransactions", package.PackageID);
            // stopped runs finishAction, so a cancel also frees the slot and the files.
            finishAction = release;
        }

        public override async Task start(bool Resume = false)
        {
            tokenSource = new CancellationTokenSource();
            active = true;
            // A resume after a pause or a resolved key error still holds the slot and does not
            // wait again.
            if (!holding)
            {
                // its files are in transfer from the drop until its upload ends, and the window shows while it waits its turn
                foreach (var file in files)
                {
                    TransferManager.Instance.addFile(package.TransactionRefNumber + Path.GetFileName(file), new FileProgressData());
                }
                await ProgressManager.Instance.ShowProgressWindow().ConfigureAwait(false);
                // No timeout: this waits for as long as an earlier drop's upload runs or stays
                // paused.
                await sending.WaitAsync().ConfigureAwait(false);
                holding = true;
            }
            if (progress == null)
            {
                // the row's total is what is sent: the sizes of the copies as they are uploaded
                progress = await ProgressManager.Instance.createUploadProgress(files.Select(Path.GetFileName).ToList(), package.TransactionRefNumber,
                    onNotify, () => start(true).Wait(), cancel).ConfigureAwait(false);
                await ProgressManager.Instance.ShowProgressWindow().ConfigureAwait(false);
            }
            // a later drop's upload deleted the work folder: the copies are made again
            if (!Directory.Exists(workFolder))
            {
                encryptedFiles.Clear();
            }
            DataExchangeException keyError = null;
            try
            {
                await PRINEFENManager.Instance.sendPackage(files.Select(f => new FileInfo(f)).ToList(), package, encryptedFiles, progress, tokenSource).ConfigureAwait(false);
                // Completed is recorded before the caller is notified and the slot is freed.
                await setSessionStatus(package.PackageID, WCStatus.Completed).ConfigureAwait(false);
                notifySending?.Invoke();
                release();
            }
            catch (OperationCanceledException)
            {
                await stopped().ConfigureAwait(false);
            }
            catch (DataExchangeException e) when (e.ErrorCode == ErrorMessages.PRIVATE_KEY_NOT_FOUND || e.ErrorCode == ErrorMessages.INVALID_KEY_PAIR)
            {
                logger.LogException(e);
                ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Error);
                // The slot is kept here, so the retry below runs in it without waiting again
                // behind other drops.
                keyError = e;
            }
            catch (Exception e)
            {
                logger.LogException(e);
                ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Error);
                // Freed before the session update, so the next drop can start. A retry from the
                // row then waits for the slot and adds the files again.
                release();
                await setSessionStatus(package.PackageID, WCStatus.Error).ConfigureAwait(false);
            }
            finally
            {
                active = false;
            }

            // a missing or broken key pair: restore or create it, then send again, as TransferManager.startDownloadTransfer does
            if (keyError != null)
            {
                // Handled after the finally block, so active is already false when the next
                // attempt begins.
                if (await PRINEFENManager.Instance.resolveKeys(false, keyError.ErrorCode == ErrorMessages.INVALID_KEY_PAIR).ConfigureAwait(false))
                {
                    ProgressManager.Instance.resetActionStatus(package.TransactionRefNumber);
                    // Each key error leads to one more resolution and attempt. The chain ends when
                    // an attempt succeeds or resolution fails.
                    await start(true).ConfigureAwait(false);
                }
                else
                {
                    // A failed resolution frees the slot and marks the session Error.
                    release();
                    await setSessionStatus(package.PackageID, WCStatus.Error).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The upload ended: its files are no longer in transfer, and the next drop's upload may start
        /// </summary>
        private void release()
        {
            // release is reached from success, failure, a failed key resolution and cancellation;
            // this guard makes later calls do nothing.
            if (holding)
            {
                foreach (var file in files)
                {
                    TransferManager.Instance.removeFile(package.TransactionRefNumber + Path.GetFileName(file));
                }
                holding = false;
                sending.Release();
            }
        }

        private void onNotify(ProgressInfo info)
        {
            if (info.Action == Actions.Uploading)
            {
                // its compressed or encrypted copy is complete: a resumed upload sends it as it is
                if (!encryptedFiles.Contains(info.FileName))
                {
                    encryptedFiles.Add(info.FileName);
                }
                TransferManager.Instance.fileBytesRead(package.TransactionRefNumber + info.FileName, info.BytesExchanged);
            }
            CommonUtils.updateAutoProtocolPort(info);
        }
    }
}
