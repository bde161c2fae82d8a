/*
 * Tracks one transaction's upload as a progress row, with each file held as a FileProgressItem.
 * Pausing, resuming and cancelling change the row and file states first and then run the caller's
 * cancel or resume action on the thread pool. The constructor marks every file Queued before start
 * is called. A file counts as done when its Action text equals the Completed name.
 */
using Rocket.PRINEFEN.ELSANIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RocketExchangeProgressBarControl.ProgressTypes
{
    /// <summary>
    /// A transaction's upload: pausing stops it, resuming sends the files that are not completed again
    /// </summary>
    public class UploadProgressItem : ProgressItem
    {
        private readonly Action ResumeAction;
        private readonly Action CancelAction;

        public UploadProgressItem(string transactionNumber, List<string> files, Progress<ProgressInfo> progress, Action resumeAction, Action cancelAction, Dispatcher? dispatcher)
            : base(transactionNumber, true, dispatcher)
        {
            IsPauseAvailable = true;
            IsRetryAvailable = true;
            _progress = progress;
            ResumeAction = resumeAction;
            CancelAction = cancelAction;
            Files = files.Select(f => new FileProgressItem { FileName = f }).ToList();
            foreach (var file in Files)
            {
                setFileAction(file.FileName, ProgressActions.Queued.ToString(), false);
            }
            start();
        }

        /// <summary>
        /// Files already Completed keep their state; every other file gets the given action,
        /// whatever it was before.
        /// </summary>
        private void setOpenFiles(ProgressActions action)
        {
            foreach (var file in Files.Where(f => !ProgressActions.Completed.ToString().Equals(f.Action)))
            {
                setFileAction(file.FileName, action.ToString(), false);
            }
        }

        protected override async Task pause()
        {
            setActionStatus(ProgressActions.Pausing);
            // Set before the cancel action runs; cancel reads this flag later to tell a running
            // upload from a paused one.
            isCancelled = true;
            _pausedFileName = FileName;
            IsProgress = false;
            setOpenFiles(ProgressActions.Pausing);
            await Task.Run(CancelAction);
        }

        protected override async Task resume()
        {
            if (IsErrorMode)
            {
                // Resuming from the error state counts as one more retry.
                retryCount++;
            }
            _completedExchange = 0;
            reinitTotalProgress();
            isCancelled = false;
            _pausedFileName = null;
            setOpenFiles(ProgressActions.Queued);
            setActionStatus(ProgressActions.Processing);
            // Unlike pause and cancel, the code after this await does not return to the captured
            // context.
            await Task.Run(ResumeAction).ConfigureAwait(false);
        }

        public override async Task cancel()
        {
            var resources = ProgressManager.Instance.ProgressWindow.Resources;
            var answer = MessageBox.Show(string.Format(resources["CancelUploadConfirm"].ToString()!, TransactionLabel), resources["Prompt"] as string,
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            // a row that completed while the box was open stays Completed
            if (answer != MessageBoxResult.Yes || ProgressActions.Completed.ToString().Equals(Status))
            {
                return;
            }
            setOpenFiles(ProgressActions.Cancelled);
            // A running row goes to Cancelling and is left for the cancel action to finish. A
            // paused row (flag already set) or a row in error mode goes straight to Cancelled.
            bool wasRunning = !isCancelled;
            isCancelled = true;
            setActionStatus(wasRunning && !IsErrorMode ? ProgressActions.Cancelling : ProgressActions.Cancelled);
            await Task.Run(CancelAction);
        }
    }
}
