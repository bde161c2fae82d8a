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
            tokenSource?.Cancel();
        }

        public abstract Task start(bool Resume = false);

        /// <summary>
        /// After a transfer stopped by its row: paused (it can go on), or cancelled (its session transaction is marked so)
        /// </summary>
        protected async Task stopped(string workFolder, Action finishAction)
        {
            if (ProgressActions.Pausing.ToString().Equals(ProgressManager.Instance.getActionStatus(package.TransactionRefNumber)))
            {
                ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Paused);
                return;
            }
            ProgressManager.Instance.setActionStatus(package.TransactionRefNumber, ProgressActions.Cancelled);
            if (Directory.Exists(workFolder))
                Directory.Delete(workFolder, true);
            await setSessionStatus(package.PackageID, WCStatus.Cancelled).ConfigureAwait(false);
            finishAction?.Invoke();
        }

        /// <summary>
        /// Records a transaction's outcome in the web client session that started the program
        /// </summary>
        protected static async Task setSessionStatus(string packageID, WCStatus status)
        {
            if (WebRequestUtils.Session == null)
                return;
            foreach (var transaction in WebRequestUtils.Session.Transactions.Where(t => packageID.Equals(t.TransactionId, StringComparison.OrdinalIgnoreCase)))
                transaction.Status = status;
            await WebRequestUtils.UpdateWebClientSessionProgressAsync().ConfigureAwait(false);
        }
    }
}
