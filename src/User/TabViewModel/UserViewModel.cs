/*
 * Keeps one user's WPF panel in sync with a shared LSUser model and with the network event bus,
 * and sends the panel's edits back through LSUserManager. Initialize copies the model's names,
 * workspace, role, image and voice state into bindable properties and works out which controls are
 * enabled from the holodeck ID, host status and licence. From then on, User_PropertyChanged
 * mirrors model changes into the view, while the static local and remote event handlers track app
 * state, voice transmission and a per-user asset import queue. Queue updates run on the dispatcher
 * thread, and each bundle advances through "Waiting", "Downloading", "Copy in Memory", the
 * scene-load phases and "Finished". Destroy must be called to detach the static event handlers.
 */
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.User.WindowView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using HolodeckClient.Network;
using SharedClasses.Users;
using HolodeckClient.Event;
using HolodeckClient.SceneData.DataGridItems;
using HolodeckClient.Asset;
using HolodeckClient.Applications;
using SharedClasses.Assets;
using Newtonsoft.Json;
using SharedClasses.Applications;

namespace HolodeckClient.User.TabViewModel
{
    /// <summary>
    /// Every property is stored through SetProperty. Its bool result, true only when the value
    /// changed, decides whether FirstName and LastName also write the new value back into
    /// User.Info.
    /// </summary>
    public class UserViewModel : BindableBase
    {
        public string Image
        {
            get { return image; }
            set { SetProperty(ref image, value); }
        }

        public string FirstName
        {
            get { return firstName; }
            // The write-through needs User to be set already, which is why Initialize assigns User
            // before FirstName and LastName. Assigning the same name again does not touch the
            // model.
            set { if (SetProperty(ref firstName, value)) User.Info.firstname = value; }
        }

        public string LastName
        {
            get { return lastName; }
            set { if (SetProperty(ref lastName, value)) User.Info.lastname = value; }
        }

        public bool IsTransmitting
        {
            get { return isTransmitting; }
            set { SetProperty(ref isTransmitting, value); }
        }

        public bool IsAppRunning
        {
            get { return isAppRunning; }
            set { SetProperty(ref isAppRunning, value); }
        }

        public bool IsEditable
        {
            get { return isEditable; }
            set { SetProperty(ref isEditable, value); }
        }

        public bool CanChangeRoles
        {
            get { return canChangeRoles; }
            set { SetProperty(ref canChangeRoles, value); }
        }

        public ICommand TransmitVoiceCommand
        {
            get { return voiceCommand; }
            set { SetProperty(ref voiceCommand, value); }
        }

        public bool ShowSetup
        {
            get { return showSetup; }
            set { SetProperty(ref showSetup, value); }
        }

        public string WorkSpace
        {
            get { return workspace; }
            set { SetProperty(ref workspace, value); }
        }

        public string UserControllerType
        {
            get { return userControllerType; }
            set { SetProperty(ref userControllerType, value); }
        }

        public List<UserRoleDisplay> Roles
        {
            get { return roles; }
            set { SetProperty(ref roles, value); }
        }

        public UserRoleDisplay Role
        {
            get { return role; }
            set {
                // OnRoleChanged runs before the field is updated. For example, picking level 3
                // while level 2 is shown sets User.Info.userRightsLevel to 3 and dispatches the
                // whole Info; only then does the binding see the new Role. Selecting the same
                // level, or any assignment made while disableRoleUpdate is set, only updates the
                // field.
                if (value.Value != role.Value && !disableRoleUpdate)
                {
                    OnRoleChanged(value);
                }
                SetProperty(ref role, value);
            }
        }

        public bool IsHost
        {
            get { return isHost; }
            set { SetProperty(ref isHost, value); }
        }

        public bool ShowDetails
        {
            get { return showDetails; }
            set { SetProperty(ref showDetails, value); }
        }

        public ICommand ShowDetailsCommand
        {
            get { return showDetailsCommand; }
            set { SetProperty(ref showDetailsCommand, value); }
        }

        public ICommand SetupCommand
        {
            get { return setupCommand; }
            set { SetProperty(ref setupCommand, value); }
        }

        public ICommand RoleChangedCommand
        {
            get { return roleChangedCommand; }
            set { SetProperty(ref roleChangedCommand, value); }
        }

        public LSUser User
        {
            get { return user; }
            set { SetProperty(ref user, value); }
        }

