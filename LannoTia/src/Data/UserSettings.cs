/*
 * Keeps the user's folder, protocol, proxy and download preferences in one shared instance reached
 * through Default. That instance is stored as JSON in webclientsettings.json, inside the NGPKeys
 * folder of the user profile. Load replaces the shared instance with the file's contents, and Save
 * serializes whatever instance Default holds at that moment. Callers should therefore read Default
 * again after Load rather than keep an older reference.
 */
using Rocket.Prinefen.API.Models.Common;
using System.IO;
using System;
using Newtonsoft.Json;

namespace LannoTia.Data
{
    public class UserSettings
    {
        /// <summary>
        /// Private so that outside code goes through Default; it sets SOCKS5 as the TCP proxy type
        /// and five parallel transaction downloads before anything is loaded.
        /// </summary>
        private UserSettings()
        {
            this.TcpProxyType = Rocket.Prinefen.API.Models.Common.ProxyType.SOCKS5;
            this.NumberOfTransactionDownloadingInParallel = 5;
            this.filePath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"NGPKeys\" + "webclientsettings.json");
        }

        private static UserSettings defaultInstance = new UserSettings();

        public static UserSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        public string SelectPath
        { get; set; }

        public string DownloadPath
        { get; set; }

        public string DefaultProtocol
        { get; set; }

        public int AutoProtolLastPort
        { get; set; }

        public bool IsProxy
        { get; set; }

        public string HttpProxyAddress
        { get; set; }

        public int HttpProxyPort
        { get; set; }

        public string HttpProxyUserName
        { get; set; }

        public string HttpProxyPassword
        { get; set; }

        public bool IsProxyAutomaticScript
        { get; set; }

        public string ProxyAutomaticScriptUsername
        { get; set; }

        public string ProxyAutomaticScriptPassword
        { get; set; }

        public string TcpProxyAddress
        { get; set; }

        public int TcpProxyPort
        { get; set; }

        public string TcpProxyUserName
        { get; set; }

        public string TcpProxyPassword
        { get; set; }

        public ProxyType TcpProxyType
        { get; set; }

        public string UserData
        { get; set; }

        public int NumberOfTransactionDownloadingInParallel
        { get; set; }

        public string AutoDownloadPath
        { get; set; }

        private string filePath;
        public void Load()
        {
            // With no settings file, nothing changes and the shared instance keeps its current
            // values.
            if (File.Exists(this.filePath))
            {
                var jsonSettings = File.ReadAllText(this.filePath);
                defaultInstance = JsonConvert.DeserializeObject<UserSettings>(jsonSettings);
            }
        }

        public void Save()
        {
            // Public properties are written as stored, so ProxyDlg encrypts the passwords before
            // assigning them here.
            var stringifiedSettings = JsonConvert.SerializeObject(defaultInstance);
            File.WriteAllText(this.filePath, stringifiedSettings);
        }
    }
}
