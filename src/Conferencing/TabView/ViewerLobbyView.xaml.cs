/*
 * Code-behind for the viewer lobby. It disables the join button after a click and polls
 * LSConferencingManager's download flag on a timer to re-enable it. It writes a hardware preset
 * into LSSettings after the user confirms. It also slows mouse-wheel scrolling in the invite info
 * box. Destroy forwards to the view model's Destroy so the parent can release it before removing
 * this control.
 */
using HolodeckControlCenter_UserInterface;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace HolodeckClient.Conferencing.TabView
{
    /// <summary>
    /// Interaction logic for ViewerLobbyView.xaml
    /// </summary>
    public partial class ViewerLobbyView : UserControl
    {


        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
 

        public ViewerLobbyView()
        {
            InitializeComponent();
        }

        public void Destroy()
        {
            TabViewModel.ViewerLobbyViewModel viewModel = this.DataContext as TabViewModel.ViewerLobbyViewModel;

            if (viewModel != null)
                viewModel.Destroy();
        }

        private void JoinButton_Click(object sender, RoutedEventArgs e)
        {
            // The first check comes 10 seconds after the click; while waitingForAppDownload stays
            // true, each tick shortens later checks to 5 seconds.
            timer.Interval = 10000;
            timer.Tick += timer_Tick;
            timer.Start();
            JoinButton.IsEnabled = false;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Joining is re-enabled only once no app download is pending. The stopped timer keeps
            // its 5-second interval until the next click resets it to 10 seconds.
            if (!LSConferencingManager.waitingForAppDownload)
            {
                JoinButton.IsEnabled = true;
                timer.Stop();
            }
            else
            {
                timer.Interval = 5000;
            }
        }



        private void HardwarePreset_Click(object sender, RoutedEventArgs e)
        {
            //Ask the user before overwriting the hardware settings
            MessageBoxHCC messageBox = new MessageBoxHCC("This will overwrite your current \"Hardware Settings\" found under Tools -> Configuration. Do you want to continue?", "Warning", true, false, false, "");
            var result = messageBox.ShowDialog();

            //Check if the MessageBox returned a value
            if (result != null && result == true){

                // The sender is compared by reference against the three preset buttons; any other
                // sender still reaches Save with the settings unchanged.
                if (sender == Vive)
                { 
                    LSSettings.TrackingType = (int)User.TrackingType.BaseStation;
                    LSSettings.InputDevice = (int)User.InputDevice.Vive;
                    LSSettings.UserPrefabType = (int)User.UserPrefabType.Vive;
                }
                else if (sender == Oculus)
                {
                    LSSettings.TrackingType = (int)User.TrackingType.BaseStation;
                    LSSettings.InputDevice = (int)User.InputDevice.OculusTouch;
                    LSSettings.UserPrefabType = (int)User.UserPrefabType.Oculus;
                }
                else if (sender == None)
                {
                    LSSettings.TrackingType = (int)User.TrackingType.None;
                    LSSettings.InputDevice = (int)User.InputDevice.MouseKeyboard;
                    LSSettings.UserPrefabType = (int)User.UserPrefabType.DesktopWalking;
                }

                LSSettings.Save();
            }
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void InviteInfoBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                // A wheel notch usually reports a Delta of 120, so each notch moves the box 60
                // units. A positive delta lowers the offset and scrolls up. Marking the event
                // handled stops the default scroll from also running.
                InviteInfoBox.ScrollToVerticalOffset(InviteInfoBox.VerticalOffset - e.Delta * 0.5);
            }
        }

        
    }
}
