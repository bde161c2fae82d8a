/*
 * Declares the shell call and flags needed to ask Windows for a known folder's path;
 * CommonUtils.getDownloadPath uses it with the Downloads ID.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace LannoTia.Utils
{
    public static class KnownFolder
    {
        /// <summary>
        /// Full Path for:- %USERPROFILE%\Downloads
        /// </summary>
        public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        /// <summary>
        /// Returns an HRESULT; on success ppszPath points to a Unicode string that the caller must
        /// free with CoTaskMemFree.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        [Flags]
        public enum KnownFolderFlags : uint
        {
            SimpleIDList = 0x00000100,
            NotParentRelative = 0x00000200,
            DefaultPath = 0x00000400,
            Init = 0x00000800,
            NoAlias = 0x00001000,
            DontUnexpand = 0x00002000,
            DontVerify = 0x00004000,
            Create = 0x00008000,
            NoAppcontainerRedirection = 0x00010000,
            AliasOnly = 0x80000000
        }
    }
}