        public ObservableCollection<AssetQueueViewModel> AssetQueue
        {
            get { return assetQueue; }
            set { SetProperty(ref assetQueue, value); }
        }

        /// <summary>
        /// Instances start with an empty queue. Entries are added and removed only by the asset
        /// event handlers below, and the DISCONNECTED handler clears it.
        /// </summary>
        private ObservableCollection<AssetQueueViewModel> assetQueue = new ObservableCollection<AssetQueueViewModel>();

        private string image;
        private string firstName;
        private string lastName;
        private bool isTransmitting;
        private bool isAppRunning;
        private bool isEditable;
        private bool canChangeRoles;
        private ICommand voiceCommand;
        private bool showSetup;
        private string workspace;
        private string userControllerType;
        /// <summary>
        /// The field is static, so every UserViewModel shares one list. Each constructor replaces
        /// it with a fresh list built from LSUserManager.currentlyAvailableUserRoles.
        /// </summary>
        private static List<UserRoleDisplay> roles = new List<UserRoleDisplay>();
        private UserRoleDisplay role;
        /// <summary>
        /// True only during SetRoleNoUpdate. It lets a role that came from the model reach the view
        /// without being dispatched back out.
        /// </summary>
        private bool disableRoleUpdate;
        private bool isHost;
        private bool showDetails;
        private ICommand showDetailsCommand;
        private ICommand setupCommand;
        private ICommand roleChangedCommand;

        private LSUser user;

        public UserViewModel()
        {
            // The roles list must be filled first, because GetDefaultUserRole reads the roles
            // field to choose the starting role.
            roles = GetUserRoles();
            role = GetDefaultUserRole();

            // The command parameter names a bool property of this class. changeBoolProperty flips
            // that property by reflection.
            ShowDetailsCommand = new RelayCommand<string>(param => changeBoolProperty(param));
            SetupCommand = new RelayCommand(arg => OnSetup());
            TransmitVoiceCommand = new RelayCommand(arg => OnVoice());

            // These are static events, so the handlers keep this instance reachable and keep
            // running until Destroy removes them. OnRemoteEvent dereferences User, so Initialize
            // is expected to run before events arrive.
            LSEventHandler.remoteEventListener += OnRemoteEvent;
            LSEventHandler.localEventListener += OnLocalEvent;
            // When the local user has no UI connection yet, IsAppRunning stays false until a
            // CONNECTED event sets it.
            if (LSUIRemoteServer.IsUserConnected(LSUserManager.localUser.UserID))
            {
                IsAppRunning = LSApplicationManager.IsApplicationRunning || LSApplicationManager.IsEditorApplicationRunning;
            }
        }

        public void Destroy()
        {
            LSEventHandler.remoteEventListener -= OnRemoteEvent;
            LSEventHandler.localEventListener -= OnLocalEvent;
            // User is null if Initialize never ran, and in that case there is no model
            // subscription to remove.
            if (User != null)
                User.PropertyChanged -= User_PropertyChanged;
        }

        private void OnSetup()
        {
            // The dialog is modal and receives the same LSUser instance, so any edits it makes go
            // to the shared model.
            UserSetupView setupview = new UserSetupView(User);
            setupview.ShowDialog();
        }

        private void OnVoice()
        {
            // The request is sent only while an application or the editor runs. It passes the
            // current isTransmitting field together with the stored threshold.
            if (IsAppRunning || LSApplicationManager.IsEditorApplicationRunning)
            {
                LSUserManager.ChangeVoiceTransmission(User.UserID, isTransmitting, User.Info.voiceSettings.voiceThreshold);
            }
        }

        private void OnRoleChanged(UserRoleDisplay role)
        {
            // The shared Info object is changed in place before dispatch, so the model already
            // holds the new level before the network call.
            User.Info.userRightsLevel = role.Value;
            LSUserManager.DispatchAssignUserInfo(User.UserID, User.Info);
        }

        public void SetRoleNoUpdate(LSUser user)
        {
            disableRoleUpdate = true;
            // With the flag set, the Role setter assigns the matching entry without calling
            // OnRoleChanged. The flag is cleared straight afterwards, so later user selections
            // dispatch normally.
            Role = Roles.Find(x => x.Value == user.Info.userRightsLevel);
            disableRoleUpdate = false;
        }

