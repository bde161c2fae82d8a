/*
 * A progress row for a multi-file download that drives pause, cancel and resume through the
 * actions it is given. The constructor stores the file list and calls start to set Files and the
 * total size. Pause and cancel stop the transfer by running the cancel action on the thread pool,
 * and resume resets counters, requeues files and runs the resume action. isCancelled and
 * _pausedFileName carry the stopped state from pause or cancel into resume.
 */
using Rocket.PRINEFEN.ELSANIA;
using RocketExchangeProgressBarControl.PRINEFEN;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RocketExchangeProgressBarControl.ProgressTypes
{
    public class DownloadProgressItem : ProgressItem
    {
        protected string _transactionRefNumber;
        private Action ResumeAction;
        private Action<bool> CancelAction;

        List<FileProgressItem> _fileItems;

        /// <summary>
        /// Downloads offer both pause and retry, and start runs last, after the file list is
        /// stored.
        /// </summary>
        public DownloadProgressItem(string transactionNumber, List<FileProgressItem> fileItems, Progress<ProgressInfo> progress, Action resumeAction, Action<bool> cancelAction, Dispatcher? dispatcher) : base(transactionNumber, false, dispatcher)
        {
            IsPauseAvailable = true;
            IsRetryAvailable = true;
            _fileItems = fileItems;
            _progress = progress;
            _transactionRefNumber = transactionNumber;
            TransactionLabel = transactionNumber;
            ResumeAction = resumeAction;
            CancelAction = cancelAction;
            start();
        }

        /// <summary>
        /// Shows Pausing with its localized label, taken from the window resources by status name,
        /// then stops the transfer through CancelAction(false). The current file name is kept in
        /// _pausedFileName so that resume requeues only unfinished files.
        /// </summary>
        protected override async Task pause()
        {
            Status = ProgressActions.Pausing.ToString();
            StatusLabel = ProgressManager.Instance.ProgressWindow.Resources[Status].ToString()!;
            isCancelled = true;

            if (CancelAction != null)
            {
                await Task.Run(() =>
                {
                    CancelAction(false);
                });
            }

            IsProgress = false;
            if (!string.Empty.Equals(FileName) && FileName != null)
            {
                _pausedFileName = FileName;
                foreach (var file in Files)
                {
                    if (!ProgressActions.Completed.ToString().Equals(file.Action))
                    {
                        setFileAction(file.FileName, ProgressActions.Pausing.ToString(), false);
                    }
                }
            }
        }

        public override void start()
        {
            Files = _fileItems;
            setTotalSize();
        }


        public override async Task cancel()
        {
            // Nothing changes unless the user answers Yes.
            MessageBoxResult result = MessageBox.Show(string.Format(ProgressManager.Instance.ProgressWindow.Resources["CancelDownloadConfirm"].ToString()!, TransactionLabel), ProgressManager.Instance.ProgressWindow.Resources["Prompt"] as string, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                foreach (var file in Files)
                {
                    if (!ProgressActions.Completed.ToString().Equals(file.Action))
                    {
                        setFileAction(file.FileName, ProgressActions.Cancelled.ToString(), false);
                    }
                }

                // A running row goes to Cancelling, or straight to Cancelled in error mode. A row
                // already stopped by pause changes status only once it reads Paused, so a row
                // still at Pausing keeps its status and only its files are marked.
                if (!isCancelled)
                {
                    Status = ProgressActions.Cancelling.ToString();
                    StatusLabel = ProgressManager.Instance.ProgressWindow.Resources[Status].ToString()!;
                    isCancelled = true;
                    if (IsErrorMode)
                    {
                        Status = ProgressActions.Cancelled.ToString();
                        StatusLabel = ProgressManager.Instance.ProgressWindow.Resources[Status].ToString()!;
                    }
                    await Task.Run(() =>
                    {
                        CancelAction(false);
                    });
                }
                else if (isCancelled && ProgressActions.Paused.ToString().Equals(Status))
                {
                    Status = ProgressActions.Cancelled.ToString();
                    StatusLabel = ProgressManager.Instance.ProgressWindow.Resources[Status].ToString()!;
                    await Task.Run(() =>
                    {
                        CancelAction(false);
                    });
                }
            }
        }

        /// <summary>
        /// Clears attributes such as read-only so File.Delete succeeds, removes subfolders depth
        /// first, then deletes the now empty folder non-recursively.
        /// </summary>
        public static void DeleteDirectory(string targetDir)
        {
            string[] files = Directory.GetFiles(targetDir);
            string[] dirs = Directory.GetDirectories(targetDir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(targetDir, false);
        }



        /// <summary>
        /// Each resume from error mode counts one retry. Counters and total size are reset before
        /// the status returns to Processing and the update task starts.
        /// </summary>
        protected override async Task resume()
        {
            if (IsErrorMode)
            {
                retryCount++;
            }
            resetTransferRate(true);
            _completedExchange = 0;
            reinitTotalProgress();
            setTotalSize();
            Status = ProgressActions.Processing.ToString();
            StatusLabel = ProgressManager.Instance.ProgressWindow.Resources[Status].ToString()!;
            IsProgress = true;
            startUpdateTask();
            if (IsErrorMode)
            {
                IsErrorMode = false;
            }

            // After a pause only unfinished files are requeued and TotalExchanged restarts at
            // zero. Otherwise every file, finished or not, is queued again.
            if (_pausedFileName != null)
            {
                /*Resume downloading interrupted files*/
                foreach (var file in Files)
                {
                    if (!ProgressActions.Completed.ToString().Equals(file.Action))
                    {
                        setFileAction(file.FileName, ProgressActions.Queued.ToString(), false);
                    }
                }
                TotalExchanged = 0;
                _pausedFileName = null;
            }
            else
            {
                foreach (var file in Files)
                {
                    setFileAction(file.FileName, ProgressActions.Queued.ToString(), false);
                }
            }
            isCancelled = false;

            if (ResumeAction != null)
            {
                // Runs the resume action on the thread pool after isCancelled has been cleared.
                await Task.Run(ResumeAction).ConfigureAwait(false);
            }
        }
    }
}
