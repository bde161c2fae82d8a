/*
 * Builds key store objects by reflection from the "rocket.prinefen/identity" configuration section
 * and keeps one per KeyStoreType in a single shared factory. On a cache miss, GetKeyStore scans
 * the configured entries, loads the named assembly and class, and invokes a constructor taking the
 * proxy settings, or a parameterless one when none are given. Later calls for that type return the
 * cached object and ignore their proxySettings.
 */
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace Rocket.Prinefen.Repository.Factory
{
    public enum KeyStoreType { TRUCore };
    public class KeyStoreFactory
    {

        /// <summary>
        /// Created once during type initialization; GetInstance returns it, so every caller shares
        /// the cache below.
        /// </summary>
        private static readonly KeyStoreFactory instance = new KeyStoreFactory();

        /// <summary>
        /// An entry is added only when a matching configuration entry was found, so a miss reads
        /// the configuration again on the next call.
        /// </summary>
        private Dictionary<KeyStoreType, IKeyStore> keyStores;

        /// <summary>
        /// Get the static instance of the StoreFactory.
        /// </summary>
        public static KeyStoreFactory GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// default constructor
        /// </summary>
        private KeyStoreFactory()
        {
            this.keyStores = new Dictionary<KeyStoreType, IKeyStore>();
        }

        /// <summary>
        /// Gets the key store based on storeType passed
        /// </summary>
        /// <param name="storeType">The enum of KeyStoreType</param>
        /// <param name="proxySettings">ProxySettings passed to the key store constructor</param>
        public IKeyStore GetKeyStore(KeyStoreType storeType, ProxySettings proxySettings)
        {
            IKeyStore keyStore = null;

            if (this.keyStores.ContainsKey(storeType))
                keyStore = this.keyStores[storeType];
            else
            {
                IdentitySection identity = (IdentitySection)System.Configuration.ConfigurationManager.GetSection("rocket.prinefen/identity");

                if (identity == null)
                    throw new ConfigurationErrorsException("identity element are not defined in configuration file.");

                if (identity.KeyStores == null)
                    throw new ConfigurationErrorsException("keyStores element is not defined in configuration file.");

                for (int i = 0; i < identity.KeyStores.Count; i++)
                {
                    KeyStoreElement store = identity.KeyStores[i];

                    // Case-insensitive match, e.g. TRUCore becomes "trucore" and also matches an
                    // entry named "TruCore". The loop does not stop at a match, so with duplicate
                    // entries the last one is cached and returned.
                    if (store.StoreType.ToLower() == storeType.ToString().ToLower())
                    {
                        string assemblyString = store.Assembly;

                        string className = store.ClassName;

                        Assembly assembly = Assembly.Load(assemblyString);

                        Type type = assembly.GetType(className, true);

                        Type[] constructorParametersTypes = Type.EmptyTypes;
                        // The constructor is looked up by the runtime type of proxySettings.
                        if (proxySettings != null)
                            constructorParametersTypes = new Type[] { proxySettings.GetType() };

                        ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, constructorParametersTypes, null);
                        if (constructor == null)
                        {
                            throw new ConfigurationException("No parameterless constructor for " + assemblyString + "::" + className);
                        }
                        if (proxySettings != null)
                            keyStore = constructor.Invoke(new object[] { proxySettings }) as IKeyStore;
                        else
                            keyStore = constructor.Invoke(null) as IKeyStore;

                        // cache instance
                        this.keyStores[storeType] = keyStore;
                    }
                }
            }

            // Null when no configuration entry matches storeType.
            return keyStore;
        }
    }
}
