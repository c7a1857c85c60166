/*
 * Runs the login window: it switches between a server-address view, a user login view and a guest
 * login view, checks that the server can be reached, and sends user or guest logins through
 * LSUserLoginController. Success, failure and timeout come back as callbacks. The constructor
 * picks the first view from the licence and invite-code state, restores the saved server address
 * and settings, then loads the saved user or guest data and starts a connection check. CanLogIn is
 * the shared guard that stops a second request while one is pending. Server address, remember
 * flags and optional credentials are kept DPAPI-encrypted under HKEY_CURRENT_USER, each subkey
 * with its own random entropy.
 */
using HolodeckClient.Utils;
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.UserLogin.ViewModels
{
    //class that handles logic of the login window
    public class LSLoginWindowViewModel : BindableBase
    {
        /// <summary>
        /// Set by the constructor, so it always points to the most recently built instance.
        /// </summary>
        public static LSLoginWindowViewModel Instance;

        /// <summary>
        /// Either "User" or "Guest". It decides which stored data the constructor loads and which
        /// view CheckConnectionAsync opens after a successful check.
        /// </summary>
        public string defaultView = "User";
        /// <summary>
        /// Toggled by RememberCommandUser and restored from the registry. On a successful user
        /// login it decides whether the credentials are encrypted and stored or deleted.
        /// </summary>
        public bool rememberUser;
        public bool rememberGuest;

        bool showUserLogin = true;
        private bool showGuestLogin;
        private bool showServerDomain;
        /// <summary>
        /// passwordInput holds the typed password: the PasswordInput setter writes it, and
        /// LoginUser checks and sends it.
        /// </summary>
        string usernameInput = "", passwordInput = "", passwordChars = "", firstnameInput, lastnameInput, workspaceNameInput, guestImageInput, ipInput;

        public delegate void OpenMainWindowDelegate();
        public delegate void SetLoginValidityDelegate(bool validity);
        /// <summary>
        /// canLogIn starts true and is the guard against sending two login requests. validLogin
        /// drives the error state through SetLoginValidity.
        /// </summary>
        bool validLogin = true, canLogIn = true, connectionEstablished, connectionActive, connectionError, inverseConnectionError;

        /// <summary>
        /// Built from the bundled icon once per instance. GuestImageInput returns it while no guest
        /// image has been set.
        /// </summary>
        string defaultGuestImageInput = Base64.BitmapToBase64(new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/NewUser_Large_128px.png")));

        string portInput = "443";

        /// <summary>
        /// Starts true so the status shows inactive before the first check. For codes 0, 1 and 2,
        /// SetConnectionStatus keeps exactly one of the three status flags true.
        /// </summary>
        bool connectionInactive = true;

        //constructor
        public LSLoginWindowViewModel()
        {
            Instance = this;

            ToggleShowUserLoginView = new RelayCommand((_) => { Show_UserLogin(); });

            ToggleShowGuestLoginView = new RelayCommand((_) => { Show_GuestLogin(); });

            ToggleShowServerDomainView = new RelayCommand((_) => { Show_ServerDomain(); });

            UserLoginCommand = new RelayCommand((_) => { LoginUser(); });

            UserLoginCallbackCommand = new RelayCommand((_) => { LoginUserCallback(); });

            RememberCommandUser = new RelayCommand((_) => { ToggleRememberUser(); });
            RememberCommandGuest = new RelayCommand((_) => { ToggleRememberGuest(); });

            GuestLoginCommand = new RelayCommand((_) => { LoginGuest(); });

            GuestImageLoadCommand = new RelayCommand((_) => { LoadGuestImage(null, null); });

            SkipServerdomainCommand = new RelayCommand((_) => { SkipServerdomain(); });

            CheckConnectionCommand = new RelayCommand((_) => { CheckConnectionAsync(false); });
            CheckConnectionStartCommand = new RelayCommand((_) => { CheckConnectionAsync(true); });

            CloseCommand = new RelayCommand<string>((string arg) => { OnClose(); });

            QuitCommand = new RelayCommand<string>((string arg) => { OnQuit(); });

            // A valid licence with no invite code opens the server view; in every other case the
            // guest view opens first.
            if (MainWindow.HasValidLic && MainWindow.InviteCode == null)
                Show_ServerDomain();
            else
                Show_GuestLogin();

            // Must run before the start check below, because it fills IpInput and PortInput, which
            // that check uses.
            DecryptServerdomainData();
            DecryptLoginPropertyData();
            // This condition is tested again here and replaces any View value
            // DecryptLoginPropertyData just read. Only the two remember flags from that read are
            // kept.
            if (MainWindow.HasValidLic && MainWindow.InviteCode == null)
                defaultView = "User";
            else
                defaultView = "Guest";

            if (defaultView == "User")
                DecryptUserLoginData();
            else
                DecryptGuestLoginData();

            // Runs with startLogin true, so a successful check switches views without the
            // one-second pause. If no IP was restored, the check returns at once and the first
            // view stays.
            CheckConnectionStartCommand.Execute(null);
        }

        public bool ShowUserLogin
        {
            get => showUserLogin;
            set => SetProperty(ref showUserLogin, value);
        }
        public bool ShowGuestLogin
        {
            get => showGuestLogin;
            set => SetProperty(ref showGuestLogin, value);
        }
        public bool ShowServerDomain
        {
            get => showServerDomain;
            set => SetProperty(ref showServerDomain, value);
        }
        public string UsernameInput
        {
            get => usernameInput;
            set => SetProperty(ref usernameInput, value);
        }
        public string PasswordInput
        {
            get => passwordChars;
            set => SetProperty(ref passwordInput, value);
        }
        public bool ValidLogin
        {
            get => validLogin;
            set => SetProperty(ref validLogin, value);
        }
        public bool CanLogIn
        {
            get => canLogIn;
            set => SetProperty(ref canLogIn, value);
        }

        public string FirstnameInput
        {
            get => firstnameInput;
            set => SetProperty(ref firstnameInput, value);
        }
        public string LastnameInput
        {
            get => lastnameInput;
            set => SetProperty(ref lastnameInput, value);
        }
        public string WorkspaceNameInput
        {
            get => workspaceNameInput;
            set => SetProperty(ref workspaceNameInput, value);
        }

        /// <summary>
        /// Falls back to the default icon while nothing is set, so readers of the property never
        /// see null, although the guestImageInput field itself can be null.
        /// </summary>
        public string GuestImageInput
        {
            get
            {
                if (guestImageInput != null)
                    return guestImageInput;
                return defaultGuestImageInput;
            }
            set => SetProperty(ref guestImageInput, value);
        }

        public string PortInput
        {
            get => portInput;
            // Changing the port clears ConnectionEstablished, so LoginUser will not send a request
            // until a new check succeeds for the edited address.
            set
            {
                SetProperty(ref portInput, value);
                ConnectionEstablished = false;
            }
        }

        public string IpInput
        {
            get => ipInput;
            // Same reset as PortInput. It also fires when DecryptServerdomainData restores the
            // saved IP.
            set
            {
                SetProperty(ref ipInput, value);
                ConnectionEstablished = false;
            }
        }

        public bool ConnectionEstablished
        {
            get => connectionEstablished;
            set => SetProperty(ref connectionEstablished, value);
        }

        public bool ConnectionInactive
        {
            get => connectionInactive;
            set => SetProperty(ref connectionInactive, value);
        }
        public bool ConnectionActive
        {
            get => connectionActive;
            set => SetProperty(ref connectionActive, value);
        }
        public bool ConnectionError
        {
            get => connectionError;
            // Also writes InverseConnectionError. Its getter is computed from connectionError, and
            // its backing field is only written here.
            set
            {
                SetProperty(ref connectionError, value);
                InverseConnectionError = !value;
            }
        }
        public bool InverseConnectionError
        {
            get { return !connectionError; }
            set => SetProperty(ref inverseConnectionError, value);
        }

        /// <summary>
        /// Each command below is assigned once in the constructor and wraps one private method.
        /// Commands ignore their parameter.
        /// </summary>
        ICommand toggleShowUserLoginView;
        public ICommand ToggleShowUserLoginView
        {
            get => toggleShowUserLoginView;
            set => SetProperty(ref toggleShowUserLoginView, value);
        }

        ICommand toggleShowGuestLoginView;
        public ICommand ToggleShowGuestLoginView
        {
            get => toggleShowGuestLoginView;
            set => SetProperty(ref toggleShowGuestLoginView, value);
        }
        ICommand toggleShowServerDomainView;
        public ICommand ToggleShowServerDomainView
        {
            get => toggleShowServerDomainView;
            set => SetProperty(ref toggleShowServerDomainView, value);
        }

        ICommand userLoginCommand;
        public ICommand UserLoginCommand
        {
            get => userLoginCommand;
            set => SetProperty(ref userLoginCommand, value);
        }
        ICommand userLoginCallbackCommand;
        public ICommand UserLoginCallbackCommand
        {
            get => userLoginCallbackCommand;
            set => SetProperty(ref userLoginCallbackCommand, value);
        }

        ICommand rememberCommandUser;
        public ICommand RememberCommandUser
        {
            get => rememberCommandUser;
            set => SetProperty(ref rememberCommandUser, value);
        }
        ICommand rememberCommandGuest;
        public ICommand RememberCommandGuest
        {
            get => rememberCommandGuest;
            set => SetProperty(ref rememberCommandGuest, value);
        }

        ICommand guestLoginCommand;
        public ICommand GuestLoginCommand
        {
            get => guestLoginCommand;
            set => SetProperty(ref guestLoginCommand, value);
        }

        ICommand guestImageLoadCommand;
        public ICommand GuestImageLoadCommand
        {
            get => guestImageLoadCommand;
            set => SetProperty(ref guestImageLoadCommand, value);
        }

        ICommand skipServerdomainCommand;
        public ICommand SkipServerdomainCommand
        {
            get => skipServerdomainCommand;
            set => SetProperty(ref skipServerdomainCommand, value);
        }

        ICommand checkConnectionCommand;
        public ICommand CheckConnectionCommand
        {
            get => checkConnectionCommand;
            set => SetProperty(ref checkConnectionCommand, value);
        }
        ICommand checkConnectionStartCommand;
        public ICommand CheckConnectionStartCommand
        {
            get => checkConnectionStartCommand;
            set => SetProperty(ref checkConnectionStartCommand, value);
        }

        ICommand closeCommand;
        public ICommand CloseCommand
        {
            get => closeCommand;
            set => SetProperty(ref closeCommand, value);
        }

        ICommand quitCommand;
        public ICommand QuitCommand
        {
            get => quitCommand;
            set => SetProperty(ref quitCommand, value);
        }

        //flips visible login view
        void Show_UserLogin()
        {
            // Each Show method clears the error state and sets exactly one of the three view
            // flags.
            SetLoginValidity(true);

            ShowUserLogin = true;
            ShowGuestLogin = false;
            ShowServerDomain = false;
        }
        void Show_GuestLogin()
        {
            SetLoginValidity(true);
            // Prefills the workspace name from the current settings each time the guest view
            // opens.
            WorkspaceNameInput = LSSettings.WorkspaceName;

            ShowUserLogin = false;
            ShowGuestLogin = true;
            ShowServerDomain = false;
        }
        void Show_ServerDomain()
        {
            SetLoginValidity(true);

            ShowUserLogin = false;
            ShowGuestLogin = false;
            ShowServerDomain = true;
        }
        /// <summary>
        /// Leaves the server view without a confirmed connection. Guest login does not check
        /// ConnectionEstablished, but a later LoginUser would send the user back to the server
        /// view.
        /// </summary>
        void SkipServerdomain()
        {
            ConnectionEstablished = false;
            SetConnectionStatus(0);
            Show_GuestLogin();
        }

        //invokes file dialog to find guest image
        void LoadGuestImage(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Select a picture";
            openFileDialog.Filter = "All supported graphics|*.jpg;*.jpeg;*.png|" +
                                    "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                                    "Portable Network Graphic (*.png)|*.png";

            // ShowDialog returns a nullable bool, so cancelling or closing the dialog skips
            // everything below.
            bool? fileChosen = openFileDialog.ShowDialog();
            if (fileChosen == true)
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(openFileDialog.FileName);
                bitmap.EndInit();

                // The first decode only reads the full pixel size. The image is decoded a second
                // time with a target size.
                int w = bitmap.PixelWidth;
                int h = bitmap.PixelHeight;
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(openFileDialog.FileName);
                // Scales the shorter side to IMAGE_MAX_SIZE; setting only one decode dimension
                // keeps the aspect ratio. Example: 600x400 gives h < w, so height is 128 and width
                // 192. A square image takes the w <= h branch and becomes 128x128.
                if (w <= h)
                    bitmap.DecodePixelWidth = IMAGE_MAX_SIZE;
                if (h < w)
                    bitmap.DecodePixelHeight = IMAGE_MAX_SIZE;
                bitmap.EndInit();

                //convert to pbgra32 to keep alpha
                FormatConvertedBitmap formattedBitmap = new FormatConvertedBitmap();
                formattedBitmap.BeginInit();
                formattedBitmap.Source = bitmap;
                formattedBitmap.DestinationFormat = System.Windows.Media.PixelFormats.Pbgra32;
                formattedBitmap.EndInit();

                //crop
                CroppedBitmap croppedBitmap = new CroppedBitmap(formattedBitmap, new Int32Rect(formattedBitmap.PixelWidth / 2 - IMAGE_MAX_SIZE / 2, formattedBitmap.PixelHeight / 2 - IMAGE_MAX_SIZE / 2, IMAGE_MAX_SIZE, IMAGE_MAX_SIZE));

                //save image
                GuestImageInput = Base64.CroppedToBase64(croppedBitmap, "png");
            }
        }

        //sends user based login to server - if user login fails, callback happens
        void LoginUser()
        {
            // The username and password must be non-empty, and no request may already be pending.
            // CanLogIn is cleared when a request is sent so a second click cannot send twice. It
            // is set back to true by the success, failure and timeout callbacks.
            if (UsernameInput.Equals("") || passwordInput.Equals("") || !CanLogIn)
            {
                // An empty username or password, or a request that is already pending, only sets
                // the error state; nothing is sent.
                SetLoginValidity(false);
                return;
            }

            if (ConnectionEstablished)
            {
                CanLogIn = false;
                // LoginUserCallback handles success, SetInvalidLogin handles rejection and
                // LoginTimeout handles no answer. Each of them sets CanLogIn back to true.
                LSUserLoginController.LoginUser(IpInput, PortInput, usernameInput, passwordInput, true, LoginUserCallback, SetInvalidLogin, LoginTimeout);
                LSConsole.WriteLine($"LSLoginWindowViewModel::LoginUser()");
            }
            else
            {
                // Without a confirmed connection the user is sent back to the server view and a
                // check is run instead of logging in. No request is pending, so CanLogIn stays
                // true. That check does not start the login afterwards.
                ToggleShowServerDomainView.Execute(null);
                CheckConnectionCommand.Execute(null);
            }
        }
        //sends guest login request to server - if guest login fails, callback happens
        void LoginGuest()
        {
            // The workspace name is loaded into settings, replaced and saved before validation, so
            // it is saved even when the guest login is rejected.
            ConfigManager.LoadSettings();
            LSSettings.WorkspaceName = WorkspaceNameInput;
            ConfigManager.SaveSettings();

            // Only the first name is required; last name and image may be null.
            if (string.IsNullOrEmpty(FirstnameInput) || !CanLogIn)
            {
                SetLoginValidity(false);
                return;
            }
            CanLogIn = false;

            LSConsole.WriteLine($"LSLoginWindowViewModel::LoginGuest()");
            // Passes the guestImageInput field, which is null when no image was chosen or
            // restored, not the property with its default-icon fallback.
            LSUserLoginController.LoginGuest("", "", firstnameInput, lastnameInput, guestImageInput, false, true, LoginGuest_Callback, SetInvalidLogin, LoginTimeout);
        }

        public void SetLoginValidity(bool valid)
        {
            // When called off the UI thread, Dispatcher.Invoke runs this same method synchronously
            // on the UI thread and waits for it, so ValidLogin is only changed there.
            if (!Application.Current.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                //we are not in the dispatcher thread - re-dispatch!
                SetLoginValidityDelegate d = SetLoginValidity;
                Application.Current.Dispatcher.Invoke(d, valid);
                return;
            }
            SetLoginValidityDelegated(valid);
        }

        public void SetInvalidLogin()
        {
            // Failure callback: allows another attempt and shows the error state.
            CanLogIn = true;
            SetLoginValidity(false);
        }

        /// <summary>
        /// Timeout callback: sets the error status and returns to the server view so the address
        /// can be checked or changed.
        /// </summary>
        public void LoginTimeout()
        {
            CanLogIn = true;
            SetConnectionStatus(2);
            Show_ServerDomain();
        }

        /// <summary>
        /// 0 means inactive, 1 active and 2 error. Any other value leaves all three flags
        /// unchanged.
        /// </summary>
        public void SetConnectionStatus(int status)
        {
            switch (status)
            {
                //case not existing
                default:
                    break;
                //case inactive
                case 0:
                    ConnectionInactive = true;
                    ConnectionActive = false;
                    ConnectionError = false;
                    break;
                //case active
                case 1:
                    ConnectionInactive = false;
                    ConnectionActive = true;
                    ConnectionError = false;
                    break;
                //case error
                case 2:
                    ConnectionInactive = false;
                    ConnectionActive = false;
                    ConnectionError = true;
                    break;
            }
        }

        //flips whether user credentials are remembered
        void ToggleRememberUser()
        {
            // Only flips the flag in memory. It is written to the registry by
            // EncryptLoginPropertyData after a successful login.
            rememberUser = !rememberUser;
        }
        //flips whether guest data is remembered
        void ToggleRememberGuest()
        {
            rememberGuest = !rememberGuest;
        }

        /// <summary>
        /// async void, so callers cannot await it. Views and status change when the server answers,
        /// after the command has returned. An empty or null IP returns without changing the status.
        /// </summary>
        async void CheckConnectionAsync(bool startLogin)
        {
            if (string.IsNullOrEmpty(ipInput))
                return;
            if (await LSUserLoginController.CheckConnectionAsync(ipInput, portInput))
            {
                LSConsole.WriteLine($"LSLoginWindowViewModel::CheckConnection() Connection established ");

                // The address is saved again on every successful check, so the next start restores
                // the last address that worked.
                EncryptServerdomainData(IpInput, PortInput);

                ConnectionEstablished = true;
                SetConnectionStatus(1);

                // A manual check waits one second before the view switches. The start check
                // switches at once.
                if (!startLogin)
                    await Task.Delay(1000).ContinueWith(_ => { });

                LSUserLoginController.SetServerDomain(ipInput, portInput, true);

                // After a successful check, the view follows defaultView. Any other value of
                // defaultView leaves the server view open.
                if (defaultView == "User")
                    Show_UserLogin();
                else if (defaultView == "Guest")
                    Show_GuestLogin();
            }
            else
            {
                LSConsole.WriteLine($"LSLoginWindowViewModel::CheckConnection() Failed to establish connection");
                ConnectionEstablished = false;
                // A failed check shows the error status and keeps the current view.
                SetConnectionStatus(2);
            }
        }

        void OnClose()
        {
            // Same marshalling as SetLoginValidity. An empty argument array matches the
            // parameterless OpenMainWindowDelegate.
            if (!Application.Current.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                //we are not in the dispatcher thread - re-dispatch!
                OpenMainWindowDelegate d = OnCloseDelegated;
                Application.Current.Dispatcher.Invoke(d, new object[] { });
                return;
            }

            OnCloseDelegated();
        }

        void OnQuit()
        {
            // Ends the whole application, not just the login window.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Success callback for user login: it clears the guard and the error, updates stored
        /// credentials and settings, then shows the main window.
        /// </summary>
        public void LoginUserCallback()
        {
            CanLogIn = true;
            ValidLogin = true;

            // If remember is off, stored credentials are deleted, so an earlier saved password
            // does not stay after a login without remember.
            if (rememberUser)
                EncryptUserLoginData(UsernameInput, passwordInput);
            else
                DeleteStoredUserLoginData();

            // Saves "User" as the view along with both remember flags, so a guest preference set
            // earlier keeps its value.
            EncryptLoginPropertyData("User", rememberUser, rememberGuest);
            OnClose();
        }
        public void LoginGuest_Callback()
        {
            // Saves GuestImageInput, which falls back to the default icon, so the stored image
            // text is never null.
            if (rememberGuest)
                EncryptGuestLoginData(FirstnameInput, LastnameInput, GuestImageInput);
            else
                DeleteStoredGuestLoginData();

            CanLogIn = true;

            EncryptLoginPropertyData("Guest", rememberUser, rememberGuest);
            OnClose();
        }

        public void SetLoginValidityDelegated(bool valid)
        {
            ValidLogin = valid;
        }

        void OnCloseDelegated()
        {
            (Application.Current.MainWindow.DataContext as MainWindowViewModel).ShowMainWindow = true;
            Application.Current.MainWindow.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// The parameters hide the fields of the same name. The callbacks pass the fields, so the
        /// values are the same.
        /// </summary>
        void EncryptLoginPropertyData(string view, bool rememberUser, bool rememberGuest)
        {
            //convert data
            byte[] viewB = Encoding.UTF8.GetBytes(view);
            // bool.ToString writes "True" or "False", which bool.Parse in DecryptLoginPropertyData
            // reads back.
            byte[] rememberUserB = Encoding.UTF8.GetBytes(rememberUser.ToString());
            byte[] rememberGuestB = Encoding.UTF8.GetBytes(rememberGuest.ToString());

            //create entropy
            byte[] entropy = new byte[20];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            //encrypt data
            try
            {
                // CurrentUser scope means only the same Windows account can decrypt these values.
                byte[] viewEncrypted = ProtectedData.Protect(viewB, entropy, DataProtectionScope.CurrentUser);
                byte[] rememberUserEncrypted = ProtectedData.Protect(rememberUserB, entropy, DataProtectionScope.CurrentUser);
                byte[] rememberGuestEncrypted = ProtectedData.Protect(rememberGuestB, entropy, DataProtectionScope.CurrentUser);
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center");
                key.SetValue("View", viewEncrypted);
                key.SetValue("RememberUser", rememberUserEncrypted);
                key.SetValue("RememberGuest", rememberGuestEncrypted);
                key.SetValue("Entropy", entropy);
                key.Close();
            }
            catch { }
        }
        void DeleteStoredLoginPropertyData()
        {
            // CreateSubKey opens the key or creates it, so the key is never null here.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center");
            try
            {
                // DeleteValue without a throw flag throws when a value is missing. This method has
                // no catch, so that exception reaches the caller after the key is closed.
                key.DeleteValue("View");
                key.DeleteValue("RememberUser");
                key.DeleteValue("RememberGuest");
                key.DeleteValue("Entropy");
            }
            finally
            {
                key.Close();
            }
        }
        private void DecryptLoginPropertyData()
        {
            // Creating the key when it is missing means a first run reads nothing and does not
            // fail.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center");
            try
            {
                // Missing values come back as null. Unprotect then throws, the inner catch
                // swallows it, and the field defaults stay.
                byte[] viewEncrypted = (byte[])key.GetValue("View");
                byte[] rememberUserEncrypted = (byte[])key.GetValue("RememberUser");
                byte[] rememberGuestEncrypted = (byte[])key.GetValue("RememberGuest");
                byte[] entropy = (byte[])key.GetValue("Entropy");
                key.Close();
                try
                {
                    byte[] viewB = ProtectedData.Unprotect(viewEncrypted, entropy, DataProtectionScope.CurrentUser);
                    byte[] rememberUserB = ProtectedData.Unprotect(rememberUserEncrypted, entropy, DataProtectionScope.CurrentUser);
                    byte[] rememberGuestB = ProtectedData.Unprotect(rememberGuestEncrypted, entropy, DataProtectionScope.CurrentUser);
                    // defaultView is assigned before the flags are parsed, so a failure while
                    // parsing can leave it changed and the flags unchanged.
                    defaultView = Encoding.UTF8.GetString(viewB);
                    rememberUser = bool.Parse(Encoding.UTF8.GetString(rememberUserB));
                    rememberGuest = bool.Parse(Encoding.UTF8.GetString(rememberGuestB));
                }
                catch { }
            }
            catch
            {
                // Reached when reading or casting a value fails; the key is closed here because
                // the try block did not reach its own Close.
                key.Close();
            }
        }

        //encrypts data and store it in windows-registry
        void EncryptUserLoginData(string username, string password)
        {
            //convert data
            byte[] usernameB = Encoding.UTF8.GetBytes(username);
            byte[] passwordB = Encoding.UTF8.GetBytes(password);

            //create entropy
            byte[] entropy = new byte[20];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            //encrypt data
            try
            {
                byte[] usernameEncrypted = ProtectedData.Protect(usernameB, entropy, DataProtectionScope.CurrentUser);
                byte[] passwordEncrypted = ProtectedData.Protect(passwordB, entropy, DataProtectionScope.CurrentUser);
                // The credentials go in their own UserLogin subkey with separate entropy, apart
                // from the settings values.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\UserLogin");
                key.SetValue("Username", usernameEncrypted);
                key.SetValue("Password", passwordEncrypted);
                key.SetValue("Entropy", entropy);
                key.Close();
            }
            catch { }
        }
        //deletes stored credentials
        void DeleteStoredUserLoginData()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\UserLogin");
            try
            {
                // Unlike the property version, missing values are ignored here, so this can run
                // when nothing was ever stored.
                key.DeleteValue("Username");
                key.DeleteValue("Password");
                key.DeleteValue("Entropy");
            }
            catch { }
            finally
            {
                key.Close();
            }
        }
        //decrypts data and store it in model
        void DecryptUserLoginData()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\UserLogin");
            try
            {
                byte[] usernameEncrypted = (byte[])key.GetValue("Username");
                byte[] passwordEncrypted = (byte[])key.GetValue("Password");
                byte[] entropy = (byte[])key.GetValue("Entropy");
                key.Close();
                try
                {
                    // Both values are decrypted before either property is set, so a failure leaves
                    // both inputs as they were.
                    byte[] passwordB = ProtectedData.Unprotect(passwordEncrypted, entropy, DataProtectionScope.CurrentUser);
                    byte[] usernameB = ProtectedData.Unprotect(usernameEncrypted, entropy, DataProtectionScope.CurrentUser);
                    UsernameInput = Encoding.UTF8.GetString(usernameB);
                    // The setter writes passwordInput, which LoginUser sends.
                    PasswordInput = Encoding.UTF8.GetString(passwordB);
                }
                catch { }
            }
            catch
            {
                key.Close();
            }
        }
        //decrypts data and returns password
        public string GetUserPasswordFromRegistry()
        {
            // Reads the same subkey and entropy that EncryptUserLoginData writes.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\UserLogin");
            try
            {
                byte[] passwordEncrypted = (byte[])key.GetValue("Password");
                byte[] entropy = (byte[])key.GetValue("Entropy");
                key.Close();
                try
                {
                    byte[] passwordB = ProtectedData.Unprotect(passwordEncrypted, entropy, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(passwordB);
                }
                catch { }
            }
            catch
            {
                key.Close();
            }

            // An empty string is the result when the value is missing, cannot be read, or cannot
            // be decrypted.
            return "";
        }

        void EncryptGuestLoginData(string firstname, string lastname, string image)
        {
            //convert data
            byte[] firstnameB = Encoding.UTF8.GetBytes(firstname);
            // A null last name becomes empty, because Encoding.GetBytes throws on a null string.
            if (String.IsNullOrEmpty(lastname))
                lastname = "";
            byte[] lastnameB = Encoding.UTF8.GetBytes(lastname);
            // No such guard for the image. The callback passes GuestImageInput, which falls back
            // to the default icon.
            byte[] imageB = Encoding.UTF8.GetBytes(image);

            //create entropy
            byte[] entropy = new byte[20];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            //encrypt data
            try
            {
                byte[] firstnameEncrypted = ProtectedData.Protect(firstnameB, entropy, DataProtectionScope.CurrentUser);
                byte[] lastnameEncrypted = ProtectedData.Protect(lastnameB, entropy, DataProtectionScope.CurrentUser);
                byte[] imageEncrypted = ProtectedData.Protect(imageB, entropy, DataProtectionScope.CurrentUser);
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\GuestLogin");
                key.SetValue("Firstname", firstnameEncrypted);
                key.SetValue("Lastname", lastnameEncrypted);
                key.SetValue("Image", imageEncrypted);
                key.SetValue("Entropy", entropy);
                key.Close();
            }
            catch { }
        }
        //deletes stored credentials
        void DeleteStoredGuestLoginData()
        {
            // Missing values are swallowed, as in DeleteStoredUserLoginData.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\GuestLogin");
            try
            {
                key.DeleteValue("Firstname");
                key.DeleteValue("Lastname");
                key.DeleteValue("Image");
                key.DeleteValue("Entropy");
            }
            catch { }
            finally
            {
                key.Close();
            }
        }
        //decrypts data and store it in model
        void DecryptGuestLoginData()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\GuestLogin");
            try
            {
                byte[] firstnameEncrypted = (byte[])key.GetValue("Firstname");
                byte[] lastnameEncrypted = (byte[])key.GetValue("Lastname");
                byte[] imageEncrypted = (byte[])key.GetValue("Image");
                byte[] entropy = (byte[])key.GetValue("Entropy");
                key.Close();
                try
                {
                    byte[] firstnameB = ProtectedData.Unprotect(firstnameEncrypted, entropy, DataProtectionScope.CurrentUser);
                    byte[] lastnameB = ProtectedData.Unprotect(lastnameEncrypted, entropy, DataProtectionScope.CurrentUser);
                    byte[] imageB = ProtectedData.Unprotect(imageEncrypted, entropy, DataProtectionScope.CurrentUser);
                    FirstnameInput = Encoding.UTF8.GetString(firstnameB);
                    LastnameInput = Encoding.UTF8.GetString(lastnameB);
                    // An empty stored image becomes the default icon again instead of an empty
                    // base64 string.
                    if (imageB.Length != 0)
                        GuestImageInput = Encoding.UTF8.GetString(imageB);
                    else
                        GuestImageInput = Base64.BitmapToBase64(new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/NewUser_Large_128px.png")));
                }
                catch { }
            }
            catch
            {
                key.Close();
            }
        }

        /// <summary>
        /// The same licence and invite-code condition the constructor uses to pick the first view.
        /// </summary>
        public bool UserLoginPossible => MainWindow.HasValidLic && MainWindow.InviteCode == null;

        /// <summary>
        /// Called only after a successful check, so only an address that answered is stored.
        /// </summary>
        void EncryptServerdomainData(string ip, string port)
        {
            //convert data
            byte[] ipB = Encoding.UTF8.GetBytes(ip);
            byte[] portB = Encoding.UTF8.GetBytes(port);

            //create entropy
            byte[] entropy = new byte[20];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            //encrypt data
            try
            {
                byte[] ipEncrypted = ProtectedData.Protect(ipB, entropy, DataProtectionScope.CurrentUser);
                byte[] portEncrypted = ProtectedData.Protect(portB, entropy, DataProtectionScope.CurrentUser);
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\Serverdomain");
                key.SetValue("IP", ipEncrypted);
                key.SetValue("Port", portEncrypted);
                key.SetValue("Entropy", entropy);
                key.Close();
            }
            catch { }
        }
        void DeleteStoredServerdomainData()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\Serverdomain");
            try
            {
                // Throws when a value is missing, as in DeleteStoredLoginPropertyData.
                key.DeleteValue("IP");
                key.DeleteValue("Port");
                key.DeleteValue("Entropy");
            }
            finally
            {
                key.Close();
            }
        }
        private void DecryptServerdomainData()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Syrador\Holodeck Control Center\Serverdomain");
            try
            {
                byte[] ipEncrypted = (byte[])key.GetValue("IP");
                byte[] portEncrypted = (byte[])key.GetValue("Port");
                byte[] entropy = (byte[])key.GetValue("Entropy");
                key.Close();
                try
                {
                    byte[] ipB = ProtectedData.Unprotect(ipEncrypted, entropy, DataProtectionScope.CurrentUser);
                    byte[] portB = ProtectedData.Unprotect(portEncrypted, entropy, DataProtectionScope.CurrentUser);
                    // Setting the properties also clears ConnectionEstablished, so the restored
                    // address still needs the start check.
                    IpInput = Encoding.UTF8.GetString(ipB);
                    PortInput = Encoding.UTF8.GetString(portB);
                }
                catch { }
            }
            catch
            {
                key.Close();
            }
        }

        /// <summary>
        /// Side length in pixels of the square guest image produced by LoadGuestImage.
        /// </summary>
        static int IMAGE_MAX_SIZE = 128;
    }
}
