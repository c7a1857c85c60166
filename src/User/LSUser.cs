using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.User
{
    /// <summary>
    /// One participant: id, info, token and image. Row view models follow it through
    /// PropertyChanged ("Info", "Workspace", "UserControllerType", "IsEditable", "Image").
    /// Role changes are announced by LSUserManager's role listeners instead, so that a row can
    /// show them without sending them back.
    /// </summary>
    public class LSUser : BindableBase
    {
        public string UserID { get; private set; }
        public LSUserInfoDescription Info { get; private set; }
        public string Token { get; private set; }
        public LSUserImageDescription ImageInfo { get; private set; }

        public LSUser(string userID, LSUserInfoDescription info)
        {
            UserID = userID;
            Info = info;
        }

        public void AssignToken(string token)
        {
            Token = token;
        }

        public void AssignUserInfo(LSUserInfoDescription info)
        {
            Info = info;
            OnPropertyChanged("Info");
            OnPropertyChanged("Workspace");
            OnPropertyChanged("UserControllerType");
            OnPropertyChanged("IsEditable");
        }

        public void AssignUserImage(LSUserImageDescription image)
        {
            ImageInfo = image;
            OnPropertyChanged("Image");
        }

        public void AssignUserRole(int role)
        {
            Info.userRightsLevel = role;
        }
    }
}
