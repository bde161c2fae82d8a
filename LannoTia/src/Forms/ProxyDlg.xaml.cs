/*
 * Dialog that edits the proxy part of the shared UserSettings. The constructor copies the stored
 * values into the controls, decrypting passwords and showing a stored port of -1 as an empty box.
 * The radio-button handlers then enable or disable the proxy and automatic-script fields to match
 * the current choice. The OK handler copies the controls back, encrypting passwords and turning an
 * empty port box into -1, then saves to disk and closes. If any step throws, the dialog stays
 * open, reloads the settings from the file and shows the invalid-port warning.
 */
using Rocket.Prinefen.API.Models.Common;
using LannoTia.Data;
using LannoTia.Log;
using LannoTia.PRINEFEN;
using LannoTia.Utils;
using System;
using System.Windows;
using System.Collections.Generic;
using log4net;
using log4net.Config;
using System.Reflection;
using LannoTia;

namespace LannoTia.Forms
{
    /// <summary>
    /// Interaction logic for ProxyDlg.xaml
    /// </summary>
    public partial class ProxyDlg : Window
    {
        private static readonly ILogger logger = new Logger(typeof(ProxyDlg));

        private List<Rocket.Prinefen.Configuration.ProtocolElement> protocols = new List<Rocket.Prinefen.Configuration.ProtocolElement>();

