/*
 * View model for the current conferencing session tab. ApplyModel copies a RoomDescription's name,
 * password state and custom properties into bindable fields, and the three commands forward close,
 * leave and invite to LSConferencingManager. The constructor subscribes to a static
 * LSRemoteBackpackManager event, so Destroy must be called to remove that subscription and to
 * destroy the nested UserManagerViewModel. Invite visibility is recomputed from IsHost and the
 * remaining remote client count whenever IsHost or that count changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using HolodeckClient.RemoteBackpack;
using HolodeckClient.User;
using HolodeckClient.User.TabViewModel;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Conferencing.TabViewModel
{
    public class SessionViewModel : BindableBase
    {
        private UserManagerViewModel userManagerViewModel = new UserManagerViewModel();
        private string sessionName;
        private bool isPublic;
        private string applicationName;
        private string applicationVersion;
        private bool isHost;
        private bool isInviteVisible;

        private ObservableCollection<UserViewModel> userList = new ObservableCollection<UserViewModel>();
        private ICommand closeSessionCommand;
        private ICommand inviteToSessionCommand;
        private ICommand leaveSessionCommand;

        public SessionViewModel()
        {
            CloseSessionCommand = new RelayCommand<string>(arg => { OnCloseSession(arg); });
            LeaveSessionCommand = new RelayCommand<string>(arg => { OnLeaveSession(arg); });
            InviteToSessionCommand = new RelayCommand<string>(arg => { OnInviteToSession(arg); });

            // Static event: without the matching removal in Destroy, this instance stays
            // referenced and keeps reacting after the tab is gone.
            LSRemoteBackpackManager.remoteUserClientNumberChanged += LSRemoteBackpackManager_remoteUserClientNumberChanged;
        }

        private void LSRemoteBackpackManager_remoteUserClientNumberChanged()
        {
            // The IsInviteVisible setter ignores the assigned false; the assignment only triggers
            // a recompute with the new remaining client count.
            IsInviteVisible = false;
        }

        internal void Destroy()
        {
            userManagerViewModel.Destroy();
            LSRemoteBackpackManager.remoteUserClientNumberChanged -= LSRemoteBackpackManager_remoteUserClientNumberChanged;
        }

        public void ApplyModel(RoomDescription roomDescription)
        {
            if (roomDescription == null)
            {
                LSConsole.WriteLine("[SessionViewModel] no roomDescription set", ConsoleColor.Red);
                return;
            }

            SessionName = roomDescription.Name;
            // A room with no hashed password, or only whitespace, is treated as public.
            IsPublic = string.IsNullOrWhiteSpace(roomDescription.HashedPassword);


            try
            {
                // Custom properties are keyed by the numeric value of the RoomProperties member
                // written as a string, not by the member's name.
                string creatorID = (string) roomDescription.CustomProperties[((int) RoomProperties.APP_HOST_ID).ToString()];
                IsHost = LSUserManager.localUser.UserID == creatorID;
            }
            catch (Exception)
            {
                // Any failure reading the host ID makes this client count as host: a missing key,
                // a non-string value, a null CustomProperties or a null local user.
                IsHost = true;
            }

            try
            {
                ApplicationName = (string) roomDescription.CustomProperties[((int) RoomProperties.APP_NAME).ToString()];
            }
            catch (Exception)
            {
                // A missing or non-string name or version shows the literal text "not set" instead
                // of failing ApplyModel.
                ApplicationName = "not set";
            }

            try
            {
                ApplicationVersion = (string) roomDescription.CustomProperties[((int) RoomProperties.APP_VERSION).ToString()];
            }
            catch (Exception)
            {
                ApplicationVersion = "not set";
            }
        }

        #region properties

        public UserManagerViewModel UserManagerViewModel
        {
            get => userManagerViewModel;
            set => SetProperty(ref this.userManagerViewModel, value);
        }

        public string SessionName
        {
            get { return sessionName; }
            set { SetProperty(ref this.sessionName, value); }
        }

        public bool IsPublic
        {
            get { return isPublic; }
            set { SetProperty(ref this.isPublic, value); }
        }

        public string ApplicationName
        {
            get { return applicationName; }
            set { SetProperty(ref this.applicationName, value); }
        }

        public string ApplicationVersion
        {
            get { return applicationVersion; }
            set { SetProperty(ref this.applicationVersion, value); }
        }

        public bool IsHost
        {
            get { return isHost; }
            set
            {
                SetProperty(ref this.isHost, value);
                // Every set of IsHost is followed by a recompute of IsInviteVisible, so the invite
                // button follows host status.
                IsInviteVisible = false;
            }
        }

        public bool IsInviteVisible
        {
            get { return isInviteVisible; }
            // The setter ignores value. The stored flag is true only when this client is host and
            // LSRemoteBackpackManager reports a nonzero remaining client count, so any assignment
            // acts as a refresh.
            set { SetProperty(ref this.isInviteVisible, isHost && LSRemoteBackpackManager.RemainingRemoteClients != 0); }
        }

        public ObservableCollection<UserViewModel> UserList
        {
            get { return userList; }
            set { SetProperty(ref this.userList, value); }
        }

        public ICommand CloseSessionCommand
        {
            get { return closeSessionCommand; }
            set { SetProperty(ref this.closeSessionCommand, value); }
        }

        public ICommand InviteToSessionCommand
        {
            get { return inviteToSessionCommand; }
            set { SetProperty(ref this.inviteToSessionCommand, value); }
        }

        public ICommand LeaveSessionCommand
        {
            get { return leaveSessionCommand; }
            set { SetProperty(ref this.leaveSessionCommand, value); }
        }

        #endregion

        /// <summary>
        /// Each of the three command handlers ignores its string argument and calls a static
        /// LSConferencingManager method.
        /// </summary>
        private void OnLeaveSession(string arg)
        {
            LSConferencingManager.LeaveRoom();
        }

        private void OnCloseSession(string arg)
        {
            LSConsole.WriteLine("Close Session", ConsoleColor.Gray);
            LSConferencingManager.CloseSession();
        }

        private void OnInviteToSession(string arg)
        {
            LSConferencingManager.ShowInviteWindow();
        }
    }
}
