/*
 * Opens a configuration dialog owned by the main window. It passes its two arguments to the view
 * model that the XAML sets as DataContext.
 */
using HolodeckClient.RemoteBackpack.ViewModels;
using HolodeckClient.Utils;
using HolodeckClient.Utils.Interfaces;
using System.Windows;

namespace HolodeckClient.RemoteBackpack.WindowView
{
    /// <summary>
    /// Interaction logic for BackpackConfigWindow.xaml
    /// </summary>
    public partial class BackpackConfigWindow : Window
    {
        public BackpackConfigWindow(string macAddress, bool isApplicationRunning)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            (DataContext as BackpackConfigWindowViewModel).Initialize(macAddress, isApplicationRunning);

            // If that view model implements ICloseable, its close request closes this window. The
            // request is wired only once the window has loaded.
            Loaded += (s, e) =>
            {
                if (DataContext is ICloseable)
                    (DataContext as ICloseable).RequestClose += (_, __) => SystemCommands.CloseWindow(this);
            };
        }
    }
}
