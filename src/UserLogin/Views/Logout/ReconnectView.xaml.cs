/*
 * Reconnect form that pushes every password typed into its PasswordBox into the
 * LogoutWindowViewModel it is bound to.
 */
using HolodeckClient.UserLogin.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace HolodeckClient.UserLogin.Views.Logout
{
    public partial class ReconnectView : UserControl
    {
        public ReconnectView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws unless DataContext is a LogoutWindowViewModel.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LogoutWindowViewModel)DataContext).Password = passwordBox.Password;
        }
    }
}
