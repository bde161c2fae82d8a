/*
 * Reads the rocket.prinefen/identity section: the identity API and web addresses, an optional
 * client app, a timeout, the UserPrivateKeyInFile flag and the key stores. Settings returns null
 * when the section is not declared.
 */
using System.Configuration;

namespace Rocket.Prinefen.Configuration
{
    public static class IdentityConfig
    {
        public static IdentitySection Settings
        {
            get { return (IdentitySection)ConfigurationManager.GetSection("rocket.prinefen/identity"); }
        }
    }

    /// <summary>
    /// The section rocket.prinefen/identity: the TRUexchange web and identity service, and the key stores
    /// </summary>
    public class IdentitySection : ConfigurationSection
    {
        [ConfigurationProperty("IdentityAPIUrl", IsRequired = true)]
        public string IdentityAPIUrl { get { return (string)this["IdentityAPIUrl"]; } }

        [ConfigurationProperty("WebURL", IsRequired = true)]
        public string WebURL { get { return (string)this["WebURL"]; } }

        [ConfigurationProperty("ClientApp")]
        public string ClientApp { get { return (string)this["ClientApp"]; } }

        /// <summary>
        /// Request timeout in minutes
        /// </summary>
        [ConfigurationProperty("Timeout", DefaultValue = 10)]
        public int Timeout { get { return (int)this["Timeout"]; } }

        /// <summary>
        /// Defaults to true when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("UserPrivateKeyInFile", DefaultValue = true)]
        public bool UserPrivateKeyInFile { get { return (bool)this["UserPrivateKeyInFile"]; } }

        [ConfigurationProperty("keyStores")]
        [ConfigurationCollection(typeof(KeyStoreElement))]
        public ConfigurationElementList<KeyStoreElement> KeyStores
        {
            // Key stores come back in the order they are written, because ConfigurationElementList
            // enumerates them by index.
            get { return (ConfigurationElementList<KeyStoreElement>)this["keyStores"]; }
        }
    }
}
