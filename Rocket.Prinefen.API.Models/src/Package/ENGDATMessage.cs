namespace Rocket.Prinefen.API.Models.Package
{
    /// <summary>
    /// The ENG DAT message.
    /// </summary>
    public class ENGDATMessage
    {
        #region Properties

        /// <summary>
        /// Identifies the package this message belongs to. The class has no constructor, so all
        /// four strings stay null until set.
        /// </summary>
        public string PackageID
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message shortcut.
        /// </summary>
        public string MessageShortcut
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        public string Action
        {
            get;
            set;
        }

        #endregion Properties
    }
}
