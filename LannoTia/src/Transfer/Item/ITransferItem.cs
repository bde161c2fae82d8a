/*
 * Transfer bound to a transaction number that can be started or resumed, cancelled, and queried
 * for activity.
 */
using System.Threading.Tasks;

namespace LannoTia.Transfer.Item
{
    public interface ITransferItem
    {
        void cancel();

        string getTransactionNumber();

        Task start(bool Resume = false);

        bool isActive();
    }
}
