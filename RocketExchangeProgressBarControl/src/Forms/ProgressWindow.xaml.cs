using RocketExchangeProgressBarControl.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace RocketExchangeProgressBarControl.Forms
{
    /// <summary>
    /// The transfers of the program, each with its files, status, protocol and progress
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Width and Height are read after InitializeComponent so the XAML sizes apply. With a
        /// work-area right edge of 1920 and a Width of 400, Left is 1520, which puts the window
        /// flush with the bottom-right corner of the work area.
        /// </summary>
        public ProgressWindow(ProgressViewModel viewModel, bool showInCenter)
        {
            InitializeComponent();
            DataContext = viewModel;
            if (showInCenter)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = SystemParameters.WorkArea.Right - Width;
                Top = SystemParameters.WorkArea.Bottom - Height;
            }
        }

        /// <summary>
        /// Set by ProgressManager.CloseProgressWindow; otherwise the window is only hidden
        /// </summary>
        internal bool AllowClose { get; set; }

        /// <summary>
        /// Lets ProgressManager post work to the thread that owns this window.
        /// </summary>
        public Dispatcher getDispatcher()
        {
            return Dispatcher;
        }

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            ProgressManager.Instance.HideProgressWindow();
        }

        /// <summary>
        /// The × hides the window, as the Hide button does: its transfers can still be paused, resumed and cancelled
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!AllowClose)
            {
                // Cancelling the close keeps the window and its dispatcher thread alive for a
                // later show.
                e.Cancel = true;
                ProgressManager.Instance.HideProgressWindow();
            }
        }

        private async void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes only Completed, Error, Cancelling and Cancelled rows.
            await ProgressManager.Instance.clearProgressList();
        }
    }
}
