/*
 * Encrypts and decrypts a byte array with AES in CBC mode with PKCS7 padding, using a key built
 * only from the stored passphrase. Encrypt and Decrypt derive that key the same way. They take the
 * passphrase's UTF-8 bytes, or GetEncryptionKey's paired string when encodeKey is set, and
 * CreateAESKey cuts or stretches those bytes to 16 or 32. Both methods use the same IV, so a
 * ciphertext decrypts only with the same passphrase and the same encodeKey choice.
 */
using SollaNo.Crypto;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace SollaNo.Crypto
{
    public class AESPrivateKeyCipher
    {
        string passphrase;
        /// <summary>
        /// When true, GetEncryptionKey expands the passphrase before the key is sized; the
        /// one-argument constructor sets it.
        /// </summary>
        bool encodeKey;

        public AESPrivateKeyCipher(string passphrase)
        {
            this.passphrase = passphrase;
            this.encodeKey = true;
        }

        public AESPrivateKeyCipher(string passphrase, bool encodeKey)
        {
            this.passphrase = passphrase;
            this.encodeKey = encodeKey;
        }

        public byte[] Encrypt(byte[] key)
        {
            byte[] IV = new byte[16];   // 0 Filled IV

            byte[] passbytes = Encoding.UTF8.GetBytes(passphrase);
            if (encodeKey)
                passbytes = GetEncryptionKey();
            // Passphrases of 16 to 31 bytes give a 16-byte key and ones of 32 or more a 32-byte
            // key, with the extra bytes ignored.
            byte[] passKey = CreateAESKey(passbytes, 0, passbytes.Length);

            using (Aes aes = CryptoProvider.CreateAes())
            {
                aes.Key = passKey;
                aes.IV = IV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                // Create MemoryStream to  write ciphertext to the MemoryStream
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream outputStream = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write)) {
                        csEncrypt.Write(key, 0, key.Length);
                        // FlushFinalBlock writes the last padded block before ToArray reads the
                        // buffer, so a 20-byte input comes out as 32 bytes and a 32-byte input as
                        // 48.
                        csEncrypt.FlushFinalBlock();
                        return outputStream.ToArray();
                    }
                }
            }
        }

        public byte[] Decrypt(byte[] key)
        {
            byte[] IV = new byte[16];   // 0 Filled IV

            byte[] passbytes = Encoding.UTF8.GetBytes(passphrase);
            if (encodeKey)
                passbytes = GetEncryptionKey();
            byte[] passKey = CreateAESKey(passbytes, 0, passbytes.Length);

            using (Aes aes = CryptoProvider.CreateAes())
            {
                aes.Key = passKey;
                aes.IV = IV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                // Create the streams used for decryption
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (MemoryStream inputStream = new MemoryStream(key))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (MemoryStream cachestream = new MemoryStream())
                        {
                            int len = 0;
                            byte[] buffer = new byte[128];
                            // Reads plaintext in 128-byte chunks until the CryptoStream returns 0,
                            // by which point the stream has removed the PKCS7 padding.
                            do
                            {
                                len = csDecrypt.Read(buffer, 0, buffer.Length);
                                if (len > 0)
                                {
                                    cachestream.Write(buffer, 0, len);
                                }
                            } while (len > 0);
                            return cachestream.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each character with the one after it, wrapping the last back to the first, so
        /// "abc" becomes "ab" + "bc" + "ca" = "abbcca". An empty passphrase gives an empty array,
        /// which CreateAESKey rejects.
        /// </summary>
        private byte[] GetEncryptionKey()
        {
            string pairedPassphrase = "";
            for (int i = 0; i < passphrase.Length; i++)
            {
                if (i < passphrase.Length - 1)
                {
                    pairedPassphrase = pairedPassphrase + passphrase[i].ToString() + passphrase[i + 1].ToString();
                }
                else
                {
                    pairedPassphrase = pairedPassphrase + passphrase[i].ToString() + passphrase[0].ToString();
                }
            }
            UTF8Encoding encoding = new UTF8Encoding(true);
            return encoding.GetBytes(pairedPassphrase);
        }

        /// <summary>
        /// Fits keyBytes to an AES key: empty input throws, 32 or more bytes are truncated to 32,
        /// and 16 to 31 bytes to 16. Shorter input is repeated to fill 16 bytes, so the 6 bytes of
        /// "abbcca" copy bytes[index - 6] forward and give "abbccaabbccaabbc".
        /// </summary>
        private byte[] CreateAESKey(byte[] keyBytes, int offset, int length)
        {
            if (!(length > 0))
                throw new Exception("length must be positive");
            else if (length >= 32)
                length = 32;
            else if (length >= 16)
                length = 16;
            byte[] bytes = new byte[length < 32 ? 16 : 32];
            Array.Copy(keyBytes, offset, bytes, 0, length);
            for (int index = length; index < 16; ++index)
                bytes[index] = bytes[index - length];
            return bytes;
        }
    }
}
