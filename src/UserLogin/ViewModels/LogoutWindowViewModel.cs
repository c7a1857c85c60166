/*
 * Backs the logout window by preloading the name typed at login and the password read from the
 * registry, then offering two commands. Reconnect retries the login with those values, and
 * ContinueUnverified logs in as a guest under the local user's name and image. Both use the same
 * three callbacks, which either close the window or switch between ReconnectView and
 * FailedWebserverConnectionView through ShowReconnect and ShowFailedWebserverConnection.
 */
using HolodeckClient.Applications;
using HolodeckClient.Event;
using HolodeckClient.User;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils.Interfaces;
using System;
using System.Windows;
using System.Windows.Input;

namespace HolodeckClient.UserLogin.ViewModels
{
    /// <summary>
    /// Logout window shown when the session expired: log in again with the stored credentials
    /// (ReconnectView), or go on as an unverified guest (ContinueUnverifiedView). When the web
    /// server cannot be reached, FailedWebserverConnectionView replaces ReconnectView.
    /// </summary>
    public class LogoutWindowViewModel : BindableBase, ICloseable
    {
        public event EventHandler<EventArgs> RequestClose;

        private string username;
        private string password;
        /// <summary>
        /// Starts true so that no invalid-login notice shows before the first attempt.
        /// </summary>
        private bool validLogin = true;
        /// <summary>
        /// After any callback, exactly one of the two Show flags is true; the window opens on
        /// ReconnectView.
        /// </summary>
        private bool showReconnect = true;
        private bool showFailedWebserverConnection;

        public LogoutWindowViewModel()
        {
            username = LSLoginWindowViewModel.Instance.UsernameInput;
            // Kept only in the field; Reconnect sends it as it stands.
            password = LSLoginWindowViewModel.Instance.GetUserPasswordFromRegistry();

            ReconnectCommand = new RelayCommand(_ => Reconnect());
            ContinueUnverifiedCommand = new RelayCommand(_ => ContinueUnverified());
        }

        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        /// <summary>
        /// Starts with the stored password; ReconnectView's PasswordBox replaces it when typed in.
        /// </summary>
        public string Password
        {
            // Write-only, so the password is never bound back to the view.
            set => password = value;
        }

        public bool ValidLogin
        {
            get => validLogin;
            set => SetProperty(ref validLogin, value);
        }

        public bool ShowReconnect
        {
            get => showReconnect;
            set => SetProperty(ref showReconnect, value);
        }

        public bool ShowFailedWebserverConnection
        {
            get => showFailedWebserverConnection;
            set => SetProperty(ref showFailedWebserverConnection, value);
        }

        public ICommand ReconnectCommand { get; }
        public ICommand ContinueUnverifiedCommand { get; }

        void Reconnect()
        {
            // Clears the notice from the last failure before the retry; OnLoginFailed sets it
            // false again if this attempt fails too.
            ValidLogin = true;
            // Uses the saved https port of the web server, passed as text.
            LSUserLoginController.LoginUser(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort.ToString(), Username, password, true, OnLoggedIn, OnLoginFailed, OnWebserverUnreachable);
        }

        void ContinueUnverified()
        {
            LSUser user = LSUserManager.localUser;
            // Takes the first name, last name and image from the local user that is already shown.
            LSUserLoginController.LoginGuest("", "", user.Info.firstname, user.Info.lastname, user.ImageInfo.image, false, true, OnLoggedIn, OnLoginFailed, OnWebserverUnreachable);
        }

        // The login callbacks may arrive off the UI thread.
        void OnLoggedIn()
        {
            // Invoke blocks the calling thread until the UI thread has run both steps.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The login event goes out before the window asks to close.
                LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.LOGIN_DONE, LSUserManager.localUser.UserID);
                RequestClose?.Invoke(this, EventArgs.Empty);
            });
        }

        void OnLoginFailed()
        {
            // Returns from FailedWebserverConnectionView to ReconnectView if an earlier attempt
            // found the server unreachable.
            ShowFailedWebserverConnection = false;
            ShowReconnect = true;
            ValidLogin = false;
        }

        void OnWebserverUnreachable()
        {
            ShowReconnect = false;
            ShowFailedWebserverConnection = true;
            // The event carries the username that was tried.
            LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.FAILED_WEBSERVER_CONNECTION, Username);
        }
    }
}
