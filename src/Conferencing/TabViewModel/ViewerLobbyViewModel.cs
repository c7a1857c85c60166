/*
 * Lobby view model a viewer uses before joining a conference through an invite. It lists active
 * capture and render devices through NAudio's Core Audio enumerator, keeps the chosen microphone,
 * workspace color and mic-on-start choice in LSSettings, and passes an invite string to
 * LSConferencingManager. The constructor subscribes to two static LSConferencingManager events and
 * registers for endpoint notifications, so each device add, removal, state change or default
 * change rebuilds the device lists. Destroy undoes all three and disposes the enumerator. A
 * parseable invite code on MainWindow at construction switches joining from the typed code to that
 * code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using HolodeckClient.Applications;
using HolodeckClient.Event;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using HolodeckControlCenter_UserInterface;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json;

namespace HolodeckClient.Conferencing.TabViewModel
{
    class ViewerLobbyViewModel : LobbyViewModel, IMMNotificationClient
    {
        /// <summary>
        /// Starts as an empty array so bindings and the Length check in TryJoinInvitation work
        /// before the first refresh.
        /// </summary>
        private MMDevice[] mMics = new MMDevice[0];
        public MMDevice[] Mics
        {
            get { return mMics; }
            set { SetProperty(ref this.mMics, value); }
        }

        /// <summary>
        /// This is an index into Mics, not a device ID. RefreshAudioDevices can set it to -1 when
        /// neither the saved microphone nor the default microphone is active.
        /// </summary>
        private int selectedMic = 0;
        public int SelectedMic
        {
            get { return selectedMic; }
            set { SetProperty(ref this.selectedMic, value); }
        }

        private bool micActiveOnStart = true;

        public bool MicActiveOnStart
        {
            get { return micActiveOnStart; }
            set { SetProperty(ref this.micActiveOnStart, value); }
        }

        private MMDevice[] mAudio = new MMDevice[0];
        public MMDevice[] Audio
        {
            get { return mAudio; }
            set { SetProperty(ref this.mAudio, value); }
        }

        private int selectedAudio = 0;
        public int SelectedAudio
        {
            get { return selectedAudio; }
            set { SetProperty(ref this.selectedAudio, value); }
        }

        private string invCodeInput;
        public string InvCodeInput
        {
            get { return invCodeInput; }
            set { SetProperty(ref this.invCodeInput, value); }
        }

        private Color workspaceColor;
        public Color WorkspaceColor
        {
            get { return workspaceColor; }
            set { SetProperty(ref this.workspaceColor, value); }
        }

        private bool canJoin = true;
        public bool CanJoin
        {
            get { return canJoin; }
            set { SetProperty(ref this.canJoin, value); }
        }

        private string invitedGameName = "";
        public string InvitedGameName
        {
            get { return invitedGameName; }
            set { SetProperty(ref this.invitedGameName, value); }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value. The constructor collapses it when
        /// MainWindow carries a parseable invite, and TryJoinInvitation uses this value to pick
        /// which invite string to join with.
        /// </summary>
        private Visibility invitedGameVisible;
        public Visibility InvitedGameVisible
        {
            get { return invitedGameVisible; }
            set { SetProperty(ref this.invitedGameVisible, value); }
        }

        private MMDeviceEnumerator audioDevices;

        private ICommand joinCommand;
        public ICommand JoinCommand
        {
            get { return joinCommand; }
            set { SetProperty(ref this.joinCommand, value); }
        }

        private ICommand selectColorCommand;
        public ICommand SelectColorCommand
        {
            get { return selectColorCommand; }
            set { SetProperty(ref this.selectColorCommand, value); }
        }

        private ICommand generateTestCodeCommand;
        public ICommand GenerateTestCodeCommand
        {
            get { return generateTestCodeCommand; }
            set { SetProperty(ref this.generateTestCodeCommand, value); }
        }

        public ViewerLobbyViewModel()
        {
            this.JoinCommand = new RelayCommand(this.TryJoinInvitation);
            this.GenerateTestCodeCommand = new RelayCommand(this.GenerateTestCode);
            this.SelectColorCommand = new RelayCommand(this.SelectColor);

            LSConferencingManager.roomInfosChangedListener += OnRoomInfosChanged;
            LSConferencingManager.connectionChangedListener += OnConnectionChanged;

            // MicActiveOnStart is loaded from the MicMutedOnStart setting and written back to that
            // same setting in TryJoinInvitation.
            MicActiveOnStart = LSSettings.MicMutedOnStart;
            WorkspaceColor = Helper.RGBAToColor(LSSettings.WorkspaceColor);

            if (MainWindow.InviteCode != null)
            {
                InviteInformation info = LSConferencingManager.ParseInviteInfo(MainWindow.InviteCode);
                // If ParseInviteInfo returns null, the typed-code path stays active.
                if (info != null)
                {
                    InvitedGameName = "Invited Game: " + RoomDescription.ConvertRoomname(info.RoomName);
                    InvitedGameVisible = Visibility.Collapsed;
                }
            }

            audioDevices = new MMDeviceEnumerator();

            // Devices are listed once before registering for notifications; later changes arrive
            // through the IMMNotificationClient members below.
            RefreshAudioDevices();

            audioDevices.RegisterEndpointNotificationCallback(this);
        }

        /// <summary>
        /// Called from the view's Destroy: removes the listeners of the constructor.
        /// </summary>
        public new void Destroy()
        {
            base.Destroy();
            LSConferencingManager.roomInfosChangedListener -= OnRoomInfosChanged;
            LSConferencingManager.connectionChangedListener -= OnConnectionChanged;
            // Unregistering before Dispose stops Core Audio from calling back into this instance
            // after the enumerator is released.
            audioDevices.UnregisterEndpointNotificationCallback(this);
            audioDevices.Dispose();
        }

        private void RefreshAudioDevices()
        {
            // The blocking Invoke runs this on the WPF UI thread, since notification callbacks can
            // arrive on other threads and this code updates bound properties.
            Application.Current.Dispatcher.Invoke(
                    (Action) (() =>
                    {
                        // Any exception is only logged; whatever was assigned before the failure
                        // stays in place.
                        try
                        {
                            var devices = new List<MMDevice>();

                            foreach (MMDevice mic in audioDevices.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                            {
                                devices.Add(mic);
                            }

                            Mics = devices.ToArray();
                            devices.Clear();

                            foreach (MMDevice device in audioDevices.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                            {
                                devices.Add(device);
                            }

                            Audio = devices.ToArray();

                            // A second enumerator supplies the defaults: the console render device
                            // and the communications capture device.
                            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                            MMDevice defaultAudio = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                            MMDevice defaultMic = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications);

                            string micSettings = LSSettings.DefaultMicrophoneDevice;

                            for (int i = 0; i < Mics.Length; i++)
                            {
                                if (Mics[i].ID == (string.IsNullOrEmpty(micSettings) ? defaultMic.ID : micSettings))
                                {
                                    SelectedMic = i;
                                }
                            }

                            // For example, with an empty saved microphone setting, the default
                            // communications mic is searched. With a saved ID that is no longer
                            // active, FindIndex returns -1 and the next line falls back to the
                            // default mic's index, which is still -1 if that mic is missing too.
                            SelectedMic = Array.FindIndex(Mics, m => m.ID == (string.IsNullOrEmpty(micSettings) ? defaultMic.ID : micSettings));
                            if (SelectedMic == -1) SelectedMic = Array.FindIndex(Mics, m => m.ID == defaultMic.ID);

                            SelectedAudio = Array.FindIndex(Audio, m => m.ID == defaultAudio.ID);
                        }
                        catch
                        {
                            LSConsole.WriteLine("Error during RefreshAudioDevices", ConsoleColor.Gray);
                        }
                    }
                )
            );
        }

        /// <summary>
        /// Builds a sample invite with fixed server addresses and ports, the local user's ID as
        /// host and a fresh ShortGuid invite code. Its JSON goes into InvCodeInput so it can be
        /// joined through the typed-code path.
        /// </summary>
        private void GenerateTestCode(object obj)
        {
            InviteInformation info = new InviteInformation()
            {
                ConferencingIP = "203.0.113.10",
                WebserverIP = "203.0.113.10",
                ConferencingPort = 5055,
                WebserverPort = 443,
                HostID = LSUserManager.localUser.UserID,
                InviteCode = SharedClasses.Utils.ShortGuid.NewGuid(),
                Token = "<TEST_TOKEN>"
            };

            InvCodeInput = JsonConvert.SerializeObject(info);
        }

        public void TryJoinInvitation(object param)
        {
            // micMuted is stored as a short: 0 when the mic should be live at start, 1 when muted.
            LSApplicationManager.micMuted = (short)(MicActiveOnStart ? 0 : 1);
            LSSettings.MicMutedOnStart = MicActiveOnStart;

            // The chosen mic is saved only when devices are listed. Its friendly name goes to
            // LSApplicationManager and its ID to the settings, which RefreshAudioDevices later
            // matches against.
            if (Mics != null && Mics.Length > 0 && SelectedMic < Mics.Length)
            {
                LSApplicationManager.defaultMicID = Mics[SelectedMic].FriendlyName;
                LSSettings.DefaultMicrophoneDevice = Mics[SelectedMic].ID;
                LSSettings.Save();
            }

            // Visible means no invite came from MainWindow, so the typed or generated InvCodeInput
            // is used; otherwise the startup invite code is joined.
            if (InvitedGameVisible == Visibility.Visible)
                LSConferencingManager.ParseAndApplyInvitationInformation(InvCodeInput);
            else
                LSConferencingManager.ParseAndApplyInvitationInformation(MainWindow.InviteCode);
        }

        public void SelectColor(object param)
        {
            ColorPickerHCC picker = new ColorPickerHCC(WorkspaceColor);
            // ShowDialog blocks until the picker closes; the color is stored and saved only on a
            // true result, not on false or null.
            bool? pickerResult = picker.ShowDialog();
            if (pickerResult.HasValue && pickerResult.Value == true)
            {
                WorkspaceColor = picker.SelectedColor;
                LSSettings.WorkspaceColor = Helper.ColorToRGBA(WorkspaceColor);
                LSSettings.Save();
            }
        }

        /// <summary>
        /// Stores the color without calling LSSettings.Save and notifies the remote UI module with
        /// a local WORKSPACE_CHANGED event.
        /// </summary>
        private void SaveWorkspaceSettings()
        {
            LSSettings.WorkspaceColor = Helper.ColorToRGBA(WorkspaceColor);
            LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.WORKSPACE_CHANGED);
        }

        private void OnConnectionChanged(LSPhotonConnectionState connectionState)
        {
            switch (connectionState)
            {
                case LSPhotonConnectionState.DISCONNECTED:
                    break;
                case LSPhotonConnectionState.CONNECTING:
                    break;
                case LSPhotonConnectionState.CONNECTED:
                    break;
                default:
                    break;
            }
        }

        private void OnRoomInfosChanged()
        {
        }

        #region MMNotificationClient

        /// <summary>
        /// Every device notification except property changes rebuilds both lists and re-selects
        /// from the saved or default device, so any microphone choice not yet saved by
        /// TryJoinInvitation is replaced.
        /// </summary>
        void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            RefreshAudioDevices();
        }

        void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId)
        {
            RefreshAudioDevices();
        }

        void IMMNotificationClient.OnDeviceRemoved(string deviceId)
        {
            RefreshAudioDevices();
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            RefreshAudioDevices();
        }

        /// <summary>
        /// Property value changes do not trigger a refresh.
        /// </summary>
        void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            
        }

        #endregion
    }
}
