/*
 * Lets the user choose a backup file and passes its path to PRINEFENManager to restore the private
 * key. IsRestored becomes true only on success, before the confirmation and Close, so the opener
 * can tell a restore from a cancel.
 */
using LannoTia.Log;
using LannoTia.PRINEFEN;
using Microsoft.Win32;
using System;
using System.Windows;

namespace LannoTia.Forms
{
    /// <summary>
    /// Restores the user's private key file from a backup the user picks
    /// </summary>
    public partial class KeyRestoreDlg : Window
    {
        private static readonly ILogger logger = new Logger(typeof(KeyRestoreDlg));

        public KeyRestoreDlg()
        {
            InitializeComponent();
        }

        public bool IsRestored { get; private set; }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same filter resource as the backup dialog, and the dialog starts from the
            // typed path.
            var dialog = new OpenFileDialog { Filter = (string)Application.Current.Resources["KeyBackupFilter"], FileName = pathTextBox.Text };
            if (dialog.ShowDialog(this) == true)
            {
                pathTextBox.Text = dialog.FileName;
            }
        }

        private async void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled across the await so a second click cannot start another restore; finally
            // enables it again.
            IsEnabled = false;
            try
            {
                await PRINEFENManager.Instance.restoreUserPrivateKey(pathTextBox.Text);
                IsRestored = true;
                CustomMessageBox.Show((string)Application.Current.Resources["KeyRestored"], true);
                Close();
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open and IsRestored stays false.
                logger.LogException(ex);
                CustomMessageBox.Show(ex.Message, false);
            }
            finally
            {
                IsEnabled = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
