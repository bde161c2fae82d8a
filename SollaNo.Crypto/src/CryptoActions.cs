/*
 * Stage names for crypto and compression; only encryption has no completed member.
 */
namespace SollaNo.Crypto
{
    public enum CryptoActions
    {
        Encrypting,
        Decrypting,
        DecryptionCompleted,
        Compressing,
        CompressionCompleted,
        UnCompressing,
        UnCompressionCompleted
    }
}
