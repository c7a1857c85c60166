/*
 * Builds the main window at startup, registers it as the application's main window, then displays
 * it.
 */
using System.Windows;

namespace HolodeckClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            MainWindow wnd = new MainWindow();

            // Assigned before Show, so Application.Current.MainWindow already refers to this
            // window while it opens.
            App.Current.MainWindow = wnd;
            wnd.Show();
        }
    }
}
