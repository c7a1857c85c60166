/*
 * Keeps the client connected to a Photon conferencing lobby, mirrors its room list, and starts
 * applications that create or join rooms. Initialize hooks the Photon client's update tick and
 * state changes, plus application, HTTP, backpack and power events, and Destroy unhooks them.
 * PhotonStatusChanged turns Photon client states into the static connection state, whose setter
 * notifies connectionChangedListener, while UpdateLoop copies the lobby's room list and fires
 * roomInfosChangedListener. Invitations run both ways: ShowInviteWindow builds invite data and
 * requests a token, and OnHttpResponse encrypts the data into a link on the clipboard.
 * ParseAndApplyInvitationInformation decrypts an invitation, rewrites the server settings,
 * reconnects and polls until the invited room can be joined.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedClasses.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using HolodeckClient.Applications;
using HolodeckClient.Applications.TabViewModel;
using HolodeckClient.Asset;
using HolodeckClient.Event;
using HolodeckClient.Log;
using HolodeckClient.Network;
using HolodeckClient.Photon;
using HolodeckClient.RemoteBackpack;
using HolodeckClient.User;
using HolodeckClient.UserLogin;
using HolodeckClient.Utils;
using HolodeckControlCenter_UserInterface;
using Microsoft.Win32;
using PhotonWrapper;

namespace HolodeckClient.Conferencing
{
    /// <summary>
    /// All state is static and shared by every caller, so Initialize is meant to run once before
    /// any other member and Destroy once at shutdown.
    /// </summary>
    public static class LSConferencingManager
    {
        // ConnectionState property
        private static LSPhotonConnectionState connectionState = LSPhotonConnectionState.DISCONNECTED;

        /// <summary>
        /// Only assignments through this property notify the listener, and they notify on every
        /// assignment, even when the value does not change; reads of the backing field elsewhere
        /// skip the property entirely.
        /// </summary>
        static LSPhotonConnectionState ConnectionState
        {
            get {
                return connectionState;
            }
            set {
                connectionState = value;
                if (connectionChangedListener != null)
                {
                    connectionChangedListener(connectionState);
                }
            }
        }
        
        // room count in lobby
        public static int RoomCount = 0;
        // the holodeck rooms available in the conferencing space
        public static Dictionary<string, global::Photon.Realtime.RoomInfo> rooms = new Dictionary<string, global::Photon.Realtime.RoomInfo>();
        // current room property
        public static RoomDescription CurrentRoom { get; private set; }

        // room change listeners
        public delegate void RoomInfosChanged();
        /// <summary>
        /// Fired on every UpdateLoop tick while connected, and again after Disconnect or JoinedRoom
        /// empties the room list, so handlers should tolerate repeated calls with unchanged data.
        /// </summary>
        public static RoomInfosChanged roomInfosChangedListener;
        public delegate void RoomJoined();
        public static RoomJoined roomJoinedListener;
        public delegate void RoomLeft();
        public static RoomLeft roomLeftListener;

        // server connection listener, provides information about the current connection state
        public delegate void PhotonConnectionChanged(LSPhotonConnectionState connectionState);
        /// <summary>
        /// Receives every state assignment made through ConnectionState, including the CONNECTING
        /// and DISCONNECTING steps that Connect and Disconnect set before Photon reports anything.
        /// </summary>
        public static PhotonConnectionChanged connectionChangedListener;

        // character to use for mask room names
        public static readonly char WHITESPACE_CHAR = '-';

        // prefix of room names that carry a guid
        internal const string ROOM_GUID_INDICATOR = "_/_";

        // the application that was started last
        internal static LSApplication LastRunApplication;

        // set while an invited application is being downloaded
        internal static bool waitingForAppDownload;

        // reconnect once the current connection is closed
        private static bool reconnect = false;

        /// <summary>
        /// initlize the conferencing manager
        /// </summary>
        public static void Initialize()
        {
            // OnUpdate is assigned, which replaces any earlier update handler, whereas
            // StateChanged is added to; Destroy undoes both.
            LSPhotonClientSingleton.I.Client.OnUpdate = UpdateLoop;
            LSPhotonClientSingleton.I.Client.StateChanged += PhotonStatusChanged;

            // With an invite code present no lobby connection is opened here;
            // ParseAndApplyInvitationInformation calls Connect itself after writing the
            // invitation's server settings.
            if (MainWindow.InviteCode == null) 
            {
                Connect();
            }
            
            // assign this manager listener to events
            LSEventHandler.remoteEventListener += OnRemoteEvent;
            LSEventHandler.localEventListener += OnLocalEvent;
            LSApplicationManager.applicationsChangedListener += OnApplicationsChanged;

            Http.responseEventListener += OnHttpResponse;
            LSRemoteBackpackManager.remoteUserClientNumberChanged += LSRemoteBackpackManager_remoteUserClientNumberChanged;
            SystemEvents.PowerModeChanged += OnPowerChange;
        }

        /// <summary>
        /// Resumes an invited join after the download started in JoinRoomWithCheck changes the
        /// application list. The flag is cleared before the lookup, so if the application is still
        /// missing, later list changes do not retry the join.
        /// </summary>
        private static void OnApplicationsChanged()
        {
            if(invInfo != null && waitingForAppDownload) 
            {
                waitingForAppDownload = false;
                if(LSApplicationManager.GetApplication(invInfo.AppID) != null) 
                {
                    JoinRoom(invInfo.AppID, invInfo.RoomName);
                }
            }
        }

        // clipboard html format for the invitation link
        private const string html = "Version:0.9\r\nStartHTML:<<<<<<<1\r\nEndHTML:<<<<<<<2\r\nStartFragment:<<<<<<<3\r\nEndFragment:<<<<<<<4\r\nSourceURL: {0}\r\n<html>\r\n<body>\r\n<!--StartFragment-->\r\n<a href='{0}'>{1}</a>\r\n<!--EndFragment-->\r\n</body>\r\n</html>";
        
        /// <summary>
        /// Set by ShowInviteWindow and consumed once by the token response; null means no
        /// invitation link is waiting to be built.
        /// </summary>
        private static InviteInformation pendingInviteInfo = null;
        /// <summary>
        /// The last invitation that was parsed. It stays set after the join so
        /// OnApplicationsChanged can finish a deferred join and JoinedRoom can publish its
        /// InviteCode.
        /// </summary>
        internal static InviteInformation invInfo = null;

        /// <summary>
        /// Handles only the long-living-token endpoint, matched by exact URL string; responses for
        /// every other URL pass through untouched.
        /// </summary>
        private static void OnHttpResponse(Method method, string url, string response)
        {
            if(url == Http.BuildUri(LSSettings.WebserverIP) + "login/createLongLivingToken")
            {
                // JObject.Parse throws on a body that is not JSON, and the bool cast throws when
                // the isValide field is missing; neither is caught here.
                JObject json = JObject.Parse(response);
                string userID = (string)json["userID"];
                string token = (string)json["token"];
                bool isValid = (bool)json["isValide"];

                LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenGenerate] OnHttpResponse " + userID + ", isValide: " + isValid.ToString(), ConsoleColor.Yellow);

                if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(token))
                {
                    LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] token refresh received incorrect data", ConsoleColor.Red);
                    OnTokenGenFailed(userID);
                    return;
                };

                // The fresh token is copied into the pending invitation before it is serialized,
                // and the pending field is cleared right after, so a repeated response cannot
                // produce a second link from the same data.
                if (isValid && pendingInviteInfo != null)
                {
                    pendingInviteInfo.Token = token;

                    var inviteJson = JsonConvert.SerializeObject(pendingInviteInfo);

                    pendingInviteInfo = null;

                    // The invitation JSON is encrypted with EncodeInviteInfo and appended after a
                    // fixed redirect address and an ls-hcc: marker; the receiver passes that
                    // encrypted part to ParseAndApplyInvitationInformation.
                    string inviteURL = "https://downloads.example/redirect/redirect.html?ls-hcc:" + EncodeInviteInfo(inviteJson);
                    System.Console.WriteLine("testURL created");
                    // The HTTP response may arrive off the UI thread, but WPF clipboard access and
                    // the modal dialog must run on the dispatcher thread, hence Invoke.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // In the HTML template the link fills both {0} slots, SourceURL and href,
                        // and the visible text fills {1}.
                        string htmlCopy = string.Format(html, inviteURL, "Click here to join the session");
                        Clipboard.SetText(htmlCopy, TextDataFormat.Html);
                        // SetDataObject replaces what SetText just stored with one object that
                        // holds both the HTML and the bare URL as plain text, so targets without
                        // HTML support still receive a usable link.
                        DataObject data = new DataObject();
                        data.SetData(DataFormats.Html, htmlCopy);
                        data.SetData(DataFormats.Text, inviteURL);
                        Clipboard.SetDataObject(data);

                        LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO,
                            "Invitation info copied to Clipboard");
                        var msgBox = new MessageBoxHCC(
                            "The invitation text has been copied to your Clipboard and is valid for 30 minutes.",
                            "Invitation information copied");
                        msgBox.ShowDialog();
                    });
                }
                else
                {
                    LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] token refresh received invalid token", ConsoleColor.Red);
                    OnTokenGenFailed(userID);
                }
            }
        }

        /// <summary>
        /// A failed token request only discards the pending invitation; the user ID is not used,
        /// and the user receives no clipboard content.
        /// </summary>
        private static void OnTokenGenFailed(string userID)
        {
            pendingInviteInfo = null;
        }

        /// <summary>
        /// Republishes the host's remaining remote-client count to the Photon module whenever that
        /// count changes.
        /// </summary>
        private static void LSRemoteBackpackManager_remoteUserClientNumberChanged()
        {
            LSEventHandler.DispatchLocalEvent(LSModule.PHOTON, (int)LSPhotonEvents.SET_HOST_LICENSE_INFO, LSUserManager.localUser.UserID, LSRemoteBackpackManager.RemainingRemoteClients.ToString());
        }

        private static void PhotonResponseAction(ExitGames.Client.Photon.EventData eventData)
        {
            LSConsole.WriteLine(eventData.ToStringFull(), ConsoleColor.Red);
        }

        /// <summary>
        /// Reads CurrentRoom.UniqueName and HashedPassword, so CurrentRoom must be set, which means
        /// the user is in a room. The AppID falls back to the saved last application ID when
        /// nothing was started in this run, and MinHolodeckVersion is this build's version, so
        /// receivers running an older build are asked to update.
        /// </summary>
        internal static void ShowInviteWindow()
        {
            pendingInviteInfo = new InviteInformation
            {
                PhotonHostingType   = LSSettings.PhotonHostingType,
                ConferencingIP      = LSSettings.ConferencingIP,
                ConferencingPort    = LSSettings.ConferencingPort,
                ConferencingAppId   = LSSettings.ConferencingAppId,
                ConferencingRegionCode = LSSettings.ConferencingRegionCode,
                HostID              = LSUserManager.localUser.UserID,
                WebserverIP         = LSSettings.WebserverIP,
                WebserverPort       = LSSettings.WebserverHttpsPort,
                InviteCode          = ShortGuid.NewGuid(),
                RoomName            = CurrentRoom.UniqueName,
                RoomPassword        = CurrentRoom.HashedPassword,
                AppID               = LastRunApplication == null ? LSSettings.LastApplicationID : LastRunApplication.ID,
                MinHolodeckVersion  = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
            };

            RequestTokenFromServer();
        }

        const string PW = "<INVITE_ENCRYPTION_PASSWORD>";

        /// <summary>
        /// Decrypt is the inverse of EncodeInviteInfo and uses the same key, so links built by one
        /// client can be read by another client of this code.
        /// </summary>
        internal static string DecodeInviteInfo(string encodedString) {
            return EncryptionService.Decrypt(encodedString, PW);
        }

        /// <summary>
        /// The text is turned into bytes with ASCIIEncoding, which replaces every non-ASCII
        /// character with '?'; names or IDs with such characters do not survive the round trip
        /// unchanged.
        /// </summary>
        internal static string EncodeInviteInfo(string clearText) {
            return EncryptionService.Encrypt(StringToByteArray(clearText), PW);
        }
        private static byte[] StringToByteArray(string str) {
            var enc = new System.Text.ASCIIEncoding();
            return enc.GetBytes(str);
        }
        private static string ByteArrayToString(byte[] arr) {
            var enc = new System.Text.ASCIIEncoding();
            return enc.GetString(arr);
        }

        /// <summary>
        /// Undoes what an applied invitation changed: the user becomes unverified, server addresses
        /// and ports go back to their defaults, and the token is replaced with a placeholder before
        /// the login domain is reset.
        /// </summary>
        private static void ClearInviteInfos() {
            LSUserManager.verifiedUser = false;
            LSSettings.ConferencingIP = LSSettings.defaultWebserverIP;
            LSSettings.ConferencingPort = LSSettings.defaultConferencingPort;
            LSSettings.WebserverIP = LSSettings.defaultWebserverIP;
            LSSettings.WebserverHttpsPort = LSSettings.defaultHttpsPort;
            LSUserManager.localUser.AssignToken("invalid");
            LSUserLoginController.SetServerDomain(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort.ToString());
        }

        /// <summary>
        /// Returns null on any failure, whether the input is null (Trim throws), the ciphertext is
        /// bad or the JSON does not match InviteInformation, so callers must check for null.
        /// </summary>
        internal static InviteInformation ParseInviteInfo(string information) {
            try {
                return JsonConvert.DeserializeObject<InviteInformation>(DecodeInviteInfo(information.Trim()));
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// As async void, this cannot be awaited by callers; every exception, including the
        /// NullReferenceException that a null result from ParseInviteInfo causes on the next line,
        /// ends up in the catch and is reported as an invalid invitation.
        /// </summary>
        internal static async void ParseAndApplyInvitationInformation(string information) 
        {
            invInfo = null;
            try {
                invInfo = ParseInviteInfo(information);
                
                Version minVersion;
                // Check, if the application is too outdated to work.
                if(!string.IsNullOrEmpty(invInfo.MinHolodeckVersion) && Version.TryParse(invInfo.MinHolodeckVersion, out minVersion) && System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.CompareTo(minVersion) < 0)
                {
                    bool? result = new MessageBoxHCC("Please Download the latest Version of the HCC in order to join this session.", "Outdated Version", true).ShowDialog();
                    if(result.HasValue && result.Value) {
                        Process.Start("https://downloads.example/HCC-Installer.exe");
                    }
                    return;
                }

                // Settings are written before Connect or Disconnect, because Connect and the lobby
                // choice in PhotonStatusChanged read them from LSSettings.
                LSSettings.PhotonHostingType = invInfo.PhotonHostingType;
                LSSettings.ConferencingIP = invInfo.ConferencingIP;
                LSSettings.ConferencingPort = invInfo.ConferencingPort;
                LSSettings.ConferencingAppId = invInfo.ConferencingAppId;
                LSSettings.ConferencingRegionCode = invInfo.ConferencingRegionCode;
                LSUserManager.localUser.AssignToken(invInfo.Token);
                LSUserManager.verifiedUser = true;
                LSUserLoginController.SetServerDomain(invInfo.WebserverIP, invInfo.WebserverPort.ToString());
                LSAssetManager.CheckConnection();

                // An open or opening connection still uses the old server, so it is closed first
                // and the reconnect flag makes PhotonStatusChanged call Connect once the
                // Disconnected state arrives.
                if (ConnectionState == LSPhotonConnectionState.CONNECTED || ConnectionState == LSPhotonConnectionState.CONNECTING) {
                    reconnect = true;
                    Disconnect();
                } else {
                    Connect();
                }

                // The access check uses the invitation's token, which was assigned above; a false
                // result usually means the server rejected that token.
                if(await CheckConnectionAsync(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort.ToString())) {
                    await JoinRoomWithCheck(invInfo);
                } else {
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "No connection to the Webserver possible. Maybe your invitation expired?");
                }
            }
            catch {
                LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Error, invalid invitation");
            }
        }

        /// <summary>
        /// An empty IP or port short-circuits to false without sending any request.
        /// </summary>
        internal static async Task<bool> CheckConnectionAsync(string ip, string port) {
            return ip != "" && port != "" && await Http.GetAsync(ip, port, "/checkUserAccess", LSUserManager.localUser.Token);
        }

        // Check the conditions for a few seconds, break when conditions are met.
        // Shouldn't be required, but sometimes it's the race condition
        // between the webserver and photon connection, so a few seconds won't hurt.
        private static async Task JoinRoomWithCheck(InviteInformation invInfo) {
            // Tries up to 10 times, about one second apart, so roughly ten seconds. A null from
            // CanJoinInvitedRoom means keep waiting, and a true or false ends the loop with a
            // join, a download or an error.
            int i = 0;
            while(i < 10) 
            {
                if(CanConnectToInvitedServers()) {
                    var canJoinRoom = CanJoinInvitedRoom(invInfo.RoomName);
                    if(canJoinRoom != null) {
                        if((bool)canJoinRoom == true) {
                            if(LSApplicationManager.GetApplication(invInfo.AppID) == null) 
                            {
                                LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "The Application is not available yet, trying to download it from the webserver...");
                                waitingForAppDownload = true;
                                // The join itself is deferred: OnApplicationsChanged calls
                                // JoinRoom when the downloaded application appears in the list.
                                ApplicationManagerViewModel.Download(Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort) + "applications/" + invInfo.AppID + ".zip", "Application");    
                            } else {
                                JoinRoom(invInfo.AppID, invInfo.RoomName);
                            }
                        } else {
                            LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "The Host does not have an available License for you. Ask them to make one available.");
                        }
                        return;
                    }
                }
                await Task.Delay(1000);
                ++i;
            }
            LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Could not find any Host Licensing information to ensure there is a free slot for you. Try again later or contact the session host.");
        }

        /// <summary>
        /// Both the Photon lobby connection and the asset server connection must be up before the
        /// invited room's data is trusted to be present.
        /// </summary>
        internal static bool CanConnectToInvitedServers() {
            return ConnectionState == LSPhotonConnectionState.CONNECTED && LSAssetManager.IsConnected;
        }

        /// <summary>
        /// Tri-state result: null when the room is not in the lobby list or carries no
        /// HOST_LICENSE_INFO value, true when the parsed count is above zero, false otherwise. For
        /// example "2" gives true and "0" gives false; text that is not a number makes Int32.Parse
        /// throw.
        /// </summary>
        internal static bool? CanJoinInvitedRoom(string roomName) 
        {
            global::Photon.Realtime.RoomInfo photonRoomInfo = null;
            if (rooms.ContainsKey(roomName)) {
                photonRoomInfo = rooms[roomName];
            }
            if (photonRoomInfo != null) 
            {
                var hostLicenseInfo = (string)photonRoomInfo.CustomProperties[((int)RoomProperties.HOST_LICENSE_INFO).ToString()];
                if (hostLicenseInfo != null) {
                    if(Int32.Parse(hostLicenseInfo) > 0) {
                        return true;
                    }
                    return false;
                } else {
                    LSConsole.WriteLine("[JoinRoom] could not get JOINED_USERS properties", ConsoleColor.Red);
                }
            }
            return null;
        }

        // send request to webserver for joining room
        public static void RequestTokenFromServer()
        {
            // Fire-and-forget: the answer comes back through Http.responseEventListener into
            // OnHttpResponse, which needs pendingInviteInfo to be set already. The current token
            // authorises the request.
            string userID = LSUserManager.localUser.UserID;
            LSConsole.WriteLine(DateTime.Now.ToString() + " [LSConferencingManager] RequestTokenFromServer " + userID, ConsoleColor.Yellow);

            string ipAddress = Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort);

            JObject json = new JObject
            {
                {"userID", userID}
            };

            Http.SendRequest(Method.POST, ipAddress + "login/createLongLivingToken", "", LSUserManager.localUser.Token, json.ToString());
        }

        // destroy the conferencing manager (e.g. set the connection to DISCONNECT)
        public static void Destroy()
        {
            // Every exception is swallowed, and because everything shares one try block, an
            // exception in an earlier step skips the unsubscribes that follow it.
            try
            {
                Disconnect();

                LSPhotonClientSingleton.I.Client.OnUpdate = null;
                LSPhotonClientSingleton.I.Client.StateChanged -= PhotonStatusChanged;

                LSEventHandler.remoteEventListener -= OnRemoteEvent;
                LSEventHandler.localEventListener -= OnLocalEvent;
                LSApplicationManager.applicationsChangedListener -= OnApplicationsChanged;
                LSRemoteBackpackManager.remoteUserClientNumberChanged -= LSRemoteBackpackManager_remoteUserClientNumberChanged;

                SystemEvents.PowerModeChanged -= OnPowerChange;

                Http.responseEventListener -= OnHttpResponse;
            }
            catch (Exception) { /* ignored */ }
        }

        // leave or close the running session when the system suspends
        private static void OnPowerChange(object sender, PowerModeChangedEventArgs e)
        {
            // Resume does nothing; on suspend a running session is closed if this user hosts it,
            // and otherwise the user only leaves it.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    break;
                case PowerModes.Suspend:
                    if (LSApplicationManager.IsApplicationRunning || LSApplicationManager.IsEditorApplicationRunning)
                    {
                        LSConsole.WriteLine("[LSConferencingManager] close/leave session when suspend", ConsoleColor.Gray);
                        if (AreWeHosting())
                        {
                            CloseSession();
                        }
                        else
                        {
                            LeaveRoom();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Compares the room's APP_HOST_ID property with the local user ID; a missing property
        /// reads as null and gives false. CurrentRoom must be set, otherwise this throws.
        /// </summary>
        private static bool AreWeHosting()
        {
            var hostID = (string)CurrentRoom.CustomProperties[((int)RoomProperties.APP_HOST_ID).ToString()];
            return (LSUserManager.localUser.UserID == hostID);
        }

        // tick for the conferencing manager
        static void UpdateLoop()
        {
            // Runs on each Photon client update; nothing is refreshed while disconnected or after
            // a failed connect.
            if (!LSPhotonClientSingleton.I.Client.IsConnected)
            {
                return;
            }

            if (LSPhotonClientSingleton.I.Client.couldConnect == false)
            {
                Console.WriteLine("[LSConferencingManager] LSPhotonClient could not connect to photon server.");
                return;
            }

            RoomCount = LSPhotonClientSingleton.I.Client.RoomsCount;
            // The field now refers to the client's own room list, which JoinRoom and
            // CanJoinInvitedRoom look up by unique room name.
            rooms = LSPhotonClientSingleton.I.Client.RoomInfoList;

            

            // === call event
            if (roomInfosChangedListener != null)
            {
                // Fires on every tick, not only when the list changed.
                roomInfosChangedListener();
            }
        }

        /// <summary>
        /// get the room description for a roominfo
        /// </summary>
        /// <param name="photonRoomInfo">the roominfo to convert</param>
        /// <returns>The room description.</returns>
        public static RoomDescription GetLSRoomInfo(global::Photon.Realtime.RoomInfo photonRoomInfo)
        {
            // Name is stored raw, so the result's UniqueName keeps the guid prefix while Name
            // shows the name without it.
            return new RoomDescription()
            {
                Name = photonRoomInfo.Name,
                PlayerCount = photonRoomInfo.PlayerCount,
                MaxPlayerCount = photonRoomInfo.MaxPlayers,
                CustomProperties = photonRoomInfo.CustomProperties
            };
        }

        // joins a room with the specific roomname
        public static void JoinRoom(string appID, string roomName)
        {
            // If the room is not in the lobby list, the duplicate-user check is skipped and the
            // application is started anyway.
            global::Photon.Realtime.RoomInfo photonRoomInfo = null;
            if (rooms.ContainsKey(roomName))
            {
                photonRoomInfo = rooms[roomName];
            }
            if (photonRoomInfo != null)
            {
                var joinedUsers = (string)photonRoomInfo.CustomProperties[((int)RoomProperties.JOINED_USERS).ToString()];
                if (joinedUsers != null)
                {
                    // Split(null) splits on whitespace, so "u1 u2" becomes ["u1", "u2"], which
                    // UserIDInRoom then searches for the local user.
                    string[] userIDs = joinedUsers.Split(null);
                    if (UserIDInRoom(LSUserManager.localUser.UserID, ref userIDs))
                    {
                        LSEventHandler.DispatchLogEvent(LSLogMessageType.WARNING, "Can not Join! User with same ID allready joined the Session.");
                        return;
                    }
                }
                else
                {
                    LSConsole.WriteLine("[JoinRoom] could not get JOINED_USERS properties", ConsoleColor.Red);
                }
            }
            var app = LSApplicationManager.GetApplication(appID);
            if (app != null)
            {
                // Joining means starting the application in "join" mode with the room name; the
                // Photon room join is then reported back through the ROOM_JOINED remote event.
                LSApplicationManager.StartApplication(app, roomName, "join");
            }
            else
            {
                LSConsole.WriteLine("[JoinRoom] could not find application with ID: " + appID, ConsoleColor.Yellow);
            }
        }

        // starts the application with the option to create a room; the name is made unique when the settings ask for it
        public static void CreateRoom(string roomName, string password, string appID)
        {
            var app = LSApplicationManager.GetApplication(appID);
            if (app == null)
            {
                LSConsole.WriteLine("[CreateRoom] could not find application with ID: " + appID, ConsoleColor.Yellow);
                return;
            }
            // With unique names on, "Demo" becomes "_/_" followed by a fresh ShortGuid value and
            // then "Demo". RoomDescription.ConvertRoomname removes the prefix plus one ShortGuid
            // length to show "Demo" again.
            string name = LSSettings.CreateUniqueRoomNames ? ROOM_GUID_INDICATOR + ShortGuid.NewGuid().Value + roomName : roomName;
            // Trimmed before hashing, matching RoomDescription.Password, so a password entered
            // with surrounding spaces hashes the same way; an empty password is stored as an empty
            // string rather than a hash.
            string hashedPassword = string.IsNullOrEmpty(password) ? "" : Hashing.SHA256(password.Trim());
            // ShowInviteWindow reads this to put the application ID into invitations.
            LastRunApplication = app;
            LSApplicationManager.StartApplication(app, name, "create", hashedPassword);
        }

        // attempts to leave the room
        internal static void LeaveRoom()
        {
            // Only asks the Photon module to leave; CurrentRoom is cleared later, when the
            // ROOM_LEFT remote event reaches LeftRoom.
            LSEventHandler.DispatchLocalEvent(LSModule.PHOTON, (int)LSPhotonEvents.LEAVE_ROOM);
        }

        internal static void CloseSession()
        {
            LSEventHandler.DispatchLocalEvent(LSModule.PHOTON, (int)LSPhotonEvents.CLOSE_SESSION);
            // The host's count of connected remote clients is reset to zero along with the close
            // request.
            LSRemoteBackpackManager.ConnectedGARVEMEXRemoteUserClients = 0;
        }

        // checks whether the user ID is among the user IDs of a room. used to compare if you are already in that room
        static bool UserIDInRoom(string userID, ref string[] userIDs)
        {
            if (userIDs == null || userIDs.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < userIDs.Length; i++)
            {
                if (userID == userIDs[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every event that originates from this application will be intercepted here
        /// </summary>
        /// <param name="_module">		which module this event was from. custom events should be -1 or higher</param>
        /// <param name="_internalEvent">internal id of the event</param>
        /// <param name="_data">		data associated with this event</param>
        static void OnLocalEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            if (_module == LSModule.USER)
            {
                switch ((LSUserEvent)_internalEvent)
                {
                    case LSUserEvent.CONNECTION_STATE:
						// Only licensed clients without an invite code drop an open or opening
						// connection here; the backing field is read directly, so no listener
						// fires for the check itself.
						if (MainWindow.HasValidLic && MainWindow.InviteCode == null) {
							if (connectionState == LSPhotonConnectionState.CONNECTED || connectionState == LSPhotonConnectionState.CONNECTING) {
								Disconnect();
							}
						}
                        break;
                }
            }
            else if (_module == LSModule.REMOTE_UI)
            {
                switch ((LSRemoteUIEvent)_internalEvent)
                {
                    case LSRemoteUIEvent.DISCONNECTED:
                        try
                        {
                            // The first data item must be an LSConnectionDescription; a missing or
                            // wrongly typed item is only logged.
                            OnSessionClosed((LSConnectionDescription)_data[0]);
                        }
                        catch (Exception e)
                        {
                            LSConsole.WriteLine("[LSConferencingManager] DISCONNECTED catch: " + e, ConsoleColor.Gray);
                        }
                        
                        break;
                    case LSRemoteUIEvent.CONFIGURATION_CHANGED:
                        // Ignored while an application runs, so a changed configuration is applied
                        // at the next connect instead.
                        if (LSApplicationManager.IsApplicationRunning)
                        {
                            return;
                        }
                        if (ConnectionState == LSPhotonConnectionState.CONNECTED)
                        {
                            // Runs in the background because it waits: after Disconnect it polls
                            // every 10 ms until PhotonStatusChanged sets DISCONNECTED, and only
                            // then connects with the new settings.
                            Task.Run(() =>
                            {
                                Disconnect();
                                while (ConnectionState != LSPhotonConnectionState.DISCONNECTED)
                                {
                                    System.Threading.Thread.Sleep(10);
                                }
                                Connect();
                            });

                        }
                        else
                        {
                            Connect();
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Every event that originates from a remote source will be intercepted here.
        /// </summary>
        /// <param name="_module">		which module this event was from. custom events should be -1 or higher</param>
        /// <param name="_internalEvent">internal id of the event</param>
        /// <param name="_data">		data associated with this event</param>
        static void OnRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            switch (_module)
            {
                case LSModule.PHOTON:
                    switch ((LSPhotonEvents)_internalEvent)
                    {
                        case LSPhotonEvents.ROOM_JOINED:
                            // parse the parameters
                            string name = _data[0].ToString();
                            int playerCount = int.Parse(_data[1].ToString());
                            int maxPlayerCount = int.Parse(_data[2].ToString());
                            var customProps = JsonConvert.DeserializeObject<System.Collections.Hashtable>(_data[3].ToString());

                            JoinedRoom(name, playerCount, maxPlayerCount, customProps);
                            break;
                        case LSPhotonEvents.ROOM_LEFT:
                            LeftRoom();
                            break;
                    }
                    break;
            }
        }

        // make a room active
        static void JoinedRoom(string _name, int _playerCount, int _maxPlayerCount, System.Collections.Hashtable _customProperties)
        {
            // CurrentRoom must be set before AreWeHosting below, which reads its custom
            // properties.
            CurrentRoom = new RoomDescription
            {
                Name = _name,
                PlayerCount = _playerCount,
                MaxPlayerCount = _maxPlayerCount,
                CustomProperties = _customProperties
            };

            // === call event
            if (roomJoinedListener != null)
            {
                roomJoinedListener();
            }

            // reconnect
            Disconnect();
            // Disconnect already empties the list and notifies listeners; doing it again here
            // leaves the list empty even if an update tick refilled it in between.
            rooms.Clear();
            // call event
            if (roomInfosChangedListener != null)
            {
                roomInfosChangedListener();
            }

            // The host publishes its free remote-client slots, which invited clients read in
            // CanJoinInvitedRoom; an invited guest publishes its invite code instead, and any
            // other guest publishes nothing.
            if (AreWeHosting())
            {
                LSEventHandler.DispatchLocalEvent(LSModule.PHOTON, (int)LSPhotonEvents.SET_HOST_LICENSE_INFO, LSUserManager.localUser.UserID, LSRemoteBackpackManager.RemainingRemoteClients.ToString());
            } else if (invInfo != null) {
                LSEventHandler.DispatchLocalEvent(LSModule.PHOTON, (int)LSPhotonEvents.SET_HOST_LICENSE_INFO, LSUserManager.localUser.UserID, invInfo.InviteCode);
            }
        }

        // set current room to null
        static void LeftRoom()
        {
            CurrentRoom = null;
            // === call event
            if (roomLeftListener != null)
            {
                roomLeftListener();
            }

            // After an invited session the invitation's servers and token are dropped, so the
            // client returns to its default settings.
            if (MainWindow.InviteCode != null) {
                ClearInviteInfos();
            }
        }

        static void OnSessionClosed(LSConnectionDescription description)
        {
            // Only the closing of a host connection is handled; other descriptions and null are
            // ignored.
            if (description == null || description.isHost == false)
            {
                return;
            }
            if (CurrentRoom != null)
            {
                LeftRoom();
            }

            // The lobby is rejoined only from a fully disconnected state and only for licensed
            // clients without an invite code.
            if (ConnectionState == LSPhotonConnectionState.DISCONNECTED)
            {
                if (MainWindow.HasValidLic && MainWindow.InviteCode == null) {
                    LSConsole.WriteLine("[LSConferencingManager] rejoin conferencing lobby", ConsoleColor.Gray);
                    Connect();
                } else {
                    LSConsole.WriteLine("[LSConferencingManager] not rejoining conferencing lobby after session closed, no license", ConsoleColor.Gray);
                }
			}
            else
            {
                LSConsole.WriteLine("[LSConferencingManager] OnSessionClosed can not connect to lobby, connection is not Disconnected!", ConsoleColor.Red);
            }
        }

        /// <summary>
        /// Connect to the conferencing server. asynchron process, listen to ConnectionChanged event for current connection Status
        /// </summary>
        internal static void Connect()
        {
			// CONNECTING is set before the client call, so PhotonStatusChanged can tell a failed
			// connect from a lost connection when Disconnected arrives.
			ConnectionState = LSPhotonConnectionState.CONNECTING;

            // Any hosting type other than the two handled leaves the state at CONNECTING without
            // starting a connection.
            PhotonHostingType conferencingHostingType = (PhotonHostingType) LSSettings.PhotonHostingType;
            switch(conferencingHostingType) {
                case PhotonHostingType.SelfHosted:
                    LSPhotonClientSingleton.I.Client.ConnectUsingServerAddress(LSSettings.ConferencingIP + ":" + LSSettings.ConferencingPort.ToString());
                    break;
                case PhotonHostingType.PublicCloud:
                    // Photon expects the region as text, so the stored enum value is turned into
                    // its member name.
                    LSPhotonClientSingleton.I.Client.ConnectUsingAppId(LSSettings.ConferencingAppId, Enum.GetName(typeof(PhotonRegionCode), LSSettings.ConferencingRegionCode));
                    break;
            }
        }

        /// <summary>
        /// Disconnect from the conferencing server
        /// </summary>
        internal static void Disconnect()
        {
            // DISCONNECTING is set first, so the later Disconnected state does not raise a
            // lost-connection warning.
            ConnectionState = LSPhotonConnectionState.DISCONNECTING;
            LSPhotonClientSingleton.I.Client.Disconnect(global::Photon.Realtime.DisconnectCause.DisconnectByClientLogic);
            // need to reset the rooms to null for a proper all rooms tab update
            RoomCount = 0;
            // Listeners receive an empty room list right away, before Photon confirms the
            // disconnect.
            rooms.Clear();
            // call event
            if (roomInfosChangedListener != null)
            {
                roomInfosChangedListener();
            }
        }

        // event handler for when the state of the photonclient changes, used to set connectionState
        static void PhotonStatusChanged(global::Photon.Realtime.ClientState oldState, global::Photon.Realtime.ClientState state)
        {
            switch (state)
            {
                case global::Photon.Realtime.ClientState.ConnectingToMasterServer:
                    ConnectionState = LSPhotonConnectionState.CONNECTING;
                    break;
                case global::Photon.Realtime.ClientState.JoinedLobby:
                    ConnectionState = LSPhotonConnectionState.CONNECTED;
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Connected to Conferencing Server");
                    break;
                case global::Photon.Realtime.ClientState.ConnectingToNameServer:
                    break;
                case global::Photon.Realtime.ClientState.Disconnecting:
                case global::Photon.Realtime.ClientState.DisconnectingFromMasterServer:
                case global::Photon.Realtime.ClientState.Leaving:
                    ConnectionState = LSPhotonConnectionState.DISCONNECTING;
                    break;
                case global::Photon.Realtime.ClientState.Disconnected:
                    // The warning depends on the state before: a failed connect and a lost
                    // connection are reported differently, and a disconnect asked for through
                    // Disconnect is not reported.
                    if (ConnectionState == LSPhotonConnectionState.CONNECTING)
                    {
                        LSEventHandler.DispatchLogEvent(LSLogMessageType.WARNING, "Could not connect to Conferencing Server");
                    }
                    else if(ConnectionState == LSPhotonConnectionState.CONNECTED)
                    {
                        LSEventHandler.DispatchLogEvent(LSLogMessageType.WARNING, "Connection to Conferencing Server lost");
                    }
                    ConnectionState = LSPhotonConnectionState.DISCONNECTED;
                    // The reconnect request is consumed once, so it causes only one new Connect.
                    if (reconnect)
                    {
                        reconnect = false;
                        Connect();
                    }
                    break;
                case global::Photon.Realtime.ClientState.ConnectedToMasterServer:
                {
                    ConnectionState = LSPhotonConnectionState.CONNECTED;
                    // Without an invite and with the default-lobby setting on, the shared default
                    // lobby is used. Otherwise the lobby is named by the SHA-256 hash of the
                    // webserver's host:port text, so every client that uses the same webserver
                    // ends up in the same lobby.
                    if(LSSettings.JoinDefaultLobby && string.IsNullOrEmpty(MainWindow.InviteCode)) {
                        LSPhotonClientSingleton.I.Client.OpJoinLobby(global::Photon.Realtime.TypedLobby.Default);
                    } else {
                        using(var sha256Hash = System.Security.Cryptography.SHA256.Create()) {
                            var lobbyHash = LSAssetManager.GetSha256Hash(sha256Hash, LSSettings.WebserverIP + ":" + LSSettings.WebserverHttpsPort.ToString());
                            LSPhotonClientSingleton.I.Client.OpJoinLobby(new global::Photon.Realtime.TypedLobby(lobbyHash, global::Photon.Realtime.LobbyType.Default));
                        }
                    }
                }
                break;
                case global::Photon.Realtime.ClientState.Joined:
                case global::Photon.Realtime.ClientState.Joining:
                // Room and game-server transitions are left to the running application and do not
                // change the lobby state.
                case global::Photon.Realtime.ClientState.ConnectingToGameServer:
                case global::Photon.Realtime.ClientState.ConnectedToGameServer:
                case global::Photon.Realtime.ClientState.DisconnectingFromGameServer:
                    break;
            }
        }
    }
}
