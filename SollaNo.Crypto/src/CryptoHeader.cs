/*
 * Writes and parses the key-distribution header placed before encrypted content. Build makes a
 * random 32-byte AES key and 16-byte IV and wraps them in an envelope encrypted with each
 * recipient's RSA public key. It returns a 52-byte main header, then one 24-byte section header
 * and RSA block per recipient, then a 4-byte closing section. DecryptHeaderProcess reads that
 * layout from the constructor's FileStream, takes the block for the private key's id and version,
 * and recovers the IV and key. Both calls leave the results in aesKey and iv, and decryption also
 * sets totalHeaderSize to the bytes it consumed.
 */
using SollaNo.Crypto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SollaNo.Crypto
{
    class CryptoHeader
    {
        /// <summary>
        /// Key produced by create_aes_key from the raw key bytes; Build or DecryptHeaderProcess
        /// sets it.
        /// </summary>
        internal byte[] aesKey;
        internal byte[] iv;
        /// <summary>
        /// Only DecryptHeaderProcess sets this; it is 0 until then.
        /// </summary>
        internal int totalHeaderSize = 0;
        internal int totalDestinations = 0;
        /// <summary>
        /// Signature length: keyPair.BlockSize when building, and the header's value at offset 28
        /// when decrypting.
        /// </summary>
        internal int _sigLen;

        private int _signatureLength;

        byte[] aesKeyBytes;
        /// <summary>
        /// Magic value at offset 0 of the main header; the value read back must match it exactly.
        /// </summary>
        public const int COOKIE = unchecked((int)0xDEADBEEF);
        internal CryptoHeader(FileStream input)
        {
            _input = input;
        }

        #region messing with the header of encrypted streams
        /// <summary>
        /// Only the decryption path reads this, through ReadByte, and each read advances it, so it
        /// must start at the first header byte.
        /// </summary>
        FileStream _input;

        /// <summary>
        /// Consumes the header in order: the main header, then destination sections up to the
        /// closing one, then optional extra data. Every destination block is read even when it is
        /// not ours, which keeps the stream aligned, and the last block matching the key id
        /// (case-insensitive) and key version wins. With one 256-byte block and no extra data,
        /// totalHeaderSize ends as 52 + 24 + 256 + 4 = 336. Any failure, including the IOExceptions
        /// from ReadHeaderForDecryption, leaves as an ArgumentException that carries only the
        /// message.
        /// </summary>
        internal void DecryptHeaderProcess(ELSANIAKeyPair keyPair)
        {
            int offsetFromStartOfFile = 0;
            // inner header stuff
            byte[] cachedSigArray = new byte[Constants.SYMMETRIC_ENCRYPTED_BUFFER_SIZE];
            int sigBuffLen = 0; // signature length + 4 + 4 header calculation		
            try
            {
                byte[] mainHeader = ReadHeaderForDecryption();

                int extraDataType = EncryptionUtil.big_endian_to_int(mainHeader, 20);
                int extraDataLength = EncryptionUtil.big_endian_to_int(mainHeader, 24);
                _signatureLength = EncryptionUtil.big_endian_to_int(mainHeader, 28);
                // The signature plus two 4-byte fields must fit the 4096-byte buffer, so lengths
                // of 4088 or more are rejected.
                if ((_signatureLength + 8) >= cachedSigArray.Length)
                    throw new ArgumentException("Encrypted file signature is too large");
                short keyVersion = EncryptionUtil.big_endian_to_short(mainHeader, 32);
                string keyId = EncryptionUtil.get_key_id(mainHeader, 36);

                byte[] encryptedKeyData = null;
                offsetFromStartOfFile = offsetFromStartOfFile + Constants.FIRSTSECTIONHEADERSIZE;  // offset to first "section" header from start of message
                byte[] destHeader;
                // the key id as Build writes it: cut at 16 bytes
                byte[] ownKeyIdBytes = new byte[16];
                EncryptionUtil.put_key_id(keyPair.Passphrase, ownKeyIdBytes, 0);
                string ownKeyId = EncryptionUtil.get_key_id(ownKeyIdBytes, 0);
                for(int i = 0; ; i++)
                {
                    destHeader = ReadDestHeaderForDecryption();
                    // ReadDestHeaderForDecryption returns 4 bytes only for the closing 3338
                    // section, so the shorter array ends the loop and stays in destHeader for the
                    // key length read after it.
                    if (destHeader.Length < Constants.PUBLICHEADERSIZE)
                    {
                        // no more destinations - destHeader holds the first section header
                        offsetFromStartOfFile += Constants.LASTHEADERSECTIONSIZE;
                        break;
                    }
                    string destKeyId = EncryptionUtil.get_key_id(destHeader, 8);
                    short destKeyVersion = EncryptionUtil.big_endian_to_short(destHeader, 2);
                    // This is the same big-endian length that ReadDestHeaderForDecryption already
                    // checked is not negative.
                    int destKeyBlockSize = (destHeader[4] << 24) | (destHeader[5] << 16) | (destHeader[6] << 8) | destHeader[7];

                    byte[] encDataTemp = new byte[destKeyBlockSize];
                    ReadByte(encDataTemp, 0, destKeyBlockSize);

                    if (destKeyId.Equals (ownKeyId, StringComparison.OrdinalIgnoreCase) &&
                        destKeyVersion == keyPair.KeyOptions.KeyVersion)
                    {
                        encryptedKeyData = encDataTemp;
                        // do not break here could check to see if we have any more keys in the message
                    }

                    offsetFromStartOfFile = offsetFromStartOfFile + destHeader.Length + destKeyBlockSize;
                }

                if (encryptedKeyData == null)
                    throw new ArgumentException ("Encrypted file doesn't have any destinations in common with your private key file");

                // Here destHeader is the closing section, whose second short is the AES key length
                // that Build wrote (32).
                short aesKeyLength = EncryptionUtil.big_endian_to_short(destHeader, 2);

                byte[] extraData = null;
                // Extra data is expected after the closing section, and only for type 2;
                // ReadHeaderForDecryption has already forced a length of 0 for type 0.
                if (extraDataType == 2)
                {
                    extraData = new byte[extraDataLength];
                    ReadByte(extraData, 0, extraDataLength);
                    offsetFromStartOfFile += extraDataLength;
                }

                _sigLen = _signatureLength;
                sigBuffLen = _signatureLength + 8;

                using (var cryptoService = new RSACryptoServiceProvider())
                {
                    cryptoService.ImportParameters(keyPair.PrivateKey);
                    // false selects PKCS#1 v1.5 padding, matching Build's Encrypt call.
                    byte[] encryptionKey = cryptoService.Decrypt(encryptedKeyData, false);
                    
                    // Envelope layout: an int version that must be 1, an int at offset 4 not
                    // checked here, an int IV length at 8, the IV, an int key length, then the
                    // key. Build's 64-byte envelope parses as ivSize 16 and keyLen 32 at offset
                    // 28, and 16 + 32 + 16 = 64 passes the exact-length check.
                    if (encryptionKey.Length < 16) throw new ArgumentException("Not a valid Lorrero digital envelope (too small)");
                    int cryptVer = EncryptionUtil.big_endian_to_int(encryptionKey, 0);
                    if (cryptVer != 1) throw new ArgumentException("Not a valid Lorrero digital envelope (bad version)");
                    int ivSize = EncryptionUtil.big_endian_to_int(encryptionKey, 8);
                    if (ivSize < 0) throw new ArgumentException("Not a valid Lorrero digital envelope (bad word size)");
                    if (encryptionKey.Length - ivSize < 16) throw new ArgumentException("Not a valid Lorrero digital envelope (ivLen too large)");
                    byte[] message_iv = new byte[ivSize];
                    Array.Copy(encryptionKey, 12, message_iv, 0, ivSize);
                    int keyLen = EncryptionUtil.big_endian_to_int(encryptionKey, 12 + ivSize);
                    // keyLen may exceed the section's aesKeyLength; only the first aesKeyLength
                    // key bytes are used.
                    if (keyLen < 0 || (encryptionKey.Length != ivSize + keyLen + 16) || keyLen < aesKeyLength)
                        throw new ArgumentException("Not a valid Lorrero digital envelope (bad keyLen)");
                    byte[] temp = new byte[aesKeyLength];
                    Array.Copy(encryptionKey, 16 + ivSize, temp, 0, aesKeyLength);
                    iv = message_iv;
                    aesKeyBytes = temp;

                    // Cache the AES key
                    aesKey = EncryptionUtil.create_aes_key(temp, 0, aesKeyLength);
                    totalHeaderSize = offsetFromStartOfFile; // temporary until we handle content			
                }

            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads and checks the 52-byte main header: the cookie, a declared length of 52, version
        /// 3, encryption type 3, extra data type 0 or 2 with a matching length, and a positive
        /// signature length. It throws IOException at the first mismatch. An empty stream leaves
        /// the array all zeros, which fails the cookie check.
        /// </summary>
        byte[] ReadHeaderForDecryption()
        {
            byte[] mainHeader = new byte[Constants.FIRSTSECTIONHEADERSIZE];

            ReadByte(mainHeader, 0, mainHeader.Length);

            int mainHeaderCookie = EncryptionUtil.big_endian_to_int(mainHeader, 0);
            if (mainHeaderCookie != COOKIE) throw new System.IO.IOException("Encrypted file has incorrect cookie");
            int mainHeaderVersion = EncryptionUtil.big_endian_to_int(mainHeader, 8);
            if (mainHeaderVersion != 3) throw new System.IO.IOException("Encrypted file has incorrect header version");
            int mainHeaderLength = EncryptionUtil.big_endian_to_int(mainHeader, 4);
            if (mainHeaderLength != mainHeader.Length) throw new System.IO.IOException("Encrypted file has incorrect header length");
            int encryptionType = EncryptionUtil.big_endian_to_int(mainHeader, 12);
            if (encryptionType != 3)
                throw new System.IO.IOException("Encrypted file has incorrect encryption type");
            int extraDataType = EncryptionUtil.big_endian_to_int(mainHeader, 20);
            if (extraDataType != 0 && extraDataType != 2)
                throw new System.IO.IOException("Encrypted file has unknown type of extra data");
            int extraDataLength = EncryptionUtil.big_endian_to_int(mainHeader, 24);
            if (extraDataLength < 0 || (extraDataType == 0 && extraDataLength != 0))
                throw new System.IO.IOException("Encrypted file has invalid extra field length");
            int signatureLength = EncryptionUtil.big_endian_to_int(mainHeader, 28);
            if (signatureLength <= 0)
                throw new System.IO.IOException("Encrypted file has invalid signature length");
            return mainHeader;
        }

        /// <summary>
        /// Reads a 4-byte section header and branches on its type. Type 3338 is the closing
        /// section: its key length must be 1 to 32 and it is returned as 4 bytes. Type 2665 is a
        /// recipient section, filled out to 24 bytes with a block size at offset 4 that must not be
        /// negative. Any other type throws.
        /// </summary>
        byte[] ReadDestHeaderForDecryption()
        {
            byte[] destHeader = new byte[Constants.PUBLICHEADERSIZE];
            ReadByte(destHeader, 0, Constants.LASTHEADERSECTIONSIZE);
            int sectionType = EncryptionUtil.big_endian_to_short(destHeader, 0);
            if (sectionType == 3338) // "first section", our AES key
            {
                int aesKeyLength = EncryptionUtil.big_endian_to_short(destHeader, 2);
                if (aesKeyLength <= 0 || aesKeyLength > 32)
                    throw new ArgumentException("Encrypted file has invalid symmetric key size");
                return new byte[] { destHeader[0], destHeader[1], destHeader[2], destHeader[3] };
            }
            else if (sectionType == 2665)
            {
                ReadByte(destHeader, 4, 20);
                int destKeyBlockSize = EncryptionUtil.big_endian_to_int(destHeader, 4);
                if (destKeyBlockSize < 0)
                    throw new ArgumentException("Encrypted file has invalid dest key length");
                return destHeader;
            }
            else
            {
                throw new ArgumentException("Encrypted file has invalid list of session keys");
            }
        }

        /// <summary>
        /// Generates a new random 32-byte AES key and 16-byte IV on each call. Each recipient gets
        /// the 64-byte envelope [1][20][16][IV][32][key], RSA-encrypted with PKCS#1 v1.5 padding,
        /// which gives a 256-byte block for a 2048-bit key. Once the main header is written out,
        /// mainHeader is reused as scratch space for each 24-byte section header.
        /// </summary>
        internal byte[] Build(ELSANIAKeyPair keyPair, List<ELSANIAKeyPair> publicKeys)
        {
            byte[] privateHeader=null;
            byte[] mainHeader;
            short aesKeyLength = 0;
            using (MemoryStream encryptedHeaderStream = new MemoryStream())
            {
                // main header
                mainHeader = new byte[Constants.FIRSTSECTIONHEADERSIZE];
                _sigLen = keyPair.BlockSize;
                try
                {
                    EncryptionUtil.int_to_big_endian(COOKIE, mainHeader, 0);
                    EncryptionUtil.int_to_big_endian(mainHeader.Length, mainHeader, 4);
                    EncryptionUtil.int_to_big_endian(3, mainHeader, 8);
                    EncryptionUtil.int_to_big_endian(3, mainHeader, 12);

                    // Seconds since the Unix epoch, cast to int.
                    EncryptionUtil.int_to_big_endian ((int)(EncryptionUtil.CurrentUnixTimeMillis () / 1000), mainHeader, 16);

                    // Type 2 with a length is the extra-data form DecryptHeaderProcess reads after
                    // the closing section; otherwise both fields are 0, as ReadHeaderForDecryption
                    // requires.
                    if (privateHeader == null)
                    {
                        EncryptionUtil.int_to_big_endian(0, mainHeader, 20);
                        EncryptionUtil.int_to_big_endian(0, mainHeader, 24);
                    }
                    else
                    {
                        EncryptionUtil.int_to_big_endian(2, mainHeader, 20);
                        EncryptionUtil.int_to_big_endian(privateHeader.Length, mainHeader, 24);
                    }

                    EncryptionUtil.int_to_big_endian(_sigLen, mainHeader, 28);
                        EncryptionUtil.short_to_big_endian(keyPair.KeyOptions.KeyVersion, mainHeader, 32);
                        EncryptionUtil.put_key_id(keyPair.Passphrase, mainHeader, 36);

                    encryptedHeaderStream.Write(mainHeader, 0, mainHeader.Length);

                    int keyBlockOfs = Constants.FIRSTSECTIONHEADERSIZE;

                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    {
                        aesKeyLength = 32;

                        aesKeyBytes = new byte[aesKeyLength];
                        rng.GetBytes(aesKeyBytes);

                        iv = new byte[16];
                        rng.GetBytes(iv);
                    }

                    for (int i = 0; i < publicKeys.Count; i++)
                    {
                        byte[] encryptionKey = new byte[16 + iv.Length + aesKeyLength];
                        EncryptionUtil.int_to_big_endian(1, encryptionKey, 0);
                        EncryptionUtil.int_to_big_endian(20, encryptionKey, 4);
                        EncryptionUtil.int_to_big_endian(iv.Length, encryptionKey, 8);
                        Array.Copy(iv, 0, encryptionKey, 12, iv.Length);
                        EncryptionUtil.int_to_big_endian(aesKeyLength, encryptionKey, 12 + iv.Length);
                        Array.Copy(this.aesKeyBytes, 0, encryptionKey, 16 + iv.Length, aesKeyLength);

                        using (RSACryptoServiceProvider cryptoService = new RSACryptoServiceProvider())
                        {
                            cryptoService.ImportParameters(publicKeys[i].PublicKey);
                            byte[] encryptedAESKey = cryptoService.Encrypt(encryptionKey, false);

                            // next section header i.e. RSA encrypted key block from donator
                            EncryptionUtil.short_to_big_endian(2665, mainHeader, 0);
                            EncryptionUtil.short_to_big_endian(publicKeys[i].KeyOptions.KeyVersion, mainHeader, 2);
                            EncryptionUtil.int_to_big_endian(encryptedAESKey.Length, mainHeader, 4);
                            // Key ids longer than 16 characters are cut to 16, which is why
                            // DecryptHeaderProcess compares against a 16-byte put_key_id result.
                            string keyId = publicKeys[i].Passphrase;
                            if (keyId.Length > 16)
                                keyId = keyId.Substring(0, 16);
                            EncryptionUtil.put_key_id(keyId, mainHeader, 8);
                            encryptedHeaderStream.Write(mainHeader, 0, Constants.PUBLICHEADERSIZE);
                            encryptedHeaderStream.Write(encryptedAESKey, 0, encryptedAESKey.Length);

                            keyBlockOfs = keyBlockOfs + Constants.PUBLICHEADERSIZE + encryptedAESKey.Length;
                        }
                    }

                    // last section header i.e. signing data
                    byte[] lastSectionHdr = new byte[Constants.LASTHEADERSECTIONSIZE];
                    // Closing section: type 3338 and the AES key length, which decryption uses to
                    // size the key bytes it copies.
                    EncryptionUtil.short_to_big_endian(3338, lastSectionHdr, 0);
                    EncryptionUtil.short_to_big_endian(aesKeyLength, lastSectionHdr, 2);

                    EncryptionUtil.short_to_big_endian(3338, mainHeader, 0);
                    EncryptionUtil.short_to_big_endian(aesKeyLength, mainHeader, 2);

                    encryptedHeaderStream.Write(lastSectionHdr, 0, lastSectionHdr.Length);

                    keyBlockOfs = keyBlockOfs + Constants.LASTHEADERSECTIONSIZE;
                    
                    // Cache the AES key
                    aesKey = EncryptionUtil.create_aes_key(aesKeyBytes, 0, aesKeyLength);
                    return encryptedHeaderStream.ToArray();
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads until len bytes arrive or the stream ends, moving off past each partial read. It
        /// returns the total, which is below len only when the stream ends first and 0 if nothing
        /// was left.
        /// </summary>
        int ReadByte(byte[] array, int off, int len)
        {
            int totalBytesRead = 0;
            int n = len;

            while (totalBytesRead < n)
            {
                // if no data in input stream, return the bytes we have currently read
                int bytesRead = this._input.Read(array, off, len);
                if (bytesRead == 0)
                {
                    if (totalBytesRead > 0)
                    {
                        return totalBytesRead;

                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    off += bytesRead;
                    len -= bytesRead;

                    totalBytesRead += bytesRead;
                }
            }
            return totalBytesRead;
        }
        #endregion

    }
}
