/*
 * Holds the state of one transfer: the action, the file name and size, the bytes moved so far, the
 * protocol and any error raised.
 */
using System;

namespace Rocket.PRINEFEN.ELSANIA
{
    public class ProgressInfo
    {

        public Actions Action { get; set; }
        public String FileName { get; set; }
        public long FileSize { get; set; }
        public long BytesExchanged { get; set; }
        public String Protocol { get; set; }
        public Exception Error { get; set; }
    }
}
