/*
 * Keeps the client's list of locally installed applications and runs at most one of them at a time
 * inside the main window. Executables are added by path after their identity file is read, and the
 * list is saved to a shared documents file after each add or remove and reloaded on login, when a
 * request for the server's application list is also sent. Starting an application writes a start
 * config file, builds a quoted argument string, creates the one host window controller and swaps
 * the manager view for the host view. Stop, kill and a remote disconnect reverse that swap. Local,
 * remote and HTTP events arrive through handlers that Initialize subscribes and Destroy removes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using HolodeckClient.Applications.View;
using HolodeckClient.Event;
using HolodeckClient.Log;
using HolodeckClient.Network;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.UserLogin;
using Microsoft.Win32;
using SharedClasses.Applications;
using SharedClasses.Utils;
using Method = HolodeckClient.Utils.Method;
using LSLogMessageType = HolodeckClient.Log.LSLogMessageType;
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Controls;

namespace HolodeckClient.Applications
{
    /// <summary>
    /// Manages the applications on the client
    /// </summary>
    public static class LSApplicationManager
    {
        /// <summary>
        /// Callback with no arguments, raised after the local application list changes (add,
        /// update, remove, load on login, clear on destroy).
        /// </summary>
        public delegate void ApplicationsChanged();
        /// <summary>
        /// Callback that receives the sorted application list parsed from the webserver response.
        /// </summary>
        public delegate void WebserverApplicationsChanged(List<LSServerApplication> serverApplications);
        
        /// <summary>
        /// Created once by Initialize and kept across later Initialize calls because of the null
        /// check there.
        /// </summary>
        public static LSTokenRefresh tokenRefresh = null;
        /// <summary>
        /// Single public delegate field; assigning it replaces any earlier listener, and every
        /// raise checks it for null first.
        /// </summary>
        public static ApplicationsChanged applicationsChangedListener = null;
        public static WebserverApplicationsChanged webserverApplicationsChangedListener = null;
        /// <summary>
        /// Local application list. It is saved to disk as one collection, and LoadApplications
        /// replaces the object itself, so a reference taken before login keeps pointing at the old
        /// list.
        /// </summary>
        public static ObservableCollection<LSApplication> applications = new ObservableCollection<LSApplication>();
        /// <summary>
        /// Copied as is into the start config's micMutedOnStart field on every start.
        /// </summary>
        internal static short micMuted = -1;
        static UserControl applicationManagerView = null;
        static UserControl runningHostWindowView = null;
        /// <summary>
        /// The one running hosted application; non-null means an application is running, and
        /// StartApplication refuses a second start while it is set.
        /// </summary>
        static LSHostWindowController runningHostWindowController = null;
        /// <summary>
        /// Copied into the start config on every start.
        /// </summary>
        internal static string defaultMicID;
        /// <summary>
        /// Replaced wholesale by each matching HTTP response and never merged with the local list.
        /// </summary>
        public static List<LSServerApplication> serverApplications = new List<LSServerApplication>();
        /// <summary>
        /// Room name used by the one-argument StartApplication overload, together with the "create"
        /// room option.
        /// </summary>
        private const string TEST_ROOM_NAME = "TestRoom";
        private const string COMPANY_APPLICATIONDATA_FOLDER = "Syrador";
        private const string PRODUCT_APPLICATIONDATA_FOLDER = "Holodeck Control Center";
        /// <summary>
        /// File name of the saved local application list inside the shared documents subfolder.
        /// </summary>
        private const string APPPATH_CONFIG_NAME = "ApplicationInfo.xml";
        /// <summary>
        /// Identity file that must sit in the same directory as an application's executable for
        /// that executable to be added.
        /// </summary>
        private const string APPLICATION_IDENTITY_NAME = "ApplicationIdentity.cfg";
        /// <summary>
        /// File name of the start config whose path is passed to the hosted application.
        /// </summary>
        private const string STARTUP_CONFIG_FILENAME = "startup.ini";

        /// <summary>
        /// True only between a successful StartApplication and the Stop or Kill that clears the
        /// controller.
        /// </summary>
        public static bool IsApplicationRunning
        {
            get { return runningHostWindowController != null; }
        }


        /// <summary>
        /// Returns whether the editor is connected and has the host application runnning.
        /// </summary>
        public static bool IsEditorApplicationRunning
        {
            get;
            private set;
        }

        //Initialization:

        public static void Initialize()
        {
            // The listener is raised before the view exists, so it sees whatever is already in the
            // list.
            if (applicationsChangedListener != null)
                applicationsChangedListener();
            InitializeView();
            // Each Initialize call adds a further subscription to each of the three events, while
            // Destroy removes one of each.
            if (tokenRefresh == null) tokenRefresh = new LSTokenRefresh();
            LSEventHandler.localEventListener += new LSLocalEvent(OnLocalEvent);
            LSEventHandler.remoteEventListener += new LSRemoteEvent(OnRemoteEvent);
            Http.responseEventListener += new HttpResponseEvent(OnHttpResponse);
        }


        /// <summary>
        /// Tears down in the order view, controller, save, clear and unsubscribe; any exception
        /// stops the remaining steps silently.
        /// </summary>
        public static void Destroy()
        {
            try
            {
                // The views go first because DestroyHostWindowView calls into the controller,
                // which the next line clears.
                DestroyView();
                runningHostWindowController = null;

                // An empty list is not written here, so the file on disk keeps whatever the last
                // add or remove saved.
                if (applications != null && applications.Count > 0)
                {
                    SaveApplications(GetApplicationsInfoPath());
                    applications.Clear();
                }

                if (applicationsChangedListener != null)
                    applicationsChangedListener();

                // Removal with new delegate instances works because delegates to the same static
                // method compare equal.
                LSEventHandler.localEventListener -= new LSLocalEvent(OnLocalEvent);
                LSEventHandler.remoteEventListener -= new LSRemoteEvent(OnRemoteEvent);
                Http.responseEventListener -= new HttpResponseEvent(OnHttpResponse);
            }
            catch (Exception)
            {
            }
        }

        //Events:
        private static void OnLocalEvent(LSModule _module, int _internalEvent, object[] _data)
        {
            switch (_module)
            {
                case LSModule.REMOTE_UI:
                {
                    // The integer event code is read as a remote UI event only because the module
                    // is REMOTE_UI.
                    switch ((LSRemoteUIEvent) _internalEvent)
                    {
                        case LSRemoteUIEvent.CONFIGURATION_CHANGED:
                        case LSRemoteUIEvent.REMOTEBACKPACK_UNITY_STARTCONFIG_CHANGED:
                            break; //do nothing; info only for gui
                        case LSRemoteUIEvent.CONNECTED:
                        {
                            // The first data item is a user ID string here, while DISCONNECTED
                            // carries a connection description instead.
                            string userID = (string) _data[0];

                            if (LSUserManager.localUser.Info.userID == userID)
                            {
                                // When the local client itself hosts an application, the
                                // connection is that hosted application, so the editor flag stays
                                // false.
                                if (IsApplicationRunning)
                                    break;

                                IsEditorApplicationRunning = true;
                            }

                            break;
                        }
                        case LSRemoteUIEvent.DISCONNECTED:
                        {
                            LSConnectionDescription connection = (LSConnectionDescription) _data[0];

                            // Only the disconnect of a host connection that belongs to the local
                            // user clears the editor flag; other disconnects are ignored.
                            if (!connection.isHost)
                                break;

                            if (!LSUserManager.IsLocalUser(connection.userID))
                                break;

                            IsEditorApplicationRunning = false;
                            break;
                        }
                        case LSRemoteUIEvent.APPLICATION_STATE_CHANGED:
                        {
                            // Data is (true, application) when StartApplication dispatches it, and
                            // (false) alone from Stop and Kill, so only the true branch reads a
                            // second item.
                            if ((bool) _data[0])
                            {
                                (_data[1] as LSApplication).isRunning = true;
                            }
                            else
                            {
                                // A stop carries no application, so every entry is marked as not
                                // running.
                                foreach (LSApplication application in applications)
                                {
                                    application.isRunning = false;
                                }
                            }

                            break;
                        }
                    }

                    break;
                }
                case LSModule.APPLICATION:
                {
                    switch ((LSApplicationEvent) _internalEvent)
                    {
                        case LSApplicationEvent.LOGIN_DONE:
                        {
                            // After login the saved local list is restored from disk first; the
                            // server list follows asynchronously through OnHttpResponse.
                            LoadApplications(GetApplicationsInfoPath());
                            RequestApplicationListFromServer();
                            if (applicationsChangedListener != null)
                                applicationsChangedListener();
                            break;
                        }
                        case LSApplicationEvent.TOKEN_INVALIDATED:
                        {
                            break;
                        }
                        case LSApplicationEvent.LOGOUT_DONE:
                            {
                                break;
                            }
                        case LSApplicationEvent.FAILED_WEBSERVER_CONNECTION:
                        {
                            break;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// A DISCONNECT from the connection controller stops the hosted application, if there is
        /// one.
        /// </summary>
        private static void OnRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            switch (_module)
            {
                case LSModule.CONNECTION_CONTROLLER:
                {
                    switch ((LSConnectionControllerEvent) _internalEvent)
                    {
                        case LSConnectionControllerEvent.DISCONNECT:
                        {
                            StopApplication();
                            break;
                        }
                    }

                    break;
                }
            }
        }




        /// <summary>
        /// Lets the user choose an executable and passes it to the checked add path.
        /// </summary>
        public static void BrowseApplication()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Executable (*.exe)|*.exe";

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                AddApplicationWithCheck(filePath);
            }
        }

        /// <summary>
        /// The identity file is looked up in the executable's parent directory; without a readable
        /// identity the path is only logged and not added.
        /// </summary>
        public static void AddApplicationWithCheck(string _filepath)
        {
            LSApplicationIdentity appIdentity = GetApplicationIdentity(Directory.GetParent(_filepath).FullName);

            if (appIdentity != null)
                AddApplication(appIdentity, _filepath, false);
            else
                LSLogController.AddLogMessage(LSLogMessageType.WARNING, "Could not find Config for Application " + appIdentity + " at " + _filepath);
        }

        /// <summary>
        /// Adds a new entry or, when the same path is already listed, overwrites that entry's
        /// fields in place, so the list never holds two entries with one path.
        /// </summary>
        public static void AddApplication(LSApplicationIdentity appIdentity, string path, bool isRunning)
        {
            LSApplication application;
            bool newApplication = false;

            // Paths compare by exact ordinal string equality, so "C:\\A\\app.exe" and
            // "c:\\a\\app.exe" would become two separate entries.
            application = GetApplicationFromPath(path);

            if (application == null)
            {
                application = new LSApplication();
                newApplication = true;
            }
            else
                 LSConsole.WriteLine("[LSApplicationManager] Application already added. Updating List. Path: " + path, ConsoleColor.Gray);

            application.Name = appIdentity.Name;
            application.ID = appIdentity.ID;
            application.Company = appIdentity.Company;
            application.Version = appIdentity.Version;
            application.Icon = appIdentity.Icon;
            application.UserRoles = appIdentity.UserRoles;
            application.Path = path;
            // isRunning is taken from the caller, which lets an update mark an existing entry as
            // not running.
            application.isRunning = isRunning;

            if (newApplication)
                applications.Add(application);
            if (applicationsChangedListener != null)
                applicationsChangedListener();

            // The full list is rewritten to disk on every add or update, not just for new entries.
            SaveApplications(GetApplicationsInfoPath());
        }

        private static bool Exists(string path)
        {
            return GetApplicationFromPath(path) != null;
        }

        /// <summary>
        /// Returns the LSApplication which has the given path
        /// </summary>
        private static LSApplication GetApplicationFromPath(string path)
        {
            if (applications == null || applications.Count == 0)
                return null;

            for (int i = 0; i < applications.Count; i++)
            {
                if (applications[i].Path == path)
                    return applications[i];
            }

            return null;
        }

        /// <summary>
        /// Returns null if no valid ApplicationIdentity is available
        /// </summary>
        private static LSApplicationIdentity GetApplicationIdentity(string directoryPath)
        {
            string appIdentityConfigFilePath = directoryPath + Path.DirectorySeparatorChar + APPLICATION_IDENTITY_NAME;
            LSApplicationIdentity appIdentity = FileHandler.ReadFile<LSApplicationIdentity>(appIdentityConfigFilePath);

            if (appIdentity == null)
            {
                LSConsole.WriteLine("[LSApplicationManager] could not load ApplicationIdentity.cfg: " + appIdentityConfigFilePath, ConsoleColor.Gray);
            }
            return appIdentity;
        }

        /// <summary>
        /// Sends the authenticated GET for the server application list; with no local user or token
        /// it returns without sending and without notice.
        /// </summary>
        public static void RequestApplicationListFromServer()
        {
            if (LSUserManager.localUser == null || LSUserManager.localUser.Token == null)
            {
                return;
            }

            // The request URL uses the HTTPS port; the response is routed back to OnHttpResponse,
            // which recognises it by method and URL.
            string url = Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort, true) + "applications";

            Http.SendRequest(Method.GET, url, "", LSUserManager.localUser.Token, "{}");
        }

        /// <summary>
        /// Looks an application up by its ID, returning the first match; an empty ID or an empty
        /// list gives null.
        /// </summary>
        public static LSApplication GetApplication(string appID)
        {
            if (appID == "")
                return null;

            if (applications == null || applications.Count == 0)
                return null;

            for (int i = 0; i < applications.Count; i++)
            {
                if (applications[i].ID == appID)
                    return applications[i];
            }

            return null;
        }

        public static string GetApplicationDirectory(string appID)
        {
            return GetApplicationDirectory(GetApplication(appID));
        }

        /// <summary>
        /// Returns the directory containing the executable, or an empty string for a null
        /// application or a null or invalid path.
        /// </summary>
        public static string GetApplicationDirectory(LSApplication app)
        {
            if (app == null)
                return "";

            string outputPath = "";
            try
            {
                outputPath = Directory.GetParent(app.Path).FullName;
            }
            catch (ArgumentNullException)
            {
                System.Console.WriteLine("Path is a null reference.");
            }
            catch (ArgumentException)
            {
                System.Console.WriteLine("Path is an empty string, contains only white spaces, or contains invalid characters.");
            }

            return outputPath;
        }


        /// <summary>
        /// Convenience overload that always creates the test room with no password.
        /// </summary>
        public static void StartApplication(LSApplication application)
        {
            StartApplication(application, TEST_ROOM_NAME, "create", "");
        }

        /// <summary>
        /// Recursively copies a directory tree; files are copied with overwrite disabled, so an
        /// existing file at the destination makes CopyTo throw and stops the copy part way.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before any copying, so a destination nested inside the
            // source is not copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Starts an application only if it is in the local list by path and nothing else is
        /// hosted; otherwise it logs and dispatches an error or warning event.
        /// </summary>
        public static void StartApplication(LSApplication application, string roomName, string roomOption, string hashedPw = "")
        {
            if (application != null && Exists(application.Path))
            {
                if (runningHostWindowController == null)
                {

                    // The host size is taken from the layout's current actual size, which is zero
                    // if the layout has not been measured yet.
                    double hostWindowWidth = GetHostWindowViewWidth();
                    double hostWindowHeight = GetHostWindowViewHeight();

                    // Returns an empty string when the config cannot be written, and the argument
                    // below then carries an empty quoted path.
                    string unityStartConfigFilepath = LoadCreateUnityStartConfig();

                    string arguments = " -startconfig \"" + unityStartConfigFilepath + "\"";
                    // Room values go through QuoteArgument because they can hold spaces or quotes;
                    // for example room name TestRoom becomes the argument -roomname "TestRoom".
                    arguments += " -roomname " + QuoteArgument(roomName);
                    arguments += " -roomoption " + QuoteArgument(roomOption);

                    // The password argument is added only for a non-empty hash.
                    if (!String.IsNullOrEmpty(hashedPw))
                        arguments += " -password " + QuoteArgument(hashedPw);

                    runningHostWindowController = new LSHostWindowController(application.Name, application.Path, arguments, hostWindowWidth, hostWindowHeight);
                    if (runningHostWindowController != null)
                    {
                        // The manager view is removed before the host view is placed in the same
                        // grid column, so the two never share the cell.
                        DestroyApplicationManagerView();
                        SetHostWindowView(runningHostWindowController.HostWindowView);

                        // Tells listeners which application started; the same handler marks that
                        // entry as running.
                        LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.APPLICATION_STATE_CHANGED, true, application);
                    }
                    else
                    {
                        LSConsole.WriteLine("[ApplicationManager] could not create LSHostWindowController!", ConsoleColor.Red);
                        LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Can not start application. Could not create Host Window.");
                    }
                }
                else
                {
                    try
                    {
                        // Reading ProcessName can throw once the process has exited, so both
                        // messages sit in a try block.
                        LSConsole.WriteLine("[ApplicationManager] there is a HostWindow already running! ProcessName: " + runningHostWindowController.Process.ProcessName, ConsoleColor.Gray);
                        LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Can not start application. There is a Host Window already running! Process name: " + runningHostWindowController.Process.ProcessName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                LSConsole.WriteLine("[Join] application does not exist: " + (application != null ? application.Name : "null"), ConsoleColor.Gray);
                LSEventHandler.DispatchLogEvent(LSLogMessageType.WARNING, "Can not start application. Application does not exist localy.");
            }
        }

        /// <summary>
        /// Wraps a value as a single quoted command line argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // An empty or null value still yields an empty quoted argument, so the option keeps
            // its position in the command line.
            if (string.IsNullOrEmpty(value))
                return "\"\"";

            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Example: a\"b gives one pending backslash, then the quote writes 1 * 2 + 1 = 3
                // backslashes and the quote, producing "a\\\"b".
                if (c == '"')
                    builder.Append('\\', backslashes * 2 + 1);
                else
                    builder.Append('\\', backslashes);

                backslashes = 0;
                builder.Append(c);
            }
            // Example: C:\dir\ ends with one pending backslash, which is written as two, giving
            // "C:\dir\\" so the closing quote stays a real quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Loads the unity3d start config of the Holodeck, if it exists.
        /// And create that start config and refreshes informations and updates it.
        /// </summary>
        static string LoadCreateUnityStartConfig()
        {
            LSUnityStartConfig unityStartConfig = null;
            // The config lives in a fixed subfolder of the shared public documents folder, the
            // same folder as the saved application list.
            string unityStartConfigFilepath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                "Syrador\\HCC\\",
                STARTUP_CONFIG_FILENAME);

            try
            {
                if (File.Exists(unityStartConfigFilepath))
                {
                    unityStartConfig = LSUnityStartConfig.LoadStartConfig(unityStartConfigFilepath);
                }

                // A missing or unreadable file falls back to a new default config, so fields not
                // set below keep their defaults or their values on disk.
                if (unityStartConfig == null)
                {
                    unityStartConfig = new LSUnityStartConfig();
                }

                // A missing local user throws here, and that is caught below, so the start goes
                // ahead without a config path.
                unityStartConfig.userID = LSUserManager.localUser.UserID;
                unityStartConfig.firstname = LSUserManager.localUser.Info.firstname;
                unityStartConfig.lastname = LSUserManager.localUser.Info.lastname;
                unityStartConfig.defaultMicID = defaultMicID;
                unityStartConfig.micMutedOnStart = micMuted;
                unityStartConfig.holodeckID = MainWindow.HolodeckID;

                // Set on every start because this code always hosts the application inside its own
                // window.
                unityStartConfig.isHostedWindow = true;

                unityStartConfig.hccIP = LSSettings.LocalIP;
                unityStartConfig.hccPort = LSUIRemoteServer.REMOTE_SERVER_PORT;

                unityStartConfig.webserverIP = LSSettings.WebserverIP;
                unityStartConfig.webserverPort = LSSettings.WebserverHttpsPort;

                // Copied from the user manager's verified-user flag.
                unityStartConfig.tokenNeeded = LSUserManager.verifiedUser;

                unityStartConfig.photonHostingType = LSSettings.PhotonHostingType;

                unityStartConfig.conferencingIP = LSSettings.ConferencingIP;
                unityStartConfig.conferencingPort = LSSettings.ConferencingPort;
                unityStartConfig.conferencingAppId = LSSettings.ConferencingAppId;
                unityStartConfig.conferencingRegionCode = LSSettings.ConferencingRegionCode;

                unityStartConfig.motiveIP = LSSettings.MotiveIP;
                // Always written as -1, whatever the file held before.
                unityStartConfig.motivePort = -1;

                unityStartConfig.userPrefabType = LSSettings.UserPrefabType;
                unityStartConfig.inputDevice = LSSettings.InputDevice;
                unityStartConfig.trackingType = LSSettings.TrackingType;

                // Saved before StartApplication launches the process, so the process reads the
                // freshly updated file.
                LSUnityStartConfig.SaveStartConfig(unityStartConfig, unityStartConfigFilepath);
            }
            catch (Exception ex)
            {
                LSConsole.WriteLine("[RemoteBackpackManager] could not update unity start config: " + ex.Message, ConsoleColor.Yellow);
                return "";
            }

            return unityStartConfigFilepath;
        }

        /// <summary>
        /// Stops the hosted application by event and restores the manager view; does nothing when
        /// no application is hosted.
        /// </summary>
        public static void StopApplication()
        {
            if (runningHostWindowController != null)
            {
                try
                {
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Stopping " + runningHostWindowController.Process.ProcessName);
                }
                catch (Exception)
                {
                }

                // STOP_HOST goes out before the controller is cleared, so listeners can still
                // reach the running host.
                LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.STOP_HOST);
                // Must run while the controller is still set, because DestroyHostWindowView calls
                // DestroyWindow on it.
                DestroyHostWindowView();

                runningHostWindowController = null;

                LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.APPLICATION_STATE_CHANGED, false);
                SetApplicationManagerView(new ApplicationManagerView());
            }
        }

        /// <summary>
        /// Forces the hosted process down instead of sending STOP_HOST. Any exception is logged,
        /// and the steps after the failing call are skipped.
        /// </summary>
        public static void KillApplication()
        {
            if (runningHostWindowController != null)
            {
                try
                {
                    DestroyHostWindowView();
                    // CloseMainWindow only asks the window to close, and Kill then ends the
                    // process whatever happened.
                    runningHostWindowController.Process.CloseMainWindow();
                    runningHostWindowController.Process.Kill();
                    runningHostWindowController = null;

                    LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.APPLICATION_STATE_CHANGED, false);
                    SetApplicationManagerView(new ApplicationManagerView());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error during KillApplication " + ex.Message + "  " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Removes the entry with the given path, refusing when it is marked running, and deletes
        /// its folder from disk only when the executable sits under the configured applications
        /// path.
        /// </summary>
        public static void RemoveApplication(string path)
        {
            if (applications == null || applications.Count == 0)
                return;

            for (int i = 0; i < applications.Count; i++)
            {
                if (applications[i].Path == path)
                {
                    if (applications[i].isRunning)
                    {
                        LSConsole.WriteLine("[LSApplicationManager] applications which are running cannot be removed!", ConsoleColor.Gray);
                        return;
                    }

                    try
                    {
                        var subPath = LSSettings.VRAppsPath;
                        // Folders outside that path belong to applications added by hand, so only
                        // the list entry is removed for them.
                        if (applications[i].Path.StartsWith(subPath))
                            Directory.Delete(Path.GetDirectoryName(applications[i].Path), true);
                    }
                    catch (Exception)
                    {
                        // A failed delete is only logged; the entry is still removed from the list
                        // below.
                        LSConsole.WriteLine("[LSApplicationManager] could not delete application: " + Path.GetDirectoryName(applications[i].Path), ConsoleColor.Yellow);
                    }

                    applications.RemoveAt(i);
                    // Each removal raises the change listener and rewrites the file right away.
                    applicationsChangedListener?.Invoke();
                    SaveApplications(GetApplicationsInfoPath());
                }
            }

        }

        /// <summary>
        /// Creates the target folder if needed, then writes the whole list through FileHandler.
        /// </summary>
        public static void SaveApplications(string filepath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            FileHandler.WriteFile(applications, filepath);
        }

        public static void LoadApplications(string filepath)
        {
            // A missing, unreadable or empty file leaves the current in-memory list untouched.
            var loadedApplications = FileHandler.ReadFile<ObservableCollection<LSApplication>>(filepath);
            if (loadedApplications != null && loadedApplications.Count > 0)
            {
                applications = loadedApplications;

                bool allExist = true;
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // checked yet.
                for (int i = applications.Count - 1; i >= 0; i--)
                {
                    // Entries whose executable no longer exists on disk are dropped on load.
                    if (!File.Exists(applications[i].Path))
                    {
                        applications.RemoveAt(i);
                        allExist = false;
                    }
                }

                // The pruned list is written back only when something was dropped, and always to
                // the standard path rather than to the filepath argument.
                if (!allExist)
                    SaveApplications(GetApplicationsInfoPath());
            }
        }

        /// <summary>
        /// The path sits under the shared public documents folder, so every Windows account on the
        /// machine shares one application list.
        /// </summary>
        private static string GetApplicationsInfoPath()
        {
            return Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    "Syrador\\HCC\\"), APPPATH_CONFIG_NAME);
        }

        /// <summary>
        /// Called when a http post request receives a response. The response is parsed and the appropiate method is executed.
        /// </summary>
        private static void OnHttpResponse(Method _method, string _url, string _response)
        {
            // Only a GET whose URL equals this string is taken as the application list; other
            // responses are ignored here.
            string returnUrl = Http.BuildUri(LSSettings.WebserverIP, true) + "applications";

            if (_method == Method.GET && _url == returnUrl)
            {
                // A null result from the parser is stored and passed on to the listener as it is.
                serverApplications = JsonConvert.DeserializeObject<List<LSServerApplication>>(_response);

                // Sorts by name into a new list; a list of zero or one entries is passed on
                // unchanged.
                if (serverApplications != null && serverApplications.Count > 1)
                    serverApplications = new List<LSServerApplication>(serverApplications.OrderBy(x => x.name));

                webserverApplicationsChangedListener?.Invoke(serverApplications);
            }
        }

        #region GUI:

        /// <summary>
        /// Shows the application manager view in the main window's centre grid.
        /// </summary>
        private static void InitializeView()
        {
            SetApplicationManagerView(new ApplicationManagerView());
        }

        private static void DestroyView()
        {
            DestroyApplicationManagerView();
            DestroyHostWindowView();
        }

        /// <summary>
        /// Puts the view into column 2 of the centre layout, the same cell the host window view
        /// uses.
        /// </summary>
        private static void SetApplicationManagerView(UserControl userControl)
        {
            applicationManagerView = userControl;
            MainWindow.CenterLayout.Children.Add(applicationManagerView);
            Grid.SetColumn(applicationManagerView, 2);
        }

        /// <summary>
        /// Calls the view's own Destroy before removing it from the grid; calling this again does
        /// nothing once the field is null.
        /// </summary>
        public static void DestroyApplicationManagerView()
        {
            if (applicationManagerView != null)
            {
                (applicationManagerView as ApplicationManagerView).Destroy();

                MainWindow.CenterLayout.Children.Remove(applicationManagerView);
                applicationManagerView = null;
            }
        }

        /// <summary>
        /// Replaces any earlier host view; when the centre layout does not exist yet, nothing is
        /// stored or shown.
        /// </summary>
        public static void SetHostWindowView(UserControl userControl)
        {
            if (runningHostWindowView != null)
                DestroyHostWindowView();

            if (MainWindow.CenterLayout != null)
            {
                runningHostWindowView = userControl;
                MainWindow.CenterLayout.Children.Add(runningHostWindowView);
                Grid.SetColumn(runningHostWindowView, 2);
                Grid.SetRow(runningHostWindowView, 0);
            }
        }

        /// <summary>
        /// Closes the hosted window through the controller and removes its view; it needs the
        /// controller to still be set whenever a host view is present.
        /// </summary>
        public static void DestroyHostWindowView()
        {
            if (MainWindow.CenterLayout != null)
            {
                if (runningHostWindowView != null)
                {
                    runningHostWindowController.DestroyWindow();

                    MainWindow.CenterLayout.Children.Remove(runningHostWindowView);

                    runningHostWindowView = null;
                }
            }
        }

        /// <summary>
        /// Returns the Width where the UI Application has to be hosted
        /// </summary>
        public static double GetHostWindowViewWidth()
        {
            return MainWindow.CenterLayout.ColumnDefinitions[2].ActualWidth;
        }

        /// <summary>
        /// Returns the Height where the UI Application has to be hosted
        /// </summary>
        public static double GetHostWindowViewHeight()
        {
            return MainWindow.MainLayout.RowDefinitions[0].ActualHeight;
        }

        #endregion

        /// <summary>
        /// Prints the application list to the console
        /// </summary>
        public static void PrintApplications()
        {
            if (applications == null || applications.Count == 0)
            {
                Console.WriteLine("-------- Debug Applications - Empty --------");
                return;
            }

            Console.WriteLine("-------- Debug Applications --------");
            for (int i = 0; i < applications.Count; i++)
            {
                Console.WriteLine("[App] Name: " + applications[i].Name + ", Path: " + applications[i].Path + ", isRunning: " + applications[i].isRunning);
            }
            Console.WriteLine("------------------------------------");
        }
    }
}
