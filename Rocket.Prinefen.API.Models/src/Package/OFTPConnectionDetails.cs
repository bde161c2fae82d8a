namespace Rocket.Prinefen.API.Models.Package
{
    /// <summary>
    /// The Connection details of the file.
    /// </summary>
    public class OFTPConnectionDetails
    {
        #region Properties

        /// <summary>
        /// Gets or sets the SSID of the file.
        /// </summary>
        /// <value>The SSID.</value>
        public string SSID
        {
            // SSID and SFID are free-form strings; no length or format is enforced on either.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SFID of the file.
        /// </summary>
        /// <value>The SFID.</value>
        public string SFID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the shortcut.
        /// </summary>
        /// <value>The shortcut.</value>
        public string Shortcut
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file size limit.
        /// </summary>
        /// <value>The file size limit.</value>
        public string FileSizeLimit
        {
            // Held as text rather than a number, so any parsing or unit conversion is left to
            // whoever reads it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ISDN number.
        /// </summary>
        /// <value>The ISDN number.</value>
        public string ISDNNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message format id.
        /// </summary>
        /// <value>The message format id.</value>
        public int MessageFormatID
        {
            // Value types start at 0 when unset, so an unset id cannot be told apart from a format
            // id of 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DSN provided by the partner. This is relevant only
        /// if the user has DSN capability enabled.
        /// </summary>
        /// <value>The DSN.</value>
        public string PartnerProvidedDSN
        {
            // Stays null when the partner supplies none; nothing here checks whether DSN
            // capability is enabled.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the compression format id.
        /// </summary>
        /// <value>The compression format id.</value>
        public int CompressionFormatId
        {
            // Starts at 0 when unset, the same as EncryptionFormatId.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the encryption format id.
        /// </summary>
        /// <value>The encryption format id.</value>
        public int EncryptionFormatId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the defined segment value.
        /// </summary>
        /// <value>The defined segment value.</value>
        public string DefinedSegmentValue
        {
            // Free text; no segment format is checked here.
            get;
            set;
        }

        #endregion Properties
    }
}
