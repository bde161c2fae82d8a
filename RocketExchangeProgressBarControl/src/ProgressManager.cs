/*
 * Keeps one shared progress window and the list of transfer rows it shows. The window lives on its
 * own STA thread, started by createWindow, whose dispatcher is stored in _dispatcher. Calls from
 * other threads either marshal work onto that dispatcher or take progressListLock before touching
 * the view model's ProgressList. A transfer is registered by createDownloadProgress or
 * createUploadProgress, which create the window first, build a Progress object on the window
 * thread, wire it to a new row and insert the row. Later calls find rows by transaction number,
 * and clearing, removing or closing ends their life.
 */
using Rocket.PRINEFEN.ELSANIA;
using RocketExchangeProgressBarControl.Forms;
using RocketExchangeProgressBarControl.ProgressTypes;
using RocketExchangeProgressBarControl.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RocketExchangeProgressBarControl
{
    public class ProgressManager
    {
        /// <summary>
        /// The single instance is created lazily under instanceLock, so concurrent first calls
        /// share one object.
        /// </summary>
        private static ProgressManager _instance;
        /// <summary>
        /// Guards ViewModel.ProgressList and the rows' status, whether a call comes from a caller's
        /// thread or from the window thread.
        /// </summary>
        private static readonly Object progressListLock = new object();
        private static readonly Object instanceLock = new object();

        private ProgressWindow? progressWindow = null;
        /// <summary>
        /// With a count of one, only one createDownloadProgress or createUploadProgress runs at a
        /// time. HideProgressWindow and CloseProgressWindow use this object's monitor to serialize
        /// with each other.
        /// </summary>
        private readonly SemaphoreSlim progressLock = new SemaphoreSlim(1);

        /// <summary>
        /// The window thread's dispatcher stays null until createWindow finishes and again after
        /// CloseProgressWindow. While it is null, addProgress runs inline and clearProgressList
        /// does nothing.
        /// </summary>
        private Dispatcher? _dispatcher = null;
        /// <summary>
        /// Serializes createWindow so that two callers cannot start two window threads.
        /// </summary>
        private readonly Object windowLock = new object();

        private ProgressViewModel? _viewModel = null;

        /// <summary>
        /// Called with each row's transaction number just before clearProgressList removes that
        /// row. It runs on the window thread while progressListLock is held.
        /// </summary>
        public Action<string>? OnProgressClear;

        /// <summary>
        /// Private, so the only instance comes through Instance.
        /// </summary>
        private ProgressManager()
        {
        }

        public static ProgressManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new ProgressManager();
                    }
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Runs on the window thread. It picks the merged dictionary whose Source is
        /// "../Messages/Messages.{culture}.xaml", compared ignoring case, for example
        /// Messages.de-DE.xaml for "de-DE". If there is none, it falls back to the exact neutral
        /// "../Messages/Messages.xaml".
        /// </summary>
        private void setCulture(string culture)
        {
            List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
            foreach (ResourceDictionary dictionary in progressWindow!.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }
            string requestedCulture = string.Format("../Messages/Messages.{0}.xaml", culture);
            ResourceDictionary? resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture, StringComparison.InvariantCultureIgnoreCase));
            if (resourceDictionary == null)
            {
                requestedCulture = "../Messages/Messages.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
            }

            if (resourceDictionary is not null)
            {
                // Removing and re-adding moves the dictionary to the end of MergedDictionaries.
                // WPF resolves a key from the last merged dictionary that has it, so this
                // dictionary's strings take over.
                progressWindow.Resources.MergedDictionaries.Remove(resourceDictionary);
                progressWindow.Resources.MergedDictionaries.Add(resourceDictionary);
            }

            // refresh progress's status, file status
            lock (progressListLock)
            {
                // Labels hold text copied from resources, so they are rebuilt from each row's
                // Status and each file's Action key to show the new language.
                foreach (ProgressItem progress in ViewModel.ProgressList)
                {
                    progress.updateStatusLabel(progress.Status);
                    foreach (FileProgressItem fileItem in progress.Files)
                    {
                        fileItem.ActionLabel = Instance.ProgressWindow.Resources[fileItem.Action].ToString()!;
                    }
                }
            }
        }
        /// <summary>
        /// Creates the window on first use, so reading this property may start the window thread
        /// and block until that thread is ready.
        /// </summary>
        internal ProgressWindow ProgressWindow
        {
            get
            {
                if (progressWindow == null)
                {
                    createWindow();
                }

                return progressWindow;
            }
        }

        /// <summary>
        /// Not locked. The view model is created on first access, which createWindow triggers when
        /// it passes it to the window.
        /// </summary>
        private ProgressViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new ProgressViewModel();
                }
                return _viewModel;
            }
            set
            {
                _viewModel = value;
            }
        }

        /// <summary>
        /// Once a window thread exists, the insert happens there, because the list is bound to the
        /// window. Before then it happens on the calling thread.
        /// </summary>
        private async Task addProgress(ProgressItem progress)
        {
            if (_dispatcher != null)
            {
                await _dispatcher.InvokeAsync(() =>
                {
                    addProgressDispatched(progress);
                });
            }
            else
            {
                addProgressDispatched(progress);
            }
        }
        private void addProgressDispatched(ProgressItem progress)
        {
            lock (progressListLock)
            {
                // Index 0 puts the newest transfer at the top, and after an insert IsCompleted is
                // always false.
                ViewModel.ProgressList.Insert(0, progress);
                ViewModel.IsCompleted = ViewModel.ProgressList.Count == 0;
            }
        }

        /// <summary>
        /// Use this method when progress fails
        /// </summary>
        /// <param name="transactionNumber">Unique refernce number to identify progress</param>
        public void resetActionStatus(string transactionNumber)
        {
            // Unlike setActionStatus, this puts every row with this number back to Processing
            // whatever its current status, including finished rows.
            lock (progressListLock)
            {
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    if (progress.TransactionNumber.Equals(transactionNumber))
                    {
                        progress.setActionStatus(ProgressActions.Processing);
                    }
                }
            }
        }

        /// <summary>
        /// Use this method when download/upload operation needs to update status in protocol level.(e.g, Pause/Cancel)
        /// </summary>
        /// <param name="transactionNumber">Unique refernce number to identify progress</param>
        /// <param name="status">Protocol status</param>
        public void setActionStatus(string transactionNumber, ProgressActions status)
        {
            lock (progressListLock)
            {
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    // Rows already Completed, Error or Cancelled are left alone, but Cancelling is
                    // not excluded. Statuses are compared as the enum names' strings.
                    if (progress.TransactionNumber.Equals(transactionNumber)
                    && !progress.Status.Equals(ProgressActions.Completed.ToString())
                    && !progress.Status.Equals(ProgressActions.Error.ToString())
                    && !progress.Status.Equals(ProgressActions.Cancelled.ToString()))
                    {
                        progress.setActionStatus(status);
                    }
                }
            }
        }

        public void setFileStatus(string transactionNumber, string fileName, ProgressActions status)
        {
            lock (progressListLock)
            {
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    if (progress.TransactionNumber.Equals(transactionNumber)
                    && !progress.Status.Equals(ProgressActions.Completed.ToString())
                    && !progress.Status.Equals(ProgressActions.Error.ToString())
                    && !progress.Status.Equals(ProgressActions.Cancelled.ToString()))
                    {
                        // Applies the same terminal-status filter as setActionStatus; the file is
                        // then looked up by name inside the row.
                        progress.setFileAction(fileName, status.ToString(), false);
                    }
                }
            }
        }

        public void setProtocolName(string transactionNumber, string protocolName)
        {
            lock (progressListLock)
            {
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    if (progress.TransactionNumber.Equals(transactionNumber)
                    && !progress.Status.Equals(ProgressActions.Completed.ToString())
                    && !progress.Status.Equals(ProgressActions.Error.ToString())
                    && !progress.Status.Equals(ProgressActions.Cancelled.ToString()))
                    {
                        // protocolName is used as a resource key in the window, so the row shows
                        // the localized text for it rather than the raw name.
                        progress.Protocol = Instance.ProgressWindow.Resources[protocolName].ToString()!;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing until a window thread exists. It iterates over a copy so rows can be
        /// removed during the loop, removing rows in Completed, Error, Cancelling or Cancelled and
        /// keeping all others.
        /// </summary>
        public async Task clearProgressList()
        {
            if (_dispatcher != null)
            {
                await _dispatcher.InvokeAsync(() =>
                {
                    lock (progressListLock)
                    {
                        List<ProgressItem> tempProgressList = new List<ProgressItem>(_viewModel!.ProgressList);
                        foreach (ProgressItem progress in tempProgressList)
                        {
                            if (ProgressActions.Completed.ToString().Equals(progress.Status)
                            || ProgressActions.Error.ToString().Equals(progress.Status)
                            || ProgressActions.Cancelling.ToString().Equals(progress.Status)
                            || ProgressActions.Cancelled.ToString().Equals(progress.Status))
                            {
                                if (OnProgressClear != null)
                                {
                                    OnProgressClear(progress.TransactionNumber!);
                                }
                                _viewModel.ProgressList.Remove(progress);
                            }
                        }
                        // True only when every row was cleared.
                        ViewModel.IsCompleted = ViewModel.ProgressList.Count == 0;
                    }


                });
            }
        }
        /// <summary>
        /// Returns the first matching row's Status string, or an empty string when no row has that
        /// number.
        /// </summary>
        public string getActionStatus(string transactionNumber)
        {
            lock (progressListLock)
            {
                string operation = string.Empty;
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    if (progress.TransactionNumber.Equals(transactionNumber))
                    {
                        operation = progress.Status;
                        break;
                    }
                }
                return operation;
            }
        }
        /// <summary>
        /// Copies the caller's cultures so the window thread formats text the same way. WPF needs
        /// an STA thread, which builds the window, publishes its dispatcher, applies the culture
        /// and then stays in Dispatcher.Run until shutdown.
        /// </summary>
        private void createWindow(bool showInCenter = false)
        {
            CultureInfo parentCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo parentUICulture = Thread.CurrentThread.CurrentUICulture;
            Exception? windowError = null;
            lock (windowLock)
            {
                // Checked again inside windowLock, so a caller that waited on the lock reuses the
                // window the first caller made.
                if (progressWindow == null)
                {
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            Thread.CurrentThread.CurrentCulture = parentCulture;
                            Thread.CurrentThread.CurrentUICulture = parentUICulture;
                            progressWindow = new ProgressWindow(this.ViewModel, showInCenter);
                            _dispatcher = progressWindow.getDispatcher();
                            setCulture(Thread.CurrentThread.CurrentCulture.Name);
                            Dispatcher.Run();   // blocking call
                        }
                        catch (Exception ex)
                        {
                            windowError = ex;
                            MessageBox.Show(ex.Message);
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();

                    // The caller polls every 100 ms until the new thread has set both fields or
                    // failed. It holds windowLock meanwhile, so other creators wait too.
                    while ((progressWindow == null || _dispatcher == null) && windowError == null)
                    {
                        Thread.Sleep(100);
                    }
                    if (windowError != null)
                    {
                        // A failure while building the window is shown in a message box on the
                        // window thread and then rethrown here on the caller's thread.
                        throw windowError;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while no window exists. A null culture means the window thread's culture, which
        /// createWindow copied from the thread that made the window.
        /// </summary>
        public async Task updateCulture(string culture)
        {
            if (progressWindow != null)
            {
                await progressWindow.Dispatcher.InvokeAsync(() =>
                {
                    setCulture(culture != null ? culture : Thread.CurrentThread.CurrentCulture.Name);
                });
            }
        }

        /// <summary>
        /// Creates the window if needed; showInCenter only counts at that point. Then, on the
        /// window thread, it applies the culture, brings the window on top and sets the two
        /// buttons' visibility.
        /// </summary>
        public async Task ShowProgressWindow(bool isHideButtonVisible = true, string? culture = null, bool isClearButtonVisible = true, bool showInCenter = false)
        {
            if (progressWindow == null)
            {
                createWindow(showInCenter);
            }
            await progressWindow!.Dispatcher.InvokeAsync(() =>
            {
                setCulture(culture != null ? culture : Thread.CurrentThread.CurrentCulture.Name);
                progressWindow.Topmost = true;
                progressWindow.Visibility = Visibility.Visible;
                progressWindow.HideButton.Visibility = isHideButtonVisible ? Visibility.Visible : Visibility.Collapsed;
                progressWindow.ClearButton.Visibility = isClearButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        public bool isProgressShown()
        {
            ProgressWindow? window;
            lock (progressListLock)
            {
                window = progressWindow;
            }
            // read on the window's own thread, outside the lock that its thread takes too
            return (window != null && window.Dispatcher.Invoke(() => window.Visibility == Visibility.Visible));
        }

        /// <summary>
        /// Each row's cancel is started while progressListLock is held. For a download row the
        /// Yes/No prompt runs before cancel's first await, so the loop waits on each prompt in
        /// turn.
        /// </summary>
        public void cancelAllProgress()
        {
            lock (progressListLock)
            {
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    progress.cancel();
                }
            }
        }

        /// <summary>
        /// Cancelling counts as still in progress here, as does any status other than Cancelled,
        /// Completed or Error.
        /// </summary>
        public bool isAnyItemInProgress()
        {
            lock (progressListLock)
            {
                bool isInProgress = false;
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    if (!ProgressActions.Cancelled.ToString().Equals(progress.Status)
                    && !ProgressActions.Completed.ToString().Equals(progress.Status)
                    && !ProgressActions.Error.ToString().Equals(progress.Status))   // if there is one/multiple progress IN progress process, set flag true
                    {
                        isInProgress = true;
                        break;
                    }
                }
                return isInProgress;
            }
        }
        /// <summary>
        /// Blocks synchronously on progressLock. createWindow must run first because createProgress
        /// needs _dispatcher. OnReport is attached before the Progress is returned, so every report
        /// the caller makes reaches the new row.
        /// </summary>
        public async Task<Progress<ProgressInfo>> createDownloadProgress(List<FileProgressItem> fileItems, string transactionNumber, Action<ProgressInfo> notifyAction, Action resumeAction, Action<bool> cancelAction, bool showInCenter = false)
        {
            progressLock.Wait();
            try
            {
                createWindow(showInCenter);
                Progress<ProgressInfo> progress = createProgress();

                ProgressItem progressItem = new DownloadProgressItem(transactionNumber, fileItems, progress, resumeAction, cancelAction, _dispatcher);
                progressItem.NotifyAction += notifyAction;

                progress.ProgressChanged += progressItem.OnReport;
                // ConfigureAwait(false) lets the rest, including the release in finally, continue
                // off the caller's context.
                await addProgress(progressItem).ConfigureAwait(false);

                return progress;
            }
            finally
            {
                progressLock.Release();
            }
        }

        /// <summary>
        /// Follows the same sequence as createDownloadProgress, for a row built from plain file
        /// paths with a parameterless cancel action.
        /// </summary>
        public async Task<Progress<ProgressInfo>> createUploadProgress(List<string> files, string transactionNumber, Action<ProgressInfo> notifyAction, Action resumeAction, Action cancelAction, bool showInCenter = false)
        {
            progressLock.Wait();
            try
            {
                createWindow(showInCenter);
                Progress<ProgressInfo> progress = createProgress();
                UploadProgressItem progressItem = new UploadProgressItem(transactionNumber, files, progress, resumeAction, cancelAction, _dispatcher);

                progressItem.NotifyAction += notifyAction;

                progress.ProgressChanged += progressItem.OnReport;
                await addProgress(progressItem).ConfigureAwait(false);

                return progress;
            }
            finally
            {
                progressLock.Release();
            }
        }
        /// <summary>
        /// Made on the progress window's thread, whatever thread calls: the row's reports are handled there, one at a time and in order
        /// (posted at Normal priority, as from a window's own handler)
        /// </summary>
        private Progress<ProgressInfo> createProgress()
        {
            return _dispatcher!.Invoke(() => new Progress<ProgressInfo>(), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Only the first row with this number is changed.
        /// </summary>
        public void changeProgressTotalSize(long totalSize, string transactionNumber)
        {
            lock (progressListLock)
            {
                foreach (ProgressItem progress in this.ViewModel.ProgressList)
                {
                    if (progress.TransactionNumber.Equals(transactionNumber))
                    {
                        progress.changeTotalSize(totalSize);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the window thread and removes only the first matching row. Any exception is
        /// swallowed, including the one thrown when no window exists, so the call then returns
        /// quietly.
        /// </summary>
        public async Task removeProgress(string transactionNumber)
        {
            try
            {
                await progressWindow!.Dispatcher.InvokeAsync(() =>
                {
                    lock (progressListLock)
                    {
                        List<ProgressItem> oldItems = new List<ProgressItem>(this.ViewModel.ProgressList.ToList());
                        foreach (ProgressItem progress in oldItems)
                        {
                            if (progress.TransactionNumber.Equals(transactionNumber))
                            {
                                this.ViewModel.ProgressList.Remove(progress);
                                break;
                            }
                        }
                        ViewModel.IsCompleted = ViewModel.ProgressList.Count == 0;
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queues the hide without waiting. The window and its thread stay alive, so
        /// ShowProgressWindow can show the window again.
        /// </summary>
        public void HideProgressWindow()
        {
            lock (progressLock)
            {
                if (progressWindow != null)
                {
                    progressWindow.Dispatcher.InvokeAsync(() =>
                    {
                        progressWindow.Visibility = Visibility.Hidden;
                    });
                }
            }
        }

        /// <summary>
        /// The fields are cleared before the queued close runs, so calls made afterwards already
        /// see no window.
        /// </summary>
        public void CloseProgressWindow()
        {
            lock (progressLock)
            {
                if (progressWindow != null)
                {
                    // a later progress or ShowProgressWindow makes a new window on a new thread
                    ProgressWindow window = progressWindow;
                    progressWindow = null;
                    _dispatcher = null;
                    window.Dispatcher.InvokeAsync(() =>
                    {
                        window.AllowClose = true;
                        window.Close();
                        // InvokeShutdown ends Dispatcher.Run in createWindow's thread, letting
                        // that thread exit.
                        window.Dispatcher.InvokeShutdown();
                    });
                }
            }
        }
    }
}
