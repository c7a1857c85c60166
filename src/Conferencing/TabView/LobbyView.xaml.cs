using HolodeckClient.Applications;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HolodeckClient.Conferencing.TabView
{
    /// <summary>
    /// This class defines the interaction logic for the LobbyView.
    /// The room creation ui will be shown
    /// </summary>
    public partial class LobbyView : UserControl
    {
        #region Accessor / Get|Set
        /// <summary>
        /// Read straight from the PasswordBox because its Password is not a dependency property and
        /// cannot be bound. LobbyViewModel.OnCreateRoom gets it through this view, which is passed
        /// as the command parameter.
        /// </summary>
        public string RoomPassword
        {
            get { return RoomPasswordBox.Password; }
        }

        #endregion Accessor / Get|Set

        #region Public Functions
        public LobbyView()
        {
            // the constructor initializes the graphical elements
            InitializeComponent();

            //update the application selection combo box
            UpdateApplicationSelectionBox();

            // set a listener for cahnged applications
            LSApplicationManager.applicationsChangedListener += OnApplicationListChanged;
        }

        /// <summary>
        /// The application manager's event is static and keeps this view alive until it is removed
        /// here. The view model's own static subscriptions are removed through its Destroy.
        /// </summary>
        public void Destroy()
        {
            //remove applications changed listener
            LSApplicationManager.applicationsChangedListener -= OnApplicationListChanged;

            //destroy the data context
            var viewModel = this.DataContext as TabViewModel.LobbyViewModel;
            if (viewModel != null)
                viewModel.Destroy();
        }
        #endregion Public Functions

        #region Private Function
        private void OnApplicationListChanged()
        {
            UpdateApplicationSelectionBox();
        }

        private void UpdateApplicationSelectionBox()
        {
            var viewModel = this.DataContext as TabViewModel.LobbyViewModel;

            // Falls back to the first application only while nothing is selected, so a selection
            // restored from LastApplicationID or made by the user is kept.
            if (viewModel != null)
                if (viewModel.Applications != null && viewModel.Applications.Count > 0 && VRAppComboBox.SelectedIndex == -1)
                    viewModel.SelectedApplication = viewModel.Applications[0];
        }

        /// <summary>
        /// PasswordBox is not a TextBox, so the password is never trimmed; only the session name
        /// is.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            //remove whitespace
            if (sender is TextBox)
                (sender as TextBox).Text = (sender as TextBox).Text.Trim();
        }

        private void GridRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //removes focus from input boxes when clicking into empty space
            Keyboard.ClearFocus();
        }

        #endregion Private Function
    }
}
