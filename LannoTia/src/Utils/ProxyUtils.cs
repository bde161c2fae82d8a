/*
 * Declares the WinHTTP and kernel32 entry points and the structures they fill, and uses them to
 * read the current user's proxy settings or the proxies a PAC script chooses for a destination
 * URL. GetProxyForUrlUsingPac opens a WinHTTP session, has WinHTTP run the script at PacUri
 * against the URL, then closes the session. It turns the semicolon-separated answer into Proxy
 * entries, each either direct or host and port.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LannoTia.Utils
{
    public class Win32ApiUtil
    {
        public const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
        public const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
        public const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

        /// <summary>
        /// Filled in by WinHttpGetIEProxyConfigForCurrentUser. Its string fields are marshalled as
        /// Unicode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
        {
            public bool fAutoDetect;
            public string lpszAutoConfigUrl;
            public string lpszProxy;
            public string lpszProxyBypass;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_PROXY_INFO
        {
            /// <summary>
            /// Marshalled as a 32-bit unsigned DWORD to match the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public int dwAccessType;
            public string lpszProxy;
            public string lpszProxyBypass;
        }

        /// <summary>
        /// These flag values are bits and can be combined with bitwise OR.
        /// </summary>
        public const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x1;
        public const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x2;
        public const int WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x10000;
        public const int WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x20000;
        public const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x1;
        public const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_AUTOPROXY_OPTIONS
        {  
            [MarshalAs(UnmanagedType.U4)]
            public int dwFlags;
            [MarshalAs(UnmanagedType.U4)]
            public int dwAutoDetectFlags;
            public string lpszAutoConfigUrl;
            public IntPtr lpvReserved;
            [MarshalAs(UnmanagedType.U4)]
            public int dwReserved;
            public bool fAutoLoginIfChallenged;
        }

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

        /// <summary>
        /// No CharSet is given here, but the struct's own CharSet.Unicode still governs how its
        /// string fields are marshalled.
        /// </summary>
        [DllImport("winhttp.dll", SetLastError = true )]
        public static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr WinHttpOpen([MarshalAs(UnmanagedType.LPWStr)] string pwszUserAgent, [In] Int32 dwAccessType, IntPtr pwszProxyName, IntPtr pwszProxyBypass, [In] Int32 dwFlags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpCloseHandle(IntPtr hInternet);

        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern Int32 GetLastError();
    }

    public class ProxyUtils
    {
        /// <summary>
        /// Returns the struct exactly as the call leaves it; the call's boolean result is not
        /// looked at.
        /// </summary>
        public static Win32ApiUtil.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG GetIEProxySettings()
        {
            var ieProxyConfig = new Win32ApiUtil.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            Win32ApiUtil.WinHttpGetIEProxyConfigForCurrentUser(ref ieProxyConfig);

            return ieProxyConfig;
        }

        public static List<Proxy> GetProxyForUrlUsingPac(string DestinationUrl, string PacUri)
        {
            List<Proxy> proxies = new List<Proxy>();

            // Session with the default proxy access type, no proxy name or bypass list, and flags
            // 0.
            var hSession = Win32ApiUtil.WinHttpOpen("User", Win32ApiUtil.WINHTTP_ACCESS_TYPE_DEFAULT_PROXY, System.IntPtr.Zero, System.IntPtr.Zero, 0);

            Win32ApiUtil.WINHTTP_AUTOPROXY_OPTIONS ProxyOption  = new Win32ApiUtil.WINHTTP_AUTOPROXY_OPTIONS();
            Win32ApiUtil.WINHTTP_PROXY_INFO ProxyInfo = new Win32ApiUtil.WINHTTP_PROXY_INFO();

            //configure the setting to use Proxy auto Configuration
            //combining the flag will make the function fallback automatically 
            //when the first strategy fail.
            ProxyOption.dwFlags = Win32ApiUtil.WINHTTP_AUTOPROXY_CONFIG_URL;
            ProxyOption.dwAutoDetectFlags = Win32ApiUtil.WINHTTP_AUTO_DETECT_TYPE_DHCP | Win32ApiUtil.WINHTTP_AUTO_DETECT_TYPE_DNS_A;

            // WinHTTP downloads and runs the script at this location to choose proxies for
            // DestinationUrl.
            ProxyOption.lpszAutoConfigUrl = PacUri;

            //retrieve the proxy information using the settings defined above and store it in the Struct 
            //ProxyInfo.
            var res = Win32ApiUtil.WinHttpGetProxyForUrl(hSession, DestinationUrl, ref ProxyOption, ref ProxyInfo);

            // The handle is closed right after the single call and before the result is checked,
            // so every path below has already released it.
            Win32ApiUtil.WinHttpCloseHandle(hSession);

            // If the call fails, the list comes back empty. That differs from the single Direct
            // entry returned when the script succeeds but names no proxy.
            if (!res)
            {
                return proxies;
            }

            if (string.IsNullOrEmpty(ProxyInfo.lpszProxy))
            {
                proxies.Add(new Proxy() { ProxyType = ProxyType.Direct });
                return proxies;
            }

            // For example, "proxy1:8080;DIRECT" yields a proxy entry for proxy1 on port 8080, then
            // a Direct entry, in that order.
            var proxyStrArr = ProxyInfo.lpszProxy.Split(';');

            foreach (string proxyStr in proxyStrArr)
            {           
                // Exact, case-sensitive match: "direct" or "DIRECT " fails here and, lacking a
                // colon, is then skipped.
                if ("DIRECT".Equals(proxyStr))
                {
                    proxies.Add(new Proxy() { ProxyType = ProxyType.Direct });
                    continue;
                }

                var indexOfColon = proxyStr.IndexOf(':');
                if (indexOfColon < 0)
                {
                    // an empty entry, or one without a port: not a proxy that can be used
                    continue;
                }
                // Splits at the first colon. "host:8080" gives "host" and 8080, and proxyURL holds
                // only that host part.
                var url = proxyStr.Substring(0, indexOfColon);
                // Convert.ToInt32 throws FormatException when the text after the colon is not a
                // number, for example "host:" with nothing after it.
                var port = Convert.ToInt32(proxyStr.Substring(indexOfColon + 1));
                
                proxies.Add(new Proxy() { ProxyType = ProxyType.Proxy, proxyURL = url, proxyPort = port });
            }

            return proxies;
        }
    }
}
