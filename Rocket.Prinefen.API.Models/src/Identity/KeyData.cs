namespace Rocket.Prinefen.API.Models.Identity
{
    /// <summary>
    /// Describes a key pair of a user, a community or the system, as it is created, saved and fetched
    /// </summary>
    public class KeyData
    {
        /// <summary>
        /// Both keys start as empty objects, so PrivateKey and PublicKey are never null unless set
        /// to null.
        /// </summary>
        public KeyData()
        {
            PrivateKey = new EncryptionKey();
            PublicKey = new EncryptionKey();
        }

        public KeyType KeyType { get; set; }

        public string Username { get; set; }

        public string UserUniqueID { get; set; }

        public string CommunityUniqueID { get; set; }

        public EncryptionKey PrivateKey { get; set; }

        public EncryptionKey PublicKey { get; set; }
    }

    /// <summary>
    /// One key: as the bytes of a key file or as a hex string, with the passphrase (key id) that opens it
    /// </summary>
    public class EncryptionKey
    {
        public byte[] KeyBytes { get; set; }

        public string KeyString { get; set; }

        public string KeyPassphrase { get; set; }
    }
}
