/*
 * Carries one operation's input and output paths with its options: an optional progress reporter,
 * a cancellation token, UseZip (on by default) and EnableParallelism (off by default).
 */
using System;
using System.Threading;

namespace SollaNo.Crypto
{
    public class CryptoData
    {

        public string inputPath;
        public string outputPath;
        public bool UseZip { get; set; }
        public CryptoData(string InputPath, string OutputPath, IProgress<CryptoProgressInfo> progress, CancellationToken ct = new CancellationToken()) {
            inputPath = InputPath;
            outputPath = OutputPath;
            this.progress = progress;
            this.ct = ct;
            UseZip = true;
        }

        /// <summary>
        /// Gives a null Progress and a token that can never be cancelled, so consumers must cope
        /// with a missing reporter.
        /// </summary>
        public CryptoData(string InputPath, string OutputPath) : this(InputPath, OutputPath, null, new CancellationToken()) { }    
        IProgress<CryptoProgressInfo> progress;
        CancellationToken ct;
        public IProgress<CryptoProgressInfo> Progress
        {
            get { return progress; }
        }
        public CancellationToken Token {
            get { return ct; }
        }
        public bool EnableParallelism { get; set; }  
    }
}
