/*
 * Backs the panel for one connected backpack computer: it turns each BackpackClient snapshot into
 * bindable text, battery values and application rows, and turns the panel's buttons into packets
 * sent through LSRemoteBackpackManager. Initialize stores the client ID that every later lookup
 * uses, UpdateProperties rebuilds the rows from each new snapshot, and Destroy drops the static
 * subscription to the server application list. Every action first reads
 * LSRemoteBackpackManager.applyOnAll: when false it targets only the client found by
 * BackpackClientID, and when true it loops over all registered clients while holding a lock on the
 * shared list. The download list is rebuilt whenever the server application list changes, with
 * each collection edit marshalled to the UI dispatcher.
 */
using HolodeckClient.Applications;
using HolodeckClient.Event;
using HolodeckClient.RemoteBackpack.WindowView;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using SharedClasses.Backpack;
using SharedClasses.Backpack.Utils.ApplicationTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HolodeckControlCenter_UserInterface;
using System.Windows.Input;
using System.Windows;
using System.Linq;
using HolodeckClient.Conferencing;

namespace HolodeckClient.RemoteBackpack.ViewModels
{
    public class BackpackClientViewModel : BindableBase
    {
        /// <summary>
        /// ID of the application the last snapshot reported as running, or "" when none is running;
        /// EndApplication treats "" as nothing to stop, and SetCurrentRunningApplication and
        /// Initialize are where it is set.
        /// </summary>
        public string RunningAppID { get; set; }

        /// <summary>
        /// One entry per server application, rebuilt by OnWebApplicationsChanged; each entry's
        /// command calls Download with that entry's zip URL.
        /// </summary>
        public ObservableCollection<AppDownloadCommand> DownloadableApps { 
            get => downloadableApps;
        }
        ObservableCollection<AppDownloadCommand> downloadableApps = new ObservableCollection<AppDownloadCommand>();

        /// <summary>
        /// Entries whose command calls GetLogs with the entry's Url. UpdateProperties rebuilds them
        /// on each snapshot: a fixed "Latest Log" entry first, then one per Unity application,
        /// whose Url is the application name.
        /// </summary>
        public ObservableCollection<AppDownloadCommand> LogItems
        {
            get => logItems;
        }
        ObservableCollection<AppDownloadCommand> logItems = new ObservableCollection<AppDownloadCommand>();

        public ICommand DropdownStateCommand { get => dropdownStateCommand; set => SetProperty(ref dropdownStateCommand, value); }
        ICommand dropdownStateCommand;
        public ICommand SetupCommand { get => setupCommand; set => SetProperty(ref setupCommand, value); }
        ICommand setupCommand;
        public ICommand RestartCommand { get => restartCommand; set => SetProperty(ref restartCommand, value); }
        ICommand restartCommand;
        public ICommand ShutdownCommand { get => shutdownCommand; set => SetProperty(ref shutdownCommand, value); }
        ICommand shutdownCommand;
        public ICommand EnableRemoteAccess { get => enableRemoteAccess; set => SetProperty(ref enableRemoteAccess, value); }
        ICommand enableRemoteAccess;
        public ICommand DisableRemoteAccess { get => disableRemoteAccess; set => SetProperty(ref disableRemoteAccess, value); }
        ICommand disableRemoteAccess;
        public ICommand StopApplicationCommand { get => stopApplicationCommand; set => SetProperty(ref stopApplicationCommand, value); }
        ICommand stopApplicationCommand;
        public ICommand KillApplicationCommand { get => killApplicationCommand; set => SetProperty(ref killApplicationCommand, value); }
        ICommand killApplicationCommand;

        /// <summary>
        /// Called from the BatteryState setter with the new level; the call is made on every set,
        /// whatever SetProperty decides about change notification.
        /// </summary>
        public Action<int> onBatteryChanged;

        public bool RemoteDesktopEnabled
        {
            get => remoteDesktopEnabled;
            set => SetProperty(ref remoteDesktopEnabled, value);
        }
        bool remoteDesktopEnabled;

        public string BackpackClientID
        {
            get => backpackClientID;
            set => SetProperty(ref backpackClientID, value);
        }
        string backpackClientID;

