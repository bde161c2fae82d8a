/*
 * Holds the record for one file in a transfer, tying a transaction to its file IDs and names. Most
 * properties carry MappingPropertyName for a column-name mapper, but IsReceived and SNDFilePath do
 * not.
 */
using Rocket.Prinefen.API.Models.Annotations;
using System.ComponentModel;

namespace Rocket.Prinefen.API.Models.Package
{
    public class OFTPFileInfo
    {
        [MappingPropertyName("TransactionID")]
        public string TransactionID { get; set; }

        [MappingPropertyName("OFTPFileID")]
        public int OFTPFileID { get; set; }

        [MappingPropertyName("TransactionFileID")]
        public int TransactionFileID { get; set; }

        [MappingPropertyName("TransactionFileName")]
        public string TransactionFileName { get; set; }

        [MappingPropertyName("OFTPFileName")]
        public string OFTPFileName { get; set; }

        [MappingPropertyName("VDAFileName")]
        public string VDAFileName { get; set; }

        /// <summary>
        /// DefaultValue is only metadata and does not set the property; the false comes from the
        /// bool default.
        /// </summary>
        [DefaultValue(false)]
        public bool IsReceived { get; set; }

        public string SNDFilePath { get; set; }
    }
}
