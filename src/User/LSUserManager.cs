/*
 * Keeps the process-wide roster of users for a holodeck client: the signed-in local user plus
 * users reported by remote events, each held as an LSUser in one shared static list. Initialize
 * must run first, because it creates that list and hooks local events, remote events and HTTP
 * responses; Destroy unhooks them again. SetLocalUser replaces the local user and announces
 * readiness. Remote USER events then add, remove or update entries, and users on this holodeck get
 * their stored info sent back out as a USER_ASSIGN event. Token requests and guest-login responses
 * become SET_TOKEN events, which the local handler writes onto the matching user, and changes are
 * reported through the static listener delegates.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using HolodeckClient.Applications;
using HolodeckClient.Asset;
using HolodeckClient.Event;
using HolodeckClient.Network;
using Newtonsoft.Json.Linq;
using HolodeckClient.UserLogin;
using HolodeckClient.Log;
using System.Linq;
using System.Windows;
using HolodeckClient.Utils;
using HolodeckClient.RemoteBackpack;
using SharedClasses.Applications;

namespace HolodeckClient.User
{
    /// <summary>
    /// All state is static, so every caller in the process shares one roster, one local user and
    /// one set of listener delegates.
    /// </summary>
    public static class LSUserManager
    {

        #region ----- Variables -----

        public const string defaultUserImage = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAIAAAACACAYAAADDPmHLAAAACXBIWXMAAAsSAAALEgHS3X78AAAFRklEQVR4nO2d7W3jRhBAn4P8P3VwTAWnDsJ04A6iqyDuIHYFsSqIrgO7gqMriFxBqA5OFTg/hoRoQbEtitzZ2ZkHEIYBmzPQPg2XX7NXLy8vBH75STuBQJcQwDkhgHNCAOeEAM4JAZwTAjgnBHBOCOCcEMA5IYBzQgDnhADOCQGcEwI4JwRwzs/aCSRgCVx3Pyvgyzt//wy0wBZ46H4Wy1WhTwRVwA0y8J8v3NcOEeEeEaMoShNggQz8nzPt/w4R4cdM+09OSQIsgQ3vl/hLeQZWFHJoKEWAJdAAnxLF2wM1BUhQggAVMhCpBr9nj4jXJo47KSWcBj6QfvDpYj4oxJ0U6wLcMP8x/y2+dDmYxfoh4Ac63/4he+QwZPLMwHIFWKE/+CA5XGsnMRbLFWCLbvkf8oxMCM1hVYAK+Fc7iSN+weAZgdVDQK2dwAlq7QTGYFWAHMttrZ3AGEKA6ai0ExiD1TlArklfaSdwLhYrwEI7gTfIObeTWBQgx/Lfk3NuJ7EoQDAhIYBzLAqQc5mttRM4F4sCmJto5YxFAYIJCQGcEwI4x6IArXYCb9BqJ3AuIcC0tNoJnItFAXJ+9Crn3E4SN4OmJW4GJeJZO4ET5JjTu1gVoNFO4ASNdgJjCAGmo9FOYAxW5wCQxzsBPXuMXqK2WgEgr9eycsrlLCwLsNFOYMBGO4GxWBagAZ60k0ByaLSTGItlAQButRMgjxxGY12ABnhUjP+I4W8/2D4L6Fkg1+A1GkRUGLz8O8R6BQAZgJVC3BXGBx/KEADkNOwuYbw7DJ/6DSnhEDBkA/w+c4xv6FScWSilAvSsgPWM+19T0OBDeQKA9Oz5ikzSpmLf7dN0P6BTlHYIGFIhh4RfL9zPE/Ktby/cT5aUWAF6WuRFjd8Yd8XwqfvfmkIHH8quAMdUSDOnGnm76LiJ9A7pO9QgM/w2WWaKeBIgOEHJh4DgA4QAzgkBnGN9yZgamdD1G8gEbo6lXvqlZ2rkBtR2sDUTx0qGtUngcBb/3vn9GrlXf+kNm0W3nz/e+bv+wZB+M0HuAlTIoF8z7oLOHrl698D5Iiy6uPeMu9X8yKEaZXvXMEcB+g9+ylbwe2Qgmm5r/+fvKqTC1F0OUz1j8IhclczuDmJOAlTIoK9I83DHjoMIFZevLvbRmLdk9BBpDgLMvdJXjmQjgrYANfIhpPj25Yj6jSZNAW6Av7SCZ4TqCmRaF4I2xOD3fAL+QelBE40KsAL+Th3UACqVILUAS8T24DQ75DNKdt0g9SHgPnE8a3wm8ZtGKStADXxPFcw4ydYfSlkBbhPGss5tqkCpKkBFfqt85UyyhhOpKkCdKE4pJFuMMgTIlzpFkBAgX5Ksi5BqDqB+x8koszeeTFEB6gQxSqWaO0A8FJo31dwBUghQJYhRKrOfCoYAeTP7RDAOAc4JAZwTAjgnBHBOCOCcEMA5IYBzQoC8qeYOEALkTTt3gBQCZPdCpCGauQOkEGDLvN07S2VNIQKAvAYWEnycNYm6kqacA8zRwrU0krek1Xg1rGKaFq6lofKmsMZZQIs8JfQVeRXKOzvks6hReE1c8zRwg1QDryL0A1+h2ChCu0HEkBopgXMv+KDNNw7No9TJSYCevklU3xIul+Vhx7Ln0IA6u45hOQpwTD3YluQvxJ5D88h+yxYLAhxT8bo76AK9M4on5Bs97BraKuUyCosCvEUvxILXD1Qe//4Rtrwu1/3v/YAXQWkCBGcSdwOdEwI4JwRwTgjgnBDAOSGAc0IA54QAzgkBnBMCOCcEcE4I4JwQwDkhgHNCAOf8B8P6Lxuy7N7MAAAAAElFTkSuQmCC";
        /// <summary>
        /// local user data 
        /// </summary>
        public static LSUser localUser;

        /// <summary>
        /// is local user verified by the webserver during login/authentication
        /// </summary>
        public static bool verifiedUser;
        /// <summary>
        /// List of all LSUser+Info loaded 
        /// </summary>
        public static List<LSUser> users;

        /// <summary>
        /// Multicast callback run with the new LSUser by SetLocalUser and by AddUser, once per
        /// added user.
        /// </summary>
        public static UserAdded userAddedListeners;
        public delegate void UserAdded(LSUser _user);

        /// <summary>
        /// Run once for each user taken out by RemoveUser. When the local user is removed, it also
        /// runs for every other user, because the whole list is cleared.
        /// </summary>
        public static UserRemoved userRemovedListeners;
        public delegate void UserRemoved(LSUser _user);

        /// <summary>
        /// Shared by UpdateUserInfo, UpdateUserImage, UpdateUserTransmission and UpdateUserMute, so
        /// subscribers cannot tell which of these changed the user.
        /// </summary>
        public static UserAssigned userAssignedListeners;
        public delegate void UserAssigned(LSUser _user);

        /// <summary>
        /// Run only by UpdateUserRole, separately from userAssignedListeners, so role changes must
        /// be subscribed to on their own.
        /// </summary>
        public static UserAssignedRole userAssignedRoleListeners;
        public delegate void UserAssignedRole(LSUser _user);

        public static UserRefreshList refreshUserListListeners;
        public delegate void UserRefreshList(List<LSUser> users);

        #endregion

        /// <summary>
        /// Should the user bplatform logic decide if a holodeck client is assigned superuser rights (=false) or should hcc/hco decide on its own (=true or not set for legacy)?
        /// </summary>
        public static bool letHolodecksChangeLocalRolesOnly = false;


        /// <summary>
        /// Starts as an empty array and is replaced whole when a remote SET_AVAILABLE_ROLES event
        /// arrives.
        /// </summary>
        public static SharedClasses.Applications.UserRole[] currentlyAvailableUserRoles = new SharedClasses.Applications.UserRole[0];

        #region ----- Public Functions -----

        // first function that should be called after connecting
        public static void Initialize()
        {
            // Replaces any existing list, so users loaded before a repeated Initialize are
            // dropped. GetLSUser, SetLocalUser and the event handlers all dereference this list,
            // so they must not run before this call.
            users = new List<LSUser>();
            LSEventHandler.localEventListener += OnLocalEvent;
            LSEventHandler.remoteEventListener += OnRemoteEvent;

            // Guest-login replies arrive through this HTTP hook and are handled in
            // ResponseCallback.
            Http.responseEventListener += ResponseCallback;
        }

        /// <summary>
        /// Unsubscribes the three handlers so no further events reach this class. The user list,
        /// localUser and the listener delegates are left as they are.
        /// </summary>
        public static void Destroy()
        {
            try
            {
                LSEventHandler.localEventListener -= OnLocalEvent;
                LSEventHandler.remoteEventListener -= OnRemoteEvent;
                Http.responseEventListener -= ResponseCallback;
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Returns false while no local user is set; otherwise it is a plain string comparison with
        /// the local user's ID.
        /// </summary>
        public static bool IsLocalUser(string userID)
        {
            if (localUser == null)
                return false;

            return (userID == localUser.UserID);
        }

        /// <summary>
        /// Installs a new local user. The order matters: the old local user is cleared first, the
        /// token refresher is prepared, and the new user is built, stored, announced with
        /// USERMANAGER_READY and finally reported to userAddedListeners.
        /// </summary>
        public static void SetLocalUser(string userID, string token, string firstname, string lastname, string image, bool verified)
        {
            // RemoveUser with the local ID clears the entire list and notifies removal for each
            // entry, so replacing the local user also drops every remote user.
            if (localUser != null)
                RemoveUser(localUser.UserID);

            verifiedUser = verified;

            // Creates the refresher only when none exists yet; the user ID is then registered with
            // it through LSTokenRefresh.Instance.
            if (LSApplicationManager.tokenRefresh == null)
            {
                LSApplicationManager.tokenRefresh = new LSTokenRefresh();
            }
            LSTokenRefresh.Instance.RegisterUser(userID);

            // Holodeck ID, MAC address, workspace and device types come from this machine's
            // settings, and the rights level always starts at 0.
            LSUserInfoDescription localInfo = new LSUserInfoDescription
            {
                userID = userID,
                holodeckID = MainWindow.HolodeckID,
                macAddress = SharedClasses.Utils.Utils.GetMacAddress(),
                firstname = firstname,
                lastname = lastname,
                workspace = LSSettings.WorkspaceName,
                userPrefabType = LSSettings.UserPrefabType, // default
                inputDevice = LSSettings.InputDevice, // default
                trackingType = LSSettings.TrackingType, // default
                userRightsLevel = 0, // default
                voiceSettings = new LSVoiceSettings()
            };

            LSUserImageDescription localImage = new LSUserImageDescription
            {
                image = image == null || image == "" ? "" : image
            };

            localUser = new LSUser(userID, localInfo);
            localUser.AssignToken(token);
            // The same info object passed to the constructor is assigned again explicitly.
            localUser.AssignUserInfo(localInfo);
            localUser.AssignUserImage(localImage);
            users.Add(localUser);
            // USERMANAGER_READY carries the new user ID and is dispatched only after the user is
            // in the list, so handlers can already find it with GetLSUser.
            LSEventHandler.DispatchLocalEvent(
                LSModule.APPLICATION,
                (int) LSApplicationEvent.USERMANAGER_READY,
                userID
            );

            userAddedListeners?.Invoke(localUser);
        }

        /// <summary>
        /// Linear scan returning the first user whose ID matches, or null when none does; IDs are
        /// not enforced unique here.
        /// </summary>
        public static LSUser GetLSUser(string userID)
        {
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].UserID == userID)
                    return users[i];
            }

            return null;
        }

        /// <summary>
        /// Same scan as GetLSUser, keyed on the MAC address stored in each user's Info; returns the
        /// first match or null.
        /// </summary>
        public static LSUser GetLSUserByMacAddress(string _macAddress)
        {
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].Info.macAddress == _macAddress)
                    return users[i];
            }

            return null;
        }

        #endregion

        #region ----- Private Functions -----

        /// <summary>
        /// Does not check for an existing entry with the same ID; callers in OnRemoteEvent check
        /// with GetLSUser first to avoid duplicates.
        /// </summary>
        private static LSUser AddUser(string _userId, LSUserInfoDescription _info)
        {
            LSUser user = new LSUser(_userId, _info);
            users.Add(user);
            
            // Listeners are notified before the log event, and both happen after the user is in
            // the list.
            userAddedListeners?.Invoke(user);
            LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "User added: "+user.Info.firstname+" "+user.Info.lastname);
            return user;
        }

        private static void RemoveUser(string _userId)
        {
            // Passing the local user's ID clears everyone, including the local user. Remote-event
            // handlers guard against this by skipping their own ID before calling.
            if (localUser.UserID == _userId)
            {
                // Walks backward so removing the entry at index i does not shift the entries still
                // to be visited. In this branch each listener runs before its user leaves the
                // list.
                for (int i = users.Count - 1; i >= 0; i--)
                {
                    userRemovedListeners?.Invoke(users[i]);
                    users.Remove(users[i]);
                }
            }
            else
            {
                // Unknown IDs end the call silently with no event or log. Unlike the branch above,
                // the listener here runs after the user has been removed.
                LSUser user = users.Find(x => x.UserID == _userId);

                if(user == null) //short-circuiting null ref access
                    return;

                users.Remove(user);
                userRemovedListeners?.Invoke(user);
                LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "User removed: "+user.Info.firstname+" "+user.Info.lastname);
                user = null;
            }
        }

        /// <summary>
        /// Overwrites the stored info of a known user and notifies userAssignedListeners; unknown
        /// IDs are ignored.
        /// </summary>
        private static void UpdateUserInfo(string _id, LSUserInfoDescription _info)
        {
            LSUser user = GetLSUser(_id);

            if (user != null)
            {
                user.AssignUserInfo(_info);
                userAssignedListeners?.Invoke(user);
            }
        }

        /// <summary>
        /// Sets the role on a known user and notifies only userAssignedRoleListeners; unknown IDs
        /// are ignored.
        /// </summary>
        private static void UpdateUserRole(string _id, int _role)
        {
            LSUser user = GetLSUser(_id);

            if (user != null)
            {
                user.AssignUserRole(_role);
                if (userAssignedRoleListeners != null)
                    userAssignedRoleListeners(user);
            }
        }

        /// <summary>
        /// Replaces a known user's image description and notifies userAssignedListeners; unknown
        /// IDs are ignored.
        /// </summary>
        private static void UpdateUserImage(string _id, LSUserImageDescription _image)
        {
            LSUser user = GetLSUser(_id);

            if (user != null)
            {
                user.AssignUserImage(_image);
                if (userAssignedListeners != null)
                    userAssignedListeners(user);
            }
        }

        /// <summary>
        /// Writes the transmit flag and threshold straight into the user's voiceSettings. Remote
        /// USER_CHANGED_VOICE_TRANSMIT events reach it through OnRemoteEvent.
        /// </summary>
        public static void UpdateUserTransmission(string _id, bool _transmitting, float _threshold)
        {
            LSUser user = GetLSUser(_id);

            if (user != null)
            {
                user.Info.voiceSettings.voiceTransmitting = _transmitting;
                user.Info.voiceSettings.voiceThreshold = _threshold;
                if (userAssignedListeners != null)
                    userAssignedListeners(user);
            }
        }

        /// <summary>
        /// Sets the muted flag in the user's voiceSettings; it is reached from the remote
        /// USER_MUTED event.
        /// </summary>
        private static void UpdateUserMute(string userId, bool value)
        {
            LSUser user = GetLSUser(userId);

            if (user != null)
            {
                user.Info.voiceSettings.isMuted = value;
                if (userAssignedListeners != null)
                    userAssignedListeners(user);
            }
        }

        /// <summary>
        /// Only dispatches a USER_CHANGE_VOICE_TRANSMIT event and does not touch stored settings.
        /// Those change through UpdateUserTransmission when USER_CHANGED_VOICE_TRANSMIT comes back.
        /// </summary>
        public static void ChangeVoiceTransmission(string _id, bool _isTransmitting, float _threshold)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.USER, (int) LSUserEvent.USER_CHANGE_VOICE_TRANSMIT, _id, _isTransmitting, _threshold);
        }

        /// <summary>
        /// Sends a user's full info as USER_ASSIGN. This is how info for this holodeck's users is
        /// pushed out after configuration changes, additions and GET_USER_INFO requests.
        /// </summary>
        public static void DispatchAssignUserInfo(string _id, LSUserInfoDescription _info)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.USER, (int) LSUserEvent.USER_ASSIGN, _id, _info);
        }

        /// <summary>
        /// Sends the stored image description as USER_ASSIGN_IMAGE, used to answer USER_GET_IMAGE.
        /// </summary>
        public static void DispatchAssignUserImage(string _id, LSUserImageDescription _imageDesc)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.USER, (int)LSUserEvent.USER_ASSIGN_IMAGE, _id, _imageDesc);
        }

        /// <summary>
        /// Sends the local user's identity and device settings as SET_LOCAL_USER, used to answer
        /// GET_LOCAL_USER.
        /// </summary>
        public static void DispatchAssignLocalUserInfo(string _id, string _holodeckId, int prefabType, int inputDevice, int trackingType, int userRightsLevel)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int) LSApplicationEvent.SET_LOCAL_USER, _id, _holodeckId, prefabType, inputDevice, trackingType, userRightsLevel);
        }

        /// <summary>
        /// Only dispatches USER_MUTE; the stored muted flag changes in UpdateUserMute when
        /// USER_MUTED arrives.
        /// </summary>
        public static void MuteUser(string _id, bool _value)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.USER, (int) LSUserEvent.USER_MUTE, _id, _value);
        }

        #endregion

        #region ----- Events -----

        /// <summary>
        /// Handles local configuration, disconnect, login/logout and token events; any module or
        /// event not listed falls through with no effect.
        /// </summary>
        private static void OnLocalEvent(LSModule _module, int _internalEvent, object[] _data)
        {
            switch (_module)
            {
                case LSModule.REMOTE_UI:
                    switch ((LSRemoteUIEvent)_internalEvent)
                    {
                        case LSRemoteUIEvent.CONFIGURATION_CHANGED:
                            {
                                //update backpack client configuration when something has changed
                                localUser.Info.userPrefabType = LSSettings.UserPrefabType;
                                // The local user takes the current settings first; the loop then
                                // re-sends info for every user on this holodeck, the local user
                                // included, since its holodeckID was set from
                                // MainWindow.HolodeckID.
                                localUser.Info.inputDevice = LSSettings.InputDevice;
                                localUser.Info.trackingType = LSSettings.TrackingType;
                                for (int i = 0; i < users.Count; ++i)
                                {
                                    if (users[i].Info.holodeckID == MainWindow.HolodeckID)
                                    {
                                        users[i].Info.workspace = LSSettings.WorkspaceName;
                                        DispatchAssignUserInfo(users[i].UserID, users[i].Info);
                                    }
                                }
                            }
                            break;
                        case LSRemoteUIEvent.DISCONNECTED:
                            {
                                // Only a lost connection whose description is marked as host
                                // clears the roster; other disconnects change nothing.
                                if (((LSConnectionDescription)_data[0]).isHost)
                                {
                                    //remove all user in backpack client as soon as disconnected
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // Runs on the WPF dispatcher thread, so list changes and
                                        // listener callbacks happen on the UI thread. The local
                                        // user's rights drop back to 0.
                                        localUser.Info.userRightsLevel = 0;

                                        // Backward loop because RemoveUser shrinks the list during
                                        // iteration; the local user is skipped, since removing it
                                        // would clear everything.
                                        for (int i = users.Count - 1; i >= 0; i--)
                                        {
                                            if (users[i].UserID != localUser.UserID)
                                            {
                                                RemoveUser(users[i].UserID);
                                            }
                                        }
                                    });
                                }
                            }
                            break;
                    }
                    break;
                case LSModule.APPLICATION:
                    switch ((LSApplicationEvent)_internalEvent)
                    {
                        case LSApplicationEvent.LOGIN_DONE:
                            // An empty or null token marks a guest login, which is logged
                            // differently from a normal login.
                            if (string.IsNullOrEmpty(localUser.Token))
                                LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Logged in as Guest: " + localUser.Info.firstname + " " + localUser.Info.lastname);
                            else
                                LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Logged in as: " + localUser.Info.firstname + " " + localUser.Info.lastname);
                            break;

                        case LSApplicationEvent.LOGOUT_DONE:
                            LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, localUser.Info.firstname + " " + localUser.Info.lastname + " was logged out");
                            break;

                        case LSApplicationEvent.SET_TOKEN:
                        case LSApplicationEvent.TOKEN_SUCCESSFULL_REFRESHED:
                            // Payload is user ID followed by token. Both SET_TOKEN and
                            // TOKEN_SUCCESSFULL_REFRESHED write the token onto the matching user.
                            string userId = _data[0].ToString();
                            string newToken = _data[1].ToString();

                            if (userId == localUser.UserID)
                            {
                                localUser.AssignToken(newToken);
                            }
                            else
                            {
                                // A token for an ID not in the roster is dropped without any log.
                                LSUser user = GetLSUser(userId);
                                if (user != null)
                                    user.AssignToken(newToken);
                            }
                            break;

                    }
                    break;
            }
        }

        /// <summary>
        /// Dispatches remote events by module and event type; payloads are read by position from
        /// _data, and unhandled cases fall through with no effect.
        /// </summary>
        private static void OnRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            switch (_module)
            {
                case LSModule.USER:
                    switch ((LSUserEvent)_internalEvent)
                    {
                        case LSUserEvent.USER_ADDED:
                            {
                                // Payload is the user ID and the user info as a JSON string,
                                // deserialized into a fresh LSUserInfoDescription.
                                string userId = _data[0].ToString();
                                LSUserInfoDescription info =
                                    JsonConvert.DeserializeObject<LSUserInfoDescription>(_data[1].ToString());

                                // Looks for a backpack client started for this same user ID; the
                                // name fix-up below applies only when one exists.
                                BackpackClient backpackClient = LSRemoteBackpackManager.backpackClients.Find(x => x.unityStartConfig.userID == userId);
                                //remote client has just connected to backpack but not update ui yet (add statement to exclude override certain remote client login states)
                                if(backpackClient != null &&
                                   info.firstname == "Unknown" && info.lastname == " User")
                                {
                                    // Splits the display name at its first space. "X Y Z" gives
                                    // firstname "X" and lastname "Y Z", while a name without
                                    // spaces becomes the firstname with an empty lastname.
                                    int firstSpaceIndex = backpackClient.GetDisplayName().IndexOf(" ");
                                    if(firstSpaceIndex == -1)
                                    {
                                        info.firstname = backpackClient.GetDisplayName();
                                        info.lastname = "";
                                    }
                                    else
                                    {
                                        info.firstname = backpackClient.GetDisplayName().Substring(0, firstSpaceIndex);
                                        info.lastname = backpackClient.GetDisplayName().Substring(firstSpaceIndex + 1);
                                    }
                                }

                                // The name fix-up above runs before this point, but its result is
                                // discarded for the local user, whose own event is ignored right
                                // below.
                                bool belongsToBackpack = info.holodeckID == MainWindow.HolodeckID;

                                if (localUser.UserID == userId)
                                {
                                    break;
                                }

                                // Users from other holodecks are only added if not yet known; no
                                // info is sent back for them.
                                if (!belongsToBackpack)
                                {
                                    if (GetLSUser(userId) == null)
                                        AddUser(userId, info);
                                    break;
                                }

                                LSUser existingUser = GetLSUser(userId);
                                // A known user from this holodeck gets its stored info re-sent, so
                                // the holodeck's prefab, device and workspace values are broadcast
                                // instead of the incoming ones.
                                if (existingUser != null)//In case this is a user that is actually from my Holodeck updated its user status - > send status from Holodeck with prefab types and everything
                                    DispatchAssignUserInfo(existingUser.UserID, existingUser.Info);
                                else
                                {
                                    // A new user from this holodeck is stored, has its workspace
                                    // set to this machine's workspace name, and then has that info
                                    // broadcast.
                                    AddUser(userId, info);
                                    info.workspace = LSSettings.WorkspaceName;

                                    DispatchAssignUserInfo(userId, info);
                                }
                            }
                            break;

                        case LSUserEvent.USER_REMOVE:
                        case LSUserEvent.LS_USER_LOGOUT:
                            {
                                // A direct cast, so the first payload item must already be a
                                // string. The local ID is skipped because RemoveUser would
                                // otherwise clear the whole roster.
                                string id = (string)_data[0];

                                if (localUser.UserID == id)
                                    break;

                                RemoveUser(id);
                            }
                            break;

                        // Handled the same way as USER_REMOVE: the local user is kept, any other
                        // ID is removed if present.
                        case LSUserEvent.USER_REMOVED:
                            {
                                string id = (string)_data[0];

                                if (localUser.UserID == id)
                                    break;

                                RemoveUser(id);
                            }
                            break;

                        case LSUserEvent.USER_ASSIGNED:
                            {
                                string id = (string)_data[0];
                                LSUserInfoDescription info = JsonConvert.DeserializeObject<LSUserInfoDescription>(_data[1].ToString());

                                // Incoming info for the local user is ignored, so remote echoes
                                // cannot overwrite local settings.
                                if (id == localUser.UserID)
                                    break;

                                UpdateUserInfo(id, info);
                            }
                            break;

                        case LSUserEvent.USER_ASSIGNED_ROLE:
                            {
                                string id = (string)_data[0];
                                // Unlike USER_ASSIGNED, there is no local-user guard, so role
                                // changes also apply to the local user. A role that int.Parse
                                // cannot read throws out of this handler.
                                int role = int.Parse(_data[1].ToString());

                                UpdateUserRole(id, role);
                            }
                            break;
                        case LSUserEvent.USER_CHANGED_VOICE_TRANSMIT:
                            {
                                string id = _data[0].ToString();
                                bool isTransmitting = bool.Parse(_data[1].ToString());
                                // The transmit flag and threshold arrive as text and are parsed
                                // with bool.Parse and float.Parse before being stored.
                                float threshold = float.Parse(_data[2].ToString());
                                LSConsole.WriteLine("[UserManager] User changed Voice settings : transmitting: " + isTransmitting + ", threshold: " + threshold, ConsoleColor.Cyan);
                                UpdateUserTransmission(id, isTransmitting, threshold);
                            }
                            break;

                        case LSUserEvent.USER_MUTED:
                            {
                                string id = _data[0].ToString();
                                bool isMuted = bool.Parse(_data[1].ToString());
                                UpdateUserMute(id, isMuted);
                            }
                            break;
                        // Remote Clients and other apps request for user info
                        case LSUserEvent.GET_USER_INFO:
                            {
                                // Only known users are answered, with their full info as
                                // USER_ASSIGN; requests for unknown IDs get no reply.
                                LSUser userForInfo = GetLSUser(_data[0].ToString());
                                if (userForInfo != null)
                                {
                                    LSConsole.WriteLine($"user exists -> send hcc user info", ConsoleColor.Gray);
                                    DispatchAssignUserInfo(userForInfo.UserID, userForInfo.Info);
                                }
                            }
                            break;
                        case LSUserEvent.USER_ASSIGNED_IMAGE:
                            {
                                // Any failure, whether a non-string ID or an unreadable JSON
                                // payload, only logs "Old Event content" and leaves the stored
                                // image unchanged.
                                try
                                {
                                    string id = (string)_data[0];
                                    LSUserImageDescription image = JsonConvert.DeserializeObject<LSUserImageDescription>(_data[1].ToString());
                                    UpdateUserImage(id, image);
                                }
                                catch (Exception)
                                {
                                    LSConsole.WriteLine("Old Event content", ConsoleColor.Yellow);
                                }
                            }
                            break;
                        case LSUserEvent.USER_GET_IMAGE:
                            {
                                // Replies with the stored image description for a known user;
                                // unknown IDs get no reply.
                                LSUser userForInfo = GetLSUser(_data[0].ToString());
                                if (userForInfo != null)
                                {
                                    LSConsole.WriteLine($"user exists -> send hcc user info", ConsoleColor.Gray);
                                    DispatchAssignUserImage(userForInfo.UserID, userForInfo.ImageInfo);
                                }
                            }
                            break;
                        case LSUserEvent.INVITED_USER_JOINED:
                            {
                                //from NetworkComms.connected event callback
                                LSRemoteBackpackManager.ConnectedGARVEMEXRemoteUserClients++;
                            }
                            break;
                        case LSUserEvent.INVITED_USER_LEFT:
                            {
                                // The counter never drops below zero, even if more leave events
                                // arrive than join events.
                                if(LSRemoteBackpackManager.ConnectedGARVEMEXRemoteUserClients > 0)
                                    LSRemoteBackpackManager.ConnectedGARVEMEXRemoteUserClients--;
                            }
                            break;

                    }
                    break;
                case LSModule.ASSET:
                    switch ((LSAssetEvent)_internalEvent)
                    {
                        case LSAssetEvent.ASSET_DOWNLOAD_PROGRESS:
                            {
                                // Parse failures in these asset progress cases are caught and
                                // logged in gray instead of escaping the handler.
                                try
                                {
                                    string webUrl = _data[0].ToString();
                                    string localFilePath = _data[1].ToString();
                                    System.Console.WriteLine(_data[2].ToString());
                                    float progress = float.Parse(_data[2].ToString());
                                }
                                catch (Exception)
                                {
                                    LSConsole.WriteLine("[UserManager] could not parse incoming data: " + ((LSAssetEvent)_internalEvent).ToString(), ConsoleColor.Gray);
                                }
                            }
                            break;
                        case LSAssetEvent.ASSET_COPY_IN_MEMORY_PROGRESS:
                            {
                                LSConsole.WriteLine("[ASSET_COPY_IN_MEMORY_PROGRESS] started ...", ConsoleColor.Yellow);
                            }
                            break;
                        case LSAssetEvent.ASSET_LOAD_SCENE_PROGRESS:
                            {
                                try
                                {
                                    string webUrl = _data[0].ToString();
                                    string localFilePath = _data[1].ToString();
                                    float progress = float.Parse(_data[2].ToString());
                                }
                                catch (Exception)
                                {
                                    LSConsole.WriteLine("[UserManager] could not parse incoming data: " + ((LSAssetEvent)_internalEvent).ToString(), ConsoleColor.Gray);
                                }
                            }
                            break;
                        case LSAssetEvent.ASSET_LOAD_IN_SCENE_PROGRESS:
                            {
                                try
                                {
                                    string webUrl = _data[0].ToString();
                                    string localFilePath = _data[1].ToString();
                                    float progress = float.Parse(_data[2].ToString());
                                }
                                catch (Exception)
                                {
                                    LSConsole.WriteLine("[UserManager] could not parse incoming data: " + ((LSAssetEvent)_internalEvent).ToString(), ConsoleColor.Gray);
                                }
                            }
                            break;
                        case LSAssetEvent.ASSET_LOADQUEUE_COUNT:
                            {
                                try
                                {
                                    string observer = _data[0].ToString();
                                    int queueCount = int.Parse(_data[1].ToString());
                                    string[] queueLoadedAssetUrls = JsonConvert.DeserializeObject<string[]>(_data[2].ToString());
                                }
                                catch (Exception)
                                {
                                    LSConsole.WriteLine("[UserManager] could not parse incoming data: " + ((LSAssetEvent)_internalEvent).ToString(), ConsoleColor.Gray);
                                }
                            }
                            break;
                    }
                    break;
                case LSModule.APPLICATION:
                    switch ((LSApplicationEvent)_internalEvent)
                    {
                        case LSApplicationEvent.GET_LOCAL_USER:
                            {
                                // Payload is the requested local user ID, a mode string, a
                                // login-done flag and a workspace name. Any exception, such as too
                                // few items or a bad bool, is caught and logged in red.
                                try
                                {
                                    string localUserID = _data[0].ToString();
                                    string hercHcoMode = _data[1].ToString();
                                    bool loginDone = bool.Parse(_data[2].ToString());
                                    string workspaceName = _data[3].ToString();

                                    // With login done, an empty requested ID is answered only in
                                    // "editor" mode. A non-empty ID is answered only if it equals
                                    // the local user's ID, and nothing is sent before login is
                                    // done.
                                    if ((string.IsNullOrEmpty(localUserID) && loginDone && hercHcoMode == "editor"))
                                    {
                                        DispatchAssignLocalUserInfo(localUser.UserID, localUser.Info.holodeckID, localUser.Info.userPrefabType, localUser.Info.inputDevice, localUser.Info.trackingType, localUser.Info.userRightsLevel);
                                    }
                                    else if (loginDone && !string.IsNullOrEmpty(localUserID))
                                    {
                                        if (localUser.UserID == localUserID)
                                        {
                                            DispatchAssignLocalUserInfo(localUser.UserID, localUser.Info.holodeckID, localUser.Info.userPrefabType, localUser.Info.inputDevice, localUser.Info.trackingType, localUser.Info.userRightsLevel);
                                        }
                                        else
                                        {
                                            LSConsole.WriteLine("GET_LOCAL_USER localUserID missmatch", ConsoleColor.Gray);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LSConsole.WriteLine("GET_LOCAL_USER " + ex.Message, ConsoleColor.Red);
                                }
                            }
                            break;
                        case LSApplicationEvent.GET_TOKEN:
                            {
                                string userId = _data[0].ToString();

                                // A known user gets its own token back as SET_TOKEN. For an
                                // unknown ID, SET_TOKEN is still sent for that ID but carries the
                                // local user's token.
                                LSUser user = GetLSUser(userId);

                                if (user != null)
                                {
                                    if (user.UserID == userId)
                                        LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.SET_TOKEN, user.UserID, user.Token);
                                }
                                else
                                {
                                    LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.SET_TOKEN, userId, localUser.Token);
                                }
                            }
                            break;
                        case LSApplicationEvent.SET_AVAILABLE_ROLES:
                            // The direct cast needs a boxed bool in the payload; a string would
                            // throw InvalidCastException. The roles arrive as a JSON array and
                            // replace the current array whole.
                            letHolodecksChangeLocalRolesOnly = (bool)_data[0];
                            currentlyAvailableUserRoles = JsonConvert.DeserializeObject<UserRole[]>(_data[1].ToString());
                            //do not forward, as this may trigger undesired effects in remote uo ode context
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts only to a response whose URL exactly equals the webserver base URI plus
        /// "loginGuest"; every other response is ignored.
        /// </summary>
        private static void ResponseCallback(Method method, string url, string stream)
        {
            if (url == Http.BuildUri(LSSettings.WebserverIP, true) + "loginGuest")
            {
                // Non-JSON content throws from JObject.Parse. A missing userID or token key yields
                // null, which the check below rejects with a red log.
                JObject token = JObject.Parse(stream);
                string guestUserID = (string)token["userID"];
                string guestToken = (string)token["token"];

                if (string.IsNullOrEmpty(guestUserID) || string.IsNullOrEmpty(guestToken))
                {
                    LSConsole.WriteLine("[LSUserManager] guest login response wrong", ConsoleColor.Red);
                    return;
                }

                // The guest ID and token go out as SET_TOKEN, which OnLocalEvent handles by
                // assigning the token to the matching user.
                LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.SET_TOKEN, guestUserID, guestToken);
            }
        }

        #endregion

    }
}
