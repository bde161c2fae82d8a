/*
 * Prompt about the user's key pair. The constructor picks one of two warning texts depending on
 * whether the pair is invalid, and it can hide the create option. Restoring opens KeyRestoreDlg
 * and closes this window only if the restore succeeded. Creating asks PRINEFENManager for new keys
 * and closes whatever the outcome. IsKeysCorrect stays false unless one of those two paths sets
 * it, so cancelling reports failure.
 */
using RocketExchangeProgressBarControl;
using LannoTia;
using System;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using LannoTia.Data;
using LannoTia.PRINEFEN;
using System.Threading.Tasks;
using LannoTia.Log;

namespace LannoTia.Forms
{
    /// <summary>
    /// Interaction logic for UserKeysDialog.xaml
    /// </summary>
    public partial class UserKeysDialog : Window
    {
        private readonly static ILogger logger = new Logger(typeof(UserKeysDialog));

        private bool _isKeysCorrect = false;
        public UserKeysDialog(bool doShowCreateButton, bool isKeyPairInvalid)
        {
            InitializeComponent();

            WarnTextBox.Text = isKeyPairInvalid ? (string)Application.Current.Resources["PrivateKeyCorrupted"]  : (string)Application.Current.Resources["PrivateKeyWarnLabel"];
            createButton.Visibility = doShowCreateButton ? Visibility.Visible : Visibility.Collapsed;
            createKeysLabel.Visibility = doShowCreateButton ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            // A restore is refused while any transfer item is still in progress; the user is told
            // to try later and the dialog stays open.
            if (ProgressManager.Instance.isAnyItemInProgress())
            {
                await this.Dispatcher.InvokeAsync(() =>
                {
                    System.Windows.Forms.MessageBox.Show((string)Application.Current.Resources["TryLaterMessage"]);
                });
                return;
            }

            try
            {
                KeyRestoreDlg restoreDlg = new KeyRestoreDlg();
                // ShowDialog blocks until the restore dialog closes, so IsRestored is final when
                // it is read on the next line.
                restoreDlg.ShowDialog();

                IsKeysCorrect = restoreDlg.IsRestored;
                await this.Dispatcher.InvokeAsync(() =>
                {
                    if (IsKeysCorrect)
                    {
                        Close();
                    }
                });
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
                this.Dispatcher.InvokeAsync(() =>
                {
                    CustomMessageBox.Show(ex.Message, false);
                });
                return;
            }
        }

        private async void createButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;

            // ConfigureAwait(false) lets the rest run off the UI thread, which is why closing is
            // sent back through the Dispatcher. The window stays disabled until it closes.
            IsKeysCorrect = await PRINEFENManager.Instance.createUserKeys().ConfigureAwait(false);
            await this.Dispatcher.InvokeAsync(() =>
            {
                Close();
            });
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public bool IsKeysCorrect
        {
            get { return _isKeysCorrect; }
            set { _isKeysCorrect = value; }
        }
    }
}
