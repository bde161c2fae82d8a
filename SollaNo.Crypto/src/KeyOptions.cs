namespace SollaNo.Crypto
{
    /// <summary>
    ///     Metadata written in the first 16 bytes of an encoded key
    /// </summary>
    public class KeyOptions
    {
        public bool AddTotalLength { get; set; }
        /// <summary>
        /// The six short and int fields take 2+2+4+2+2+4 = 16 bytes.
        /// </summary>
        public short TotalLength { get; set; }
        public short RecordVersion { get; set; }
        public int Cookie { get; set; }
        public short SoftwareVersion { get; set; }
        public short KeyVersion { get; set; }
        public int CreationDate { get; set; }
    }
}
