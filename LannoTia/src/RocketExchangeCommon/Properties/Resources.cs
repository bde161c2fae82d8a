using System.Windows;

namespace RocketExchangeCommon.Properties
{
    /// <summary>
    /// Texts of the Windows Forms message boxes, from the application's messages (Messages/Messages.xaml)
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Both texts are read from the application's resources on every access, so
        /// Application.Current must exist.
        /// </summary>
        public static string InvalidToken => (string)Application.Current.Resources["InvalidToken"];

        public static string Error => (string)Application.Current.Resources["Error"];
    }
}
