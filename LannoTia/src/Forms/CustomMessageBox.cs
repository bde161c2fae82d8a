using System.Windows;

namespace LannoTia.Forms
{
    /// <summary>
    /// A message box above the program's windows
    /// </summary>
    public static class CustomMessageBox
    {
        /// <param name="isInformation">an information; otherwise a warning</param>
        public static MessageBoxResult Show(string message, bool isInformation)
        {
            // DefaultDesktopOnly shows the box on the active desktop with no owner window, so it
            // still appears while every window is hidden.
            return MessageBox.Show(message, (string)Application.Current.Resources[isInformation ? "Message" : "Warning"], MessageBoxButton.OK,
                isInformation ? MessageBoxImage.Information : MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
}
