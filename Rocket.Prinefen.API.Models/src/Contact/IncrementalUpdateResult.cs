namespace Rocket.Prinefen.API.Models.Contact
{
    /// <summary>
    /// The trading partner changes since the last successful update (TRUShareClient.GetIncrementalUpdateAsync)
    /// </summary>
    public class IncrementalUpdateResult
    {
    }
}