        public bool IsApplicationRunning { get => isApplicationRunning; set => SetProperty(ref isApplicationRunning, value); }
        bool isApplicationRunning;

        public string MachineName { get => machineName; set => SetProperty(ref machineName, value); }
        string machineName;

        public string UserName { get => userName; set => SetProperty(ref userName, value); }
        string userName;

        public string ToolTipText { get => toolTipText; set => SetProperty(ref toolTipText, value); }
        string toolTipText;

        public string Version { get => version; set => SetProperty(ref version, value); }
        string version;

        public string CurrentApplication { get => currentApplication; set => SetProperty(ref currentApplication, value); }
        string currentApplication;

        public string Battery { get => battery; set => SetProperty(ref battery, value); }
        string battery;

        /// <summary>
        /// Battery level 0 to 3, computed in UpdateProperties as remainingPercent * 3 truncated
        /// toward zero: 0.5 gives 1, 0.99 gives 2, and only a full 1.0 gives 3.
        /// </summary>
        public int BatteryState
        {
            get => batteryState;
            set
            {
                SetProperty(ref batteryState, value);

                onBatteryChanged?.Invoke(batteryState);
            }
        }
        int batteryState;

        public string TimeLeft { get => timeLeft; set => SetProperty(ref timeLeft, value); }
        string timeLeft;

        public bool ShowDetails { get => showDetails; set => SetProperty(ref showDetails, value); }
        /// <summary>
        /// The details section starts expanded and the application section collapsed;
        /// OnChangeDropdown toggles either one.
        /// </summary>
        bool showDetails = true;

        public bool ShowApplications { get => showApplications; set => SetProperty(ref showApplications, value); }
        bool showApplications = false;

        public ObservableCollection<ApplicationViewModel> Applications { get => applications; set => SetProperty(ref applications, value); }
        ObservableCollection<ApplicationViewModel> applications = new ObservableCollection<ApplicationViewModel>();

        /// <summary>
        /// Wires every command to its handler and subscribes to the static server-applications
        /// event, so this instance stays reachable from that static event until Destroy removes the
        /// handler.
        /// </summary>
        public BackpackClientViewModel()
        {
            DropdownStateCommand = new RelayCommand<string>((arg) => { OnChangeDropdown(arg); });
            StopApplicationCommand = new RelayCommand((arg) => { OnStopApplication(); });
            KillApplicationCommand = new RelayCommand((arg) => { OnKillApplication(); });
            RestartCommand = new RelayCommand((arg) => { OnRestart(); });
            ShutdownCommand = new RelayCommand((arg) => { OnShutdown(); });
            EnableRemoteAccess = new RelayCommand((arg) => { OnEnableRemoteAccess(); });
            DisableRemoteAccess = new RelayCommand((arg) => { OnDisableRemoteAccess(); });
            SetupCommand = new RelayCommand((arg) => { OnSetup(); });

            // This subscribes to a static event; Destroy unsubscribes.
            HolodeckClient.Applications.LSApplicationManager.webserverApplicationsChangedListener += OnWebApplicationsChanged;
        }

        /// <summary>
        /// Clears the download list, then adds one entry per server application. Each collection
        /// edit goes through Dispatcher.Invoke, which blocks until the UI thread has run it, so the
        /// method can be called from a non-UI thread while the URL building stays on the calling
        /// thread. For an app named "A" with version "1.2" the entry reads "A (1.2)".
        /// </summary>
        private void OnWebApplicationsChanged(List<LSServerApplication> serverApplications)
        {
            Application.Current.Dispatcher.Invoke(() => {
                downloadableApps.Clear();
            });

            foreach (var app in serverApplications)
            {
                // The URL is the webserver's HTTPS base from Http.BuildUri followed by
                // "applications/", the server id and ".zip".
                string zipUrl = Utils.Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort, true) + "applications/" + app.id + ".zip";

                AppDownloadCommand appDownloadCommand = new AppDownloadCommand
                {
                    Name = app.name + " (" + app.version + ")",
                    Url = zipUrl,
                    Command = new RelayCommand<string>(Download)
                };

                // Each add is dispatched separately, so the list fills one entry at a time in
                // server order.
                Application.Current.Dispatcher.Invoke(() => {
                    downloadableApps.Add(appDownloadCommand);
                });
            }
        }

