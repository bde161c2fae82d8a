using System.Collections.Generic;
using System.Configuration;

namespace Rocket.Prinefen.Configuration
{
    /// <summary>
    /// The elements of a configuration list, read in the order they are written
    /// </summary>
    public class ConfigurationElementList<T> : ConfigurationElementCollection, IEnumerable<T> where T : ConfigurationElement, new()
    {
        public T this[int index]
        {
            get { return (T)BaseGet(index); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        /// <summary>
        /// Each element is its own key, so no attribute has to serve as a unique lookup key.
        /// Entries stay in the order written.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return element;
        }

        /// <summary>
        /// This hides the base class's non-generic enumerator, so a foreach over this type yields
        /// typed elements, walked by index in document order.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }
    }

    /// <summary>
    /// A key store that KeyStoreFactory loads by reflection
    /// </summary>
    public class KeyStoreElement : ConfigurationElement
    {
        [ConfigurationProperty("storeType", IsRequired = true)]
        public string StoreType { get { return (string)this["storeType"]; } }

        [ConfigurationProperty("assembly", IsRequired = true)]
        public string Assembly { get { return (string)this["assembly"]; } }

        [ConfigurationProperty("className", IsRequired = true)]
        public string ClassName { get { return (string)this["className"]; } }
    }

    /// <summary>
    /// A file transfer protocol: its server and port, and the file transfer client that ELSANIAClient creates by reflection
    /// </summary>
    public class ProtocolElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("address", IsRequired = true)]
        public string Address { get { return (string)this["address"]; } }

        /// <summary>
        /// A port that is not an integer fails when the section is read, not when it is used.
        /// </summary>
        [ConfigurationProperty("port", IsRequired = true)]
        public int Port { get { return (int)this["port"]; } }

        [ConfigurationProperty("assembly", IsRequired = true)]
        public string Assembly { get { return (string)this["assembly"]; } }

        [ConfigurationProperty("className", IsRequired = true)]
        public string ClassName { get { return (string)this["className"]; } }
    }
}
