using System.Security.Cryptography;

namespace SollaNo.Crypto
{
    /// <summary>
    ///     An RSA key pair (either part may be empty) with the key id (passphrase) and the metadata stored with the key
    /// </summary>
    public class ELSANIAKeyPair
    {
        /// <summary>
        /// RSAParameters is a struct, so an unset part holds default values with null byte arrays.
        /// </summary>
        public RSAParameters PrivateKey { get; set; }
        public RSAParameters PublicKey { get; set; }
        public KeyOptions KeyOptions { get; set; }
        public string Passphrase { get; set; }
        public int BlockSize { get; set; }
    }
}
