/*
 * Backs the modal window that edits one backpack's Unity start configuration: the Motive IP and
 * tracking IDs plus three enum choices shown as lists of names. Initialize has to run first; it
 * loads the names, finds the client by MAC address under a lock on the shared list, and fills the
 * fields from that client's unityStartConfig or from defaults. Saving writes the fields into the
 * config of that client, or of every client when applyOnAll is set, copies the enum choices to the
 * user with the same MAC address, and raises a local event. Both Save and Close then raise
 * RequestClose so the view can close.
 */
using HolodeckClient.Event;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils.Interfaces;
using System;
using System.Windows.Input;

namespace HolodeckClient.RemoteBackpack.ViewModels
{
    public class BackpackConfigWindowViewModel : BindableBase, ICloseable
    {
        /// <summary>
        /// Raised with a null sender and null arguments after Save or Close.
        /// </summary>
        public event EventHandler<EventArgs> RequestClose;

        /// <summary>
        /// The inverse of the running flag given to Initialize.
        /// </summary>
        public bool NoApplicationRunning { get => noApplicationRunning; set => SetProperty(ref noApplicationRunning, value); }
        bool noApplicationRunning;

        public string MacAddress { get => macAddress; set => SetProperty(ref macAddress, value); }
        string macAddress;

        /// <summary>
        /// The three name arrays come from Enum.GetNames. Each Selected* value is an index into
        /// them; EnumExtensions.IndexOfValue and ValueAtIndex map it to and from the enum value, whose values need not run
        /// 0..n-1 (Custom is 99).
        /// </summary>
        public string[] UserPrefabTypes { get => userPrefabTypes; set => SetProperty(ref userPrefabTypes, value); }
        string[] userPrefabTypes;

        public int SelectedUserPrefabType { get => selectedUserPrefabType; set => SetProperty(ref selectedUserPrefabType, value); }
        int selectedUserPrefabType;

        public string[] InputDevices { get => inputDevices; set => SetProperty(ref inputDevices, value); }
        string[] inputDevices;

        public int SelectedInputDevice { get => selectedInputDevice; set => SetProperty(ref selectedInputDevice, value); }
        int selectedInputDevice;

        public string[] TrackingTypes { get => trackingTypes; set => SetProperty(ref trackingTypes, value); }
        string[] trackingTypes;

        /// <summary>
        /// Each set recomputes ShowMotive, which is true only when the index maps to
        /// TrackingType.OptiTrack; an index outside the names gets the fallback -1 instead of a
        /// real value.
        /// </summary>
        public int SelectedTrackingType
        {
            get => selectedTrackingType;
            set
            {
                SetProperty(ref selectedTrackingType, value);

                ShowMotive = EnumExtensions.ValueAtIndex(typeof(TrackingType), selectedTrackingType, -1) == (int)TrackingType.OptiTrack;
            }
        }
        int selectedTrackingType;

        public bool ShowMotive { get => showMotive; set => SetProperty(ref showMotive, value); }
        /// <summary>
        /// Starts true, but Initialize always sets SelectedTrackingType, which recomputes it.
        /// </summary>
        bool showMotive = true;

        public string MotiveIP { get => motiveIP; set => SetProperty(ref motiveIP, value); }
        string motiveIP;

        /// <summary>
        /// Motive rigid-body IDs; Initialize sets all four to -1 when no client matches the MAC
        /// address.
        /// </summary>
        public int HmdID { get => hmdID; set => SetProperty(ref hmdID, value); }
        int hmdID;

        public int BackpackID { get => backpackID; set => SetProperty(ref backpackID, value); }
        int backpackID;

        public int LeftControllerID { get => leftControllerID; set => SetProperty(ref leftControllerID, value); }
        int leftControllerID;

        public int RightControllerID { get => rightControllerID; set => SetProperty(ref rightControllerID, value); }
        int rightControllerID;

        public ICommand SaveCommand { get => saveCommand; set => SetProperty(ref saveCommand, value); }
        ICommand saveCommand;

        public ICommand CloseCommand { get => closeCommand; set => SetProperty(ref closeCommand, value); }
        ICommand closeCommand;

        /// <summary>
        /// The client whose MAC address matched in Initialize, or null when none did; the
        /// single-target save writes to this object.
        /// </summary>
        public BackpackClient BackpackClient { get => backpackClient; set => SetProperty(ref backpackClient, value); }
        BackpackClient backpackClient;

        public BackpackConfigWindowViewModel()
        {
            // Save writes the settings and then closes; Close only closes, leaving the
            // configuration as it was.
            SaveCommand = new RelayCommand((_) => { SaveSettings(); RequestClose?.Invoke(null, null); });
            CloseCommand = new RelayCommand((_) => { RequestClose?.Invoke(null, null); });
        }

