/*
 * Provides application-level helpers: a version banner, parsing of the custom-scheme link passed
 * in from the browser, and a check of whether a user ID belongs to the signed-in profile. The link
 * parser is pure string work. It sets every out parameter to a default before reading any segment,
 * so callers get defined values even when it returns false. The login check goes through the
 * shared PRINEFENManager singleton and compares only the numeric user ID.
 */
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.Configuration;
using LannoTia.Log;
using LannoTia.PRINEFEN;
using LannoTia.Transfer.Manager;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;

namespace LannoTia.Utils
{
    public static class ApplicationUtils

    {
        static readonly ILogger logger = new Logger(typeof(ApplicationUtils));
    

        public static string getApplicationInfo()
        {
            try
            {
                String deployment = "Offline";
                

                // Builds the banner from the assembly version, the process bitness and the
                // deployment label; any failure is logged and an empty string is returned instead.
                return string.Format("VERSIONINFO {0} {1} {2}.", typeof(ApplicationUtils).Assembly.GetName().Version,
                (Environment.Is64BitProcess ? "64bit" : "32bit"), deployment);
             
            }
            catch (Exception e)

            {
                logger.LogException(e, true);    
            }
            return string.Empty;
           
        }
        /// <summary>
        /// Parse the URL invoked from the browser
        /// </summary>
        /// <param name="url"></param>
        /// <param name="lang">Selected language</param>
        /// <param name="token">JWT token</param>
        /// <param name="action">Download or Upload</param>
        /// <param name="sessionID">Include Session ID from url parameters if user already logged in agianst web session</param>
        /// <param name="fileId">File Reference/Job number to use while uploading</param>
        /// <returns>true if url parse successfully else false</returns>
        public static bool parseExternalURL(string url, out string lang, out string token, out string action, out string sessionID,out String packageid, out int fileId, out int bidID, out string bidTransID, out int bidTransType, out string fileGuids)
        {
            String urlScheme = "sollano://";
            packageid = string.Empty;
            action = string.Empty;
            token = string.Empty;
            bidID = 0;
            bidTransType = 0;
            bidTransID = "";
            sessionID = string.Empty;
            fileGuids = string.Empty;
            fileId = 0;
            lang = string.Empty;

            // Backslashes are turned into slashes first so links written with either separator
            // split the same way.
            url = url.Replace('\\', '/');

             if (url.StartsWith(urlScheme))
            {
                url = url.Substring(urlScheme.Length);
                // RemoveEmptyEntries drops empty segments, so doubled slashes do not shift
                // positions; for example "en/abc/download" gives three segments and returns true
                // with only lang, token and action set.
                String[] data = url.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (data.Length < 3)
                {
                    logger.LogError("invalid argument count");
                    return false;
                }

                lang = data[0];
                // Only the token segment is URL-decoded; the other segments are taken as they are.
                token = WebUtility.UrlDecode(data[1]);
                action = data[2];
                //Handle web session id,file guids
                if (data.Length >= 4)
                {
                    sessionID = data[3];
                }
                if (data.Length >= 5)
                {
                    packageid = data[4];
                }
                // Positions from 5 onward depend on the action: the two bid actions read bid ID,
                // bid transaction ID, type and file GUIDs from positions 5 to 8, while every other
                // action reads only a file ID at position 5.
                if (action.Equals("addtobid", StringComparison.OrdinalIgnoreCase) || action.Equals("downloadbid", StringComparison.OrdinalIgnoreCase))
                {
                    if (data.Length >= 6)
                    {
                        // TryParse leaves the value at 0 when the segment is not a number, so a
                        // bad number never makes the parse fail.
                        int.TryParse(data[5], out bidID);
                    }
                    if (data.Length >= 7)
                    {
                        bidTransID = data[6];
                    }
                    if (data.Length >= 8)
                    {
                        int.TryParse(data[7], out bidTransType);
                    }
                    if (data.Length >= 9)
                    {
                        fileGuids = data[8];
                    }
                }
                else
                {
                    if (data.Length >= 6)
                    {
                        int.TryParse(data[5], out fileId);
                    }
                }
                return true;
            }
            logger.LogError("invalid url format");
            return false;
        }

        public static async System.Threading.Tasks.Task<bool> isCurrentLoginUserAsync(int userid)
        {
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's context.
            var user = await PRINEFENManager.Instance.getUserProfile(false).ConfigureAwait(false);

            // A missing profile is reported to the caller as "not the current user" rather than as
            // an exception.
            if (user == null)
            {
                logger.LogError("can't get user profile.");
                return false;
            }
            return user.UserID == userid;
        }


    }

}
