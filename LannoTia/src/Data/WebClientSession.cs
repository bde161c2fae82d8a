/*
 * Data shapes for a session: an ID and its list of transactions, each with an ID and one of four
 * lifecycle states.
 */
using System.Collections.Generic;

namespace LannoTia.Data
{
    public class WebClientSession
    {
        public string SessionId;
        public List<WCTran> Transactions = new List<WCTran>();
    }

    public enum WCStatus
    {
        Initiated,
        Completed,
        Cancelled,
        Error
    }

    public class WCTran
    {
        public string TransactionId;
        public WCStatus Status;
    }
}
