/*
 * Tracks one transaction's transfer for the progress window, turning transfer reports into
 * bindable status, per-file actions, byte totals, a percentage, a rate and a time left. Derived
 * classes supply pause, resume and cancel, and drive the row through start, setActionStatus and
 * OnReport. The constructor already sets Processing, which starts a background loop that refreshes
 * the rate each second until IsProgress turns false. OnReport updates the per-file dictionaries
 * under a lock, and property changes are raised on the dispatcher's thread when one was given.
 * Labels come from the window's resources, keyed by status or action name.
 */
using Rocket.PRINEFEN.ELSANIA;
using RocketExchangeProgressBarControl.PRINEFEN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace RocketExchangeProgressBarControl.ProgressTypes
{
    /// <summary>
    /// A transaction's upload or download as a row of the progress window: its status, protocol, files and progress,
    /// and the pause, resume and cancel commands of its buttons
    /// </summary>
    public abstract class ProgressItem : INotifyPropertyChanged
    {
        protected Progress<ProgressInfo>? _progress;
        /// <summary>
        /// Read by OnReport: when true, bytes are still counted and NotifyAction still fires, but
        /// file actions are left as they are.
        /// </summary>
        protected bool isCancelled;
        protected string? _pausedFileName;
        protected int retryCount;
        /// <summary>
        /// Bytes of files whose completion was reported, counted at their full size; for example,
        /// finished files of 10 MB and 5 MB give 15 MB.
        /// </summary>
        protected long _completedExchange;

        /// <summary>
        /// Null means every change notification is raised on the thread that set the property.
        /// </summary>
        private readonly Dispatcher? dispatcher;
        /// <summary>
        /// Guards fileSizes, transfers and OnReport's update of _completedExchange against reports
        /// arriving on several threads.
        /// </summary>
        private readonly object dataLock = new object();
        /// <summary>
        /// Size of every file first seen uploading or downloading; entries stay after completion so
        /// finished files still count toward the total size.
        /// </summary>
        private readonly Dictionary<string, long> fileSizes = new Dictionary<string, long>();
        /// <summary>
        /// Files still in flight, keyed by file name, each with its latest byte count; an entry is
        /// removed when the file's completion is reported.
        /// </summary>
        private readonly Dictionary<string, ProgressData> transfers = new Dictionary<string, ProgressData>();
        /// <summary>
        /// Size given through changeTotalSize, 0 until then; getTotalSize uses it only when it
        /// exceeds the reported files' sum.
        /// </summary>
        private long totalSize;
        /// <summary>
        /// Byte count and time at the start of the current rate window, moved forward by
        /// resetTransferRate.
        /// </summary>
        private long lastExchanged;
        private DateTime lastTime = DateTime.Now;
        /// <summary>
        /// Set while a rate loop runs, so a second Processing status does not start another loop.
        /// </summary>
        private bool isUpdating;

        private string status = string.Empty;
        private string statusLabel = string.Empty;
        private string protocol = string.Empty;
        private string fileName = string.Empty;
        private List<FileProgressItem> files = new List<FileProgressItem>();
        private bool isPauseAvailable, isRetryAvailable, isProgress, isErrorMode;
        private long totalExchanged;
        private double totalProgress;
        private string sizeLabel = string.Empty, transferRate = string.Empty, timeLeft = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action<ProgressInfo>? NotifyAction;

        /// <summary>
        /// setActionStatus reads the window's resources through ProgressManager, so that window has
        /// to be reachable when an item is created; the Processing status also starts the rate loop
        /// before start is called.
        /// </summary>
        protected ProgressItem(string transactionNumber, bool isUpload, Dispatcher? dispatcher)
        {
            this.dispatcher = dispatcher;
            TransactionNumber = transactionNumber;
            TransactionLabel = transactionNumber;
            IsUpload = isUpload;
            PauseCommand = new ItemCommand(pause);
            ResumeCommand = new ItemCommand(resume);
            CancelCommand = new ItemCommand(cancelUnlessFinished);
            setActionStatus(ProgressActions.Processing);
        }

        public string? TransactionNumber { get; }

        public string TransactionLabel { get; protected set; }

        public bool IsUpload { get; }

        public ICommand PauseCommand { get; }

        public ICommand ResumeCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Holds a ProgressActions name; IsPaused, CanRetry and cancelUnlessFinished compare
        /// against it as a string.
        /// </summary>
        public string Status { get { return status; } set { setField(ref status, value); } }

        public string StatusLabel { get { return statusLabel; } set { setField(ref statusLabel, value); } }

        public string Protocol { get { return protocol; } set { setField(ref protocol, value); } }

        /// <summary>
        /// The file being worked on
        /// </summary>
        public string FileName { get { return fileName; } set { setField(ref fileName, value); } }

        /// <summary>
        /// Only replacing the whole list raises a change; adding to or removing from the
        /// List&lt;T&gt; itself notifies nothing.
        /// </summary>
        public List<FileProgressItem> Files { get { return files; } set { setField(ref files, value); } }

        public bool IsPauseAvailable { get { return isPauseAvailable; } set { setField(ref isPauseAvailable, value); } }

        public bool IsRetryAvailable { get { return isRetryAvailable; } set { setField(ref isRetryAvailable, value); } }

        public bool IsProgress { get { return isProgress; } set { setField(ref isProgress, value); } }

        public bool IsErrorMode { get { return isErrorMode; } set { setField(ref isErrorMode, value); } }

        /// <summary>
        /// CanPause, IsPaused and CanRetry have no setters; raiseChanged announces all three after
        /// every property change so that bindings re-read them.
        /// </summary>
        public bool CanPause => IsPauseAvailable && IsProgress;

        /// <summary>
        /// Resume is offered once the transfer has stopped, not while it is still pausing
        /// </summary>
        public bool IsPaused => ProgressActions.Paused.ToString().Equals(Status);

        /// <summary>
        /// Retry is offered for a failed row, not once it is cancelled
        /// </summary>
        public bool CanRetry => IsRetryAvailable && IsErrorMode && !ProgressActions.Cancelled.ToString().Equals(Status);

        /// <summary>
        /// Sum of _completedExchange and the in-flight files' bytes, recomputed by OnReport.
        /// </summary>
        public long TotalExchanged { get { return totalExchanged; } set { setField(ref totalExchanged, value); } }

        /// <summary>
        /// Percent of the transaction's bytes transferred
        /// </summary>
        public double TotalProgress { get { return totalProgress; } set { setField(ref totalProgress, value); } }

        public string SizeLabel { get { return sizeLabel; } set { setField(ref sizeLabel, value); } }

        public string TransferRate { get { return transferRate; } set { setField(ref transferRate, value); } }

        public string TimeLeft { get { return timeLeft; } set { setField(ref timeLeft, value); } }

        /// <summary>
        /// The base only refreshes the percentage and the size label from whatever has been counted
        /// so far.
        /// </summary>
        public virtual void start()
        {
            setTotalSize();
        }

        protected abstract Task pause();

        protected abstract Task resume();

        public abstract Task cancel();

        /// <summary>
        /// The Cancel button: a completed or cancelled row ignores it
        /// </summary>
        private Task cancelUnlessFinished()
        {
            // Any other status, including Paused and Error, goes on to cancel.
            if (ProgressActions.Completed.ToString().Equals(Status) || ProgressActions.Cancelled.ToString().Equals(Status))
            {
                return Task.CompletedTask;
            }
            return cancel();
        }

        private static string text(string key)
        {
            // A key with no resource shows the key itself: "Queued" with no entry is displayed as
            // "Queued".
            return ProgressManager.Instance.ProgressWindow.Resources[key]?.ToString() ?? key;
        }

        public void updateStatusLabel(string status)
        {
            StatusLabel = text(status);
        }

        /// <summary>
        /// Sets the status; Completed, Error and Cancelled end the transfer, Processing (re)starts it
        /// </summary>
        public void setActionStatus(ProgressActions action)
        {
            Status = action.ToString();
            updateStatusLabel(Status);
            switch (action)
            {
                // IsProgress must be true before startUpdateTask, because the loop runs only while
                // it stays true.
                case ProgressActions.Processing:
                    IsErrorMode = false;
                    IsProgress = true;
                    startUpdateTask();
                    break;
                case ProgressActions.Completed:
                    IsProgress = false;
                    IsErrorMode = false;
                    // Files already marked Cancelled keep that action; the rest are set Completed
                    // without changing the current FileName.
                    foreach (var file in Files.Where(f => !ProgressActions.Cancelled.ToString().Equals(f.Action)))
                    {
                        setFileAction(file.FileName, ProgressActions.Completed.ToString(), false);
                    }
                    // Forced to 100 even if the reported bytes fell short of the total.
                    TotalProgress = 100;
                    resetTransferRate(true);
                    break;
                case ProgressActions.Error:
                    IsProgress = false;
                    IsErrorMode = true;
                    resetTransferRate(true);
                    break;
                // IsErrorMode is left unchanged here. Cancelling, Pausing, Queued and Decrypting
                // match no case, so they change only the status and its label.
                case ProgressActions.Cancelled:
                case ProgressActions.Paused:
                    IsProgress = false;
                    resetTransferRate(true);
                    break;
            }
        }

        /// <param name="isCurrent">the file is the one being worked on</param>
        public void setFileAction(string fileName, string action, bool isCurrent)
        {
            // Every file with that name is updated. An unknown name updates no file, but isCurrent
            // still makes it the current FileName.
            foreach (var file in Files.Where(f => f.FileName.Equals(fileName)))
            {
                file.Action = action;
                file.ActionLabel = text(action);
            }
            if (isCurrent)
            {
                FileName = fileName;
            }
        }

        /// <summary>
        /// Takes a report of the ELSANIA client: the file's action, the bytes transferred, the protocol
        /// </summary>
        public void OnReport(object? sender, ProgressInfo info)
        {
            if (!string.IsNullOrEmpty(info.Protocol))
            {
                Protocol = text(info.Protocol);
            }
            // A report without a file name is tracked under the empty string.
            string name = info.FileName ?? string.Empty;
            lock (dataLock)
            {
                // Only reports with a positive FileSize are counted, and a file's size is fixed by
                // its first such report.
                if ((info.Action == Actions.Uploading || info.Action == Actions.Downloading) && info.FileSize > 0)
                {
                    if (!transfers.TryGetValue(name, out ProgressData? data))
                    {
                        transfers[name] = data = new ProgressData(info.FileSize);
                        fileSizes[name] = info.FileSize;
                    }
                    // The value is assigned, not added, so each report is taken as the file's
                    // running total.
                    data.FileExchanged = info.BytesExchanged;
                }
                else if ((info.Action == Actions.UploadCompleted || info.Action == Actions.DownloadCompleted) && transfers.TryGetValue(name, out ProgressData? done))
                {
                    _completedExchange += (long)done.FileSize;
                    transfers.Remove(name);
                }
                TotalExchanged = _completedExchange + (long)transfers.Values.Sum(d => d.FileExchanged);
            }
            setTotalSize();
            if (!isCancelled)
            {
                // UploadCompleted maps to Completed, but DownloadCompleted falls to the default
                // Processing, so a downloaded file shows Processing until DecryptionCompleted or
                // UnCompressionCompleted arrives.
                setFileAction(name, fileAction(info.Action).ToString(), true);
            }
            // Raised for every report, cancelled or not, on the thread that reported.
            NotifyAction?.Invoke(info);
        }

        private static ProgressActions fileAction(Actions action)
        {
            switch (action)
            {
                case Actions.Decrypting:
                case Actions.UnCompressing:
                    return ProgressActions.Decrypting;
                case Actions.UploadCompleted:
                case Actions.DecryptionCompleted:
                case Actions.UnCompressionCompleted:
                    return ProgressActions.Completed;
                default:
                    return ProgressActions.Processing;
            }
        }

        /// <summary>
        /// The transaction's size: as the caller gives it, or the files' sizes as they are reported
        /// </summary>
        public void changeTotalSize(long totalSize)
        {
            this.totalSize = totalSize;
            setTotalSize();
        }

        private long getTotalSize()
        {
            lock (dataLock)
            {
                // With no given size and files of 3 MB and 2 MB reported, the total is 5 MB; with
                // 10 MB given, it stays 10 MB until the reported files exceed it.
                return Math.Max(totalSize, fileSizes.Values.Sum());
            }
        }

        protected void setTotalSize()
        {
            long size = getTotalSize();
            // For 2.5 MB of 10 MB the value is 25; it is capped at 100, and a size of 0 gives 0
            // instead of dividing by zero.
            TotalProgress = size > 0 ? Math.Min(100, 100.0 * TotalExchanged / size) : 0;
            SizeLabel = CommonUtils.bytesToString(TotalExchanged) + " / " + CommonUtils.bytesToString(size);
        }

        /// <summary>
        /// Forgets every file's size and in-flight bytes and zeroes the displayed totals; SizeLabel
        /// keeps its old text until the next setTotalSize.
        /// </summary>
        protected void reinitTotalProgress()
        {
            lock (dataLock)
            {
                transfers.Clear();
                fileSizes.Clear();
            }
            TotalExchanged = 0;
            TotalProgress = 0;
        }

        /// <summary>
        /// Starts a new rate window at the current byte count and time; clear also empties the rate
        /// and time-left text.
        /// </summary>
        protected void resetTransferRate(bool clear)
        {
            lastExchanged = TotalExchanged;
            lastTime = DateTime.Now;
            if (clear)
            {
                TransferRate = string.Empty;
                TimeLeft = string.Empty;
            }
        }

        /// <summary>
        /// Refreshes the transfer rate and the time left every second while the transfer runs
        /// </summary>
        protected void startUpdateTask()
        {
            if (isUpdating)
            {
                return;
            }
            isUpdating = true;
            resetTransferRate(false);
            Task.Run(async () =>
            {
                // IsProgress is checked only after each one-second wait, so the loop may run one
                // more round after the transfer stops.
                while (IsProgress)
                {
                    await Task.Delay(1000).ConfigureAwait(false);
                    // For 4,000,000 bytes in 2 s the rate is 2,000,000 B/s, passed on as
                    // 16,000,000 bits; 10,000,000 bytes left then gives 5 s.
                    double seconds = (DateTime.Now - lastTime).TotalSeconds;
                    double rate = seconds > 0 ? (TotalExchanged - lastExchanged) / seconds : 0;
                    // A zero or negative rate, as after a reset of the counters, leaves the
                    // previous rate and time-left text showing.
                    if (rate > 0)
                    {
                        TransferRate = CommonUtils.bitrateToString(rate * 8) + "/s";
                        TimeLeft = CommonUtils.secondsToString(Math.Max(0, getTotalSize() - TotalExchanged) / rate);
                    }
                    resetTransferRate(false);
                }
                isUpdating = false;
            });
        }

        /// <summary>
        /// No equality check is made, so every set raises a change. Off the dispatcher's thread,
        /// the field changes at once but the notification is posted to run later.
        /// </summary>
        private void setField<T>(ref T field, T value, [CallerMemberName] string property = "")
        {
            field = value;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.InvokeAsync(() => raiseChanged(property));
            }
            else
            {
                raiseChanged(property);
            }
        }

        private void raiseChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanPause)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPaused)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRetry)));
        }

        /// <summary>
        /// A button's command: runs the item's pause, resume or cancel
        /// </summary>
        private class ItemCommand : ICommand
        {
            private readonly Func<Task> execute;

            public ItemCommand(Func<Task> execute)
            {
                this.execute = execute;
            }

            /// <summary>
            /// CanExecute always returns true and this event never fires, so the command itself
            /// never disables its button.
            /// </summary>
            public event EventHandler? CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object? parameter)
            {
                return true;
            }

            /// <summary>
            /// An exception from pause, resume or cancel is not caught here; as with any async void
            /// method, it surfaces on the caller's synchronization context.
            /// </summary>
            public async void Execute(object? parameter)
            {
                await execute();
            }
        }
    }
}
