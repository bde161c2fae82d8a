namespace LannoTia.Utils
{
    /// <summary>
    /// Explicit values keep each member's number fixed even if members are reordered.
    /// </summary>
    public enum ProxyType
    {
        Direct = 0,       // won't use any proxy
        Proxy = 1
    }
}
