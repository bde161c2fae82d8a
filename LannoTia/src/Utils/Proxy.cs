/*
 * Holds a proxy setting as a type, address and port.
 */
namespace LannoTia.Utils
{
    public class Proxy
    {
        public ProxyType ProxyType { get; set; }
        public string proxyURL { get; set; }
        public int proxyPort { get; set; }
    }
}
