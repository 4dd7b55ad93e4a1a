using System.Windows;

namespace Ellenex.IolinkAnalyzer.Gui
{
    /// <summary>
    /// Shows the splash screen while the main window is created, then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MySplashScreen splashScreen = new MySplashScreen();
            splashScreen.Show();

            MainWindow mainWindow = new MainWindow(splashScreen.VersionString);
            MainWindow = mainWindow;
            mainWindow.Show();
            splashScreen.Close();
        }
    }
}
