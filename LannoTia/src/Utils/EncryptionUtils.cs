/*
 * Encrypts and decrypts strings with Windows DPAPI bound to the current user, so text protected
 * here can be recovered only under the same Windows account. Text is encoded as UTF-16 before
 * protection, and the protected bytes are carried as Base64. Both methods return an empty string
 * on empty input or on any failure, logging the exception.
 */
using LannoTia.Log;
using System;
using System.Security.Cryptography;
using System.Text;

namespace LannoTia.Utils
{
    public static class EncryptionUtils
    {
        private static readonly ILogger logger;
        static EncryptionUtils()
        {
            logger = new Logger(typeof(EncryptionUtils));
        }

        public static string decrypt(string cipher)
        {
            try
            {
                if (!String.IsNullOrEmpty(cipher))
                {
                    // No extra entropy is passed, matching encrypt, which also passes none.
                    byte[] dataBytes = ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.CurrentUser);
                    return Encoding.Unicode.GetString(dataBytes);
                }
                
            }
            catch (Exception e)
            {
                logger.LogException(e, false);
            }
            return String.Empty;
        }
        public static string encrypt(string plainText)
        {
            try
            {
                if (!String.IsNullOrEmpty(plainText))
                {
                    return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(plainText), null, DataProtectionScope.CurrentUser));
                }
            }
            catch (Exception e)
            {

                logger.LogException(e, false);
            }
            return String.Empty;
        }
    }
}
