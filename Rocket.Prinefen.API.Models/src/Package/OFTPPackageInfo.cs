namespace Rocket.Prinefen.API.Models.Package
{
    /// <summary>
    /// PackageInfo.
    /// </summary>
    public class OFTPPackageInfo
    {
        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        /// <value>The package id.</value>
        public string PackageID
        {
            // The class has no constructor, so every string member starts as null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets OFTP file name.
        /// </summary>
        /// <value>The name of the file.</value>
        public string NewFileName
        {
            // Held apart from FileName, which keeps the name as given. Nothing here keeps the two
            // names in step.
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
        /// Gets or sets the destinator.
        /// </summary>
        /// <value>The destinator.</value>
        public string Destinator
        {
            // Destinator and Originator are plain strings; no identifier format is checked here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the originator.
        /// </summary>
        /// <value>The originator.</value>
        public string Originator
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sender's RA
        /// </summary>
        /// <value>The Sender routing address.</value>
        public string SenderRoutingAddress
        {
            // Routing addresses are kept as unchecked text, separately from the email addresses
            // below.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the receiver's RA
        /// </summary>
        /// <value>The Receiver routing address.</value>
        public string ReceiverRoutingAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sender's email address.
        /// </summary>
        /// <value>The Sender mail.</value>
        public string SenderEmail
        {
            // No address format is validated on either email member.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the receiver's email address.
        /// </summary>
        /// <value>The Receiver mail.</value>
        public string ReceiverEmail
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            // Stays null unless an error text is assigned; no other member changes with it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <value>The Description.</value>
        public string Notes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message shortcut.
        /// </summary>
        /// <value>The message shortcut.</value>
        public string MessageShortcut
        {
            // Has the same name as ENGDATMessage.MessageShortcut, but nothing here links the two.
            get;
            set;
        }
    }
}
