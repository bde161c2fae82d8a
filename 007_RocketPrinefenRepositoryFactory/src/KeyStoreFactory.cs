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

        private static readonly KeyStoreFactory objFactory = new KeyStoreFactory();

        private Dictionary<KeyStoreType, IKeyStore> keyStores;

        /// <summary>
        /// Get the static instance of the StoreFactory.
        /// </summary>
        public static KeyStoreFactory GetInstance()
        {
            return objFactory;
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
            IKeyStore _store = null;

            if (this.keyStores.ContainsKey(storeType))
                _store = this.keyStores[storeType];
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

                    if (store.StoreType.ToLower() == storeType.ToString().ToLower())
                    {
                        string assemblyString = store.Assembly;

                        string assemblyName = store.ClassName;

                        Assembly assembly = Assembly.Load(assemblyString);

                        Type type = assembly.GetType(assemblyName, true);

                        Type[] constructorParametersTypes = Type.EmptyTypes;
                        if (proxySettings != null)
                            constructorParametersTypes = new Type[] { proxySettings.GetType() };

                        ConstructorInfo ci = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, constructorParametersTypes, null);
                        if (ci == null)
                        {
                            throw new ConfigurationException("No parameterless constructor for " + assemblyString + "::" + assemblyName);
                        }
                        if (proxySettings != null)
                            _store = ci.Invoke(new object[] { proxySettings }) as IKeyStore;
                        else
                            _store = ci.Invoke(null) as IKeyStore;

                        // cache instance
                        this.keyStores[storeType] = _store;
                    }
                }
            }

            return _store;
        }
    }
}