        public void Initialize(string macAddress, bool isApplicationRunning)
        {
            MacAddress = macAddress;

            NoApplicationRunning = !isApplicationRunning;
            UserPrefabTypes = Enum.GetNames(typeof(UserPrefabType));
            InputDevices = Enum.GetNames(typeof(User.InputDevice));
            TrackingTypes = Enum.GetNames(typeof(TrackingType));

            // The client is looked up under the same lock the other code holds while it walks the
            // shared client list.
            lock (LSRemoteBackpackManager.backpackClients)
                BackpackClient = LSRemoteBackpackManager.backpackClients.Find((x) => { return x.macAddress == macAddress; });

            if (BackpackClient != null)
            {
                // IndexOfValue turns each stored enum value into its position in the name arrays,
                // which is what the selectors bind to.
                SelectedUserPrefabType = EnumExtensions.IndexOfValue(typeof(UserPrefabType), BackpackClient.unityStartConfig.userPrefabType);
                SelectedInputDevice = EnumExtensions.IndexOfValue(typeof(User.InputDevice), backpackClient.unityStartConfig.inputDevice);
                SelectedTrackingType = EnumExtensions.IndexOfValue(typeof(TrackingType), BackpackClient.unityStartConfig.trackingType);

                MotiveIP = BackpackClient.unityStartConfig.motiveIP;
                HmdID = BackpackClient.unityStartConfig.motiveHMDID;
                BackpackID = BackpackClient.unityStartConfig.motiveBackpackID;
                LeftControllerID = BackpackClient.unityStartConfig.motiveLeftControllerID;
                RightControllerID = BackpackClient.unityStartConfig.motiveRightControllerID;
            }
            else
            {
                // Without a matching client, each selector starts at the first name, the IP comes
                // from LSSettings, and every ID is -1.
                SelectedUserPrefabType = 0;
                SelectedInputDevice = 0;
                SelectedTrackingType = 0;

                MotiveIP = LSSettings.MotiveIP;
                HmdID = -1;
                BackpackID = -1;
                LeftControllerID = -1;
                RightControllerID = -1;
            }
        }

        /// <summary>
        /// In apply-to-all mode the same field values go to every registered client, and each
        /// client's own MAC address is used to find its user.
        /// </summary>
        private void SaveSettings()
        {
            if (!LSRemoteBackpackManager.applyOnAll)
            {
                SaveSettings(BackpackClient, macAddress);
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
                                    SaveSettings(bpClient, bpClient.macAddress);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception is logged in red and stops this client's save, so the steps before the
        /// failure stay applied.
        /// </summary>
        private void SaveSettings(BackpackClient bpClient, string mac)
        {
            try
            {
                // The Motive IP is kept in the settings too, because sending the start config fills
                // it in from there.
                LSSettings.MotiveIP = MotiveIP;
                bpClient.unityStartConfig.motiveIP = MotiveIP;
                bpClient.unityStartConfig.motiveHMDID = HmdID;
                bpClient.unityStartConfig.motiveBackpackID = BackpackID;
                bpClient.unityStartConfig.motiveLeftControllerID = LeftControllerID;
                bpClient.unityStartConfig.motiveRightControllerID = RightControllerID;

                // ValueAtIndex turns each index back into an enum value; the current value is the
                // fallback, so an out-of-range index keeps the old setting.
                bpClient.unityStartConfig.userPrefabType = EnumExtensions.ValueAtIndex(typeof(UserPrefabType), SelectedUserPrefabType, bpClient.unityStartConfig.userPrefabType);
                bpClient.unityStartConfig.inputDevice = EnumExtensions.ValueAtIndex(typeof(User.InputDevice), SelectedInputDevice, bpClient.unityStartConfig.inputDevice);
                bpClient.unityStartConfig.trackingType = EnumExtensions.ValueAtIndex(typeof(TrackingType), SelectedTrackingType, bpClient.unityStartConfig.trackingType);

                // The user is matched by MAC address; when none matches, only the client's start
                // config changes.
                LSUser user = LSUserManager.users.Find((x) => { return x.Info.macAddress == mac; });
                if (user != null)
                {
                    user.Info.userPrefabType = bpClient.unityStartConfig.userPrefabType;
                    user.Info.inputDevice = bpClient.unityStartConfig.inputDevice;
                    user.Info.trackingType = bpClient.unityStartConfig.trackingType;
                }

                // The local event carries the client and its updated start config.
                LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.REMOTEBACKPACK_UNITY_STARTCONFIG_CHANGED, bpClient, bpClient.unityStartConfig);
            }
            catch (Exception e)
            {
                LSConsole.WriteLine("[StartConfigWindow] " + e.Message, ConsoleColor.Red);
            }

        }
    }
}
