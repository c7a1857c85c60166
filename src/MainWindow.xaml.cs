using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using HolodeckClient.Applications;
using HolodeckClient.Asset;
using HolodeckClient.Conferencing;
using HolodeckClient.Event;
using HolodeckClient.Log;
using HolodeckClient.Network;
using HolodeckClient.RemoteBackpack;
using HolodeckClient.User;
using HolodeckClient.UserLogin.ViewModels;
using HolodeckClient.UserLogin.WindowViews;
using HolodeckClient.Utils;

namespace HolodeckClient
{
    /// <summary>
    /// The shell: hosts MainWindowView and the log, shows the login window over itself while
    /// ShowMainWindow is false, and starts and stops the static managers.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance;
        public static bool HasValidLic = false;
        public static LicenseData LicenseData = null;
        /// <summary>
        /// The code of an "ls-hcc:&lt;code&gt;" command-line argument; null without one.
        /// </summary>
        public static string InviteCode;
        /// <summary>
        /// Made once per installation and kept in the app's HKCU key.
        /// </summary>
        public static string HolodeckID;

        public static Grid CenterLayout => MainWindowView.CenterLayout;
        public static Grid MainLayout => MainWindowView.MainLayout;

        private const string InvitePrefix = "ls-hcc:";

        private MainWindowViewModel viewModel;
        private LSLoginWindow loginWindow;

        public MainWindow()
        {
            // The statics are decided first, because the views read them in their constructors.
            Instance = this;
            InviteCode = Environment.GetCommandLineArgs().Skip(1).Where(a => a.StartsWith(InvitePrefix)).Select(a => a.Substring(InvitePrefix.Length)).FirstOrDefault();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center"))
            {
                HolodeckID = key.GetValue("HolodeckID") as string;
                if (HolodeckID == null)
                {
                    HolodeckID = Helper.GenerateID();
                    key.SetValue("HolodeckID", HolodeckID);
                }
            }

            LSLogController.Initialize();
            LSEventHandler.Initialize();
            LSUserManager.Initialize();
            LSUIRemoteServer.Initialize();
            LSRemoteBackpackManager.Initialize();

            // The view model subscribes to the main window, so this window has to be it already.
            Application.Current.MainWindow = this;
            viewModel = new MainWindowViewModel();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            InitializeComponent();

            // These put their views into MainWindowView's layout.
            LSApplicationManager.Initialize();
            LSAssetManager.Initialize();
            LSConferencingManager.Initialize();
        }

        /// <summary>
        /// The login window needs this window shown before it can be owned by it.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = viewModel;
            OnShowMainWindowChanged();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.ShowMainWindow))
                OnShowMainWindowChanged();
        }

        /// <summary>
        /// MainWindowView follows ShowMainWindow through its binding. Turning false opens a new login
        /// window; turning true (a finished login) closes it and announces the login once.
        /// </summary>
        private void OnShowMainWindowChanged()
        {
            if (viewModel.ShowMainWindow)
            {
                loginWindow?.Close();
                LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.LOGIN_DONE, LSUserManager.localUser.UserID);
            }
            else
            {
                loginWindow = new LSLoginWindow { Owner = this, DataContext = new LSLoginWindowViewModel() };
                loginWindow.Closed += (s, e) =>
                {
                    loginWindow = null;
                    // Closed without a login: nothing is left to show, so quit as its Quit button does.
                    if (!viewModel.ShowMainWindow)
                        Application.Current.Shutdown();
                };
                loginWindow.Show();
            }
        }

        /// <summary>
        /// Also reached through Application.Shutdown (File > Exit). Stops the managers in the
        /// reverse order of their start.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            mainWindowView.tabview.Destroy();
            LSConferencingManager.Destroy();
            LSAssetManager.Destroy();
            LSApplicationManager.Destroy();
            LSRemoteBackpackManager.Destroy();
            LSUIRemoteServer.Destroy();
            LSUserManager.Destroy();
            LSEventHandler.Destroy();
            LSLogController.Destroy();
        }

        private void OnMinimize(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnMaximizeRestore(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
