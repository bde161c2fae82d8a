using System.Configuration;

namespace Rocket.Prinefen.Configuration
{
    /// <summary>
    /// The section rocket.prinefen/elsania: the file transfer protocols in the order "Auto" tries them
    /// </summary>
    public class ELSANIAConfig : ConfigurationSection
    {
        public static ELSANIAConfig Settings
        {
            // Null when the configuration file declares no rocket.prinefen/elsania section.
            get { return (ELSANIAConfig)ConfigurationManager.GetSection("rocket.prinefen/elsania"); }
        }

        [ConfigurationProperty("protocols")]
        [ConfigurationCollection(typeof(ProtocolElement))]
        public ConfigurationElementList<ProtocolElement> Protocols
        {
            get { return (ConfigurationElementList<ProtocolElement>)this["protocols"]; }
        }
    }
}
