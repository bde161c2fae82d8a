/*
 * Keeps one process-wide manager that starts upload and download transfers, tracks them in a list
 * guarded by a semaphore, and reports to the UI how many files are in progress. Each start method
 * wraps the request in a transfer item, adds it to transferItems and awaits its start. An item
 * leaves the list when the progress bar's clear callback fires for its transaction while the item
 * is no longer active, or when a download fails on a key error. A separate static per-file
 * dictionary, changed under updateProgressLock, sets the text pushed through
 * UpdateUIProgressAction after each add, remove or byte-count change. Instance must be read before
 * FilesProgressDict, because the constructor creates both static lock objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rocket.Prinefen.Common.Utilities;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Package;
using Rocket.PRINEFEN.ELSANIA;
using System.Windows;
using LannoTia.Data;
using LannoTia.Log;
using LannoTia.Utils;
using LannoTia.Transfer.Data;
using LannoTia.Transfer.Item;

namespace LannoTia.Transfer.Manager
{
    public class TransferManager
    {
        private readonly Dictionary<string, Progress<ProgressInfo>> progressDictionary = new Dictionary<string, Progress<ProgressInfo>>();
        //read-write lock for download progress.
        private readonly SemaphoreSlim progressLock = new SemaphoreSlim(1);

        private static readonly ILogger logger = new Logger(typeof(TransferManager));

        /// <summary>
        /// Set once by the Instance getter and never reset.
        /// </summary>
        private static TransferManager _instance;
        private static readonly object instanceLock = new object();
        private List<ITransferItem> transferItems = new List<ITransferItem>();//upload and manual download transfer
        private List<ITransferItem> autoTransferItems = new List<ITransferItem>(); //auto download transfer

        private static Dictionary<string, FileProgressData> _filesProgressDict;
        private static Dictionary<string, FileProgressData> _autoFilesProgressDict;
        /// <summary>
        /// Created by the constructor, so it is null until Instance has been read at least once.
        /// </summary>
        private static object filesProgressLock;

        private static object updateProgressLock;

        public static System.Action<string> UpdateUIProgressAction;

        private TransferManager()
        {
            updateProgressLock = new object();
            filesProgressLock = new object();
        }

        /// <summary>
        /// Lazily creates the single instance under instanceLock. Only on that first creation, it
        /// hooks onProgressClear into the progress bar manager, so clearing a transaction's rows
        /// also prunes the matching finished items here.
        /// </summary>
        public static TransferManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new TransferManager();
                        RocketExchangeProgressBarControl.ProgressManager.Instance.OnProgressClear = _instance.onProgressClear;
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Created on first read. The lock only covers creating and returning the dictionary, so
        /// code that changes it holds updateProgressLock, as the methods below do.
        /// </summary>
        public static Dictionary<string, FileProgressData> FilesProgressDict
        {
            get
            {
                lock (filesProgressLock)
                {
                    if(null == _filesProgressDict)
                    {
                        _filesProgressDict = new Dictionary<string, FileProgressData>();
                    }
                    return _filesProgressDict;
                }
            }
        }

        public static Dictionary<string, FileProgressData> AutoFilesProgressDict
        {
            get
            {
                lock (filesProgressLock)
                {
                    if (null == _autoFilesProgressDict)
                    {
                        _autoFilesProgressDict = new Dictionary<string, FileProgressData>();
                    }
                    return _autoFilesProgressDict;
                }
            }
        }

        /// <summary>
        /// A file counts as in use from its addFile until its removeFile, whether or not any bytes
        /// have moved.
        /// </summary>
        public bool isFileInUse(string fileName)
        {
            lock (updateProgressLock)
            {
                return FilesProgressDict.ContainsKey(fileName);
            }
        }

        /// <summary>
        /// Names that are not registered are ignored. Because C# locks are reentrant, the nested
        /// updateProgressInfo call can take the same lock again on this thread.
        /// </summary>
        public void fileBytesRead(string fileName, long size)
        {
            lock (updateProgressLock)
            {
                if (FilesProgressDict.ContainsKey(fileName))
                {
                    FilesProgressDict[fileName].BytesExchanged = size;
                    updateProgressInfo();
                }
            }
        }

        /// <summary>
        /// Builds the status line from how many files are registered, not from byte counts.
        /// </summary>
        public void updateProgressInfo()
        {
            lock (updateProgressLock)
            {
                // Works on a copy, so the count cannot shift while the text is built.
                Dictionary<string, FileProgressData> filesProgressDict = new Dictionary<string, FileProgressData>(FilesProgressDict);
                string info = (string)Application.Current.Resources["NoUploadingDownloading"];
                if (filesProgressDict.Count > 0)
                {
                    // With three registered files, for example, the resource format gets 3 as its
                    // first argument.
                    info = string.Format((string)Application.Current.Resources["FilesLeftProgress"], filesProgressDict.Count);
                }

                // Runs on the calling thread while still holding the lock. Nothing happens if no
                // UI handler is attached.
                UpdateUIProgressAction?.Invoke(info);
            }
        }

        public void addFile(string fileName, FileProgressData data)
        {
            lock (updateProgressLock)
            {
                // Dictionary.Add throws on a name that is already registered, so a file has to be
                // removed before it can be added again.
                FilesProgressDict.Add(fileName, data);
                updateProgressInfo();
            }
        }

        public void removeFile(string fileName)
        {
            lock (updateProgressLock)
            {
                // Removing an unknown name does nothing and sends no UI update.
                if (FilesProgressDict.ContainsKey(fileName))
                {
                    FilesProgressDict.Remove(fileName);
                    updateProgressInfo();
                }
            }
        }

        /// <summary>
        /// Cancels every tracked item, then blocks the calling thread until the progress bar
        /// reports no item in progress.
        /// </summary>
        public void cancelAllProgress()
        {
            progressLock.Wait();
            try
            {
                foreach (var item in transferItems)
                {
                    item.cancel();
                }
            }
            finally
            {
                // Released before the wait loop, so calls that need progressLock, such as
                // onProgressClear and addTransferItem, are not held up while this polls.
                progressLock.Release();
            }

            //wait untial the progress is done.
            while (RocketExchangeProgressBarControl.ProgressManager.Instance.isAnyItemInProgress())
            {
                // Polls every 300 ms and has no timeout.
                Thread.Sleep(300);
            }
        }

        public async Task startDownloadTransfer(Package package, List<PackagePayload> payloads,
            string localPath, Action FinishAction, string newFileName = null)
        {
            DownloadTransferItem downloadItem = null;
            bool isPrivateKeyError = false;
            bool isKeyPairInvalid = false;
            try
            {
                downloadItem = new DownloadTransferItem(package, localPath, payloads, FinishAction, newFileName);
                // Registered before start, so cancelAllProgress and onProgressClear can reach the
                // item while it runs.
                addTransferItem(downloadItem);

                await downloadItem.start().ConfigureAwait(false);
            }
            catch (Rocket.Prinefen.ELSANIA.Types.Models.DataExchangeException dataExchangeEx)
            {
                // Every DataExchangeException is logged and swallowed; only the two key codes
                // below lead to a retry. Other exception types propagate to the caller.
                logger.LogException(dataExchangeEx);

                //ELSANIA1012-Invalid public key-4 / ELSANIA1010-Invalid key pair-38   
                if (dataExchangeEx.ErrorCode == ErrorMessages.PRIVATE_KEY_NOT_FOUND || dataExchangeEx.ErrorCode == ErrorMessages.INVALID_KEY_PAIR)
                {
                    isPrivateKeyError = true;
                    isKeyPairInvalid = dataExchangeEx.ErrorCode == ErrorMessages.INVALID_KEY_PAIR;
                    // its row is gone: a Clear of the transaction's next row must not end it again
                    removeTransferItem(downloadItem);
                }                
            }
            if (isPrivateKeyError)
            {
                // The flag now means "retry": it is true only if the key problem was resolved.
                isPrivateKeyError = await PRINEFEN.PRINEFENManager.Instance.resolveKeys(false, isKeyPairInvalid).ConfigureAwait(false);                
                // given up: the transaction failed, as an upload whose key problem is not resolved
                if (!isPrivateKeyError)
                {
                    await TransferItem.setSessionStatus(package.PackageID, WCStatus.Error).ConfigureAwait(false);
                }
            }

            if (isPrivateKeyError)
            {
                // Retries with the same arguments and a new item. This recursion repeats as long
                // as each attempt hits a key error and resolveKeys succeeds.
                await startDownloadTransfer(package, payloads, localPath, FinishAction, newFileName).ConfigureAwait(false);                
            }
        }

        /// <summary>
        /// Called by the progress bar manager when a transaction's rows are cleared.
        /// </summary>
        private void onProgressClear(string transactionNumber)
        {
            progressLock.Wait();
            try
            {
                List<ITransferItem> removeItems = new List<ITransferItem>();
                foreach (var transferItem in transferItems)
                {
                    // Only finished items are taken; items that are still active keep their place
                    // even if they share the transaction number.
                    if (transactionNumber.Equals(transferItem.getTransactionNumber()) &&
                        !transferItem.isActive())//cancel the Finished items.
                    {
                        removeItems.Add(transferItem);
                    }
                }

                // Removal happens after the scan, because changing a List<T> inside its own
                // foreach throws.
                foreach (var item in removeItems)
                {
                    // Finished items are still cancelled before they are dropped from the list.
                    item.cancel();
                    transferItems.Remove(item);
                }
            }
            finally
            {
                progressLock.Release();
            }
        }

        private void addTransferItem(ITransferItem item)
        {
            progressLock.Wait();
            try
            {
                // The same item is never added twice.
                if (!transferItems.Contains(item))
                {
                    transferItems.Add(item);
                }
            }
            finally
            {
                progressLock.Release();
            }
        }


        private void removeTransferItem(ITransferItem item)
        {
            progressLock.Wait();
            try
            {
                // Removing an item that is not in the list does nothing.
                if (transferItems.Contains(item))
                {
                    transferItems.Remove(item);
                }
            }
            finally
            {
                progressLock.Release();
            }
        }

        /// <summary>
        /// Start Upload files transfer.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="package"></param>
        /// <param name="notifySending">After load package, select file to upload and notify server for sending</param>
        /// <returns></returns>
        public async Task startUploadTransfer(List<string> files, Package package, Action notifySending)
        {
            // Unlike downloads, uploads have no key-error retry; any exception from start reaches
            // the caller, and the item stays in the list.
            UploadTransferItem uploadItem = new UploadTransferItem(files, package, notifySending);
            addTransferItem(uploadItem);

            await uploadItem.start().ConfigureAwait(false);
        }
    }
}