        /// <summary>
        /// The packet payload is the zip URL, then "|||", then the local user's token, so the
        /// backpack receives both in one string; downloadUrl keeps the URL without the token, and
        /// only that copy is written to the console.
        /// </summary>
        private void Download(string url)
        {
            var accessToken = LSUserManager.localUser.Token;
            var downloadUrl = url;
            url += "|||" + accessToken;

            // Single-target mode sends only to the client registered under this panel's ID, and
            // sends nothing when no client is registered under it.
            if (!LSRemoteBackpackManager.applyOnAll)
            {
                // Nothing is sent when this unit is no longer registered.
                BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                if (bpClient != null)
                    LSRemoteBackpackManager.Send(SharedClasses.Backpack.Interfaces.PacketHandler.PacketHandlerID.DOWNLOAD_APPLICATION, url, bpClient.connection);
            }
            else
            {
                // The lock keeps other code that locks the same list from changing it during the
                // loop; each client's connection is looked up again by its ID before sending.
                lock (LSRemoteBackpackManager.backpackClients)
                {
                    if (LSRemoteBackpackManager.backpackClients != null)
                    {
                        if (LSRemoteBackpackManager.backpackClients.Count > 0)
                        {
                            for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                            {
                                BackpackClient bpClient = LSRemoteBackpackManager.backpackClients[i];
                                if (bpClient != null)
                                {
                                    LSRemoteBackpackManager.Send(SharedClasses.Backpack.Interfaces.PacketHandler.PacketHandlerID.DOWNLOAD_APPLICATION, url, LSRemoteBackpackManager.GetBackpackClient(bpClient.ID).connection);
                                }
                            }
                        }
                    }
                }
            }


            // Logs the URL without the appended token.
            LSConsole.WriteLine("Download App button clicked for " + downloadUrl, ConsoleColor.Gray);
        }

        /// <summary>
        /// Sends a GET_LOG packet whose payload is the argument exactly as given, which is the Url
        /// of the chosen LogItems entry: an application name or the fixed value of the first entry.
        /// Targeting follows applyOnAll as in Download.
        /// </summary>
        private void GetLogs(string applicationName)
        {
            if (!LSRemoteBackpackManager.applyOnAll)
            {
                BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                if (bpClient != null)
                    LSRemoteBackpackManager.Send(SharedClasses.Backpack.Interfaces.PacketHandler.PacketHandlerID.GET_LOG, applicationName, bpClient.connection);
            }
            else
            {
                lock (LSRemoteBackpackManager.backpackClients)
                {
                    if (LSRemoteBackpackManager.backpackClients != null)
                    {
                        if (LSRemoteBackpackManager.backpackClients.Count > 0)
                        {
                            for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                            {
                                BackpackClient bpClient = LSRemoteBackpackManager.backpackClients[i];
                                if (bpClient != null)
                                {
                                    LSRemoteBackpackManager.Send(SharedClasses.Backpack.Interfaces.PacketHandler.PacketHandlerID.GET_LOG, applicationName, LSRemoteBackpackManager.GetBackpackClient(bpClient.ID).connection);
                                }
                            }
                        }
                    }
                }
            }

            LSConsole.WriteLine("GetLogs button clicked for " + applicationName, ConsoleColor.Gray);
        }

        /// <summary>
        /// Must run before the commands are used, because every single-target action looks the
        /// client up by BackpackClientID. Calling OnWebApplicationsChanged directly fills the
        /// download list from the cached server list instead of waiting for the next change event.
        /// </summary>
        internal void Initialize(BackpackClient backpackClient)
        {
            BackpackClientID = backpackClient.ID;
            RunningAppID = "";

            // The server list may have arrived before this backpack connected.
            if (LSApplicationManager.serverApplications != null)
                OnWebApplicationsChanged(LSApplicationManager.serverApplications);
        }

        /// <summary>
        /// Removes the static event handler so server-list changes no longer reach this instance,
        /// then calls Destroy on each application row.
        /// </summary>
        internal void Destroy()
        {
            HolodeckClient.Applications.LSApplicationManager.webserverApplicationsChangedListener -= OnWebApplicationsChanged;
            for (int i = 0; i < Applications.Count; i++)
                Applications[i].Destroy();
        }

