namespace RocketExchangeProgressBarControl
{
    /// <summary>
    /// A transfer's status and its files' actions; each name is also the key of its text in Messages.xaml
    /// </summary>
    public enum ProgressActions
    {
        /// <summary>
        /// Names are compared with ProgressItem.Status strings, so renaming one breaks those
        /// checks.
        /// </summary>
        Processing,
        Completed,
        Error,
        Cancelled,
        Cancelling,
        Pausing,
        Paused,
        Queued,
        Decrypting
    }
}
