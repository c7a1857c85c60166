/*
 * Hosts the main window's centre area: it fills the tab view with feature tabs according to the
 * licence state, and offers the first-run prompt, guardian (chaperone) config distribution,
 * session load and save, and developer test actions behind menu handlers. The static MainLayout
 * and CenterLayout references are set by the constructor and read by the static size helpers. The
 * guardian submenu is rebuilt on every hover into a static SteamVRGuardianSources list. Each
 * entry's command calls SetGuardian, which either pushes local chaperone files to all connected
 * backpacks or asks one backpack for its own. Session handlers first check that an application is
 * running, then dispatch local SESSION events with the chosen folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Config = SharpConfig.Configuration;
using Section = SharpConfig.Section;
using setting = SharpConfig.Setting;
using HolodeckClient.Utils;
using NAudio.CoreAudioApi;
using HolodeckClient.Utils.TabSystem;
using HolodeckClient.Applications;
using HolodeckClient.Applications.TabView;
using HolodeckClient.Asset.TabView;
using HolodeckClient.Conferencing.TabView;
using HolodeckClient.Workspace.TabView;
using HolodeckClient.Event;
using HolodeckClient.User;
using HolodeckClient.UserLogin;
using HolodeckClient.Log;
using GARVEMEX.Session;
using SharedClasses.Utils;
using HolodeckClient.RemoteBackpack;
using HolodeckClient.RemoteBackpack.TabView;
using SharedClasses.Backpack.TransferObjects;
using HolodeckControlCenter_UserInterface;
using SharedClasses.Voice;
using System.Windows.Controls.Primitives;
using SharedClasses.Utils.Behaviors.Rendering;
using System.IO;
using System.Windows.Threading;
using System.Xml.Serialization;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using DataFormat = System.Windows.DataFormat;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using FileInfo = System.IO.FileInfo;
using IDataObject = System.Windows.IDataObject;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using SharedClasses.Communication;
using SharedClasses.Backpack.Interfaces;
using PacketHandlerID = SharedClasses.Backpack.Interfaces.PacketHandler.PacketHandlerID;

namespace HolodeckClient
{
    public partial class MainWindowView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {

        /// <summary>
        /// Static so the static size helpers can reach the grids without an instance; the last
        /// constructed view wins.
        /// </summary>
        public static Grid MainLayout;
        public static Grid CenterLayout;
        /// <summary>
        /// The first time the view becomes visible is skipped, so the first-run check only runs
        /// from the second visibility change on.
        /// </summary>
        bool firstVisibleIgnored;

        /// <summary>
        /// Shared by every instance and rebuilt on each hover of the guardian menu item;
        /// SteamVRGuardianSources exposes it to bindings.
        /// </summary>
        private static ObservableCollection<SteamVRGuardianCommand> steamVRGuardianSources = new ObservableCollection<SteamVRGuardianCommand>();

        /// <summary>
        /// Set in ContextMenu_Loaded; Border_MouseLeave uses it, so it must be loaded before the
        /// mouse can leave its border.
        /// </summary>
        ContextMenu guardianContextMenu;


        public MainWindowView()
        {
            InitializeComponent();

            IsVisibleChanged += MainWindowView_IsVisibleChanged;
            CenterLayout = CenterLayoutGrid;
            MainLayout = MainLayoutGrid;
            // When tabview is null, no tabs are built and nothing is selected.
            if (tabview != null)
            {

                ApplicationManagerTab applicationManagerTab = new ApplicationManagerTab();
                // A dynamic reference to the style keyed by the TabItem type, so each tab takes
                // the shared tab look and follows resource changes.
                applicationManagerTab.SetResourceReference(Control.StyleProperty, typeof(TabItem));
                tabview.AddTab(applicationManagerTab);

                // Remote backpack and workspace tabs need a valid licence; the asset tab also
                // needs InviteCode to be null, so invited users never get it.
                if (MainWindow.HasValidLic)
                {
                    RemoteBackpackTab remoteBackpackTab = new RemoteBackpackTab();
                    remoteBackpackTab.SetResourceReference(Control.StyleProperty, typeof(TabItem));
                    tabview.AddTab(remoteBackpackTab);
                }

                ConferencingTab conferenceTab = new ConferencingTab();
                conferenceTab.SetResourceReference(Control.StyleProperty, typeof(TabItem));
                tabview.AddTab(conferenceTab);
                if (MainWindow.HasValidLic && MainWindow.InviteCode == null)
                {
                    AssetManagerTab assetManagerTab = new AssetManagerTab();
                    assetManagerTab.SetResourceReference(Control.StyleProperty, typeof(TabItem));
                    tabview.AddTab(assetManagerTab);
                }

                if (MainWindow.HasValidLic)
                {
                    WorkspaceTab workspaceTab = new WorkspaceTab();
                    workspaceTab.SetResourceReference(Control.StyleProperty, typeof(TabItem));
                    tabview.AddTab(workspaceTab);
                }                

                // The conferencing tab is always added, so it is the one selected at start.
                tabview.SelectTab(conferenceTab);
            }
        }

        private void MainWindowView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (!firstVisibleIgnored)
                {
                    firstVisibleIgnored = true;
                    return;
                }
                // CreateSubKey opens the key or creates it; a missing firstRun value marks the
                // first launch.
                var myKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey($@"Software\Syrador\Holodeck Control Center");
                if (myKey.GetValue("firstRun") == null)
                {
                    // The marker is written before the prompt is shown, so the prompt appears at
                    // most once even if the user dismisses it.
                    myKey.SetValue("firstRun", "0");
                    // The delayed continuation runs off the UI thread, so the dialog is marshalled
                    // back through the dispatcher before it is shown.
                    Task.Delay(1000).ContinueWith(_ =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           FirstTimeSetupMessage();
                       }));
                    });
                }
                myKey.Close();
            }
        }

        private void InitializeTabView()
        {
            if (tabview == null)
            {
                tabview = new TabView();
            }
            CenterLayoutGrid.Children.Add(tabview);
            Grid.SetColumn(tabview, 0);
        }

        /// <summary>
        /// Reads the live layout size; ActualWidth is 0 until layout has run, and an index past the
        /// column count throws.
        /// </summary>
        public static double GetCenterLayoutViewWidth(int columnIdx)
        {
            return CenterLayout.ColumnDefinitions[columnIdx].ActualWidth;
        }

        public static double GetCenterLayoutViewHeight(int rowIdx)
        {
            return CenterLayout.RowDefinitions[rowIdx].ActualHeight;
        }

        /// <summary>
        /// Stops token refresh for the local user, then clears ShowMainWindow, which switches the
        /// window chrome to its captionless form in the view model, and restores the window from
        /// minimized or maximized.
        /// </summary>
        private void OnShowLoginWindow(object sender, RoutedEventArgs e)
        {
            LSTokenRefresh.Instance.DeregisterUser(LSUserManager.localUser.Info.userID);

            (Application.Current.MainWindow.DataContext as MainWindowViewModel).ShowMainWindow = false;
            Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;

        }

        private void OnExitButtonClicked(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        void FirstTimeSetupMessage()
        {
            // ShowDialog returns a nullable bool; only an explicit true opens the configuration
            // window, while false or null do nothing.
            bool? openConfiguration = new MessageBoxHCC("Looks like this is the first time you have opened the Holodeck Control Center.\n\nDo you want to open the Configurations Panel?", "Initial Setup", true).ShowDialog();
            if (openConfiguration.HasValue && openConfiguration.Value )
            {
                OnShowConfiguration(null, null);
            }
        }

        private void OnShowConfiguration(object sender, RoutedEventArgs e)
        {
            new HolodeckClient.Configuration.WindowView.ConfigurationWindow() { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        public ObservableCollection<SteamVRGuardianCommand> SteamVRGuardianSources => steamVRGuardianSources;

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            guardianContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested and then its whole subtree
        /// is searched before the next sibling. The first match is returned, or null when depObj is
        /// null or nothing matches.
        /// </summary>
        private static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Opens the item's context menu to its right, then refills the shared list: first a "This
        /// PC" entry with no backpack client, then one entry per connected backpack client. Every
        /// entry's command forwards its parameter to SetGuardian.
        /// </summary>
        private void MenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            mi.ContextMenu.IsEnabled = true;
            mi.ContextMenu.PlacementTarget = mi;
            mi.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            mi.ContextMenu.IsOpen = true;

            //list all steam vr guardian sources
            SteamVRGuardianSources.Clear();

            mi.ContextMenu.ItemsSource = SteamVRGuardianSources;

            //this pc
            var guardianCMD = new SteamVRGuardianCommand();
            guardianCMD.Name = "This PC";
            guardianCMD.Command = new Utils.BaseClasses.RelayCommand<SteamVRGuardianCommand>((p) =>
            {
                SetGuardian(p);
            });
            SteamVRGuardianSources.Add(guardianCMD);

            //steam installed on backpack
            foreach (BackpackClient bpc in LSRemoteBackpackManager.backpackClients)
            { 
                guardianCMD = new SteamVRGuardianCommand();
                guardianCMD.Name = bpc.GetDisplayName();
                guardianCMD.BPClient = bpc;
                guardianCMD.Command = new Utils.BaseClasses.RelayCommand<SteamVRGuardianCommand>((p) =>
                {
                    SetGuardian(p);
                });
                SteamVRGuardianSources.Add(guardianCMD);
            }
        }

        /// <summary>
        /// A null BPClient means the local entry: local chaperone files go to every backpack.
        /// Otherwise a request with an empty payload is sent only to that backpack's connection.
        /// </summary>
        private void SetGuardian(SteamVRGuardianCommand guardianCommand)
        {
            if (guardianCommand.BPClient == null)
            {
                OnSendGuardianConfig(null, null);
            }
            else
            {
                LSRemoteBackpackManager.Send<string>(PacketHandlerID.VRSETTINGS_CHAPERONE_REQUEST, "", guardianCommand.BPClient.connection);
            }
        }

        private void OnSendGuardianConfig(object sender, RoutedEventArgs e)
        {
            // An empty or null config path means nothing is sent and only an error is logged.
            string steamvrPath = SharedClasses.Utils.Utils.GetSteamVRConfigPath();
            if (string.IsNullOrEmpty(steamvrPath))
            {
                LSEventHandler.DispatchLogEvent(HolodeckClient.Log.LSLogMessageType.ERROR, "It seems like steam is not installed on this computer");
                return;
            }
            LSConsole.WriteLine("MainWindow::OnSendGuardianConfig() Steam Path: " + steamvrPath, ConsoleColor.Cyan);
            var files = SharedClasses.Utils.Utils.GetSteamChaperoneBytes();
            // The shared client collection is locked while iterating, and the same file byte
            // arrays go to each client.
            lock (LSRemoteBackpackManager.backpackClients)
            {
                foreach (var client in LSRemoteBackpackManager.backpackClients)
                {
                    LSRemoteBackpackManager.Send<byte[][]>(PacketHandlerID.VRSETTINGS_CHAPERONE, files, client.connection);
                    LSConsole.WriteLine("Sending guardian config to " + client.GetDisplayName(), ConsoleColor.Cyan);
                }
            }
        }

        private void OnCreateBackpackConfig(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog createConfigFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            var result = createConfigFolderBrowser.ShowDialog();
            // Both OK and Yes count as confirmation; any other result only logs the cancel.
            if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
            {
                LSRemoteBackpackManager.CreateBackpackConfig(createConfigFolderBrowser.SelectedPath);
            }
            else
            {
                LSConsole.WriteLine("Selecting outputpath for CreateBackpackConfig canceled");
            }
        }

        private void OnStopApplication(object sender, RoutedEventArgs e)
        {
            LSApplicationManager.StopApplication();
        }

        private void OnKillApplication(object sender, RoutedEventArgs e)
        {
            LSApplicationManager.KillApplication();
        }

        private void ChangeTheme_Clicked(object sender, RoutedEventArgs e)
        {
        }

        private void PrintLocalUser_clicked(object sender, RoutedEventArgs e)
        {
            LSConsole.WriteLine(LSUserManager.localUser.Info.ToString(), ConsoleColor.Yellow);
        }

        private void DoCrashApplication(object sender, RoutedEventArgs e)
        {
        }

        private void DisableJoinCheck(object sender, RoutedEventArgs e)
        {
            // Each click flips the static join-session check flag, so two clicks restore it.
            RemoteBackpack.ViewModels.ApplicationViewModel.joinSessionCheck = !RemoteBackpack.ViewModels.ApplicationViewModel.joinSessionCheck;
        }

        /// <summary>
        /// Builds two test users with fresh GUID ids, reports each through userAddedListeners, and
        /// does nothing when no listener is attached. The first takes the local holodeck id and
        /// settings. The second uses a fixed different holodeck id and workspace.
        /// </summary>
        private void AddMockupUser(object sender, RoutedEventArgs e)
        {
            LSUserInfoDescription desc = new LSUserInfoDescription()
            {
                userID = Guid.NewGuid().ToString(),
                holodeckID = MainWindow.HolodeckID, macAddress = SharedClasses.Utils.Utils.GetMacAddress(), firstname = "Admin",
                lastname = "User1", workspace = LSSettings.WorkspaceName, 
                userPrefabType = LSSettings.UserPrefabType, inputDevice = LSSettings.InputDevice, 
                trackingType = LSSettings.TrackingType, userRightsLevel = 0,
                voiceSettings = new LSVoiceSettings()
            };

            LSUser user = new LSUser(desc.userID, desc);
            user.AssignUserInfo(desc);
            LSUserManager.userAddedListeners?.Invoke(user);

            desc = new LSUserInfoDescription()
            {
                userID = Guid.NewGuid().ToString(),
                holodeckID = "12345",
                macAddress = SharedClasses.Utils.Utils.GetMacAddress(),
                firstname = "Guest",
                lastname = "User2",
                workspace = "OtherHC",
                userPrefabType = LSSettings.UserPrefabType,
                inputDevice = LSSettings.InputDevice,
                trackingType = LSSettings.TrackingType,
                userRightsLevel = 0,
                voiceSettings = new LSVoiceSettings()
            };
            user = new LSUser(desc.userID, desc);
            user.AssignUserInfo(desc);
            LSUserManager.userAddedListeners?.Invoke(user);
        }

        private void LoadSession(object sender, RoutedEventArgs e)
        {
            // Full load: the current session is reset before the chosen folder is loaded.
            if (!CheckIfSessionStarted())
            {
                return;
            }

            var openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.SelectedPath = LSSettings.SessionsPath;
            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(openFolderDialog.SelectedPath))
            {
                string path = openFolderDialog.SelectedPath;
                Console.WriteLine("file: " + path);
                LSEventHandler.DispatchLocalEvent(LSModule.SESSION, (int)LSSessionEvent.SESSION_RESET);
                // Each load gets a new GUID as its second argument.
                LSEventHandler.DispatchLocalEvent(LSModule.SESSION, (int)LSSessionEvent.SESSION_LOAD, path, Guid.NewGuid().ToString());
                
            }
        }

        /// <summary>
        /// Same as LoadSession but without SESSION_RESET, so the loaded content is added to the
        /// running session.
        /// </summary>
        private void LoadSessionAdditive(object sender, RoutedEventArgs e)
        {
            if (!CheckIfSessionStarted())
            {
                return;
            }

            var openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.SelectedPath = LSSettings.SessionsPath;
            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(openFolderDialog.SelectedPath))
            {
                string path = openFolderDialog.SelectedPath;
                Console.WriteLine("file: " + path);
                LSEventHandler.DispatchLocalEvent(LSModule.SESSION, (int)LSSessionEvent.SESSION_LOAD, path, Guid.NewGuid().ToString());
            }
        }

        private void SaveSession(object sender, RoutedEventArgs e)
        {
            if (!CheckIfSessionStarted())
            {
                return;
            }

            // The folder name is day-month-year_hour-minute-second, so two saves within the same
            // second share one folder.
            string filename = DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss");
            // The trailing backslash makes the combined value a directory path ending in a
            // separator.
            string path = System.IO.Path.Combine(LSSettings.SessionsPath, filename + "\\");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            LSEventHandler.DispatchLocalEvent(LSModule.SESSION, (int)LSSessionEvent.SESSION_SAVE, path);
        }

        /// <summary>
        /// Passes when either the normal or the editor application is running. As a side effect it
        /// creates SessionsPath, so the folder dialogs and saves can start there.
        /// </summary>
        private bool CheckIfSessionStarted()
        {
            if (LSApplicationManager.IsApplicationRunning == false && LSApplicationManager.IsEditorApplicationRunning == false)
            {
                LSEventHandler.DispatchLogEvent(LSLogMessageType.WARNING, "No session active. Please start a session first in the Conferencing tab.");
                return false;
            }
            System.IO.Directory.CreateDirectory(LSSettings.SessionsPath);
            return true;
        }

        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            guardianContextMenu = sender as ContextMenu;
            // Closing the menu when the mouse leaves its first Border; this throws if the template
            // has no Border.
            GetChildOfType<Border>(guardianContextMenu).MouseLeave += Border_MouseLeave;
        }
    }

    /// <summary>
    /// One target in the guardian submenu; a null BPClient stands for the local PC.
    /// </summary>
    public class SteamVRGuardianCommand
    {
        public string Name { get; set; }

        public BackpackClient BPClient { get; set; }

        public ICommand Command { get; set; }

        /// <summary>
        /// Returns the instance so a binding can hand the whole item to its command as the
        /// parameter.
        /// </summary>
        public SteamVRGuardianCommand Itself => this;
    }
}
