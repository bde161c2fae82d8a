/*
 * UTF-8 conversion between strings and bytes; NewString decodes only the given range of the array.
 */
using System.Text;

namespace SollaNo.Crypto
{
    public static class StringHelper
    {
        public static byte[] GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static string NewString(byte[] bytes, int offset, int length)
        {
            return Encoding.UTF8.GetString(bytes, offset, length);
        }
    }
}
