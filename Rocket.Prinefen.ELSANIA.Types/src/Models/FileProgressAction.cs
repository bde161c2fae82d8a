namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// Cancel behavior
    /// </summary>
    public enum FileProgressAction
    {
        /// <summary>
        /// When cancelled, partial data is discarded as the file transfer wasn't completed
        /// </summary>
        TRANSFER,
        /// <summary>
        /// When cancelled, performed action is completed (i.e. combining parts of the file)
        /// </summary>
        COMBINING
    }
}
