/*
 * Hands out a new default IMFXCrypto instance on each call.
 */
namespace SollaNo.Crypto
{
    public static class ELSANIACryptoFactory
    {
        public static IMFXCrypto CreateELSANIACrypto()
        {
            return new DefaultELSANIACrypto();
        }
    }
}
