/*
 * Progress report giving the action, the file, its size and the bytes processed so far.
 */
using System;

namespace SollaNo.Crypto
{
    public class CryptoProgressInfo
    {
        public CryptoActions Action { get; set; }
        public string FileName { get; set; }
        public Int64 FileSize { get; set; }
        public Int64 BytesExchanged { get; set; }
    }

}
