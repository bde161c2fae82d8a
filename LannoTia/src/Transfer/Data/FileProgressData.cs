namespace LannoTia.Transfer.Data
{
    /// <summary>
    /// The bytes of a file in transfer, as TransferManager counts them
    /// </summary>
    public class FileProgressData
    {
        /// <summary>
        /// Starts at zero for each file added to the transfer.
        /// </summary>
        public long BytesExchanged { get; set; }
    }
}
