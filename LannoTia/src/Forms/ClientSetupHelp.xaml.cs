using LannoTia.Utils;
using System.Diagnostics;
using System.Windows;

namespace LannoTia.Forms
{
    /// <summary>
    /// Shown when the program is started without a sollano:// URL: how the web client is used, where its help and
    /// support are, and its proxy settings
    /// </summary>
    public partial class ClientSetupHelp : Window
    {
        public ClientSetupHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Process.Start with a URL opens it in the default browser.
        /// </summary>
        private void helpLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(CommonUtils.GetConfigureClientHelpUrl(null));
        }

        private void supportLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(CommonUtils.SUPPORT_URL);
        }

        private void proxyButton_Click(object sender, RoutedEventArgs e)
        {
            // Owned by this window so it stays above it while modal.
            new ProxyDlg { Owner = this }.ShowDialog();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
