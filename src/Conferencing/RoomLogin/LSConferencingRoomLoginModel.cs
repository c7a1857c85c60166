/*
 * View model of the room password dialog. Accept hashes the typed password with SHA256 and, if it
 * matches the room's stored hash, joins the room and asks the window to close; Deny only asks to
 * close. RoomDescription and ApplicationID must be set before Accept runs.
 */
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils.Interfaces;
using System;
using System.Windows.Input;

namespace HolodeckClient.Conferencing.RoomLogin
{
    class LSConferencingRoomLoginModel : BindableBase, ICloseable
    {
        public event EventHandler<EventArgs> RequestClose;

        private string sessionName;
        private ICommand acceptCommand;
        private ICommand denyCommand;

        public RoomDescription RoomDescription;
        public string ApplicationID;

        private bool validPassword = true;

        public LSConferencingRoomLoginModel()
        {
            this.AcceptCommand = new RelayCommand(this.Accept);
            this.DenyCommand = new RelayCommand(_ => this.Deny());
        }

        public string SessionName
        {
            get { return sessionName; }
            set { SetProperty(ref this.sessionName, value); }
        }

        public bool ValidPassword
        {
            get { return validPassword; }
            set { SetProperty(ref this.validPassword, value); }
        }

        public ICommand AcceptCommand
        {
            get { return acceptCommand; }
            set { SetProperty(ref this.acceptCommand, value); }
        }

        public ICommand DenyCommand
        {
            get { return denyCommand; }
            set { SetProperty(ref this.denyCommand, value); }
        }

        private void Accept(object _parameter)
        {
            // The command parameter must be the LSConferencingRoomLogin window itself, because the
            // password is read from its password box. The password is trimmed before hashing, so "
            // abc " matches a hash made from "abc". An empty password, or a room with a blank
            // hash, always fails.
            if (!string.IsNullOrEmpty((_parameter as LSConferencingRoomLogin).RoomPassword) && !string.IsNullOrWhiteSpace(RoomDescription.HashedPassword) && RoomDescription.HashedPassword == Utils.Hashing.SHA256((_parameter as LSConferencingRoomLogin).RoomPassword.Trim()))
            {
                LSConferencingManager.JoinRoom(ApplicationID, RoomDescription.UniqueName);
                RequestClose?.Invoke(null, null);
            }
            else
            {
                // The dialog stays open and ValidPassword turns false so the view can show an
                // error; nothing here sets it back to true.
                ValidPassword = false;
            }
        }

        private void Deny()
        {
            this.RequestClose?.Invoke(null, null);
        }

    }
}
