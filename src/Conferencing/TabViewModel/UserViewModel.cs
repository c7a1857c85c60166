/*
 * Bindable row for one participant in the session's user list. It holds image, name, workspace and
 * hardware strings, and each setter goes through SetProperty so bound views are notified of
 * changes.
 */
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Conferencing.TabViewModel
{
    public class UserViewModel : BindableBase
    {
        private string userImage;
        private string userName;
        private string workspace;
        private string hardware;

        #region Properties

        public string UserImage
        {
            get { return userImage; }
            set { SetProperty(ref this.userImage, value); }
        }

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref this.userName, value); }
        }

        public string Workspace
        {
            get { return workspace; }
            set { SetProperty(ref this.workspace, value); }
        }

        public string Hardware
        {
            get { return hardware; }
            set { SetProperty(ref this.hardware, value); }
        }

        #endregion
    }
}