        public void Initialize(LSUser user)
        {
            // User must be assigned first, because the FirstName and LastName setters below write
            // through to User.Info.
            User = user;
            FirstName = User.Info.firstname;
            LastName = User.Info.lastname;
            WorkSpace = User.Info.workspace;
            if(LSUserManager.localUser.Info.holodeckID == User.Info.holodeckID)
            {
                IsEditable = true;
            }
            else
            {
                IsEditable = false;
            }
            // The role is set without an update, so opening the panel doesn't send the model's own
            // level back to the network.
            SetRoleNoUpdate(user);
            IsHost = LSUserManager.IsLocalUser(user.UserID);
            // The stored integer is cast to UserPrefabType and its name is displayed. A value with
            // no named member shows as its number.
            UserControllerType = ((UserPrefabType)User.Info.userPrefabType).ToString();
            // This is the value IsEditable keeps after Initialize. It is true when the user
            // belongs to this client's holodeck or is the local user.
            IsEditable = ((User.Info.holodeckID == MainWindow.HolodeckID) || IsHost);
            // Roles can be changed for users of this holodeck, or for any user when
            // letHolodecksChangeLocalRolesOnly is false. Without a valid licence, the check just
            // below forces it off.
            CanChangeRoles = (User.Info.holodeckID == MainWindow.HolodeckID) || (LSUserManager.letHolodecksChangeLocalRolesOnly == false);

            if (!MainWindow.HasValidLic)
            {
                CanChangeRoles = false;
            }
            // Setup is offered only for editable users who are not the local user, so the local
            // user never sees the setup button.
            ShowSetup = IsEditable && !IsHost;
            if (user.ImageInfo != null)
            {
                Image = user.ImageInfo.image;
            }
            else
            {
                Image = null;
            }

            // The image falls back to an embedded PNG data URI both when ImageInfo is missing and
            // when its image string is empty.
            if (string.IsNullOrEmpty(Image))
            {
                Image = @"data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAIAAAACACAYAAADDPmHLAAAACXBIWXMAAAsSAAALEgHS3X78AAAFRklEQVR4nO2d7W3jRhBAn4P8P3VwTAWnDsJ04A6iqyDuIHYFsSqIrgO7gqMriFxBqA5OFTg/hoRoQbEtitzZ2ZkHEIYBmzPQPg2XX7NXLy8vBH75STuBQJcQwDkhgHNCAOeEAM4JAZwTAjgnBHBOCOCcEMA5IYBzQgDnhADOCQGcEwI4JwRwzs/aCSRgCVx3Pyvgyzt//wy0wBZ46H4Wy1WhTwRVwA0y8J8v3NcOEeEeEaMoShNggQz8nzPt/w4R4cdM+09OSQIsgQ3vl/hLeQZWFHJoKEWAJdAAnxLF2wM1BUhQggAVMhCpBr9nj4jXJo47KSWcBj6QfvDpYj4oxJ0U6wLcMP8x/y2+dDmYxfoh4Ac63/4he+QwZPLMwHIFWKE/+CA5XGsnMRbLFWCLbvkf8oxMCM1hVYAK+Fc7iSN+weAZgdVDQK2dwAlq7QTGYFWAHMttrZ3AGEKA6ai0ExiD1TlArklfaSdwLhYrwEI7gTfIObeTWBQgx/Lfk3NuJ7EoQDAhIYBzLAqQc5mttRM4F4sCmJto5YxFAYIJCQGcEwI4x6IArXYCb9BqJ3AuIcC0tNoJnItFAXJ+9Crn3E4SN4OmJW4GJeJZO4ET5JjTu1gVoNFO4ASNdgJjCAGmo9FOYAxW5wCQxzsBPXuMXqK2WgEgr9eycsrlLCwLsNFOYMBGO4GxWBagAZ60k0ByaLSTGItlAQButRMgjxxGY12ABnhUjP+I4W8/2D4L6Fkg1+A1GkRUGLz8O8R6BQAZgJVC3BXGBx/KEADkNOwuYbw7DJ/6DSnhEDBkA/w+c4xv6FScWSilAvSsgPWM+19T0OBDeQKA9Oz5ikzSpmLf7dN0P6BTlHYIGFIhh4RfL9zPE/Ktby/cT5aUWAF6WuRFjd8Yd8XwqfvfmkIHH8quAMdUSDOnGnm76LiJ9A7pO9QgM/w2WWaKeBIgOEHJh4DgA4QAzgkBnGN9yZgamdD1G8gEbo6lXvqlZ2rkBtR2sDUTx0qGtUngcBb/3vn9GrlXf+kNm0W3nz/e+bv+wZB+M0HuAlTIoF8z7oLOHrl698D5Iiy6uPeMu9X8yKEaZXvXMEcB+g9+ylbwe2Qgmm5r/+fvKqTC1F0OUz1j8IhclczuDmJOAlTIoK9I83DHjoMIFZevLvbRmLdk9BBpDgLMvdJXjmQjgrYANfIhpPj25Yj6jSZNAW6Av7SCZ4TqCmRaF4I2xOD3fAL+QelBE40KsAL+Th3UACqVILUAS8T24DQ75DNKdt0g9SHgPnE8a3wm8ZtGKStADXxPFcw4ydYfSlkBbhPGss5tqkCpKkBFfqt85UyyhhOpKkCdKE4pJFuMMgTIlzpFkBAgX5Ksi5BqDqB+x8koszeeTFEB6gQxSqWaO0A8FJo31dwBUghQJYhRKrOfCoYAeTP7RDAOAc4JAZwTAjgnBHBOCOCcEMA5IYBzQoC8qeYOEALkTTt3gBQCZPdCpCGauQOkEGDLvN07S2VNIQKAvAYWEnycNYm6kqacA8zRwrU0krek1Xg1rGKaFq6lofKmsMZZQIs8JfQVeRXKOzvks6hReE1c8zRwg1QDryL0A1+h2ChCu0HEkBopgXMv+KDNNw7No9TJSYCevklU3xIul+Vhx7Ln0IA6u45hOQpwTD3YluQvxJ5D88h+yxYLAhxT8bo76AK9M4on5Bs97BraKuUyCosCvEUvxILXD1Qe//4Rtrwu1/3v/YAXQWkCBGcSdwOdEwI4JwRwTgjgnBDAOSGAc0IA54QAzgkBnBMCOCcEcE4I4JwQwDkhgHNCAOf8B8P6Lxuy7N7MAAAAAElFTkSuQmCC";
            }
            
            // Subscribing only after every field is set means model notifications are handled only
            // once the view is populated. Destroy removes this handler.
            this.User.PropertyChanged += User_PropertyChanged;
            IsTransmitting = this.User.Info.voiceSettings.voiceTransmitting;
        }

