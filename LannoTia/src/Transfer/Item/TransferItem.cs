using LannoTia.Data;
using LannoTia.PRINEFEN;
using Rocket.Prinefen.API.Models.Package;
using RocketExchangeProgressBarControl;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LannoTia.Transfer.Item
{
    /// <summary>
    /// A transaction's transfer, stopped through its cancellation source, with its outcome recorded in the web client session
    /// </summary>
    public abstract class TransferItem : ITransferItem
    {
        protected readonly Package package;
        protected CancellationTokenSource tokenSource;
        protected bool active;
        /// <summary>
        /// Where the transfer keeps its files on the way, and what runs once it is over (completed or cancelled)
        /// </summary>
        protected string workFolder;
        protected Action finishAction;
        /// <summary>
        /// Set on the first cancellation, so the cleanup, session update and finish action run only
        /// once.
        /// </summary>
        private bool ended;

        protected TransferItem(Package package)
        {
            this.package = package;
        }

        public string getTransactionNumber()
        {
            return package.TransactionRefNumber;
        }

        public bool isActive()
        {
            return active;
        }

        public void cancel()
        {
            // Cancelling the token makes start end with OperationCanceledException, which calls
            // stopped.
            if (active)
            {
                tokenSource?.Cancel();
            }
            else
            {
                // nothing runs (a paused or failed transfer): its row's cancel, or the Clear of a failed row, ends it here
                string status = ProgressManager.Instance.getActionStatus(package.TransactionRefNumber);
                // Any other status leaves the idle item as it is.
                if (ProgressActions.Cancelled.ToString().Equals(status) || ProgressActions.Error.ToString().Equals(status))
                {
                    // Not awaited, since cancel returns void.
                    _ = stopped();
                }
            }
        }

        public abstract Task start(bool Resume = false);

        /// <summary>
        /// After a transfer stopped by its row: paused (it can go on), or cancelled (its session transaction is marked so)
        /// </summary>
        protected async Task stopped()
        {
            // The token was cancelled for a pause: the work folder, the session status and the
            // finish action are all left alone.
            if (ProgressActions.Pausing.ToString().Equals(ProgressManager.Instance.getActionStatus(package.TransactionRefNumber)))
            {
                ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Paused);
                return;
            }
            if (ended)
            {
                return;
            }
            ended = true;
            ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Cancelled);
            if (Directory.Exists(workFolder))
            {
                Directory.Delete(workFolder, true);
            }
            await setSessionStatus(package.PackageID, WCStatus.Cancelled).ConfigureAwait(false);
            finishAction?.Invoke();
        }

        /// <summary>
        /// Records a transaction's outcome in the web client session that started the program
        /// </summary>
        internal static async Task setSessionStatus(string packageID, WCStatus status)
        {
            // Without a web client session there is nothing to record.
            if (WebRequestUtils.Session == null)
            {
                return;
            }
            // Ids are compared ignoring case, and every match is updated. With no match the
            // session is still sent.
            foreach (var transaction in WebRequestUtils.Session.Transactions.Where(t => packageID.Equals(t.TransactionId, StringComparison.OrdinalIgnoreCase)))
            {
                transaction.Status = status;
            }
            await WebRequestUtils.UpdateWebClientSessionProgressAsync().ConfigureAwait(false);
        }
    }
}
