/*
 * Gathers helpers used around file transfers. It checks whether any file of a transaction is still
 * held by the shared TransferManager and resolves the download folder. It also formats byte counts
 * and rates, converts icons for WPF, remembers the port chosen under automatic protocol selection,
 * and builds help and support links from the configured web URL. The three isAnyFileInProcess
 * overloads all form the transfer key by concatenating a transaction reference with the file name,
 * and return the first match or null. Settings are read from and written to UserSettings.Default,
 * which getDownloadPath and updateAutoProtocolPort share.
 */
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.Configuration;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;


using log4net;
using log4net.Config;
using LannoTia.Log;
using LannoTia.Data;
using Rocket.PRINEFEN.ELSANIA;
using LannoTia.Transfer.Manager;

namespace LannoTia.Utils
{
    public static class CommonUtils
    {
        static readonly ILogger logger = new Logger(typeof(CommonUtils));
        public static readonly String CONFIGURE_CLIENT_HELP_URL_SUFFIX = "manuals/{0}WebHelp/configuring_truexchange_web_client.htm";
        /// <summary>
        /// Computed once when the type is initialised; the EndsWith check avoids a doubled or
        /// missing slash before "support".
        /// </summary>
        public static readonly String SUPPORT_URL =  IdentityConfig.Settings.WebURL.EndsWith("/")? IdentityConfig.Settings.WebURL + "support": IdentityConfig.Settings.WebURL + "/support";
        /// <summary>
        /// Keys are transaction references and values their payload lists; returns the name of the
        /// first file whose reference-plus-name key is in use, or null when none is, including for
        /// an empty dictionary.
        /// </summary>
        public static string isAnyFileInProcess(Dictionary<string, List<PackagePayload>> transactionFiles)
        {


            foreach (KeyValuePair<string, List<PackagePayload>> entry in transactionFiles)
            {

                foreach (var file in entry.Value)
                {

                    if (TransferManager.Instance.isFileInUse(entry.Key + file.FileName))
                    {
                        return file.FileName;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Same check for a map where each transaction reference has a single file name.
        /// </summary>
        public static string isAnyFileInProcess(Dictionary<string, string> transactionFiles)
        {


            foreach (KeyValuePair<string,string> entry in transactionFiles)
            {
               
                    
                    String fileName = entry.Value;
                    if (TransferManager.Instance.isFileInUse(entry.Key + fileName))
                    {
                        return fileName;
                    }
                
            }
            return null;

        }

        /// <summary>
        /// to get TruExchange download path
        /// </summary>
        /// <returns> downloadpath </returns>
        public static DirectoryInfo getDownloadPath()
        {
            // A stored path is used only if it is set and the folder still exists; otherwise the
            // system Downloads known folder is looked up.
            if (string.IsNullOrEmpty(UserSettings.Default.DownloadPath) || !Directory.Exists(UserSettings.Default.DownloadPath))
            {
                IntPtr pathPtr;
                // The Create flag asks the shell to create the folder if it is missing; a negative
                // HRESULT means failure and makes the method return null.
                int hr = KnownFolder.SHGetKnownFolderPath(KnownFolder.Downloads, (uint)(KnownFolder.KnownFolderFlags.Create | KnownFolder.KnownFolderFlags.Init), IntPtr.Zero, out pathPtr);
                if (hr >= 0)
                {
                    string path = Marshal.PtrToStringUni(pathPtr);
                    // The shell allocates the string in COM task memory, so it is freed right
                    // after being copied into a managed string.
                    Marshal.FreeCoTaskMem(pathPtr);
                    return new DirectoryInfo(path);
                }
                else
                {
                    return null;
                }
            }
            return new DirectoryInfo(UserSettings.Default.DownloadPath);
        }

        /// <summary>
        /// Check any file in received list is under process in transfer manager.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="transactionRefNumber"></param>
        /// <returns></returns>
        public static string isAnyFileInProcess(List<PackagePayload> files, string transactionRefNumber)
        {

            foreach (var file in files)
            {

                string fileName = file.FileName;
                if (TransferManager.Instance.isFileInUse(transactionRefNumber + fileName))
                {
                    return fileName;
                }
            }
            return null;

        }
        public static string bytesToString(double bytes)
        {
            // Divides by 1024 per step and picks the largest unit that is at least 1; for example
            // 1,572,864 gives 1.50 MB, and anything under 1 MB, including 0, is shown in KB.
            double kb = bytes / 1024;
            double mb = kb / 1024;
            double gb = mb / 1024;
            if (gb >= 1)
            {

                return string.Format("{0:0.00} GB", gb);
            }
            else if (mb >= 1)
            {
                return string.Format("{0:0.00} MB", mb);

            }
            else
            {
                // in KB
                return string.Format("{0:0.00} KB", kb);
            }

        }


        public static string bitrateToString(double bytes)
        {
            // Uses decimal steps of 1000; for example 2,500,000 gives 2500 kbit, which is not
            // below 1000, so it becomes 2.50 Mbit.
            double kbit = bytes / 1000;

            if (kbit < 1000)
            {
                return string.Format("{0:0.00} kbit", kbit);
            }

            double mbit =  kbit / 1000;

            if (mbit < 1000)
            {
                return string.Format("{0:0.00} Mbit", mbit);
            }


            double gbit =  mbit / 1000;
            return string.Format("{0:0.00} Gbit", gbit);

        }

        public static ImageSource ToImageSource(Icon icon)
        {
            // Wraps the icon's native handle in a WPF bitmap; Int32Rect.Empty takes the whole
            // image at its own size.
            return Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            
        }

        public static void updateAutoProtocolPort(ProgressInfo value)
        {
            // Runs only when the default protocol is automatic or unset; the port of the
            // configured protocol named in the progress info is stored, and settings are saved
            // only when that port changed.
            if (ELSANIAClient.AutoProtocol.Equals(UserSettings.Default.DefaultProtocol) || string.IsNullOrEmpty(UserSettings.Default.DefaultProtocol))
            {
                if (ELSANIAConfig.Settings.Protocols != null)
                {
                    foreach (ProtocolElement protocol in ELSANIAConfig.Settings.Protocols)
                    {

                        // The name comparison is case-sensitive and the loop stops at the first
                        // matching protocol.
                        if (protocol.Name.Equals(value.Protocol))
                        {
                            if (UserSettings.Default.AutoProtolLastPort != protocol.Port)
                            {
                                UserSettings.Default.AutoProtolLastPort = protocol.Port;
                                UserSettings.Default.Save();
                            }
                            break;

                        }
                    }
                }
            }
        }



        public static string GetConfigureClientHelpUrl(UserProfile userProfile)
        {
            string url = IdentityConfig.Settings.WebURL;
            // The slash is added only when the base URL lacks one; the empty format argument gives
            // the English help path.
            if (url.EndsWith("/"))
            {
                url += string.Format(CONFIGURE_CLIENT_HELP_URL_SUFFIX, string.Empty );
            }
            else
            {
                url = url + "/" + string.Format(CONFIGURE_CLIENT_HELP_URL_SUFFIX, string.Empty);
            }

            String languageCode = "en";
            if (userProfile != null)
            {
                // Only the first two letters of the language code are kept, for example "de-DE"
                // becomes "de".
                languageCode = userProfile.LanguageCode.Substring(0, 2);
            }
            
            if (!"en".Equals(languageCode))
            {
                // For any other language the English URL is replaced; "de/" fills the slot, giving
                // "manuals/de/WebHelp/..." under the trimmed base URL.
                url = IdentityConfig.Settings.WebURL.TrimEnd('/') + "/" + string.Format(CONFIGURE_CLIENT_HELP_URL_SUFFIX, languageCode + "/");

            }
            return url;
        }
    }
}