        private List<UserRoleDisplay> GetUserRoles()
        {
            // Capacity is taken from the source array, and the roles keep the source order, each
            // role's Level becoming its Value.
            List<UserRoleDisplay> roles = new List<UserRoleDisplay>(LSUserManager.currentlyAvailableUserRoles.Length);

            foreach (UserRole role in LSUserManager.currentlyAvailableUserRoles)
            {
                roles.Add(new UserRoleDisplay() { Name = role.Name, Value = role.Level });
            }
            return roles;
        }

        private UserRoleDisplay GetDefaultUserRole()
        {
            if (roles.Count > 0)
            {
                // The highest Value wins, but an accumulator with Value 0 is always replaced by
                // the next element. For example, levels [0, 2, 1] give 2: 0 is replaced by 2, and
                // 1 > 2 fails.
                return roles.Aggregate((curMax, x) => curMax.Value == 0 || x.Value > curMax.Value ? x : curMax);
            }
            // If no roles are available, the starting role is the default value of
            // UserRoleDisplay.
            return default(UserRoleDisplay);
        }

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike Initialize, this path applies no fallback image, so an empty model image
            // stays empty.
            if (e.PropertyName == "Image")
            {
                Image = this.User.ImageInfo.image;
            }
            // An Info notification refreshes only the names. Workspace, role and controller type
            // each react to their own property name.
            if (e.PropertyName == "Info")
            {
                FirstName = this.User.Info.firstname;
                LastName = this.User.Info.lastname;
            }
            if (e.PropertyName == "UserControllerType")
            {
                UserControllerType = ((UserPrefabType)this.User.Info.userPrefabType).ToString();
            }
            if (e.PropertyName == "UserRole")
            {
                // A role received from the model is shown without sending it back out.
                SetRoleNoUpdate(this.User);
            }
            if (e.PropertyName == "Workspace")
            {
                WorkSpace = this.User.Info.workspace;
            }
            if (e.PropertyName == "IsEditable")
            {
                // This is narrower than Initialize: a later IsEditable notification drops the host
                // exception.
                IsEditable = (MainWindow.HolodeckID == this.User.Info.holodeckID);
            }
        }

