/*
 * Contract for RSA key pairs and file work. It covers creating key pairs with an optional key
 * size, encoding them to strings or bytes, decoding them with a passphrase, backup conversion, and
 * validation of either a pair or its raw parts. It also has async encrypt, decrypt, compress and
 * decompress of the file described by CryptoData, each returning a string. Decrypt and decompress
 * overwrite existing output unless isOverwrite is false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SollaNo.Crypto
{
    public interface IMFXCrypto
    {
        ELSANIAKeyPair CreateRSAKeys(int? keySize = null);
        byte[] EncodeAndEncryptRSAPrivateKeyToBytes(ELSANIAKeyPair privateKey);
        string EncodeAndEncryptRSAPrivateKeyToString(ELSANIAKeyPair privateKey);
        string EncodeRSAPublicKeyToString(ELSANIAKeyPair publicKey);
        ELSANIAKeyPair DecodeRSAPublicKey(string publicKey);
        ELSANIAKeyPair DecodeRSAPrivateKey(string privateKey, string passphrase);
        ELSANIAKeyPair DecryptAndDecodeRSAPrivateKeyFromBytes(byte[] privateKey, string passphrase);
        byte[] ConvertKeyForBackup(ELSANIAKeyPair privateKey);
        ELSANIAKeyPair GetPrivateKeyFromBackup(string passphrase, byte[] backupKey);
        bool ValidateELSANIAKeyPair(ELSANIAKeyPair keyPair);
        bool ValidateELSANIAKeyPair(byte[] privateKey, string publicKey, string passphrase);
        Task<string> EncryptFileAsync(List<ELSANIAKeyPair> publicKeys, ELSANIAKeyPair senderKeyPair, CryptoData cryptoData);
        Task<string> DecryptFileAsync(ELSANIAKeyPair receiverKeyPair, CryptoData cryptoData, bool isOverwrite = true);
        Task<string> CompressFileAsync(CryptoData cryptoData);
        Task<string> DecompressFileAsync(CryptoData cryptoData, bool isOverwrite = true);
    }
}
