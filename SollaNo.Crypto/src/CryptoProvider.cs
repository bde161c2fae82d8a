using System.Security.Cryptography;

namespace SollaNo.Crypto
{
    class CryptoProvider
    {
        /// <summary>
        /// Creates an instance of <see cref="SymmetricAlgorithm"/> to perform
        /// symmetric encryption and decryption using the standard, FIPS-validated AES implementation.
        /// All classes in this library should use this boilerplate for performing AES encryption and decryption.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="Aes"/>.
        /// </returns>
        public static Aes CreateAes()
        {
            // Each call returns a new instance; it is IDisposable, so the caller owns and disposes
            // it.
            return new AesCryptoServiceProvider();
        }
    }
}