        /// <summary>
        /// Rebuilds all displayed values and lists from one client snapshot. Any exception is
        /// caught and only its message is logged, so a failure partway leaves the properties set
        /// before it and the lists partly built.
        /// </summary>
        internal void UpdateProperties(BackpackClient backpackClient)
        {
            try
            {
                UserName = backpackClient.GetDisplayName();
                // The ?. makes a missing remote endpoint an empty IP segment, while winUser,
                // machineName and the version are put in as the snapshot gives them.
                ToolTipText = "Win: " + backpackClient.winUser + "\nMachine: " + backpackClient.machineName + "\nIP: " + backpackClient.connection.ConnectionInfo.RemoteEndPoint?.ToString() + "\nBPC Version: " + SharedClasses.Utils.Utils.FormatVersionNumber(backpackClient.version);
                RemoteDesktopEnabled = backpackClient.remoteDesktopEnabled;
                // remainingPercent is used as a fraction: 0.734 becomes 73.4, which the "f0"
                // format rounds to "73 %".
                float batteryPercent = backpackClient.remainingPercent * 100;
                Battery = batteryPercent.ToString("f0") + " %";
                BatteryState = (int)(backpackClient.remainingPercent * 3);
                // A remainingSeconds of -1 is shown as charging instead of a time.
                if (backpackClient.remainingSeconds == -1)
                {
                    TimeLeft = "charging";
                }
                else
                {
                    // The total minutes, whole ones: 4000 s (1 h 6 min 40 s) shows as "66 min".
                    int remainingMinutes = (int)TimeSpan.FromSeconds(backpackClient.remainingSeconds).TotalMinutes;
                    TimeLeft = remainingMinutes.ToString() + " min";
                }

                // Each old row gets its Destroy call before the collection drops it.
                if (Applications.Count > 0)
                {
                    for (int i = 0; i < Applications.Count; i++)
                    {
                        Applications[i].Destroy();
                    }
                }

                Applications.Clear();
                LogItems.Clear();
                // This fixed first entry always exists, even when the snapshot lists no
                // applications; its Url is passed to GetLogs as given.
                LogItems.Add(new AppDownloadCommand { Name = "Latest Log", Url = "5raOwfcQbWoRpbM8V5aD", Command = new RelayCommand<string>(GetLogs) });

                // Resetting first means the panel shows "-" and not-running when no application
                // reports isRunning; when several do, the last one in the list ends up as the
                // current one.
                SetCurrentRunningApplication(null);

                if (backpackClient.applicationInfos != null)
                {
                    for (int i = 0; i < backpackClient.applicationInfos.Length; i++)
                    {
                        // An unknown type name is skipped, so the rest of the list is still built.
                        if (!Enum.TryParse(backpackClient.applicationInfos[i].appType, out ApplicationType appType))
                            continue;
                        // Unity applications get both a row and a log entry, and can be the
                        // current running application.
                        if (appType == ApplicationType.UnityApplication)
                        {
                            ApplicationViewModel avm = new ApplicationViewModel();
                            avm.BackpackClientID = backpackClient.ID;
                            avm.ID = backpackClient.applicationInfos[i].id;
                            avm.Name = backpackClient.applicationInfos[i].name;
                            avm.Version = backpackClient.applicationInfos[i].version;
                            Applications.Add(avm);
                            LogItems.Add(new AppDownloadCommand { Name = avm.Name, Url = avm.Name, Command = new RelayCommand<string>(GetLogs) });

                            // CanJoinSession is true only while a conferencing room exists, its
                            // APP_ID property equals this application's id, and the application is
                            // not already running on this backpack; every other case sets it
                            // false.
                            if (LSConferencingManager.CurrentRoom != null)
                            {
                                // The cast expects the application id to be a string.
                                string roomAppId = (string)LSConferencingManager.CurrentRoom.CustomProperties[((int)RoomProperties.APP_ID).ToString()];
                                if (backpackClient.applicationInfos[i].id == roomAppId && !backpackClient.applicationInfos[i].isRunning)
                                {
                                    avm.CanJoinSession = true;
                                }
                                else
                                {
                                    avm.CanJoinSession = false;
                                }
                            }
                            else
                            {
                                avm.CanJoinSession = false;
                            }

                            // Marks this row as the running one, which fills RunningAppID,
                            // CurrentApplication and Version for the stop and kill commands.
                            if (backpackClient.applicationInfos[i].isRunning)
                            {
                                SetCurrentRunningApplication(avm);
                            }

                            avm.IsNotRunning = !backpackClient.applicationInfos[i].isRunning;
                        }
                        else if (appType == ApplicationType.AutoUpdater)
                        {
                            // Auto-updater rows get no log entry, are never made the running
                            // application, and always have IsNotRunning set false.
                            ApplicationViewModel avm = new ApplicationViewModel();
                            avm.BackpackClientID = backpackClient.ID;
                            avm.ID = backpackClient.applicationInfos[i].id;

                            string name = avm.ID;
                            string version = "";

                            if (LSApplicationManager.serverApplications != null)
                            {
                                // The first server application whose id is a prefix of the
                                // updater's id supplies the name and version: a server id "abc"
                                // matches an updater id "abc_1". With no server list or no match,
                                // the name stays the raw id and the version stays "".
                                LSServerApplication serverApplication = LSApplicationManager.serverApplications.FirstOrDefault(app => avm.ID.StartsWith(app.id));
                                if (serverApplication != null)
                                {
                                    name = serverApplication.name;
                                    version = serverApplication.version;
                                }
                            }

                            // For updaters the client's version field is shown as a percentage: a
                            // name "A" with version 40 displays "A (40%)".
                            avm.Name = name + " (" + backpackClient.applicationInfos[i].version + "%)";
                            avm.Version = version;
                            avm.IsNotRunning = false;
                            Applications.Add(avm);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LSConsole.WriteLine(e.Message, ConsoleColor.Gray);
            }
        }

        /// <summary>
        /// A row copies its ID, name and version into the panel's current-application fields and
        /// sets the running flag; null resets them to "", "-", "-" and false.
        /// </summary>
        private void SetCurrentRunningApplication(ApplicationViewModel avm)
        {
            if (avm != null)
            {
                RunningAppID = avm.ID;
                CurrentApplication = avm.Name;
                Version = avm.Version;
                IsApplicationRunning = true;
            }
            else
            {
                RunningAppID = "";
                CurrentApplication = "-";
                Version = "-";
                IsApplicationRunning = false;
            }
        }

        /// <summary>
        /// The view passes the property name as the command parameter; only "ShowDetails" and
        /// "ShowApplications" toggle anything, and other strings are ignored.
        /// </summary>
        private void OnChangeDropdown(string propertyName)
        {
            if (propertyName == "ShowDetails")
            {
                ShowDetails = !ShowDetails;
            }
            else if (propertyName == "ShowApplications")
            {
                ShowApplications = !ShowApplications;
            }
        }

        /// <summary>
        /// Opens the configuration window modally for this backpack's MAC address, passing whether
        /// an application is running; nothing opens when no client is registered under this ID.
        /// </summary>
        private void OnSetup()
        {
            BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);

            if (bpClient != null)
            {
                var window = new BackpackConfigWindow(bpClient.macAddress, IsApplicationRunning);
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Asks for confirmation first; only a dialog result of true sends the restart, while false
        /// or null cancels. Targeting follows applyOnAll as in the other commands.
        /// </summary>
        private void OnRestart()
        {
            var message = "Do you really want to restart " + (LSRemoteBackpackManager.applyOnAll ? "all connected computers?" : " this computer?");
            bool? confirm = new MessageBoxHCC(message, "Restart?", true, false, false, "").ShowDialog();

            if (confirm != null && (bool)confirm)
            {
                if (!LSRemoteBackpackManager.applyOnAll)
                {
                    BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                    if (bpClient != null)
                    {
                        LSRemoteBackpackManager.SendRestartWindows(bpClient);
                    }
                }
                else
                {
                    lock (LSRemoteBackpackManager.backpackClients)
                    {
                        if (LSRemoteBackpackManager.backpackClients != null)
                        {
                            if (LSRemoteBackpackManager.backpackClients.Count > 0)
                            {
                                for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                                {
                                    BackpackClient bpClient = LSRemoteBackpackManager.backpackClients[i];
                                    if (bpClient != null)
                                    {
                                        LSRemoteBackpackManager.SendRestartWindows(bpClient);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same confirmation and targeting as OnRestart, but sends the shutdown request.
        /// </summary>
        private void OnShutdown()
        {
            var message = "Do you really want to shutdown " + (LSRemoteBackpackManager.applyOnAll ? "all connected computers?" : " this computer?");
            bool? confirm = new MessageBoxHCC(message, "Shutdown?", true, false, false, "").ShowDialog();

            if (confirm != null && (bool)confirm)
            {
                if (!LSRemoteBackpackManager.applyOnAll)
                {
                    BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                    if (bpClient != null)
                    {
                        LSRemoteBackpackManager.SendShutdownWindows(bpClient);
                    }
                }
                else
                {
                    lock (LSRemoteBackpackManager.backpackClients)
                    {
                        if (LSRemoteBackpackManager.backpackClients != null)
                        {
                            if (LSRemoteBackpackManager.backpackClients.Count > 0)
                            {
                                for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                                {
                                    BackpackClient bpClient = LSRemoteBackpackManager.backpackClients[i];
                                    if (bpClient != null)
                                    {
                                        LSRemoteBackpackManager.SendShutdownWindows(bpClient);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the enable and disable commands. RemoteDesktopEnabled is not changed here; it
        /// changes only when a later snapshot reaches UpdateProperties.
        /// </summary>
        private void SetRemoteAccess(bool enabled)
        {
            if (!LSRemoteBackpackManager.applyOnAll)
            {
                BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                if (bpClient != null)
                {
                    LSRemoteBackpackManager.SendRemoteDesktopConnection(bpClient, enabled);
                }
            }
            else
            {
                lock (LSRemoteBackpackManager.backpackClients)
                {
                    if (LSRemoteBackpackManager.backpackClients != null)
                    {
                        if (LSRemoteBackpackManager.backpackClients.Count > 0)
                        {
                            for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                            {
                                BackpackClient bpClient = LSRemoteBackpackManager.backpackClients[i];
                                if (bpClient != null)
                                {
                                    LSRemoteBackpackManager.SendRemoteDesktopConnection(bpClient, enabled);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void OnEnableRemoteAccess()
        {
            SetRemoteAccess(true);
        }

        private void OnDisableRemoteAccess()
        {
            SetRemoteAccess(false);
        }

        /// <summary>
        /// Does nothing when no application is recorded as running. killIt is passed on to Stop,
        /// false from the stop command and true from the kill command.
        /// </summary>
        private void EndApplication(bool killIt)
        {
            if (RunningAppID != "")
            {
                if (!LSRemoteBackpackManager.applyOnAll)
                {
                    BackpackClient bpClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                    if (bpClient != null)
                    {
                        LSRemoteBackpackManager.Stop(bpClient, bpClient.GetApplicationInfo(RunningAppID), killIt);
                    }
                }
                else
                {
                    // In apply-to-all mode the id comes from this panel's backpack, so only
                    // clients that report an application with that same id are stopped, and the
                    // rest are skipped.
                    lock (LSRemoteBackpackManager.backpackClients)
                    {
                        if (LSRemoteBackpackManager.backpackClients != null)
                        {
                            if (LSRemoteBackpackManager.backpackClients.Count > 0)
                            {
                                for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                                {
                                    BackpackClient bpClient = LSRemoteBackpackManager.backpackClients[i];
                                    if (bpClient != null && bpClient.GetApplicationInfo(RunningAppID) != null)
                                    {
                                        LSRemoteBackpackManager.Stop(bpClient, bpClient.GetApplicationInfo(RunningAppID), killIt);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs the target id, then asks for a normal stop.
        /// </summary>
        void OnStopApplication()
        {
            LSConsole.WriteLine("OnStopApplication RunningAppID: " + RunningAppID, ConsoleColor.Gray);

            EndApplication(false);
        }

        /// <summary>
        /// Logs the target id, then asks for a forced kill.
        /// </summary>
        void OnKillApplication()
        {
            LSConsole.WriteLine("OnKillApplication RunningAppID: " + RunningAppID, ConsoleColor.Gray);

            EndApplication(true);
        }
    }
}
