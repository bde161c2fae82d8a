using LannoTia.Data;
using log4net.Config;
using System.Windows;

namespace LannoTia
{
    /// <summary>
    /// Started by the browser with a sollano:// URL (or by hand without one): MainWindow reads the command line and
    /// runs its action; the program ends when the action does (Environment.Exit)
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            // Loaded before MainWindow. Its constructor already runs the requested action, and
            // that action reads these settings.
            UserSettings.Default.Load();
            MainWindow = new MainWindow();
        }
    }
}
