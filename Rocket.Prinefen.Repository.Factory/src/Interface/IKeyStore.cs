using System.Threading.Tasks;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;

namespace Rocket.Prinefen.Repository.Interface
{
    /// <summary>
    /// Where the keys of users, communities and the system are kept; KeyStoreFactory loads the one the configuration names
    /// </summary>
    public interface IKeyStore
    {
        /// <summary>
        /// KeyData.KeyType selects the key; an implementation may reject types it cannot store.
        /// </summary>
        Task SavePrivateKeyAsync(IIdentityToken token, KeyData keyInfo);

        Task SavePublicKeyAsync(IIdentityToken token, KeyData keyInfo);

        Task<EncryptionKey> GetPrivateKeyAsync(IIdentityToken token, KeyData keyInfo);

        Task<EncryptionKey> GetPublicKeyAsync(IIdentityToken token, KeyData keyInfo);

        /// <summary>
        /// Backup and restore act on the private key of the user the token belongs to.
        /// </summary>
        Task CreatePrivateKeyBackupAsync(IIdentityToken token, string backupFilePath);

        Task RestorePrivateKeyAsync(IIdentityToken token, string backupFilePath);
    }
}
