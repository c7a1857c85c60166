using System.Collections.ObjectModel;
using System.Linq;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.User.TabViewModel
{
    /// <summary>
    /// Participants list of the session view: one UserViewModel row per LSUser, kept in step
    /// through LSUserManager's listeners. The listeners are invoked on the UI thread.
    /// Destroy must be called when the list is discarded.
    /// </summary>
    public class UserManagerViewModel : BindableBase
    {
        private ObservableCollection<UserViewModel> users = new ObservableCollection<UserViewModel>();

        public ObservableCollection<UserViewModel> Users
        {
            get { return users; }
            set { SetProperty(ref users, value); }
        }

        public UserManagerViewModel()
        {
            LSUserManager.userAddedListeners += OnUserAdded;
            LSUserManager.userRemovedListeners += OnUserRemoved;
            LSUserManager.userAssignedListeners += OnUserAssigned;
            LSUserManager.userAssignedRoleListeners += OnUserAssignedRole;

            foreach (LSUser user in LSUserManager.users)
                OnUserAdded(user);
        }

        public void Destroy()
        {
            LSUserManager.userAddedListeners -= OnUserAdded;
            LSUserManager.userRemovedListeners -= OnUserRemoved;
            LSUserManager.userAssignedListeners -= OnUserAssigned;
            LSUserManager.userAssignedRoleListeners -= OnUserAssignedRole;

            foreach (UserViewModel row in Users)
                row.Destroy();
            Users.Clear();
        }

        private UserViewModel GetRow(LSUser user)
        {
            return Users.FirstOrDefault(x => x.User.UserID == user.UserID);
        }

        private void OnUserAdded(LSUser user)
        {
            UserViewModel row = new UserViewModel();
            row.Initialize(user);
            Users.Add(row);
        }

        private void OnUserRemoved(LSUser user)
        {
            UserViewModel row = GetRow(user);
            if (row == null)
                return;

            row.Destroy();
            Users.Remove(row);
        }

        /// <summary>
        /// Info and image changes reach the row through LSUser's PropertyChanged; the voice state
        /// and the role are taken over here.
        /// </summary>
        private void OnUserAssigned(LSUser user)
        {
            UserViewModel row = GetRow(user);
            if (row == null)
                return;

            row.IsTransmitting = user.Info.voiceSettings.voiceTransmitting;
            row.SetRoleNoUpdate(user);
        }

        private void OnUserAssignedRole(LSUser user)
        {
            GetRow(user)?.SetRoleNoUpdate(user);
        }
    }
}