        public ProxyDlg()
        {
            InitializeComponent();

            //proxy type
            ProxyRB.IsChecked = UserSettings.Default.IsProxy;
            BrowserSettingsRB.IsChecked = !UserSettings.Default.IsProxy;

            AutomaticScriptRB.IsChecked = UserSettings.Default.IsProxyAutomaticScript;

            // This must run after the radio buttons are set, because the enabled state is derived
            // from their checks, not from the settings.
            EnableProxyControl(ProxyRB.IsChecked == true);
            EnableAutomaticScriptControl(AutomaticScriptRB.IsChecked == true);

            PacScriptUserNameTB.Text = UserSettings.Default.ProxyAutomaticScriptUsername;
            PacScriptPasswordTB.Password = EncryptionUtils.decrypt(UserSettings.Default.ProxyAutomaticScriptPassword);

            //http proxy
            HttpAddressTB.Text = UserSettings.Default.HttpProxyAddress;
            HttpPortTB.Text = UserSettings.Default.HttpProxyPort != -1 ? UserSettings.Default.HttpProxyPort.ToString() : string.Empty;
            HttpUserNameTB.Text = UserSettings.Default.HttpProxyUserName;
            HttpPasswordTB.Password = EncryptionUtils.decrypt(UserSettings.Default.HttpProxyPassword);

            //tcp proxy
            TCPAddressTB.Text = UserSettings.Default.TcpProxyAddress;
            TCPPortTB.Text = UserSettings.Default.TcpProxyPort != -1 ? UserSettings.Default.TcpProxyPort.ToString() : string.Empty;
            TCPUserNameTB.Text = UserSettings.Default.TcpProxyUserName;
            TCPPasswordTB.Password = EncryptionUtils.decrypt(UserSettings.Default.TcpProxyPassword);

            //ftp server
            int port = UserSettings.Default.AutoProtolLastPort;
            
            // The server address and port are only displayed; the OK handler never writes them
            // back.
            ServerAddressTB.Text = Rocket.Prinefen.Configuration.IdentityConfig.Settings.WebURL;

            ServerPortTB.Text = port != -1 ? port.ToString() : string.Empty;

            ProxyTypeCB.Items.Add(Rocket.Prinefen.API.Models.Common.ProxyType.SOCKS5);
            ProxyTypeCB.Items.Add(Rocket.Prinefen.API.Models.Common.ProxyType.HTTP);
            // Only SOCKS5 and HTTP are offered; the stored type is selected, with SOCKS5 as the
            // fallback.
            ProxyTypeCB.SelectedItem = !string.IsNullOrEmpty(UserSettings.Default.TcpProxyType.ToString()) ? UserSettings.Default.TcpProxyType : Rocket.Prinefen.API.Models.Common.ProxyType.SOCKS5;
                
             // Joins the localized Version text, the assembly version, and the localized 32- or
             // 64-bit label chosen by Environment.Is64BitProcess. A missing resource adds nothing,
             // because concatenating null yields an empty string.
             tbVersion.Text = Application.Current.Resources["Version"]?.ToString() + " " + this.GetType().Assembly.GetName().Version.ToString() + ", " + (Environment.Is64BitProcess ? Application.Current.Resources["64bit"] : Application.Current.Resources["32bit"])?.ToString();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //proxy type
                UserSettings.Default.IsProxy = ProxyRB.IsChecked == true;
                UserSettings.Default.IsProxyAutomaticScript = AutomaticScriptRB.IsChecked == true;

                UserSettings.Default.ProxyAutomaticScriptUsername = PacScriptUserNameTB.Text;
                UserSettings.Default.ProxyAutomaticScriptPassword = EncryptionUtils.encrypt(PacScriptPasswordTB.Password);

                //http proxy
                UserSettings.Default.HttpProxyAddress = HttpAddressTB.Text;
                // Convert.ToInt32 throws for text such as "80a" or for a number beyond Int32
                // range, which jumps to the catch below. "8080" is stored as 8080, and an empty
                // box is stored as -1.
                UserSettings.Default.HttpProxyPort = HttpPortTB.Text.Equals(string.Empty) ? -1 : Convert.ToInt32(HttpPortTB.Text);
                UserSettings.Default.HttpProxyUserName = HttpUserNameTB.Text;
                UserSettings.Default.HttpProxyPassword = EncryptionUtils.encrypt(HttpPasswordTB.Password);

                //tcp proxy
                var protocol = ProxyTypeCB.SelectedValue.ToString();

                UserSettings.Default.TcpProxyAddress = TCPAddressTB.Text;
                UserSettings.Default.TcpProxyPort = TCPPortTB.Text.Equals(string.Empty) ? -1 : Convert.ToInt32(TCPPortTB.Text);
                // Maps the selected item's text back to the API enum; any text matching neither
                // SOCKS5 nor HTTP becomes NONE.
                UserSettings.Default.TcpProxyType = protocol.Equals(Rocket.Prinefen.API.Models.Common.ProxyType.SOCKS5.ToString()) ? Rocket.Prinefen.API.Models.Common.ProxyType.SOCKS5 : (protocol.Equals(Rocket.Prinefen.API.Models.Common.ProxyType.HTTP.ToString()) ? Rocket.Prinefen.API.Models.Common.ProxyType.HTTP : Rocket.Prinefen.API.Models.Common.ProxyType.NONE);

                UserSettings.Default.TcpProxyUserName = TCPUserNameTB.Text;
                UserSettings.Default.TcpProxyPassword = EncryptionUtils.encrypt(TCPPasswordTB.Password);

                // Everything assigned above lives only in memory until this call writes the JSON
                // file.
                UserSettings.Default.Save();
                // WebRequestUtils.AutomaticScriptProxy is reset only when script mode is selected,
                // and only after the settings are saved.
                if (UserSettings.Default.IsProxyAutomaticScript){
                    WebRequestUtils.AutomaticScriptProxy = null;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception from the block lands here and gets the port warning. Reverting
                // relies on Load, which leaves the partly updated in-memory values in place when
                // no settings file exists yet.
                logger.LogException(ex);
                // the settings changed before the invalid port go back to the saved ones
                UserSettings.Default.Load();
                CustomMessageBox.Show((string)Application.Current.Resources["InvalidPortWarning"], false);
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ProxyRB_Click(object sender, RoutedEventArgs e)
        {
            // All three radio handlers refresh both groups, so each click re-derives every field's
            // enabled state from the current checks.
            EnableProxyControl(ProxyRB.IsChecked == true);
            EnableAutomaticScriptControl(AutomaticScriptRB.IsChecked == true);
        }

        /// <summary>
        /// Only the user name and password boxes of the automatic script are toggled.
        /// </summary>
        private void EnableAutomaticScriptControl(bool enable)
        {
            PacScriptUserNameTB.IsEnabled = enable;
            PacScriptPasswordTB.IsEnabled = enable;
        }

        /// <summary>
        /// Covers the HTTP and TCP proxy fields together with the TCP proxy type box.
        /// </summary>
        private void EnableProxyControl(bool enable)
        {
            HttpAddressTB.IsEnabled = enable;
            HttpPortTB.IsEnabled = enable;
            HttpUserNameTB.IsEnabled = enable;
            HttpPasswordTB.IsEnabled = enable;

            TCPAddressTB.IsEnabled = enable;
            TCPPortTB.IsEnabled = enable;
            TCPUserNameTB.IsEnabled = enable;
            TCPPasswordTB.IsEnabled = enable;
            ProxyTypeCB.IsEnabled = enable;
        }

        private void BrowserSettingsRB_Click(object sender, RoutedEventArgs e)
        {
            EnableProxyControl(ProxyRB.IsChecked == true);
            EnableAutomaticScriptControl(AutomaticScriptRB.IsChecked == true);
        }

        private void AutomaticScriptRB_Click(object sender, RoutedEventArgs e)
        {
            EnableProxyControl(ProxyRB.IsChecked == true);
            EnableAutomaticScriptControl(AutomaticScriptRB.IsChecked == true);
        }
    }
}