        private void changeBoolProperty(string propName)
        {
            // GetProperty looks the name up as a public instance property. An unknown or non-bool
            // name makes the lookup or the cast throw.
            PropertyInfo propInfo = this.GetType().GetProperty(propName);
            bool currentValue = (bool)propInfo.GetValue(this);

            // The value goes through the property setter rather than the field, so SetProperty
            // still raises the change notification.
            propInfo.SetValue(this, !currentValue);
        }

        private AssetQueueViewModel GetAssetQueueViewModel(string bundleID)
        {
            // A null or empty ID, or an empty queue, returns null at once. Otherwise the first
            // entry with a matching BundleID is returned.
            if (AssetQueue == null || AssetQueue.Count == 0 || string.IsNullOrEmpty(bundleID))
                return null;

            for (int i = 0; i < AssetQueue.Count; i++)
            {
                if (AssetQueue[i].BundleID == bundleID)
                {
                    return AssetQueue[i];
                }
            }

            return null;
        }

        private void OnLocalEvent(LSModule _module, int _internalEvent, object[] _data)
        {
            // Only REMOTE_UI events are handled here. Every other module is ignored.
            if (_module == LSModule.REMOTE_UI)
            {
                switch ((LSRemoteUIEvent)_internalEvent)
                {
                    case LSRemoteUIEvent.CONNECTED:
                        {
                            string userID = (string)_data[0];
                            // The check compares against the local user, not this panel's User, so
                            // every UserViewModel marks the app as running when the local UI
                            // connects.
                            if (LSUserManager.localUser.Info.userID == userID)
                            {
                                IsAppRunning = true;
                            }
                            break;
                        }
                    case LSRemoteUIEvent.DISCONNECTED:
                        {
                            LSConnectionDescription connectionInfo = (LSConnectionDescription)_data[0];
                            // Disconnects of non-host connections are ignored completely.
                            if (!connectionInfo.isHost)
                                return;

                            if (LSUserManager.IsLocalUser(connectionInfo.userID))
                            {
                                // Invoke clears the queue on the UI thread and waits for it before
                                // IsAppRunning is set.
                                Application.Current.Dispatcher.Invoke(new Action(() =>{AssetQueue.Clear();}));
                                IsAppRunning = false;
                            }
                            break;
                        }
                    case LSRemoteUIEvent.WORKSPACE_CHANGED:
                        {
                            // Only the local user's panel takes the workspace from LSSettings.
                            // Other users' workspaces come from their model's Workspace
                            // notification.
                            if (LSUserManager.IsLocalUser(User.UserID))
                            {
                                WorkSpace = LSSettings.WorkspaceName;
                            }
                            break;
                        }
                    case LSRemoteUIEvent.CONFIGURATION_CHANGED:
                        {
                            // A configuration change refreshes the workspace in the same way as
                            // WORKSPACE_CHANGED.
                            if (LSUserManager.IsLocalUser(User.UserID))
                            {
                                WorkSpace = LSSettings.WorkspaceName;
                            }
                            break;
                        }
                    default:
                        return;
                }
            }
        }

