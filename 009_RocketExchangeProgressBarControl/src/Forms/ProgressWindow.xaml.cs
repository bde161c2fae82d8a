using RocketExchangeProgressBarControl.ViewModel;
using System.Windows;
using System.Windows.Threading;

namespace RocketExchangeProgressBarControl.Forms
{
    /// <summary>
    /// The transfers of the program, each with its files, status, protocol and progress
    /// </summary>
    public partial class ProgressWindow : Window
    {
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

        public Dispatcher getDispatcher()
        {
            return Dispatcher;
        }

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            ProgressManager.Instance.HideProgressWindow();
        }

        private async void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            await ProgressManager.Instance.clearProgressList();
        }
    }
}
