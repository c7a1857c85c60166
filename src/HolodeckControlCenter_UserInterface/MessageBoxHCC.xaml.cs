using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace HolodeckControlCenter_UserInterface
{
    /// <summary>
    /// Interaktionslogik für MessageBoxHCC.xaml
    /// </summary>
    public partial class MessageBoxHCC : Window
    {
        /// <summary>
        /// This field is public so the caller can read the entered values, such as Password, after
        /// the dialog closes.
        /// </summary>
        public MessageBoxHCCModel model;

        /// <summary>
        /// Shows simple message box without title and without "No" button
        /// </summary>
        public MessageBoxHCC(string _text) : this(_text, "", false, false, false, "")
        {
            
        }

        /// <summary>
        /// Shows message box with title and without "No" button
        /// </summary>
        public MessageBoxHCC(string _text, string _title) : this(_text, _title, false, false, false, "")
        {

        }

        /// <summary>
        /// Shows message box with title, optional "No" button and optional input boxes
        /// </summary>
        public MessageBoxHCC(string _text, string _title, bool _showNoButton, bool showPasswordInputBox = false, bool showInputBox = false, string InputBoxLabel = "")
        {
            // The model is created after the controls exist and then becomes the DataContext for
            // all bindings.
            InitializeComponent();

            model = new MessageBoxHCCModel()
            {
                Title = _title,
                Text = _text,
                ShowNoButton = _showNoButton,
                ShowPasswordInputBox = showPasswordInputBox,
                ShowInputBox = showInputBox,
                InputBoxLabelText = InputBoxLabel
            };

            DataContext = model;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                // DialogResult throws unless the window was opened with ShowDialog, so the modal
                // check guards it.
                DialogResult = true;
            }

            // Close the window 
            SystemCommands.CloseWindow(this);
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = false;
            }

            // Close the window 
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// Handles the close command binding 
        /// </summary>
        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox password = (PasswordBox)sender;
            // PasswordBox.Password is not a dependency property and cannot be bound. It is copied
            // into the model on every change instead.
            model.Password = password.Password;

        }
    }
}
