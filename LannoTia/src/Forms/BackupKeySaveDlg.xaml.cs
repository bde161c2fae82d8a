/*
 * Lets the user choose a file path, then asks PRINEFENManager to write the private key backup
 * there. The dialog is disabled while the write runs. AllowClose becomes true only after a
 * successful write, before the confirmation message and Close.
 */
using LannoTia.Log;
using LannoTia.PRINEFEN;
using LannoTia.Utils;
using Microsoft.Win32;
using Rocket.Prinefen.API.Models.Identity;
using System;
using System.IO;
using System.Windows;

namespace LannoTia.Forms
{
    /// <summary>
    /// Saves a backup of the user's private key to a file the user picks
    /// </summary>
    public partial class BackupKeySaveDlg : Window
    {
        private static readonly ILogger logger = new Logger(typeof(BackupKeySaveDlg));

        public BackupKeySaveDlg(UserProfile userProfile)
        {
            InitializeComponent();
            // Default folder is the download folder when CommonUtils returns one, otherwise My
            // Documents; the file is named after the user, e.g. Username x gives x.backup.key.
            string folder = CommonUtils.getDownloadPath()?.FullName ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            pathTextBox.Text = Path.Combine(folder, userProfile.Username + ".backup.key");
        }

        /// <summary>
        /// A backup was saved: a caller that requires one lets the dialog close
        /// </summary>
        public bool AllowClose { get; private set; }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the typed path; cancelling it leaves the text as it was.
            var dialog = new SaveFileDialog { Filter = (string)Application.Current.Resources["KeyBackupFilter"], FileName = pathTextBox.Text };
            if (dialog.ShowDialog(this) == true)
            {
                pathTextBox.Text = dialog.FileName;
            }
        }

        private async void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled across the await so a second click cannot start another save; finally
            // enables it again after a failure.
            IsEnabled = false;
            try
            {
                await PRINEFENManager.Instance.backupPrivateKey(pathTextBox.Text);
                // Reached only when the write did not throw, so a failed save leaves AllowClose
                // false.
                AllowClose = true;
                CustomMessageBox.Show(string.Format((string)Application.Current.Resources["BackupKeySaved"], pathTextBox.Text), true);
                Close();
            }
            catch (Exception ex)
            {
                // The error is logged and shown, and the dialog stays open for another path or
                // another try.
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
