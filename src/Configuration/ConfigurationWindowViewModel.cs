/*
 * Backs the configuration window by copying each stored value from the static LSSettings into
 * bindable properties. Ports become text, and saved enum values become positions in name lists.
 * The bound commands either close without saving or run AcceptClick. AcceptClick reloads the
 * settings file and writes the edited values back, turning text into ports and positions into enum
 * values, with the settings' defaults as fallbacks. It then saves, announces the change and raises
 * RequestClose. ShowMotive and ShowPhotonIpConfig are recomputed whenever the tracking or hosting
 * selection is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using HolodeckClient.Photon;
using HolodeckClient.Log;
using HolodeckClient.Event;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils;
using HolodeckClient.Utils.Interfaces;
using System.Windows.Forms;
using HolodeckClient.Applications;
using HolodeckClient.User;

namespace HolodeckClient.Configuration
{
    /// <summary>
    /// Implements ICloseable, whose RequestClose the window subscribes to after it has loaded.
    /// </summary>
    public class ConfigurationWindowViewModel : BindableBase, ICloseable
    {
        private ICommand getVRAppsPathCommand;
        public ICommand GetVRAppsPathCommand { get => getVRAppsPathCommand; set => this.SetProperty(ref getVRAppsPathCommand, value); }

        private ICommand acceptCommand;
        public ICommand AcceptCommand { get => acceptCommand; set => this.SetProperty(ref acceptCommand, value); }

        private ICommand discardCommand;
        public ICommand DiscardCommand { get => discardCommand; set => this.SetProperty(ref discardCommand, value); }

        /// <summary>
        /// Computed once in the constructor from LSApplicationManager; nothing in this class
        /// updates it while the window stays open.
        /// </summary>
        private bool noApplicationRunning;
        public bool NoApplicationRunning
        {
            get => noApplicationRunning;
            set => this.SetProperty(ref noApplicationRunning, value);
        }

        /// <summary>
        /// Kept alongside LSSettings.LaunchInNewWindow: the setter updates both, while the getter
        /// reads only the setting.
        /// </summary>
        private bool launchInNewWindow;
        public bool LaunchInNewWindow
        {
            get => LSSettings.LaunchInNewWindow;
            set
            {
                this.SetProperty(ref launchInNewWindow, value);
                LSSettings.LaunchInNewWindow = value;
            }
        }

        /// <summary>
        /// Read on every get and never announced as changed here, so the view sees the license
        /// state as it was when it read the value.
        /// </summary>
        public bool HasLicense { get => MainWindow.HasValidLic; }

        private string vrAppsPath;
        public string VRAppsPath
        {
            get => vrAppsPath;
            set
            {
                if (this.SetProperty(ref vrAppsPath, value))
                    OnPropertyChanged("VRAppsPath");
            }
        }

        public string WebserverURL { 
            get
            {
                return "https://" + webserverIP + ":" + webserverPort + "/";
            }
        }

        private string webserverIP;
        public string WebserverIP
        {
            get => webserverIP;
            set
            {
                // The derived WebserverURL is re-announced whenever SetProperty reports a change.
                if (this.SetProperty(ref webserverIP, value))
                    OnPropertyChanged("WebserverURL");
            }
        }

        private string webserverPort;
        public string WebserverPort
        {
            get => webserverPort;
            set
            {
                if (this.SetProperty(ref webserverPort, value))
                    OnPropertyChanged("WebserverURL");
            }
        }

        private string[] userPrefabTypes;
        public string[] UserPrefabTypes {
            get => userPrefabTypes;
            set => this.SetProperty(ref userPrefabTypes, value);
        }

        /// <summary>
        /// A position in UserPrefabTypes, not an enum value; the constructor and AcceptClick
        /// translate it with IndexOfValue and ValueAtIndex.
        /// </summary>
        private int selectedUserPrefabType;
        public int SelectedUserPrefabType
        {
            get => selectedUserPrefabType;
            set => this.SetProperty(ref selectedUserPrefabType, value);
        }

        private string[] inputDevices;
        public string[] InputDevices
        {
            get => inputDevices;
            set => this.SetProperty(ref inputDevices, value);
        }

        private int selectedInputDevice;
        public int SelectedInputDevice
        {
            get => selectedInputDevice;
            set => this.SetProperty(ref selectedInputDevice, value);
        }

        private string[] trackingTypes;
        public string[] TrackingTypes
        {
            get => trackingTypes;
            set => this.SetProperty(ref trackingTypes, value);
        }

        private int selectedTrackingType;
        public int SelectedTrackingType
        {
            get => selectedTrackingType;
            set
            {
                this.SetProperty(ref selectedTrackingType, value);
                // The combo lists the names in Enum.GetValues order, so the index is mapped to its
                // value (Custom is 99, not its index).
                ShowMotive = EnumExtensions.ValueAtIndex(typeof(TrackingType), selectedTrackingType, -1) == (int)TrackingType.OptiTrack;
            }
        }

        /// <summary>
        /// Starts true; the constructor recomputes it when it assigns SelectedTrackingType.
        /// </summary>
        private bool showMotive = true;
        public bool ShowMotive
        {
            get => showMotive;
            set {
                this.SetProperty(ref showMotive, value);
            }
        }

        private string[] photonHostingTypes;
        public string[] PhotonHostingTypes
        {
            get => photonHostingTypes;
            set => this.SetProperty(ref photonHostingTypes, value);
        }

        private int selectedPhotonHostingType;
        public int SelectedPhotonHostingType
        {
            get => selectedPhotonHostingType;
            set
            {
                this.SetProperty(ref selectedPhotonHostingType, value);
                // Index equals value here, because PhotonHostingType runs 0, 1.
                ShowPhotonIpConfig = selectedPhotonHostingType == (int)PhotonHostingType.SelfHosted;
            }
        }

        /// <summary>
        /// Starts true; the constructor sets it from the stored hosting type through
        /// SelectedPhotonHostingType.
        /// </summary>
        private bool showPhotonIpConfig = true;
        public bool ShowPhotonIpConfig
        {
            get => showPhotonIpConfig;
            set
            {
                this.SetProperty(ref showPhotonIpConfig, value);
            }
        }


        private string conferencingIP;
        public string ConferencingIP
        {
            get => conferencingIP;
            set => this.SetProperty(ref conferencingIP, value);
        }

        private string conferencingPort;
        public string ConferencingPort
        {
            get => conferencingPort;
            set => this.SetProperty(ref conferencingPort, value);
        }

        private string conferencingAppID;
        public string ConferencingAppID
        {
            get => conferencingAppID;
            set => this.SetProperty(ref conferencingAppID, value);
        }

        private string[] conferencingRegionCodes;
        public string[] ConferencingRegionCodes
        {
            get => conferencingRegionCodes;
            set => this.SetProperty(ref conferencingRegionCodes, value);
        }

        /// <summary>
        /// Stored and restored as the raw position in ConferencingRegionCodes, with no enum
        /// mapping.
        /// </summary>
        private int selectedConferencingRegionCode;
        public int SelectedConferencingRegionCode
        {
            get => selectedConferencingRegionCode;
            set => this.SetProperty(ref selectedConferencingRegionCode, value);
        }

        /// <summary>
        /// Queried anew on every get, so each read enumerates the machine's IPv4 addresses again.
        /// </summary>
        public string[] LocalIPs
        {
            get { return SharedClasses.Utils.Utils.GetLocalIPv4Addresses(); }
        }

        private string[] cachingTimes;
        public string[] CachingTimes
        {
            get => cachingTimes;
            set => this.SetProperty(ref cachingTimes, value);
        }

        /// <summary>
        /// A position in CachingTimes and timeVals, or -1 when the saved number matches no
        /// CachingTime value.
        /// </summary>
        private int selectedCachingTime;
        public int SelectedCachingTime
        {
            get => selectedCachingTime;
            set => this.SetProperty(ref selectedCachingTime, value);
        }

        private string[] cachingTypes;
        public string[] CachingTypes
        {
            get => cachingTypes;
            set => this.SetProperty(ref cachingTypes, value);
        }

        /// <summary>
        /// CachingTime values in the same order as the names behind CachingTimes, because both enum
        /// calls sort by value. A list position therefore maps straight to a value in AcceptClick.
        /// </summary>
        private List<CachingTime> timeVals = Enum.GetValues(typeof(CachingTime)).Cast<CachingTime>().ToList();

        /// <summary>
        /// Stored and restored as the raw position in CachingTypes.
        /// </summary>
        private int selectedCachingType;
        public int SelectedCachingType
        {
            get => selectedCachingType;
            set
            {
                this.SetProperty(ref selectedCachingType, value);
            }
        }

        private string motiveIP;
        public string MotiveIP
        {
            get => motiveIP;
            set => this.SetProperty(ref motiveIP, value);
        }

        private string motiveCommandPort;
        public string MotiveCommandPort
        {
            get => motiveCommandPort;
            set => this.SetProperty(ref motiveCommandPort, value);
        }

        private string motiveDataPort;
        public string MotiveDataPort
        {
            get => motiveDataPort;
            set => this.SetProperty(ref motiveDataPort, value);
        }

        /// <summary>
        /// Raised with a null sender and null args by both Discard and Accept; the window closes
        /// when it fires.
        /// </summary>
        public event EventHandler<System.EventArgs> RequestClose;

        public ConfigurationWindowViewModel()
        {
            NoApplicationRunning = !LSApplicationManager.IsApplicationRunning;
            launchInNewWindow = LSSettings.LaunchInNewWindow;

            // The dialog is shown with its new-folder button enabled.
            GetVRAppsPathCommand = new RelayCommand(_ => { OpenPathBrowser(); });

            // Discard saves nothing. LaunchInNewWindow is the one property whose setter has
            // already changed LSSettings in memory.
            DiscardCommand = new RelayCommand(_ =>
            {
                RequestClose?.Invoke(null, null);
            });

            AcceptCommand = new RelayCommand(_ =>
            {
                AcceptClick();
            });

            VRAppsPath                      = LSSettings.VRAppsPath;
            PhotonHostingTypes              = Enum.GetNames(typeof(PhotonHostingType));
            // The display strings are descriptions or names, and the stored setting is the
            // selected position, not these strings.
            ConferencingRegionCodes         = Enum.GetValues(typeof(PhotonRegionCode)).Cast<PhotonRegionCode>().Select(c => c.GetDescriptionOrName()).ToArray();
            // Get saved conferencing configurations
            ConferencingIP                  = LSSettings.ConferencingIP;
            ConferencingPort                = LSSettings.ConferencingPort.ToString();
            ConferencingAppID               = LSSettings.ConferencingAppId;
            // Set the values to the saved ones
            SelectedPhotonHostingType       = LSSettings.PhotonHostingType;
            SelectedConferencingRegionCode  = LSSettings.ConferencingRegionCode;
            // Get saved webserver configurations
            WebserverIP                     = LSSettings.WebserverIP;
            WebserverPort                   = LSSettings.WebserverHttpsPort.ToString();
            // Get saved motive configurations
            MotiveIP = LSSettings.MotiveIP;
            MotiveCommandPort = LSSettings.MotiveCommandPort.ToString();
            MotiveDataPort = LSSettings.MotiveDataPort.ToString();
            // Options for the user prefab
            UserPrefabTypes = Enum.GetNames(typeof(UserPrefabType));
            InputDevices = Enum.GetNames(typeof(HolodeckClient.User.InputDevice));
            TrackingTypes = Enum.GetNames(typeof(TrackingType));
            // Set the values to the saved ones
            SelectedUserPrefabType = EnumExtensions.IndexOfValue(typeof(UserPrefabType), LSSettings.UserPrefabType);
            SelectedInputDevice = EnumExtensions.IndexOfValue(typeof(HolodeckClient.User.InputDevice), LSSettings.InputDevice);
            // Assigning through the property also recomputes ShowMotive.
            SelectedTrackingType = EnumExtensions.IndexOfValue(typeof(TrackingType), LSSettings.TrackingType);
            CachingTypes                    = Enum.GetNames(typeof(CachingType));
            // Underscores in enum names become spaces for display only; positions still line up
            // with timeVals.
            CachingTimes                    = Array.ConvertAll(Enum.GetNames(typeof(CachingTime)), x => x.Replace("_", " "));
            // Set the values to the saved ones
            SelectedCachingType             = LSSettings.CachingType;
            // FindIndex gives -1 if the stored number matches no CachingTime value, and
            // AcceptClick then falls back to defaultCachingTime.
            SelectedCachingTime             = timeVals.FindIndex(a => a == (CachingTime)LSSettings.CachingTime);
        }

        /// <summary>
        /// A null path from a cancelled dialog leaves VRAppsPath unchanged.
        /// </summary>
        private void OpenPathBrowser()
        {
            try
            {
                string path = OpenFolderDialog(true);
                if (path != null)
                    VRAppsPath = path;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Apply changes to the configurations
        /// </summary>
        private void AcceptClick()
        {
            // Update content of settings
            ConfigManager.LoadSettings();

            // Reloading first means values this window does not edit come from the file. The
            // assignments below then overwrite the edited ones before SaveSettings.
            LSSettings.PhotonHostingType = SelectedPhotonHostingType;

            LSSettings.ConferencingIP    = ConferencingIP;
            // Any text that parses as an int is stored as it is. Otherwise, for example with
            // "abc", the built-in default port is used. The webserver and Motive ports below
            // follow the same rule.
            if (Int32.TryParse(ConferencingPort, out int parsedConferencingPort))
                LSSettings.ConferencingPort = parsedConferencingPort;
            else
                LSSettings.ConferencingPort = LSSettings.defaultConferencingPort;
            LSSettings.ConferencingAppId = ConferencingAppID;
            LSSettings.ConferencingRegionCode = SelectedConferencingRegionCode;

            LSSettings.WebserverIP            = WebserverIP;
            if (int.TryParse(WebserverPort, out int parsedWebserverPort))
                LSSettings.WebserverHttpsPort = parsedWebserverPort;
            else
                LSSettings.WebserverHttpsPort = LSSettings.defaultHttpsPort;

            LSSettings.MotiveIP = MotiveIP;
            if (int.TryParse(MotiveDataPort, out int parsedMotiveDataPort))
                LSSettings.MotiveDataPort = parsedMotiveDataPort;
            else
                LSSettings.MotiveDataPort = LSSettings.defaultMotiveDataPort;
            if (int.TryParse(MotiveCommandPort, out int parsedMotiveCommandPort))
                LSSettings.MotiveCommandPort = parsedMotiveCommandPort;
            else
                LSSettings.MotiveCommandPort = LSSettings.defaultMotiveCommandPort;

            // The default goes in first and is replaced only for a valid position. With three
            // values, position 2 stores timeVals[2], while -1 or 3 keeps the default.
            LSSettings.CachingTime = LSSettings.defaultCachingTime;
            if (SelectedCachingTime >= 0 && timeVals.Count > SelectedCachingTime)
                LSSettings.CachingTime = (int)timeVals[SelectedCachingTime];

            LSSettings.CachingType = SelectedCachingType;

            // Positions become enum values again, with each setting's default passed to
            // ValueAtIndex as the third argument.
            LSSettings.UserPrefabType = EnumExtensions.ValueAtIndex(typeof(UserPrefabType), SelectedUserPrefabType, LSSettings.defaultUserPrefabType);
            LSSettings.InputDevice = EnumExtensions.ValueAtIndex(typeof(HolodeckClient.User.InputDevice), SelectedInputDevice, LSSettings.defaultInputDevice);
            LSSettings.TrackingType = EnumExtensions.ValueAtIndex(typeof(TrackingType), SelectedTrackingType, LSSettings.defaultTrackingType);

            LSSettings.VRAppsPath = VRAppsPath;
            // The backing field holds the current value (read in the constructor, kept by the
            // setter); the property would read the file just reloaded above.
            LSSettings.LaunchInNewWindow = launchInNewWindow;

            // Saved before the event goes out, so listeners run with LSSettings already updated.
            ConfigManager.SaveSettings();

            // DispatchLocalEvent moves to the UI dispatcher thread when called from another
            // thread, and does nothing when no listener is attached.
            LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.CONFIGURATION_CHANGED);

            // Log that configurations are applied
            LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Configurations applied");

            RequestClose?.Invoke(null, null);
        }

        /// <summary>
        /// Shows a modal folder picker rooted at the desktop and returns the chosen path, or null
        /// for any result other than OK. The using block disposes the dialog before the caller gets
        /// the path.
        /// </summary>
        public static string OpenFolderDialog(bool showNewFolderButton = false)
        {
            string folderPath = null;

            using (var dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = showNewFolderButton;
                dialog.RootFolder = Environment.SpecialFolder.Desktop;
                DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    folderPath = dialog.SelectedPath;
                }
                return folderPath;
            }
        }
    }
}
