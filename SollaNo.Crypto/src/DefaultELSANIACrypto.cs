/*
 * Converts RSA key pairs to storable byte and hex forms and back, and encrypts and decrypts files
 * using a header from CryptoHeader, optional zip compression and a trailing footer. Each key
 * encoder builds a BouncyCastle DER blob: PKCS#8 PrivateKeyInfo for private keys,
 * SubjectPublicKeyInfo for public keys. AddMetaDataToKey puts a 32-byte metadata block in front of
 * it, GetKeyOptions reads that block back, and private keys may then get one or two
 * AESPrivateKeyCipher layers keyed from the passphrase. File encryption writes the header, the
 * AES-CBC ciphertext of the file or of a zip made from it, an 8-byte cookie-and-length footer and
 * a zero-filled signature area. Decryption recovers the AES key and IV from that header, separates
 * ciphertext from footer by length, and unzips when the result is a zip archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Ionic.Zip;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SollaNo.Crypto
{
    /// <summary>
    /// Encoders and decoders work in matching pairs that must agree on their layers. The byte form
    /// is L1 inside L2, the hex form from EncodeAndEncryptRSAPrivateKeyToString is L2 only, and the
    /// backup form is L1 behind a zero prefix. EncodeRSAPrivateKeyToString and DecodeRSAPrivateKey
    /// use no encryption. The class declares no fields, so every call builds and disposes its own
    /// providers.
    /// </summary>
    public class DefaultELSANIACrypto : IMFXCrypto
    {
        /// <summary>
        ///     Generates a key pair using the specified key size.
        ///     If you are not specifying the key size, it generates key pair with 2048 bit size
        /// </summary>
        /// <returns>ELSANIAKeyPair</returns>
        public ELSANIAKeyPair CreateRSAKeys(int? keySize = null)
        {
            var generatedPair = new ELSANIAKeyPair();
            // A null size falls back to Constants.RSA_KEY_SIZE. An explicit value goes to the
            // provider unchanged, so it must be a size the RSA provider accepts, or the
            // constructor throws.
            if (!keySize.HasValue) keySize = Constants.RSA_KEY_SIZE;

            // The provider is used only to generate the key and export its parameters. Both
            // exports run before the using block disposes it, and the returned pair holds those
            // exported RSAParameters.
            using (var rsaProvider = new RSACryptoServiceProvider(keySize.Value))
            {
                // Export the parameters of the server key
                var privateParamsWithExponent = rsaProvider.ExportParameters(true);
                // The true export includes D, P, Q, DP, DQ and InverseQ. EncodePrivateKey later
                // needs all of them to build a CRT private key.
                generatedPair.PrivateKey = privateParamsWithExponent;
                // KeyOptions and Passphrase stay unset here. The encoding methods throw unless the
                // caller fills both in first.
                generatedPair.PublicKey = rsaProvider.ExportParameters(false);
                return generatedPair;
            }
        }

        #region Handling Private Keys

        #region Converting Private Key To Bytes

        /// <summary>
        /// Produces the two-layer byte form that DecryptAndDecodeRSAPrivateKeyFromBytes reads. The
        /// steps are DER key, 32-byte metadata, key id at offset 16, then L1 and L2 AES layers
        /// keyed from the passphrase.
        /// </summary>
        public byte[] EncodeAndEncryptRSAPrivateKeyToBytes(ELSANIAKeyPair privateKey)
        {
            var keyOptions = privateKey.KeyOptions;
            if (keyOptions == null) throw new ArgumentNullException("KeyOptions is null");
            if (string.IsNullOrEmpty(privateKey.Passphrase)) throw new ArgumentNullException("Passphrase is null");
            var encodedKey = EncodePrivateKey(privateKey);
            var encodedKeyWithMetaData = AddMetaDataToKey(keyOptions, encodedKey);
            // The key id derived from the passphrase goes into the reserved bytes from offset 16.
            // Offsets 0 to 15 already hold the KeyOptions fields.
            EncryptionUtil.put_key_id(privateKey.Passphrase, encodedKeyWithMetaData, 16);
            // Writes the DER again from offset 32, so after put_key_id the key bytes there match
            // encodedKey exactly.
            Array.Copy(encodedKey, 0, encodedKeyWithMetaData, 32, encodedKey.Length);
            // L1 (upper-cased passphrase) is applied first and L2 (passphrase as given) wraps it.
            // The decoder must undo L2 before L1.
            var encryptedPrivateL1 = EncryptPrivateKeyL1(encodedKeyWithMetaData, privateKey.Passphrase);
            return EncryptPrivateKeyL2(encryptedPrivateL1, privateKey.Passphrase);
        }

        /// <summary>
        /// Upper-casing the passphrase means this layer ignores letter case: "Secret" and "SECRET"
        /// give the same L1 key. The case-sensitive check comes from L2.
        /// </summary>
        private byte[] EncryptPrivateKeyL1(byte[] privateKey, string passphrase)
        {
            var aesCipher = new AESPrivateKeyCipher(passphrase.ToUpper(), false);
            return aesCipher.Encrypt(privateKey);
        }

        /// <summary>
        /// Uses the passphrase exactly as given, so in the byte and string forms this is the layer
        /// where letter case matters.
        /// </summary>
        private byte[] EncryptPrivateKeyL2(byte[] privateKey, string passphrase)
        {
            var aesCipher = new AESPrivateKeyCipher(passphrase);
            return aesCipher.Encrypt(privateKey);
        }

        /// <summary>
        /// Must mirror EncryptPrivateKeyL1, with the same upper-casing and the same false flag, or
        /// the bytes will not decrypt.
        /// </summary>
        private byte[] DecryptPrivateKeyL1(byte[] privateKey, string passphrase)
        {
            var aesCipher = new AESPrivateKeyCipher(passphrase.ToUpper(), false);
            return aesCipher.Decrypt(privateKey);
        }

        /// <summary>
        /// Mirror of EncryptPrivateKeyL2. DecryptAndDecodeRSAPrivateKeyFromString uses only this
        /// layer.
        /// </summary>
        private byte[] DecryptPrivateKeyL2(byte[] privateKey, string passphrase)
        {
            var aesCipher = new AESPrivateKeyCipher(passphrase);
            return aesCipher.Decrypt(privateKey);
        }

        #endregion

        #region Converting key to local backup

        /// <summary>
        /// Backup form: metadata plus DER, encrypted with L1 only, behind a zero-filled prefix as
        /// long as the passphrase's UTF-8 encoding. No key id is written, so bytes 16 to 31 of the
        /// metadata stay zero. For passphrase "abc", the result starts with 3 zero bytes followed
        /// by the L1 ciphertext.
        /// </summary>
        public byte[] ConvertKeyForBackup(ELSANIAKeyPair privateKey)
        {
            var encodedKey = EncodePrivateKey(privateKey);
            var encodedKeyWithMetaData = AddMetaDataToKey(privateKey.KeyOptions, encodedKey);
            var encryptedPrivate = EncryptPrivateKeyL1(encodedKeyWithMetaData, privateKey.Passphrase);

            // the passphrase's place is kept, as GetPrivateKeyFromBackup skips it, but the passphrase is not written
            var pass = new byte[Encoding.UTF8.GetBytes(privateKey.Passphrase).Length];
            // The prefix bytes are all zero because pass is never filled.
            var encryptedKeyWithPass = new byte[encryptedPrivate.Length + pass.Length];
            Array.Copy(pass, 0, encryptedKeyWithPass, 0, pass.Length);
            Array.Copy(encryptedPrivate, 0, encryptedKeyWithPass, pass.Length, encryptedPrivate.Length);
            return encryptedKeyWithPass;
        }


        /// <summary>
        /// Reverses ConvertKeyForBackup. It skips as many leading bytes as the UTF-8 length of the
        /// given passphrase, so it needs a passphrase with the same byte length as the one used at
        /// backup. "é" counts as 2 bytes here, not 1. A shorter or longer passphrase shifts the
        /// start of the ciphertext.
        /// </summary>
        public ELSANIAKeyPair GetPrivateKeyFromBackup(string passphrase, byte[] backupKey)
        {
            var passByte = Encoding.UTF8.GetBytes(passphrase);
            // A backup shorter than the passphrase's byte length gives a negative array size, and
            // the constructor throws.
            var encryptedPrivate = new byte[backupKey.Length - passByte.Length];
            Array.Copy(backupKey, passByte.Length, encryptedPrivate, 0, encryptedPrivate.Length);
            // Only L1 is undone here, matching the single layer that ConvertKeyForBackup applies.
            var privateKeyWithMetaData = DecryptPrivateKeyL1(encryptedPrivate, passphrase);
            return DecodePrivateKey(privateKeyWithMetaData, passphrase);
        }

        #endregion

        #region Common

        /// <summary>
        /// DotNetUtilities turns the .NET RSAParameters into a BouncyCastle key pair, and
        /// PrivateKeyInfoFactory wraps the private half as PKCS#8. GetEncoded then returns its DER
        /// bytes. The private parameters must be complete, as exported with ExportParameters(true).
        /// </summary>
        private static byte[] EncodePrivateKey(ELSANIAKeyPair privateKey)
        {
            var rsaPrivateKey = privateKey.PrivateKey;
            var keyPair = DotNetUtilities.GetRsaKeyPair(rsaPrivateKey);
            var privateKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);
            return privateKeyInfo.GetEncoded();
        }


        /// <summary>
        /// Builds a buffer of 32 + DER length. Bytes 0–1 hold the total length, 2–3 RecordVersion,
        /// 4–7 Cookie, 8–9 SoftwareVersion, 10–11 KeyVersion and 12–15 CreationDate, all
        /// big-endian. Bytes 16–31 are left for the key id. Any field not written stays zero, and
        /// GetKeyOptions reads zero back as "not set".
        /// </summary>
        private static byte[] AddMetaDataToKey(KeyOptions keyOptions, byte[] encodedKey)
        {
            var encodedKeyWithMetaData = new byte[32 + encodedKey.Length];
            // The length is the whole buffer, metadata included. For example, a 1,190-byte DER
            // stores 1,222. The cast to short holds up to 32,767, and larger sizes wrap to a
            // negative value.
            if (keyOptions.AddTotalLength)
                EncryptionUtil.short_to_big_endian((short)encodedKeyWithMetaData.Length, encodedKeyWithMetaData, 0);
            // The short fields are written only when positive, so a negative version is stored as
            // zero. Cookie and CreationDate below are written for any non-zero value, negative
            // ones included.
            if (keyOptions.RecordVersion > 0)
                EncryptionUtil.short_to_big_endian(keyOptions.RecordVersion, encodedKeyWithMetaData, 2);
            if (keyOptions.Cookie != 0)
                EncryptionUtil.int_to_big_endian(keyOptions.Cookie, encodedKeyWithMetaData, 4);
            if (keyOptions.SoftwareVersion > 0)
                EncryptionUtil.short_to_big_endian(keyOptions.SoftwareVersion, encodedKeyWithMetaData, 8);
            if (keyOptions.KeyVersion > 0)
                EncryptionUtil.short_to_big_endian(keyOptions.KeyVersion, encodedKeyWithMetaData, 10);
            if (keyOptions.CreationDate != 0)
                EncryptionUtil.int_to_big_endian(keyOptions.CreationDate, encodedKeyWithMetaData, 12);
            // The DER starts at offset 32, right after the fixed metadata block. GetKeyOptions and
            // the decoders all rely on that offset.
            Array.Copy(encodedKey, 0, encodedKeyWithMetaData, 32, encodedKey.Length);
            return encodedKeyWithMetaData;
        }

        #endregion

        #region Converting Private Key To String

        /// <summary>
        ///     Encodes specified private-key
        /// </summary>
        /// <param name="privateKey">ELSANIAKeyPair</param>
        /// <returns>String</returns>
        public string EncodeAndEncryptRSAPrivateKeyToString(ELSANIAKeyPair privateKey)
        {
            var keyOptions = privateKey.KeyOptions;
            if (keyOptions == null) throw new ArgumentNullException("KeyOptions is null");
            if (string.IsNullOrEmpty(privateKey.Passphrase)) throw new ArgumentNullException("Passphrase is null");
            // This string form applies only L2, unlike the byte form, which nests L1 inside L2.
            // DecryptAndDecodeRSAPrivateKeyFromString undoes just this one layer.
            var encodedKey = EncodePrivateKey(privateKey);
            var encodedKeyWithMetaData = AddMetaDataToKey(keyOptions, encodedKey);
            EncryptionUtil.put_key_id(privateKey.Passphrase, encodedKeyWithMetaData, 16);
            Array.Copy(encodedKey, 0, encodedKeyWithMetaData, 32, encodedKey.Length);
            var encryptedPrivate = EncryptPrivateKeyL2(encodedKeyWithMetaData, privateKey.Passphrase);
            // The ciphertext is hex-encoded so it can be stored as text. EncryptionUtil.FromHex
            // reverses this in the decoder.
            return EncryptionUtil.hexString(encryptedPrivate);
        }

        #endregion

        #endregion

        #region Public Key Handling

        #region Converting Public Key To String

        /// <summary>
        /// Public keys get the same 32-byte metadata and key id as private keys but no encryption;
        /// the result is the hex of metadata plus SubjectPublicKeyInfo DER. KeyOptions is required,
        /// but Passphrase is not checked here and goes straight to put_key_id.
        /// </summary>
        public string EncodeRSAPublicKeyToString(ELSANIAKeyPair publicKey)
        {
            var keyOptions = publicKey.KeyOptions;
            if (keyOptions == null) throw new ArgumentNullException("KeyOptions is null");
            var rsaPublicKeyParameters = DotNetUtilities.GetRsaPublicKey(publicKey.PublicKey);
            var subjectPublicKeyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(rsaPublicKeyParameters);
            var encodedKey = subjectPublicKeyInfo.GetEncoded();
            var encodedKeyWithMetaData = AddMetaDataToKey(keyOptions, encodedKey);
            EncryptionUtil.put_key_id(publicKey.Passphrase, encodedKeyWithMetaData, 16);
            return EncryptionUtil.hexString(encodedKeyWithMetaData);
        }

        #endregion

        /// <summary>
        /// Reverses EncodeRSAPublicKeyToString: hex to bytes, metadata from the first 32 bytes, key
        /// id from offset 16, then the SubjectPublicKeyInfo DER that follows.
        /// </summary>
        public ELSANIAKeyPair DecodeRSAPublicKey(string publicKey)
        {
            // first, convert the string into bytes from hexliterals
            var convertedPublicKey = EncryptionUtil.FromHex(publicKey);
            var keyOptions = GetKeyOptions(convertedPublicKey);
            // Whatever get_key_id reads from offset 16 is stored as the pair's Passphrase.
            var passphrase = EncryptionUtil.get_key_id(convertedPublicKey, 16);
            // Input shorter than 32 bytes gives a negative array size, and the constructor throws.
            var encodedKey = new byte[convertedPublicKey.Length - 32];
            Array.Copy(convertedPublicKey, 32, encodedKey, 0, encodedKey.Length);
            var subjectPublicKeyInfo = SubjectPublicKeyInfo.GetInstance(encodedKey);
            // process the RSA to decode the embedded public key parameters
            var rsaPublicKeyParameters =
                (RsaKeyParameters)PublicKeyFactory.CreateKey(subjectPublicKeyInfo);
            // PublicKeyFactory returns a general key type. The cast to RsaKeyParameters throws if
            // the DER holds a non-RSA key.
            var rsaPublicKey = DotNetUtilities.ToRSAParameters(rsaPublicKeyParameters);
            using (var rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.ImportParameters(rsaPublicKey);

                // The key is imported into a provider only to read its KeySize. BlockSize is the
                // modulus length in bytes, rounded up: (2048 + 7) / 8 = 256.
                var keyPair = new ELSANIAKeyPair
                {
                    KeyOptions = keyOptions,
                    PublicKey = rsaPublicKey,
                    BlockSize = (rsaProvider.KeySize + 7) / 8,
                    Passphrase = passphrase
                };
                return keyPair;
            }
        }

        /// <summary>
        /// Reads the six fields that AddMetaDataToKey writes, at the same offsets, and ignores
        /// bytes 16–31. Fields that were never written come back as zero.
        /// </summary>
        private KeyOptions GetKeyOptions(byte[] encodedKey)
        {
            var keyOptions = new KeyOptions
            {
                TotalLength = EncryptionUtil.big_endian_to_short(encodedKey, 0)
            };
            // AddTotalLength is inferred, not stored. A positive length turns it on, while zero or
            // a length that wrapped negative when written leaves it off.
            if (keyOptions.TotalLength > 0) keyOptions.AddTotalLength = true;
            keyOptions.RecordVersion = EncryptionUtil.big_endian_to_short(encodedKey, 2);
            keyOptions.Cookie = EncryptionUtil.big_endian_to_int(encodedKey, 4);
            keyOptions.SoftwareVersion = EncryptionUtil.big_endian_to_short(encodedKey, 8);
            keyOptions.KeyVersion = EncryptionUtil.big_endian_to_short(encodedKey, 10);
            keyOptions.CreationDate = EncryptionUtil.big_endian_to_int(encodedKey, 12);
            return keyOptions;
        }

        #endregion

        #region Decrypts and decodes the given private key

        /// <summary>
        /// Skips as many leading bytes as StringHelper.GetBytes produces for the passphrase. It
        /// then removes L2, then L1, the reverse of the order in
        /// EncodeAndEncryptRSAPrivateKeyToBytes, and decodes the result.
        /// </summary>
        public ELSANIAKeyPair DecryptAndDecodeRSAPrivateKeyFromBytes(byte[] privateKey, string passphrase)
        {
            var passByte = StringHelper.GetBytes(passphrase);
            var encryptedPrivate = new byte[privateKey.Length - passByte.Length];
            Array.Copy(privateKey, passByte.Length, encryptedPrivate, 0, encryptedPrivate.Length);
            var privateKeyWithMetaData = DecryptPrivateKeyL2(encryptedPrivate, passphrase);
            // L1 upper-cases the passphrase internally, so only the L2 step above checks its exact
            // letter case.
            var decryptedPrivate = DecryptPrivateKeyL1(privateKeyWithMetaData, passphrase);
            return DecodePrivateKey(decryptedPrivate, passphrase);
        }

        /// <summary>
        /// Splits off the 32-byte metadata, parses the rest as PKCS#8 and converts it to .NET
        /// RSAParameters. The returned pair has PrivateKey, Passphrase, KeyOptions and BlockSize
        /// but no PublicKey.
        /// </summary>
        private ELSANIAKeyPair DecodePrivateKey(byte[] keyWithMetaData, string passphrase)
        {
            var keyOptions = GetKeyOptions(keyWithMetaData);
            var privateKeyWithoutMetaData = new byte[keyWithMetaData.Length - 32];
            Array.Copy(keyWithMetaData, 32, privateKeyWithoutMetaData, 0, privateKeyWithoutMetaData.Length);
            // Bytes at offset 32 and beyond must be a DER PrivateKeyInfo. If an AES layer was left
            // on or removed in the wrong order, this parse fails.
            var privateKeyInfo = PrivateKeyInfo.GetInstance(privateKeyWithoutMetaData);

            // process the RSA to decode the embedded private key parameters
            var rsaPrivateKeyParameters =
                (RsaPrivateCrtKeyParameters) PrivateKeyFactory.CreateKey(privateKeyInfo);
            // The CRT cast above requires the full set of CRT parameters. A key without P, Q and
            // the other CRT values throws an InvalidCastException before this conversion.
            var decryptedPrivateKey = DotNetUtilities.ToRSAParameters(rsaPrivateKeyParameters);
            using (var rsaProvider = new RSACryptoServiceProvider())
            {
                // The import is here to read KeySize for BlockSize, computed the same way as for
                // public keys.
                rsaProvider.ImportParameters(decryptedPrivateKey);
                var keyPair = new ELSANIAKeyPair
                {
                    PrivateKey = decryptedPrivateKey,
                    Passphrase = passphrase,
                    KeyOptions = keyOptions,
                    BlockSize = (rsaProvider.KeySize + 7) / 8
                };
                return keyPair;
            }
        }

        /// <summary>
        /// Counterpart of EncodeRSAPrivateKeyToString: the hex holds unencrypted metadata and DER.
        /// The passphrase is only copied into the result and plays no part in decoding.
        /// </summary>
        public ELSANIAKeyPair DecodeRSAPrivateKey(string privateKey, string passphrase)
        {
            var privateKeyWithMetaData = EncryptionUtil.FromHex(privateKey);
            return DecodePrivateKey(privateKeyWithMetaData, passphrase);
        }

        /// <summary>
        /// Same layout as the encrypted forms, with a key id at 16 and the DER at 32, but
        /// hex-encoded with no AES layer. The private key is readable by anyone holding the string.
        /// </summary>
        public string EncodeRSAPrivateKeyToString(ELSANIAKeyPair privateKey)
        {
            var keyOptions = privateKey.KeyOptions;
            if (keyOptions == null) throw new ArgumentNullException("KeyOptions is null");
            if (string.IsNullOrEmpty(privateKey.Passphrase))
                throw new ArgumentNullException("Passphrase is null");
            var encodedKey = EncodePrivateKey(privateKey);
            var encodedKeyWithMetaData = AddMetaDataToKey(keyOptions, encodedKey);
            EncryptionUtil.put_key_id(privateKey.Passphrase, encodedKeyWithMetaData, 16);
            Array.Copy(encodedKey, 0, encodedKeyWithMetaData, 32, encodedKey.Length);
            return EncryptionUtil.hexString(encodedKeyWithMetaData);
        }

        /// <summary>
        /// Reads the output of EncodeAndEncryptRSAPrivateKeyToString. Only L2 is removed because
        /// that form applies only L2.
        /// </summary>
        public ELSANIAKeyPair DecryptAndDecodeRSAPrivateKeyFromString(string privateKey, string passphrase)
        {
            // first, convert the string into bytes from hexliterals
            var convertedPrivateKey = EncryptionUtil.FromHex(privateKey);
            var privateKeyWithMetaData = DecryptPrivateKeyL2(convertedPrivateKey, passphrase);
            return DecodePrivateKey(privateKeyWithMetaData, passphrase);
        }

        #endregion

        #region Encryption and Decryption

        /// <summary>
        ///     Encrypts any given buffer using the specified encryptor. Then writes to the provided FileStream
        /// </summary>
        /// <returns>Encrypted Bytes</returns>
        private byte[] EncryptBlock(byte[] buffer, int readBytes, ICryptoTransform encryptor,
            FileStream streamOutput)
        {
            // Prepare a memory stream to hold data from current file
            var block = new byte[readBytes];
            // Only the first readBytes bytes of buffer are used, so a partly filled buffer from a
            // short read is encrypted without its stale tail.
            Array.Copy(buffer, 0, block, 0, readBytes);
            using(var memoryStreamData=new MemoryStream())
            {
                using (var csEncrypt =
                    new CryptoStream(memoryStreamData, encryptor, CryptoStreamMode.Write))
                {
                    // By writing to the cryptostream, it gets encrypted
                    // Performs the write
                    csEncrypt.Write(block, 0, block.Length);
                    // FlushFinalBlock adds PKCS7 padding when the encryptor uses it, so each call
                    // returns a complete, separately padded ciphertext. The 16-byte AES block size
                    // means 20 input bytes would come back as 32.
                    csEncrypt.FlushFinalBlock();

                    // The array is taken before the streams are disposed, while the memory stream
                    // still holds the output.
                    return memoryStreamData.ToArray();
                }
            }
        }

        /// <summary>
        ///     Encrypts the file using the given key file (provided). Result is created to the provided output path
        /// </summary>
        public async Task<string> EncryptFileAsync(List<ELSANIAKeyPair> publicKeys, ELSANIAKeyPair senderKeyPair,
            CryptoData cryptoData)
        {
            // The zip goes next to the output path, named output + ".zip". It is used only when
            // compressing, and the finally block deletes it.
            var tempFile = new FileInfo(cryptoData.outputPath + ".zip");
            var targetFile = new FileInfo(cryptoData.inputPath);
            var outFilePath = cryptoData.outputPath;
            try
            {
                // A CryptoHeader with no stream is in build mode. Build writes the header for the
                // sender and recipient keys, and this same instance is later the source of aesKey,
                // iv and _sigLen, so it must not be replaced between Build and encryption.
                var truHeader = new CryptoHeader(null);
                var headerBytes = truHeader.Build(senderKeyPair, publicKeys);
                var buffer = new byte[Constants.SYMMETRIC_ENCRYPTED_BUFFER_SIZE];
                var n = 0;
                using (var streamOutput = new FileStream(cryptoData.outputPath, FileMode.Create,
                    FileAccess.ReadWrite, FileShare.Read))
                {
                    // The header comes first in the output, unencrypted. DecryptFileAsync reads it
                    // back through CryptoHeader before any ciphertext.
                    streamOutput.Write(headerBytes, 0, headerBytes.Length);
                    var TotalEncryptedBytes = 0;
                    var progress = cryptoData.Progress;
                    var zipEventHandler = CreateZipEventHandler(cryptoData, progress);
                    // Directories always go through the zip path, since only a file can be
                    // streamed below. Regular files are zipped only when UseZip is set.
                    if (cryptoData.UseZip || File.GetAttributes(targetFile.FullName).HasFlag(FileAttributes.Directory))
                    {
                        // A cancellation inside ZipUpFile sets e.Cancel in the handler. The next
                        // line then turns the cancellation into an OperationCanceledException. The
                        // output file, which already holds the header, is not removed here.
                        EncryptionUtil.ZipUpFile(tempFile.FullName, targetFile, zipEventHandler);
                        cryptoData.Token.ThrowIfCancellationRequested();
                        if (progress != null)
                            progress.Report(new CryptoProgressInfo
                            {
                                Action = CryptoActions.CompressionCompleted,
                                FileName = Path.GetFileName(cryptoData.outputPath)
                            });
                    }
                    else
                    {
                        // Encrypts the input in place without a copy. Since tempFile is then the
                        // same object as targetFile, the finally block does not delete the user's
                        // input.
                        tempFile = targetFile;
                    }

                    if (!cryptoData.Token.IsCancellationRequested)
                    {
                        long totalFileBytesEncrypted = 0;
                        // tempFile is the input file itself when no zip was made, otherwise the
                        // zip.
                        using (FileStream ZippedStream = new FileStream(tempFile.FullName, FileMode.Open))
                        {
                            using (var aes = new AesCryptoServiceProvider())
                            {
                                aes.Key = truHeader.aesKey;
                                aes.IV = truHeader.iv;
                                aes.Mode = CipherMode.CBC;
                                aes.Padding = PaddingMode.PKCS7;

                                // AES in CBC mode with PKCS7 padding. DecryptFileAsync must use
                                // the same key, IV, mode and padding.
                                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                                // The CryptoStream writes its ciphertext straight into the output
                                // file after the header.
                                using (var csEncrypt =
                                    new CryptoStream(streamOutput, encryptor, CryptoStreamMode.Write))
                                {
                                    while ((n = ZippedStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        // Copies exactly n bytes so that a short final read does
                                        // not encrypt the rest of the buffer.
                                        var readyToBeEncrypted = new byte[n];
                                        Array.Copy(buffer, 0, readyToBeEncrypted, 0, n);
                                        csEncrypt.Write(readyToBeEncrypted, 0, readyToBeEncrypted.Length);
                                        // Counts plaintext bytes, not ciphertext. A 100-byte file
                                        // counts 100 here while producing 112 ciphertext bytes
                                        // after padding.
                                        TotalEncryptedBytes += n;
                                        buffer = new byte[Constants.SYMMETRIC_ENCRYPTED_BUFFER_SIZE];
                                        totalFileBytesEncrypted += n;
                                        if (progress != null)
                                            progress.Report(new CryptoProgressInfo
                                            {
                                                Action = CryptoActions.Encrypting,
                                                FileName = targetFile.Name,
                                                FileSize = tempFile.Length,
                                                BytesExchanged = totalFileBytesEncrypted
                                            });
                                        cryptoData.Token.ThrowIfCancellationRequested();
                                    }
                                    // The final padded block must be written before the footer.
                                    // Otherwise the footer would come before the last cipher
                                    // block, and the decryptor's length-based split would cut into
                                    // ciphertext. An empty input still produces one 16-byte
                                    // padding block.
                                    csEncrypt.FlushFinalBlock();
                                    // The footer goes straight to the file stream, not through
                                    // csEncrypt, so it stays in plain form after the ciphertext.
                                    AddFooterAndSignature(streamOutput, TotalEncryptedBytes, truHeader._sigLen);
                                    ZippedStream.Flush();
                                    ZippedStream.Close();
                                }
                            }
                        }

                        // Sent once more after the loop, so an empty input, for which the loop
                        // reports nothing, still gets one Encrypting report with zero bytes.
                        if (progress != null)
                            progress.Report(new CryptoProgressInfo
                            {
                                Action = CryptoActions.Encrypting, 
                                FileName = targetFile.Name,
                                FileSize = tempFile.Length, 
                                BytesExchanged = totalFileBytesEncrypted
                            });
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation exceptions are rethrown unchanged so callers can tell cancellation
                // apart from failure. Every other exception is replaced by a generic Exception
                // whose message is prefixed.
                if (!(e is TaskCanceledException || e is OperationCanceledException))
                    throw new Exception("Error during the encryption." + e.Message);
                throw;
            }
            finally
            {
                // Deletes only a zip made by this call. When tempFile refers to the input itself,
                // it is left alone.
                if (!tempFile.Equals(targetFile)) {
                    if (File.Exists(tempFile.FullName)) File.Delete(tempFile.FullName);
                }
            }

            return outFilePath;
        }

        /// <summary>
        /// Builds the DotNetZip save-progress handler that compression shares in EncryptFileAsync
        /// and CompressFileAsync.
        /// </summary>
        private static EventHandler<SaveProgressEventArgs> CreateZipEventHandler(CryptoData cryptoData,
            IProgress<CryptoProgressInfo> progress)
        {
            return (sender, e) =>
            {
                // Events with no bytes transferred are skipped, so no zero-progress reports are
                // sent.
                if (e.BytesTransferred == 0) return;
                if (progress != null)
                    progress.Report(new CryptoProgressInfo
                    {
                        Action = CryptoActions.Compressing,
                        FileName = Path.GetFileName(cryptoData.outputPath),
                        BytesExchanged = e.BytesTransferred,
                        FileSize = e.TotalBytesToTransfer
                    });
                // Setting e.Cancel asks DotNetZip to stop saving. After ZipUpFile returns, the
                // caller calls ThrowIfCancellationRequested.
                if (cryptoData.Token.IsCancellationRequested) e.Cancel = true;
            };
        }

        /// <summary>
        /// Footer layout: 4-byte big-endian CryptoHeader.COOKIE, 4-byte big-endian plaintext byte
        /// count, then signatureLength zero bytes. DecryptFileAsync sizes its footer buffer as
        /// signatureLength + 8 to match.
        /// </summary>
        private void AddFooterAndSignature(FileStream streamOutPut, int totalEncryptedBytes, int signatureLength)
        {
            var signature = new byte[signatureLength];
            // Add footer
            var footerCookie = new byte[8];
            EncryptionUtil.int_to_big_endian(CryptoHeader.COOKIE, footerCookie, 0);
            // Stores the plaintext count. VerifyFooterAndSignature reads only the cookie, so this
            // value is written but not checked on decryption.
            EncryptionUtil.int_to_big_endian(totalEncryptedBytes, footerCookie, 4);
            streamOutPut.Write(footerCookie, 0, footerCookie.Length);
            // The signature is empty since we dont have any purpose for it, but is included
            // Just in case in the future they wish to add some sort of signature for encrypted files
            streamOutPut.Write(signature, 0, signature.Length);
        }

        /// <summary>
        ///     Decrypts the given file using the RSA private.key. No compatibilities will be given to any other key
        /// </summary>
        public async Task<string> DecryptFileAsync(ELSANIAKeyPair receiverKeyPair, CryptoData cryptoData,
            bool isOverwrite = true)
        {
            // headerLength is filled in from the header once it is parsed, and it drives the
            // ciphertext/footer split.
            var headerLength = 0;
            // A pair without the private exponent's companion Exponent is rejected before the file
            // is opened. Exponent is the public exponent, which any exported private parameter set
            // also carries.
            if (receiverKeyPair == null || receiverKeyPair.PrivateKey.Exponent == null)
                throw new ArgumentException("The private key should be used to decrypt any file.");
            var outFilePath = cryptoData.outputPath;

            // Decrypted data goes to input + ".zip" first. Whether it is a zip archive or plain
            // data is decided only after decryption.
            var tempFile = new FileInfo(cryptoData.inputPath + ".zip");
            byte[] footerSectionBytes;
            try
            {
                var buffer = new byte[Constants.SYMMETRIC_ENCRYPTED_BUFFER_SIZE];
                var n = 0;
                var signatureLength = 0;
                var progress = cryptoData.Progress;
                using (var input = new FileStream(cryptoData.inputPath, FileMode.Open))
                {
                    long totalDecryptedBytes = 0;
                    var fileSize = input.Length;

                    // Constructed with the input stream, CryptoHeader reads the header from it.
                    // The loop below reads from wherever the stream is left and counts from zero,
                    // so the split assumes that position is the end of the header.
                    var truHeader = new CryptoHeader(input);
                    // we decrypt and extract the header information
                    truHeader.DecryptHeaderProcess(receiverKeyPair);
                    // now we attain the header data
                    headerLength = truHeader.totalHeaderSize;
                    // Must equal the signature length the sender's header declared, because the
                    // footer size depends on it.
                    signatureLength = truHeader._sigLen;

                    // we can proceed with the decryption now
                    using (var aes = new AesCryptoServiceProvider())
                    {
                        aes.Key = truHeader.aesKey;
                        aes.IV = truHeader.iv;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;

                        var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                        using (
                            var outputZipped = new FileStream(tempFile.FullName, FileMode.OpenOrCreate,
                                FileAccess.ReadWrite))
                        {
                            // The footer is 8 bytes of cookie and length plus the signature area,
                            // the same layout AddFooterAndSignature writes.
                            footerSectionBytes = new byte[signatureLength + 8];
                            long totalReadBytes = 0;
                            // dataLength is the ciphertext length. For example, a 1,452-byte file
                            // with a 300-byte header and a 128-byte signature gives a 136-byte
                            // footer and 1,452 - 300 - 136 = 1,016 ciphertext bytes.
                            var dataLength = input.Length - headerLength - footerSectionBytes.Length;
                            long footerIndex = 0;
                            var isFinal = false;
                            // A chunk may hold only ciphertext, ciphertext and footer, or only
                            // footer, and the branches below handle each case.
                            while ((n = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                byte[] readBlockBuffer;
                                // This branch handles the chunk that crosses the end of the
                                // ciphertext. With the numbers above and a 1,152-byte read, 0 +
                                // 1,152 > 1,016, so 1,016 bytes are decrypted and the remaining
                                // 136 go to the footer buffer.
                                if (totalReadBytes + n > dataLength)
                                {
                                    var readerBlockSize = dataLength - totalReadBytes;
                                    // Later chunks that hold only footer bytes would give a
                                    // negative count, so the count is clamped to zero and the
                                    // whole chunk goes to the footer.
                                    if (readerBlockSize < 0) readerBlockSize = 0;
                                    readBlockBuffer = new byte[readerBlockSize];
                                    // footerIndex is the running position in the footer buffer,
                                    // which lets a footer spread across several reads reassemble
                                    // in order.
                                    var footerBytesCount = n - readerBlockSize;
                                    Array.Copy(buffer, readerBlockSize, footerSectionBytes, footerIndex,
                                        footerBytesCount);
                                    footerIndex += footerBytesCount;
                                    isFinal = true;
                                }
                                else
                                {
                                    // Chunk lies wholly inside the ciphertext. If it ends exactly
                                    // at dataLength, the next read is all footer, and the final
                                    // branch then runs with zero bytes to flush the last block.
                                    readBlockBuffer = new byte[n];
                                }

                                // Counts every byte read after the header, footer bytes included,
                                // because the split test compares it with dataLength.
                                totalReadBytes += n;

                                Array.Copy(buffer, 0, readBlockBuffer, 0, readBlockBuffer.Length);
                                // TransformBlock can hold back a block for padding removal and
                                // release it on the next call, so output may exceed input by up to
                                // one block. Twice the input size leaves room, e.g. 32 bytes for a
                                // 16-byte input.
                                var decryptedBuffer = new byte[readBlockBuffer.Length * 2];
                                var decryptedBytes = 0;
                                if (!isFinal)
                                {
                                    // Non-final chunks go through TransformBlock, which keeps CBC
                                    // state across calls. It returns how many bytes were produced,
                                    // and only that many are written.
                                    decryptedBytes = decryptor.TransformBlock(readBlockBuffer, 0, readBlockBuffer.Length,
                                        decryptedBuffer, 0);
                                }
                                else
                                {
                                    // TransformFinalBlock decrypts the rest, including any block
                                    // still held back, and removes the PKCS7 padding. A wrong key
                                    // usually surfaces here as a padding error.
                                    decryptedBuffer = decryptor.TransformFinalBlock(readBlockBuffer, 0,
                                        readBlockBuffer.Length);
                                    decryptedBytes = decryptedBuffer.Length;
                                }

                                await outputZipped.WriteAsync(decryptedBuffer, 0, decryptedBytes);

                                // Progress counts raw bytes read, footer included but header
                                // excluded, against the full file size. The last report therefore
                                // stops short of fileSize by the header length.
                                totalDecryptedBytes += n;
                                if (progress != null)
                                    progress.Report(new CryptoProgressInfo
                                    {
                                        Action = CryptoActions.Decrypting, FileName = Path.GetFileName(cryptoData.inputPath),
                                        FileSize = fileSize, BytesExchanged = totalDecryptedBytes
                                    });
                                cryptoData.Token.ThrowIfCancellationRequested();
                            }

                            outputZipped.Flush();
                            input.Flush();
                        }
                    }
                    // The footer is checked only after all plaintext is in the temp file. A bad
                    // cookie throws, the temp file is deleted in the finally block, and the input
                    // is kept.
                    VerifyFooterAndSignature(footerSectionBytes, signatureLength);
                    if (progress != null)
                        progress.Report(new CryptoProgressInfo
                        {
                            Action = CryptoActions.DecryptionCompleted,
                            FileName = Path.GetFileName(cryptoData.inputPath),
                            FileSize = fileSize
                        });
                }

                var extractProgressEventHandler = CreateExtractProgressEventHandler(cryptoData, progress);
                
                // The decrypted content is unzipped only if it is a zip archive. Otherwise it is
                // moved to the output path as it is.
                if (EncryptionUtil.IsZipFile(tempFile.FullName))
                {
                    // UnzipFile takes outFilePath by ref and may change it. That possibly changed
                    // path is what this method returns.
                    EncryptionUtil.UnzipFile(tempFile.FullName, ref outFilePath, extractProgressEventHandler,
                        isOverwrite);
                    cryptoData.Token.ThrowIfCancellationRequested();
                    if (progress != null)
                        progress.Report(new CryptoProgressInfo
                        {
                            Action = CryptoActions.UnCompressionCompleted, 
                            FileName = Path.GetFileName(cryptoData.inputPath)
                        });
                }
                else File.Move(tempFile.FullName, outFilePath);

                // the input goes only once its content is out
                try {
                    // Errors while deleting the encrypted input are swallowed, so a locked input
                    // file does not turn a finished decryption into a failure.
                    if (File.Exists(cryptoData.inputPath)) File.Delete(cryptoData.inputPath);
                } catch {
                    // do nothing
                }
            }
            catch (Exception e)
            {
                // Unlike EncryptFileAsync, non-cancellation errors keep the original exception as
                // the inner exception.
                if (!(e is TaskCanceledException || e is OperationCanceledException))
                    throw new Exception("Error during the decryption - " + e.Message, e);
                throw;
            }
            finally
            {
                // No matter what happens, we will delete this temporary file from disk
                if (File.Exists(tempFile.FullName)) File.Delete(tempFile.FullName);
            }

            // Returns the path as UnzipFile may have changed it, or the requested output path when
            // no unzip happened.
            return outFilePath;
        }

        /// <summary>
        /// Extraction counterpart of CreateZipEventHandler. It reports UnCompressing under the
        /// input file's name and stops extraction through e.Cancel on cancellation.
        /// </summary>
        private static EventHandler<ExtractProgressEventArgs> CreateExtractProgressEventHandler(CryptoData cryptoData,
            IProgress<CryptoProgressInfo> progress)
        {
            return (sender, e) =>
            {
                // Zero-byte events are skipped, as in the save handler.
                if (e.BytesTransferred == 0) return;
                if (progress != null)
                    progress.Report(new CryptoProgressInfo
                    {
                        Action = CryptoActions.UnCompressing, 
                        BytesExchanged = e.BytesTransferred, 
                        FileSize = e.TotalBytesToTransfer, 
                        FileName = Path.GetFileName(cryptoData.inputPath)
                    });
                if (cryptoData.Token.IsCancellationRequested) e.Cancel = true;
            };
        }

        /// <summary>
        ///     Verify the footer of the file and the signature
        /// </summary>
        /// <param name="footerSectionBytes">Bytes containing the footer and the signature</param>
        /// <param name="signatureLength">Signature Length</param>
        private void VerifyFooterAndSignature(byte[] footerSectionBytes, int signatureLength)
        {
            // 1. Read the footer marker and make sure it equals what is expected
            var footerCookie = EncryptionUtil.big_endian_to_int(footerSectionBytes, 0);

            // The first 4 footer bytes must be CryptoHeader.COOKIE. A shifted footer split or a
            // file that was not produced by EncryptFileAsync fails here with an IOException.
            if (!(footerCookie == CryptoHeader.COOKIE))
                throw new IOException("Encrypted file has invalid footer cookie");

            // 2. Now read the RSA signature
            var signature = new byte[signatureLength];
            // Copies the signature area from offset 8, after the cookie and length fields. The
            // array must hold signatureLength + 8 bytes, as the caller sizes it.
            Array.Copy(footerSectionBytes, 8, signature, 0, signatureLength);
        }

        #endregion

        #region Key Validation Methods

        /// <summary>
        ///     Validates whether any given keypair is valid or not. This just for sanity check
        /// </summary>
        /// <param name="keyPair">Keypair object containing public and private keys to validate</param>
        /// <returns></returns>
        public bool ValidateELSANIAKeyPair(ELSANIAKeyPair keyPair)
        {
            // These two checks sit outside the try, so a missing D or public Exponent throws
            // ArgumentNullException instead of returning false.
            if (keyPair.PrivateKey.D == null || keyPair.PrivateKey.D.Length == 0)
                throw new ArgumentNullException("PrivateKey");
            if (keyPair.PublicKey.Exponent == null || keyPair.PublicKey.Exponent.Length == 0)
                throw new ArgumentNullException("PublicKey");
            // The round trip is the actual test. If the public key encrypts a known string and the
            // private key decrypts it back, the halves belong together.
            try
            {
                var testString = "This is a simple text";
                var testStringByte = StringHelper.GetBytes(testString);
                using (var rsaProvider = new RSACryptoServiceProvider())
                {
                    rsaProvider.ImportParameters(keyPair.PublicKey);
                    // false selects PKCS#1 v1.5 padding rather than OAEP. The same choice must be
                    // used for Decrypt below.
                    var encryptByte = rsaProvider.Encrypt(testStringByte, false);
                    using (var rsaPrivateProvider = new RSACryptoServiceProvider())
                    {
                        rsaPrivateProvider.ImportParameters(keyPair.PrivateKey);
                        var decryptByte = rsaPrivateProvider.Decrypt(encryptByte, false);
                        var decryptedString = StringHelper.NewString(decryptByte, 0, decryptByte.Length);
                        // The decrypted bytes are turned back into a string with StringHelper, the
                        // same helper that produced them, and compared exactly.
                        return testString == decryptedString;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during import, encryption or decryption, such as mismatched halves
                // that break the padding, counts as an invalid pair.
                return false;
            }
        }

        /// <summary>
        /// Checks a hex public key against a hex private key in the L2-only string form. Every
        /// exception, including the ArgumentNullException from the overload it calls, becomes
        /// false.
        /// </summary>
        public bool ValidateELSANIAKeyPair(string privateKey, string publicKey, string passphrase)
        {
            try
            {
                var generateKeyPair = DecodeRSAPublicKey(publicKey);
                generateKeyPair.PrivateKey =
                    DecryptAndDecodeRSAPrivateKeyFromString(privateKey, passphrase).PrivateKey;
                return ValidateELSANIAKeyPair(generateKeyPair);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same check for the two-layer byte form of the private key. There is no try here, so
        /// decoding errors and ArgumentNullException reach the caller instead of becoming false.
        /// </summary>
        public bool ValidateELSANIAKeyPair(byte[] privateKey, string publicKey, string passphrase)
        {
            var generateKeyPair = DecodeRSAPublicKey(publicKey);
            generateKeyPair.PrivateKey = DecryptAndDecodeRSAPrivateKeyFromBytes(privateKey, passphrase).PrivateKey;
            return ValidateELSANIAKeyPair(generateKeyPair);
        }

        /// <summary>
        ///     Compresses the file. Result is created to the provided output path
        /// </summary>
        public async Task<string> CompressFileAsync(CryptoData cryptoData)
        {
            // Zips straight to the output path, with no temporary file and no encryption. The
            // shared save handler reports progress and requests cancellation.
            var targetFile = new FileInfo(cryptoData.inputPath);
            var outFilePath = cryptoData.outputPath;
            try
            {
                var progress = cryptoData.Progress;
                var zipEventHandler = CreateZipEventHandler(cryptoData, progress);
                // When the save is cancelled, the next line throws, and whatever ZipUpFile left at
                // the output path is not removed here.
                EncryptionUtil.ZipUpFile(cryptoData.outputPath, targetFile, zipEventHandler);
                cryptoData.Token.ThrowIfCancellationRequested();
                if (progress != null)
                    progress.Report(new CryptoProgressInfo
                    {
                        Action = CryptoActions.CompressionCompleted,
                        FileName = Path.GetFileName(cryptoData.outputPath)
                    });
            }
            catch (Exception e)
            {
                if (!(e is TaskCanceledException || e is OperationCanceledException))
                    throw new Exception("Error during the encryption." + e.Message);
                throw;
            }

            return outFilePath;
        }

        /// <summary>
        /// Unzips the input if it is a zip archive, otherwise moves it to the output path. Either
        /// way the input is gone from its original path on success.
        /// </summary>
        public async Task<string> DecompressFileAsync(CryptoData cryptoData, bool isOverwrite = true)
        {
            var outFilePath = cryptoData.outputPath;

            try
            {
                var progress = cryptoData.Progress;
                var extractProgressEventHandler = CreateExtractProgressEventHandler(cryptoData, progress);
                if (EncryptionUtil.IsZipFile(cryptoData.inputPath))
                {
                    // The input is renamed, not copied, so from this point the original path no
                    // longer exists. The renamed file is deleted only if UnzipFile returns
                    // normally.
                    var tempFile = cryptoData.inputPath + ".zip";
                    // make sure that it is a zip file before trying to unzip it
                    // rename it with .zip so that we can be sure what kind of file this is
                    File.Move(cryptoData.inputPath, tempFile);
                    // outFilePath may be changed by UnzipFile and is what the method returns.
                    EncryptionUtil.UnzipFile(tempFile, ref outFilePath, extractProgressEventHandler, isOverwrite);
                    // The deletion runs before the cancellation check, so a cancelled extraction
                    // still removes the renamed archive before throwing.
                    File.Delete(tempFile);
                    cryptoData.Token.ThrowIfCancellationRequested();
                    if (progress != null)
                        progress.Report(new CryptoProgressInfo
                        {
                            Action = CryptoActions.UnCompressionCompleted, 
                            FileName = Path.GetFileName(cryptoData.inputPath)
                        });
                }
                else
                {
                    // A file that is not a zip archive is moved to the output path without
                    // changes, and isOverwrite does not apply on this path.
                    File.Move(cryptoData.inputPath, outFilePath);
                }
            }
            catch (Exception e)
            {
                if (!(e is TaskCanceledException || e is OperationCanceledException))
                    throw new Exception("Error during the decompressing - " + e.Message, e);
                throw;
            }

            return outFilePath;
        }

        #endregion
    }
}
