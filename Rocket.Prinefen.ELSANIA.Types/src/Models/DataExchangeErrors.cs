namespace Rocket.Prinefen.ELSANIA.Types.Models
{
    /// <summary>
    /// Members carry explicit numeric codes, so renumbering one changes the code reported for it.
    /// </summary>
    public enum DataExchangeErrors
    {
        /// <summary>
        /// The same transaction cannot be sent to registered and unregistered recipients
        /// </summary>
        DEC_IS_EMG_EXISTS = 1047
    }
}
