/*
 * Static helpers for the file and key formats: big-endian 32- and 16-bit values, a fixed 16-byte
 * key id field, hex text, Unix milliseconds, and zipping through Ionic.Zip. ZipUpFile and
 * UnzipFile work as a pair. A folder is packed under its own name and a single file at the archive
 * root, and unzipping drops the first path segment of each entry. The byte helpers do no bounds
 * checks, so a short buffer raises IndexOutOfRangeException.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace SollaNo.Crypto
{
    /// <summary>
    ///     Byte order, key id, hex and zip helpers of the encrypted file and key formats
    /// </summary>
    public static class EncryptionUtil
    {
        private const int KEY_ID_LENGTH = 16;

        public static int big_endian_to_int(byte[] buffer, int offset)
        {
            // Most significant byte comes first: bytes 00 00 01 02 give 258. A first byte of 0x80
            // or more lands in the sign bit and gives a negative int.
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }

        public static short big_endian_to_short(byte[] buffer, int offset)
        {
            // Bytes FF FE give 0xFFFE, which the cast to short turns into -2.
            return (short)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        public static void int_to_big_endian(int value, byte[] buffer, int offset)
        {
            // This is the inverse of big_endian_to_int, so 258 is written as 00 00 01 02.
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        public static void short_to_big_endian(short value, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        /// <summary>
        ///     Reads the key id: up to 16 bytes, ended by the first zero byte
        /// </summary>
        public static string get_key_id(byte[] buffer, int offset)
        {
            int length = 0;
            // Reading stops after 16 bytes even when no zero byte is found, so a full field gives
            // all 16 bytes as text.
            while (length < KEY_ID_LENGTH && buffer[offset + length] != 0)
                length++;
            return Encoding.UTF8.GetString(buffer, offset, length);
        }

        /// <summary>
        ///     Writes the key id into 16 bytes, cut at 16 and padded with zero bytes
        /// </summary>
        public static void put_key_id(string keyId, byte[] buffer, int offset)
        {
            // A null id is treated as no text, so the whole field becomes 16 zero bytes.
            byte[] id = Encoding.UTF8.GetBytes(keyId ?? string.Empty);
            int length = Math.Min(id.Length, KEY_ID_LENGTH);
            Array.Copy(id, 0, buffer, offset, length);
            // Clearing the rest of the field writes the zero terminator that get_key_id looks for.
            // An id of exactly 16 bytes has no terminator and is read back through the length
            // limit.
            Array.Clear(buffer, offset + length, KEY_ID_LENGTH - length);
        }

        public static byte[] create_aes_key(byte[] keyBytes, int offset, int length)
        {
            // Copies length bytes starting at offset into a new array; it does no checking of the
            // key itself.
            byte[] key = new byte[length];
            Array.Copy(keyBytes, offset, key, 0, length);
            return key;
        }

        public static long CurrentUnixTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static string hexString(byte[] bytes)
        {
            // Lowercase, two digits per byte: {0x0A, 0xFF} gives "0aff".
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        public static byte[] FromHex(string hex)
        {
            // Reads pairs of hex digits, so "0aff" gives {10, 255}. A trailing odd digit is
            // ignored, and a pair that is not hex throws FormatException.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public static bool IsZipFile(string path)
        {
            return ZipFile.IsZipFile(path);
        }

        /// <summary>
        ///     Zips a file, or a folder with everything in it, into zipPath
        /// </summary>
        public static void ZipUpFile(string zipPath, FileInfo fileOrFolder, EventHandler<SaveProgressEventArgs> progress)
        {
            using (ZipFile zip = new ZipFile())
            {
                // Zip64 is used only when the sizes or entry counts need it.
                zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                if (progress != null)
                    zip.SaveProgress += progress;
                // This layout is what UnzipFile expects: a folder becomes a top directory named
                // after itself, and a file is stored at the root with no folder.
                if (Directory.Exists(fileOrFolder.FullName))
                    zip.AddDirectory(fileOrFolder.FullName, fileOrFolder.Name);
                else
                    zip.AddFile(fileOrFolder.FullName, string.Empty);
                zip.Save(zipPath);
            }
        }

        /// <summary>
        ///     Unzips the file or folder that ZipUpFile packed to outPath. When outPath exists and may not be
        ///     overwritten, a free name "name (n).ext" beside it is taken and returned in outPath.
        /// </summary>
        public static void UnzipFile(string zipPath, ref string outPath, EventHandler<ExtractProgressEventArgs> progress, bool isOverwrite)
        {
            // A free name is chosen before extraction, so every entry below is written under the
            // returned outPath.
            if (!isOverwrite)
                outPath = GetFreePath(outPath);
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                if (progress != null)
                    zip.ExtractProgress += progress;
                foreach (ZipEntry entry in zip.Entries)
                {
                    // Names are changed to forward slashes and trailing slashes are dropped, then
                    // the first segment is removed. Packing folder "Docs" gives entry
                    // "Docs/a/b.txt", which maps to outPath/a/b.txt. An entry with no slash is the
                    // packed file or the top folder, and it maps to outPath itself.
                    string name = entry.FileName.Replace('\\', '/').TrimEnd('/');
                    int slash = name.IndexOf('/');
                    string target = slash < 0 ? outPath : Path.Combine(outPath, name.Substring(slash + 1));
                    // An entry that resolves outside outPath, for example through "..", stops the
                    // unzip with IOException. Files already extracted are left in place.
                    if (slash >= 0 && !Path.GetFullPath(target).StartsWith(Path.GetFullPath(outPath) + Path.DirectorySeparatorChar))
                        throw new IOException("The archive's entry " + entry.FileName + " lies outside the output folder");
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // Parent folders are created first because an entry can come before, or
                    // without, its directory entry.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
                    // FileMode.Create replaces any existing file at the target.
                    using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
                        entry.Extract(output);
                }
            }
        }

        private static string GetFreePath(string path)
        {
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            // Tries "name (1).ext", "name (2).ext" and so on until neither a file nor a folder has
            // that path; a free path comes back unchanged. If report.pdf exists and report (1).pdf
            // does not, the result is report (1).pdf.
            for (int i = 1; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(folder, name + " (" + i + ")" + extension);
            return path;
        }
    }
}
