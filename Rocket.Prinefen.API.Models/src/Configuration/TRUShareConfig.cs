/*
 * Exposes the rocket.prinefen/trushare section and its one required attribute, APIUrl; Settings is
 * null when the section is not declared.
 */
using System.Configuration;

namespace Rocket.Prinefen.Configuration
{
    /// <summary>
    /// The section rocket.prinefen/trushare: the transaction (share) service
    /// </summary>
    public class TRUShareConfig : ConfigurationSection
    {
        public static TRUShareConfig Settings
        {
            get { return (TRUShareConfig)ConfigurationManager.GetSection("rocket.prinefen/trushare"); }
        }

        [ConfigurationProperty("APIUrl", IsRequired = true)]
        public string APIUrl { get { return (string)this["APIUrl"]; } }
    }
}
