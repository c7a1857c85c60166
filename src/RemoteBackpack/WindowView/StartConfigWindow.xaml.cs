/*
 * Lets the user edit one backpack client's start configuration through the shared
 * LSStartConfigWindowModel singleton. The constructor copies the client's current values into that
 * model before binding the window to it. Save checks the four tracking IDs, writes every field
 * back to the client, stores the IP in LSSettings and sends the config through
 * LSRemoteBackpackManager. Discard closes the window without writing anything. Text boxes are
 * outlined in red while their text isn't a valid integer.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SharedClasses;

namespace HolodeckClient.RemoteBackpack.WindowView
{
    /// <summary>
    /// Interaction logic for StartConfigWindow.xaml
    /// </summary>
    public partial class StartConfigWindow : Window
    {
        BackpackClient backpackClient;

        /// <summary>
        /// Initialize runs before InitializeComponent, so the bindings see this client's values and
        /// not whatever the singleton held from an earlier window.
        /// </summary>
        public StartConfigWindow(BackpackClient backpackClient)
        {
            this.backpackClient = backpackClient;

            Initialize();
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, this.OnCloseWindow));
            // The DataContext is shared by every instance of this window, so edits live in one
            // static model and not per window.
            DataContext = LSStartConfigWindowModel.Instance;
        }

        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// The numeric IDs become strings here because the text boxes edit text. OnSave parses them
        /// back.
        /// </summary>
        public void Initialize()
        {
            LSStartConfigWindowModel.Instance.MotiveIP = backpackClient.unityStartConfig.motiveIP;
            LSStartConfigWindowModel.Instance.HmdID = backpackClient.unityStartConfig.motiveHMDID.ToString();
            LSStartConfigWindowModel.Instance.BackpackID = backpackClient.unityStartConfig.motiveBackpackID.ToString();
            LSStartConfigWindowModel.Instance.LeftControllerID = backpackClient.unityStartConfig.motiveLeftControllerID.ToString();
            LSStartConfigWindowModel.Instance.RightControllerID = backpackClient.unityStartConfig.motiveRightControllerID.ToString();
            LSStartConfigWindowModel.Instance.UserPrefabType = backpackClient.unityStartConfig.userPrefabType;
            LSStartConfigWindowModel.Instance.InputDevice = backpackClient.unityStartConfig.inputDevice;
            LSStartConfigWindowModel.Instance.TrackingType = backpackClient.unityStartConfig.trackingType;
        }

        /// <summary>
        /// An ID that is not a whole number keeps the window open and changes nothing. Any
        /// exception in sending is logged and the window still closes.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty or non-numeric text, or a value out of int range, is refused before
                // anything is written.
                if (!int.TryParse(LSStartConfigWindowModel.Instance.HmdID, out int hmdID) || !int.TryParse(LSStartConfigWindowModel.Instance.BackpackID, out int backpackID)
                    || !int.TryParse(LSStartConfigWindowModel.Instance.LeftControllerID, out int leftControllerID) || !int.TryParse(LSStartConfigWindowModel.Instance.RightControllerID, out int rightControllerID))
                    return;
                // The IP is also stored as a global setting, not just in this client's config.
                LSSettings.MotiveIP = LSStartConfigWindowModel.Instance.MotiveIP;
                backpackClient.unityStartConfig.motiveIP = LSStartConfigWindowModel.Instance.MotiveIP;
                backpackClient.unityStartConfig.motiveHMDID = hmdID;
                backpackClient.unityStartConfig.motiveBackpackID = backpackID;
                backpackClient.unityStartConfig.motiveLeftControllerID = leftControllerID;
                backpackClient.unityStartConfig.motiveRightControllerID = rightControllerID;
                backpackClient.unityStartConfig.userPrefabType = LSStartConfigWindowModel.Instance.UserPrefabType;
                backpackClient.unityStartConfig.inputDevice = LSStartConfigWindowModel.Instance.InputDevice;
                backpackClient.unityStartConfig.trackingType = LSStartConfigWindowModel.Instance.TrackingType;

                // The client's local config is updated before sending. If the send throws, those
                // changes stay and the catch still closes the window.
                LSRemoteBackpackManager.SendUnityStartConfig(backpackClient, backpackClient.unityStartConfig);

                SystemCommands.CloseWindow(this);
            }
            catch (Exception ex)
            {
                Utils.LSConsole.WriteLine("[StartConfigWindow] " + ex.Message, ConsoleColor.Red);
                SystemCommands.CloseWindow(this);
            }
        }

        private void OnDiscard(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // One optional minus sign and at least one digit, within int range, as OnSave needs.
            string pattern = "^-?[0-9]+$";

            // On valid input only the thickness is reset. The brush stays red, so the thickness is
            // what marks the box as flagged.
            if (CheckValue(textBox.Text, pattern) && int.TryParse(textBox.Text, out _))
            {
                if (textBox.BorderBrush == Brushes.Red)
                    textBox.BorderThickness = new Thickness(0);
                return;
            }
            else if (textBox.BorderBrush == Brushes.Red &&
                textBox.BorderThickness.Bottom != 0)
                return;

            textBox.BorderBrush = Brushes.Red;
            textBox.BorderThickness = new Thickness(1);
        }

        /// <summary>
        /// Builds a new Regex on every call. IgnoreCase doesn't change the result for the digit
        /// pattern used here.
        /// </summary>
        private bool CheckValue(string value, string pattern)
        {
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            if (regex.IsMatch(value))
                return true;
            else
                return false;
        }
    }
}
