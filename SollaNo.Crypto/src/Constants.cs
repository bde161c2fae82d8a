/*
 * Shared sizes for RSA blocks, symmetric buffers and the sections of the encrypted-file header
 * that CryptoHeader reads and writes.
 */
using Ionic.Zip;

namespace SollaNo.Crypto
{
    class Constants
    {
        internal const int ASYMMETRIC_ENCRYPT_BUFFER_SIZE = 117; // 128 - 11, based on PKCS#1 v1.5 padding ruls (http://msdn.microsoft.com/en-us/library/dd460348%28VS.90%29.aspx)
        internal const int ASYMMETRIC_DECRYPT_BUFFER_SIZE = 128;
        internal const string FILE_ENCRYPTED_EXTENSION = ".encrypted";
        internal const int SYMMETRIC_ENCRYPTED_BUFFER_SIZE = 4096;
        /// <summary>
        /// 4112 is 4096 plus one 16-byte AES block.
        /// </summary>
        internal const int SYMMETRIC_DECRYPTED_BUFFER_SIZE = 4112;
        /// <summary>
        /// This and the 24- and 4-byte sizes below are the main header, each recipient's section
        /// header and the closing section that CryptoHeader writes.
        /// </summary>
        internal const int FIRSTSECTIONHEADERSIZE = 52;
        internal const int HEADERSIZE = 208;
        internal const int PUBLICHEADERSIZE = 24;
        internal const int LASTHEADERSECTIONSIZE = 4;
        internal const int RSA_KEY_SIZE = 2048;
    }
}