        private void OnRemoteEvent(LSModule _module, int _internalEvent, object[] _data)
        {
            if (_module == LSModule.USER)
            {
                // Only USER_CHANGED_VOICE_TRANSMIT is handled. Other user events fall through.
                switch (_internalEvent)
                {
                    // USER_CHANGED_VOICE_TRANSMIT carries the user id, the transmitting flag and the
                    // voice threshold as strings. The values are parsed before the id is checked, so
                    // bad data throws even for other users.
                    case (int)LSUserEvent.USER_CHANGED_VOICE_TRANSMIT:
                        {
                            string userID = _data[0].ToString();
                            bool isTransmitting = bool.Parse(_data[1].ToString());
                            float voiceThreshold = float.Parse(_data[2].ToString());

                            // On a match, the flag goes to the view property and the threshold is
                            // stored in the model's voice settings, where OnVoice reads it later.
                            if (User.Info.userID == userID)
                            {
                                IsTransmitting = isTransmitting;
                                User.Info.voiceSettings.voiceThreshold = voiceThreshold;
                            }
                            break;
                        }
                }
            }
            else if (_module == LSModule.ASSET)
            {
                // Each asset event carries the user ID first. Events for other users return before
                // anything is parsed or dispatched.
                switch ((LSAssetEvent)_internalEvent)
                {
                    case LSAssetEvent.ASSET_LOADED:
                    // A failed load is marked "Finished" just like a successful one.
                    case LSAssetEvent.ASSET_LOADING_FAILED:
                        {
                            string userID = _data[0].ToString();

                            if (User.UserID != userID)
                                return;

                            // The second element is an LSAssetDescription as JSON, and only its Id
                            // is used to find the queue entry.
                            LSAssetDescription assetDescription = JsonConvert.DeserializeObject<LSAssetDescription>((_data[1]).ToString());
                            Application.Current.Dispatcher.Invoke(new Action(() => SetAssetQueueDone(assetDescription.Id)));
                            break;
                        }
                    case LSAssetEvent.ASSET_UNLOADED:
                        {
                            string userID = _data[0].ToString();
                            if (User.UserID != userID)
                                return;

                            LSAssetDescription assetDescription = JsonConvert.DeserializeObject<LSAssetDescription>((_data[1]).ToString());
                            Application.Current.Dispatcher.Invoke(new Action(() => RemoveAssetQueue(assetDescription.Id)));
                            break;
                        }
                    case LSAssetEvent.ASSET_DOWNLOAD_PROGRESS:
                        {
                            string userID = _data[0].ToString();
                            if (User.UserID != userID)
                                return;

                            // The bundle ID and progress are read and parsed inside the dispatched
                            // action, so a malformed progress value fails on the UI thread inside
                            // Invoke. float.Parse uses the current culture.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                string bundleID = _data[1].ToString();
                                float progress = float.Parse(_data[2].ToString());
                                SetAssetDownloadProgress(bundleID, progress);
                            }));
                            break;
                        }
                    case LSAssetEvent.ASSET_COPY_IN_MEMORY_PROGRESS:
                        {
                            string userID = _data[0].ToString();
                            if (User.UserID != userID)
                                return;

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                string bundleID = _data[1].ToString();
                                SetCopyInMemoryProgress(bundleID);
                            }));
                            break;
                        }
                    case LSAssetEvent.ASSET_LOAD_SCENE_PROGRESS:
                        {
                            string userID = _data[0].ToString();
                            if (User.UserID != userID)
                                return;

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                string bundleID = _data[1].ToString();
                                float progress = float.Parse(_data[2].ToString());
                                SetLoadSceneProgress(bundleID, progress);
                            }));
                            break;
                        }
                    case LSAssetEvent.ASSET_LOAD_IN_SCENE_PROGRESS:
                        {
                            string userID = _data[0].ToString();
                            if (User.UserID != userID)
                                return;

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                string bundleID = _data[1].ToString();
                                float progress = float.Parse(_data[2].ToString());
                                SetLoadInSceneProgress(bundleID, progress);
                            }));
                            break;
                        }
                    case LSAssetEvent.ASSET_LOADQUEUE_COUNT:
                        {
                            string userID = _data[0].ToString();
                            if (User.UserID != userID)
                                return;

                            // The third element is a JSON array of bundle IDs. The count in the
                            // second element is parsed, so it must be a valid integer even though
                            // CreateAssetQueueItems ignores it.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                CreateAssetQueueItems(int.Parse(_data[1].ToString()), JsonConvert.DeserializeObject<string[]>(_data[2].ToString()));
                            }));
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Adds "Waiting" entries for bundles not yet in the queue. An unknown asset is skipped.
        /// queueCount is not read.
        /// </summary>
        private void CreateAssetQueueItems(int queueCount, string[] bundleIDs)
        {
            if (bundleIDs != null)
            {
                for (int i = 0; i < bundleIDs.Length; i++)
                {
                    // A bundle that is already queued keeps its current phase, so repeated count
                    // events add no duplicates.
                    if (GetAssetQueueViewModel(bundleIDs[i]) == null)
                    {
                        LSAsset assetBundle = LSAssetManager.GetAsset(bundleIDs[i]);
                        if (assetBundle == null)
                        {
                            Console.WriteLine("ERROR in CreateAssetQueueItems: assetBundle is null");
                            continue;
                        }

                        AssetQueueViewModel assetQueueViewModel = new AssetQueueViewModel(bundleIDs[i], assetBundle.Description.DisplayName);
                        assetQueueViewModel.ImportPhase = "Waiting";
                        AssetQueue.Add(assetQueueViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Finishing a bundle that is not in the queue does nothing. This handler never creates an
        /// entry.
        /// </summary>
        private void SetAssetQueueDone(string bundleID)
        {
            AssetQueueViewModel item = GetAssetQueueViewModel(bundleID);
            if (item != null)
            {
                item.ImportPhase = "Finished";
            }
        }

        private void RemoveAssetQueue(string bundleID)
        {
            // Only the first entry with the ID is removed, and the loop stops there. A missing ID
            // leaves the queue unchanged.
            for (int i = 0; i < AssetQueue.Count; i++)
            {
                if (AssetQueue[i].BundleID == bundleID)
                {
                    AssetQueue.RemoveAt(i);
                    break;
                }
            }
        }

        private void SetCopyInMemoryProgress(string bundleID)
        {
            // The three progress handlers here and below share one pattern: find the entry, or
            // create it from LSAssetManager's display name when the asset is known, then update
            // it.
            AssetQueueViewModel item = GetAssetQueueViewModel(bundleID);
            if (item == null)
            {
                LSAsset assetBundle = LSAssetManager.GetAsset(bundleID);

                if (assetBundle == null)
                {
                    Console.WriteLine("ERROR in SetCopyInMemoryProgress: assetBundle is null");
                    return;
                }

                item = new AssetQueueViewModel(bundleID, assetBundle.Description.DisplayName);
                AssetQueue.Add(item);
            }

            if (item != null)
            {
                // Copy progress has no fraction; the flag is simply set to 1. The scene-load
                // handlers reset it to 0.
                item.CopyInMemory = 1f;
                item.ImportPhase = "Copy in Memory";
            }
        }

        private void SetAssetDownloadProgress(string bundleID, float progress)
        {
            AssetQueueViewModel item = GetAssetQueueViewModel(bundleID);
            if (item == null)
            {
                LSAsset assetBundle = LSAssetManager.GetAsset(bundleID);

                if (assetBundle == null)
                {
                    Console.WriteLine("ERROR in SetAssetDownloadProgress: assetBundle is null");
                    return;
                }
                
                item = new AssetQueueViewModel(bundleID, assetBundle.Description.DisplayName);
                AssetQueue.Add(item);
            }

            if (item != null)
            {
                item.DownloadProgress = progress;
                // At progress 1 the phase is left as it was. For example, 0.4 sets "Downloading",
                // and a later 1.0 only stores the value until the next phase event changes the
                // label.
                if (progress < 1)
                {
                    item.ImportPhase = "Downloading";
                }
            }
        }

        private void SetLoadSceneProgress(string bundleID, float progress)
        {
            AssetQueueViewModel item = GetAssetQueueViewModel(bundleID);
            if (item == null)
            {
                LSAsset assetBundle = LSAssetManager.GetAsset(bundleID);
               
                // An unknown asset returns without logging, while the other progress handlers
                // print an error first.
                if (assetBundle != null)
                {
                    item = new AssetQueueViewModel(bundleID, assetBundle.Description.DisplayName);
                    AssetQueue.Add(item);
                }
                else
                    return;
            }

            if (item != null)
            {
                // Entering scene loading clears the copy flag set by SetCopyInMemoryProgress.
                // Below 1 the phase becomes "Load Scene".
                item.CopyInMemory = 0f;
                item.SceneLoadProgress = progress;
                if (progress < 1)
                {
                    item.ImportPhase = "Load Scene";
                }
            }
        }

        private void SetLoadInSceneProgress(string bundleID, float progress)
        {
            AssetQueueViewModel item = GetAssetQueueViewModel(bundleID);
            if (item == null) 
            {
                LSAsset assetBundle = LSAssetManager.GetAsset(bundleID);

                if (assetBundle == null)
                {
                    Console.WriteLine("ERROR in SetLoadInSceneProgress: assetBundle is null");
                    return;
                }

                item = new AssetQueueViewModel(bundleID, assetBundle.Description.DisplayName);
                AssetQueue.Add(item);
            }

            if (item != null)
            {
                // This mirrors SetLoadSceneProgress and writes the same SceneLoadProgress field,
                // labelled "Load in Scene" while below 1.
                item.CopyInMemory = 0f;
                item.SceneLoadProgress = progress;
                if (progress < 1)
                {
                    item.ImportPhase = "Load in Scene";
                }
            }
        }

    }

}
