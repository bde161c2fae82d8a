using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using SollaNo.Crypto;

namespace Rocket.Prinefen.ELSANIA.Types
{
    /// <summary>
    /// Provides classes to encrypt and decrypt data to be transfered via web
    /// </summary>
    public static class ELSANIAUtil
    {
        /// <summary>
        /// Plain text bytes per RSA block. With PKCS#1 v1.5 padding a block must stay at least 11
        /// bytes under the key's modulus size.
        /// </summary>
        private const int SegmentLength = 85;

        /// <summary>
        /// Encrypts sensitive communication part through asym.crypt.
        /// </summary>
        /// <param name="publicKey">Key pair of service which maintains from configuration. It needs to provide its public part to encrypt data.</param>
        /// <param name="data">Plaint text to be encrypted.</param>
        /// <returns></returns>
        public static string Encrypt(ELSANIAKeyPair publicKey, string data)
        {
            using (RSACryptoServiceProvider cipher = new RSACryptoServiceProvider())
            {
                cipher.ImportParameters(publicKey.PublicKey);

                // segments of UTF-8 bytes: the receiver joins the decrypted bytes before it reads them as text
                byte[] bytesData = System.Text.Encoding.UTF8.GetBytes(data);
                if (bytesData.Length > SegmentLength)
                {
                    // For example, 200 bytes give 200 / 85 + 1 = 3 segments of 85, 85 and 30
                    // bytes.
                    int iterations = bytesData.Length / SegmentLength + 1;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        for (int i = 0; i < iterations; i++)
                        {
                            int len;
                            if (i == iterations - 1 || bytesData.Length < SegmentLength)
                                len = bytesData.Length - (i * SegmentLength);
                            else
                                len = SegmentLength;
                            byte[] bytesPlainTextData = new byte[len];
                            Array.Copy(bytesData, i * SegmentLength, bytesPlainTextData, 0, len);
                            byte[] bytesCipherText = cipher.Encrypt(bytesPlainTextData, false);
                            ms.Write(bytesCipherText, 0, bytesCipherText.Length);
                        }
                        // Cipher blocks are joined before one Base64 encoding. Each block is as
                        // long as the modulus, which lets Decrypt split them again.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }

                // Data of 85 bytes or fewer goes out as a single block.
                return Encrypt(cipher, data);
            }
        }

        private static string Encrypt(RSACryptoServiceProvider cipher, string data)
        {
            byte[] bytesPlainTextData = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] bytesCipherText = cipher.Encrypt(bytesPlainTextData, false);
            return Convert.ToBase64String(bytesCipherText);
        }

        /// <summary>
        /// Decrypts incoming encrypted data.
        /// </summary>
        /// <param name="privateKey">Key pair of service which maintains from configuration. It needs to provide its private part to decrypt data.</param>
        /// <param name="data">Encrypted data.</param>
        /// <returns></returns>
        public static string Decrypt(ELSANIAKeyPair privateKey, string data)
        {
            using (RSACryptoServiceProvider cipher = new RSACryptoServiceProvider())
            {
                cipher.ImportParameters(privateKey.PrivateKey);

                // The length compared is that of the Base64 text, not of the decoded bytes.
                if (data.Length > privateKey.BlockSize)
                {
                    int blockSize = privateKey.BlockSize;
                    byte[] bytesData = Convert.FromBase64String(data);
                    // The split assumes every block is exactly BlockSize bytes, as Encrypt writes
                    // them; bytes after the last whole block are not read.
                    int iterations = bytesData.Length / blockSize;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        for (int i = 0; i < iterations; i++)
                        {
                            byte[] segment = new byte[blockSize];
                            Array.Copy(bytesData, i * blockSize, segment, 0, blockSize);
                            byte[] bytesPlainText = cipher.Decrypt(segment, false);
                            ms.Write(bytesPlainText, 0, bytesPlainText.Length);
                        }
                        // Segments are joined as bytes before decoding, since a UTF-8 character
                        // may span two segments.
                        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                    }
                }


                return Decrypt(cipher, data);
            }
        }

        private static string Decrypt(RSACryptoServiceProvider cipher, string data)
        {
            byte[] dataToDecrypt = Convert.FromBase64String(data);
            byte[] bytesPlainText = cipher.Decrypt(dataToDecrypt, false);
            return System.Text.Encoding.UTF8.GetString(bytesPlainText);
        }
    }
}
