using System;
using System.Windows;

namespace HolodeckClient.User.WindowView
{
    /// <summary>
    /// Sets the user prefab, input device and tracking of another user of this holodeck and
    /// sends the changed info to the application.
    /// </summary>
    public partial class UserSetupView : Window
    {
        private readonly LSUser user;

        public UserSetupView(LSUser user)
        {
            InitializeComponent();
            this.user = user;
            Owner = Application.Current.MainWindow;

            userName.Text = user.Info.firstname + " " + user.Info.lastname;
            userPrefabType.ItemsSource = Enum.GetValues(typeof(UserPrefabType));
            userPrefabType.SelectedItem = (UserPrefabType)user.Info.userPrefabType;
            inputDevice.ItemsSource = Enum.GetValues(typeof(InputDevice));
            inputDevice.SelectedItem = (InputDevice)user.Info.inputDevice;
            trackingType.ItemsSource = Enum.GetValues(typeof(TrackingType));
            trackingType.SelectedItem = (TrackingType)user.Info.trackingType;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (userPrefabType.SelectedItem != null)
                user.Info.userPrefabType = (int)userPrefabType.SelectedItem;
            if (inputDevice.SelectedItem != null)
                user.Info.inputDevice = (int)inputDevice.SelectedItem;
            if (trackingType.SelectedItem != null)
                user.Info.trackingType = (int)trackingType.SelectedItem;

            // Refreshes the user's row, then tells the application.
            user.AssignUserInfo(user.Info);
            LSUserManager.DispatchAssignUserInfo(user.UserID, user.Info);
            Close();
        }
    }
}
