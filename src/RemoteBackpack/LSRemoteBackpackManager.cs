using Newtonsoft.Json;
using SharedClasses.Applications;
using SharedClasses.Backpack.Interfaces;
using SharedClasses.Backpack.Utils;
using SharedClasses.Network;
using SharedClasses.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace HolodeckClient.RemoteBackpack
{
    /// <summary>
    /// Every member is static, so one process holds a single listener and a single shared client
    /// list, and the lifecycle is Initialize, then packet traffic, then Destroy.
    /// </summary>
    public static class LSRemoteBackpackManager
    {
        /// <summary>
        /// Raised by both connected-count setters after they store the new value, even when the
        /// value is unchanged, so subscribers can re-read RemainingRemoteClients.
        /// </summary>
        public delegate void RemoteUserClientNumberChanged();
        public static event RemoteUserClientNumberChanged remoteUserClientNumberChanged;

        /// <summary>
        /// Lowest BackpackInfo.version that OnBackpackConnected accepts; a backpack reporting
        /// version 0 is refused with a warning and is never added to backpackClients.
        /// </summary>
        public const int VALID_VERSION      = 1;

        /// <summary>
        /// Signatures for the three delegate fields below; each call passes the client that was
        /// added, removed or updated.
        /// </summary>
        public delegate void BackpackClientAdded(BackpackClient backpackClient);
        public delegate void BackpackClientRemoved(BackpackClient backpackClient);
        public delegate void BackpackClientChanged(BackpackClient backpackClient);

        #region MEMBERS

        public static bool applyOnAll = false;

        /// <summary>
        /// The list instance is also the lock object: GetBackpackClient, RemoveBackpackClient, the
        /// UpdateAll* senders, OnUpdateGuardian, OnBackpackConnected and PrintBackpackClients all
        /// lock on it, so any other code that touches the list should take the same lock, and the
        /// field must not be replaced while it is in use.
        /// </summary>
        public static List<BackpackClient> backpackClients = new List<BackpackClient>();

        /// <summary>
        /// Backing fields for the two count properties; writing through the properties is what
        /// raises remoteUserClientNumberChanged.
        /// </summary>
        private static uint connectedRemoteUserClients = 0;
        private static uint connectedGARVEMEXRemoteUserClients = 0;

        #endregion

        #region INITIALIZE

        /// <summary>
        /// Licensed seat count, or 0 when no valid license exists; Initialize stops listening on 0,
        /// and RemainingRemoteClients also reports 0 in that case.
        /// </summary>
        public static uint MaxRemoteClients
        {
            get
            {
                if (MainWindow.HasValidLic == false)
                    return 0;

                return MainWindow.LicenseData.UserCount;
            }
        }

        /// <summary>
        /// Setting this stores the value first and then notifies subscribers, so handlers already
        /// read the new count.
        /// </summary>
        internal static uint ConnectedRemoteUserClients
        {
            get { return connectedRemoteUserClients; }
            set
            {
                connectedRemoteUserClients = value;
                remoteUserClientNumberChanged?.Invoke();
            }
        }

        /// <summary>
        /// Works the same way as ConnectedRemoteUserClients; both counts are subtracted from the
        /// license in RemainingRemoteClients.
        /// </summary>
        internal static uint ConnectedGARVEMEXRemoteUserClients
        {
            get { return connectedGARVEMEXRemoteUserClients; }
            set
            {
                connectedGARVEMEXRemoteUserClients = value;
                remoteUserClientNumberChanged?.Invoke();
            }
        }

        /// <summary>
        /// Seats left after both kinds of connected users are subtracted. For example, a license
        /// for 5 with 2 remote users and 1 GARVEMEX user gives 5 - 2 - 1 = 2; a max of 0 returns 0
        /// without any subtraction.
        /// </summary>
        public static uint RemainingRemoteClients
        {
            get
            {
                if (MaxRemoteClients > 0)
                {
                    return MaxRemoteClients - ConnectedRemoteUserClients - ConnectedGARVEMEXRemoteUserClients;
                }
                return 0;
            }
        }

        /// <summary>
        /// Created once in Initialize and set back to null in Destroy; a non-null value is the
        /// guard against double initialization, and its local endpoint's port is what
        /// OnBackpackConnected and OnConnectionClosed use to tell backpack connections apart from
        /// other connections.
        /// </summary>
        public static NetworkCommsDotNet.Connections.TCP.TCPConnectionListener tcpConnectionListener;
        /// <summary>
        /// The listener binds to this port, and CreateBackpackConfig writes the same port into the
        /// config file it produces, so the two must agree.
        /// </summary>
        public const int SERVER_PORT = 9011;

        /// <summary>
        /// Plain delegate fields rather than events, so assigning one replaces any earlier handler;
        /// each is invoked with a null check, and the code runs fine when none is set.
        /// </summary>
        public static BackpackClientAdded backpackClientAddedDelegate;
        public static BackpackClientRemoved backpackClientRemovedDelegate;
        public static BackpackClientChanged backpackClientChangedDelegate;

        /// <summary>
        /// Starts backpack networking at most once per listener lifetime. Each handler is keyed by
        /// a string that must match the packet type the backpack sends, which is the
        /// PacketHandlerID name except for the literal "BackpackConnected".
        /// </summary>
        public static void Initialize()
        {
            // Returning here keeps handlers and listeners from being registered a second time,
            // which would make every packet and connection event run twice.
            if (tcpConnectionListener != null)
                return;

            // Without a valid license nothing is opened and the listener stays null, so a later
            // call can try again once a license is present.
            if (MainWindow.HasValidLic == true)
            {
                tcpConnectionListener = LSNetworkCommsManager.CreateTCPConnectionListener(SERVER_PORT);
                // The connect packet is registered by a literal string rather than by a
                // PacketHandlerID, and Destroy removes it by the same literal.
                tcpConnectionListener.AppendIncomingPacketHandler<BackpackInfo>("BackpackConnected", OnBackpackConnected);
                tcpConnectionListener.AppendIncomingPacketHandler<BackpackInfo>(PacketHandler.PacketHandlerID.GetBackpackInfo.ToString(), OnGetBackpackInfo);
                tcpConnectionListener.AppendIncomingPacketHandler<PowerStatusInfo>(PacketHandler.PacketHandlerID.GetPowerStatus.ToString(), OnGetPowerStatusInfo);
                tcpConnectionListener.AppendIncomingPacketHandler<ApplicationInfo[]>(PacketHandler.PacketHandlerID.GetApplicationInfo.ToString(), OnGetApplicationInfo);

                tcpConnectionListener.AppendIncomingPacketHandler<string>(PacketHandler.PacketHandlerID.RestartLeapMotion.ToString(), OnGetRestartLeapMotion);
                tcpConnectionListener.AppendIncomingPacketHandler<string>(PacketHandler.PacketHandlerID.StartService.ToString(), OnStartService);
                tcpConnectionListener.AppendIncomingPacketHandler<string>(PacketHandler.PacketHandlerID.StopService.ToString(), OnStopService);

                tcpConnectionListener.AppendIncomingPacketHandler<string>(PacketHandler.PacketHandlerID.RemoteDesktopConnectionInfo.ToString(), OnRemoteDesktopConnectionInfo);
                tcpConnectionListener.AppendIncomingPacketHandler<string>(PacketHandler.PacketHandlerID.Command.ToString(), OnCommand);
                tcpConnectionListener.AppendIncomingPacketHandler<string>(PacketHandler.PacketHandlerID.UnityStartConfig.ToString(), OnUnityStartConfig);
                // Guardian updates arrive as an array of file byte arrays, which OnUpdateGuardian
                // writes locally and forwards to the other clients.
                tcpConnectionListener.AppendIncomingPacketHandler<byte[][]>(PacketHandler.PacketHandlerID.UpdateGuardian.ToString(), OnUpdateGuardian);

                tcpConnectionListener.AppendIncomingPacketHandler<byte[]>(PacketHandler.PacketHandlerID.ReceiveLogs.ToString(), OnReceiveLogs);

                // These are static events on LSNetworkCommsManager, so the subscriptions outlive
                // this call until Destroy removes them.
                LSNetworkCommsManager.connectionEstablishedListener += OnConnectionEstablished;
                LSNetworkCommsManager.connectionClosedListener      += OnConnectionClosed;

                Event.LSEventHandler.localEventListener += OnLocalEvent;
            }

            // in case that no remote users are licensed, we must make sure we close the network port for remote backpacks
            if (tcpConnectionListener != null && tcpConnectionListener.IsListening == true && MaxRemoteClients <= 0)
            {
                // This runs only right after the listener is created under a valid license whose
                // UserCount is 0; the field stays non-null, so later Initialize calls return at
                // the first check and do not reopen the port.
                NetworkCommsDotNet.Connections.Connection.StopListening(tcpConnectionListener);
            }
        }

        /// <summary>
        /// Receives a zipped log bundle from a backpack, finds the sender by connection, unpacks it
        /// into LogsPath/RemoteLogs/&lt;winUser&gt; and opens that folder on the host. A packet
        /// from a connection with no matching client does nothing, and this scan does not lock the
        /// list.
        /// </summary>
        private static void OnReceiveLogs(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, byte[] incomingObject)
        {
            // get client
            foreach (BackpackClient client in backpackClients)
            {
                if (client.connection == connection)
                {
                    // create remoteLogsDirctory
                    string baseDirectory = Path.GetFullPath(Path.Combine(LSSettings.LogsPath, "RemoteLogs"));
                    // Example: with a base of C:\Logs\RemoteLogs, the winUser "alice" resolves to
                    // C:\Logs\RemoteLogs\alice, while "..\x" resolves to C:\Logs\x and fails the
                    // check below. An empty winUser resolves to the base itself, which passes.
                    string newDirectory = Path.GetFullPath(Path.Combine(baseDirectory, client.winUser));
                    if (!IsInsideDirectory(baseDirectory, newDirectory))
                    {
                        Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.WARNING, "Could not store logs from " + client.GetDisplayName() + ": invalid user name.");
                        break;
                    }
                    // Creating a directory that already exists has no effect, so repeated uploads
                    // from the same user go into the same folder.
                    Directory.CreateDirectory(newDirectory);
                    // unzip and add files to new directory
                    int logCount = ZipHandler.Unzip(incomingObject, newDirectory);
                    Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.INFO, "Received " + logCount + " logs from " + client.GetDisplayName());
                    // show directory in explorer
                    if (Directory.Exists(newDirectory))
                    {
                        // Opens an explorer window on the host for each received bundle.
                        Process.Start("explorer.exe", newDirectory);
                    }
                    // Stops after the first client with this connection, so a bundle is unpacked
                    // at most once.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when path equals baseDirectory, ignoring trailing separators and case, or
        /// when it starts with baseDirectory plus a separator. Example: with a base of
        /// C:\Logs\RemoteLogs, the path C:\Logs\RemoteLogsX fails because the character after the
        /// base is not a separator. Both arguments are expected to be full paths already, because
        /// ".." segments are not resolved here.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            string basePath = baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The ordinal, case-insensitive comparison treats C:\logs and C:\Logs as the same
            // folder, as the Windows file system does.
            return string.Equals(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), basePath, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reverses Initialize: it unsubscribes the listeners, removes each handler by the name it
        /// was registered with, stops listening and nulls the field so Initialize can start over.
        /// Any exception ends the teardown at that step and is discarded, so the steps after it do
        /// not run.
        /// </summary>
        public static void Destroy()
        {
            try
            {
                LSNetworkCommsManager.connectionEstablishedListener     -= OnConnectionEstablished;
                LSNetworkCommsManager.connectionClosedListener          -= OnConnectionClosed;

                if (tcpConnectionListener != null)
                {
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.GetBackpackInfo.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.GetPowerStatus.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.GetApplicationInfo.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.RestartLeapMotion.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.StartService.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.StopService.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.Command.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.RemoteDesktopConnectionInfo.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.UnityStartConfig.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler("BackpackConnected");
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.UpdateGuardian.ToString());
                    tcpConnectionListener.RemoveIncomingPacketHandler(PacketHandler.PacketHandlerID.ReceiveLogs.ToString());
                    NetworkCommsDotNet.Connections.Connection.StopListening(tcpConnectionListener);
                    tcpConnectionListener = null;
                }

                // Runs even when the listener was already null, so the local event subscription is
                // dropped in either case.
                Event.LSEventHandler.localEventListener                 -= OnLocalEvent;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region GET/SET

        /// <summary>
        /// Linear search under the list lock for the first client whose ID matches; returns null
        /// when none matches or the list is empty.
        /// </summary>
        public static BackpackClient GetBackpackClient(string backpackID)
        {
            lock (backpackClients)
            {
                if (backpackClients != null && backpackClients.Count > 0)
                {
                    for (int i = 0; i < backpackClients.Count; i++)
                    {
                        if (backpackClients[i].ID == backpackID)
                        {
                            return backpackClients[i];
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Maps a network connection to its client by comparing with ==; every Receive* handler
        /// uses this, so a packet from a connection without a client is ignored.
        /// </summary>
        public static BackpackClient GetBackpackClient(NetworkCommsDotNet.Connections.Connection connection)
        {
            lock (backpackClients)
            {
                // any clients in list
                if (backpackClients != null && backpackClients.Count > 0)
                {
                    // search for matching client in list
                    for (int i = 0; i < backpackClients.Count; i++)
                    {
                        if (backpackClients[i].connection == connection)
                        {
                            // match! :] return backpackClient
                            return backpackClients[i];
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the first client bound to the connection and fires the removed delegate just
        /// before removal, so handlers still see the client in the list; an unknown connection
        /// changes nothing.
        /// </summary>
        private static void RemoveBackpackClient(NetworkCommsDotNet.Connections.Connection connection)
        {
            // get BackpackClient by connection
            if (backpackClients != null && backpackClients.Count > 0)
            {
                lock (backpackClients)
                {
                    for (int i = 0; i < backpackClients.Count; i++)
                    {
                        // find match
                        if (backpackClients[i].connection == connection)
                        {
                            // notify
                            backpackClientRemovedDelegate?.Invoke(backpackClients[i]);
                            // remove
                            backpackClients.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
        }

        #endregion

        #region BACKPACK INFO

        /// <summary>
        /// Sends an empty GetBackpackInfo request to every client; the replies arrive later and
        /// separately through OnGetBackpackInfo, which updates each client.
        /// </summary>
        public static void UpdateAllBackpackInfos()
        {
            if (backpackClients != null && backpackClients.Count > 0)
            {
                lock (backpackClients)
                {
                    // iterate all connections
                    foreach (BackpackClient client in backpackClients)
                    {
                        // The payload is an empty string; only the packet type carries meaning for
                        // this request.
                        Send<string>(PacketHandler.PacketHandlerID.GetBackpackInfo, "", client.connection);
                    }
                }
            }
        }
        /// <summary>
        /// Copies the six identity and setting fields from a reply; power, application and unity
        /// start config data on the client are left as they are.
        /// </summary>
        private static void UpdateBackpackInfo(BackpackClient backpackClient, BackpackInfo backpackInfo)
        {
            backpackClient.version          = backpackInfo.version;
            backpackClient.winUser          = backpackInfo.winUser;
            backpackClient.customUsername   = backpackInfo.customName;
            backpackClient.machineName      = backpackInfo.machineName;
            backpackClient.macAddress       = backpackInfo.macAddress;
            backpackClient.remoteDesktopEnabled = backpackInfo.remoteDesktopEnabled;
        }

        #endregion

        #region POWERSTATUS INFO

        /// <summary>
        /// Same request pattern as UpdateAllBackpackInfos, answered through OnGetPowerStatusInfo;
        /// this one takes the lock before checking the count.
        /// </summary>
        public static void UpdateAllPowerStatusInfos()
        {
            lock (backpackClients)
            {
                if (backpackClients != null && backpackClients.Count > 0)
                {
                    // iterate all clients
                    foreach (BackpackClient client in backpackClients)
                    {
                        Send<string>(PacketHandler.PacketHandlerID.GetPowerStatus, "", client.connection);
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites only the three power fields; nothing here checks their ranges.
        /// </summary>
        private static void UpdatePowerStatusInfo(BackpackClient backpackClient, PowerStatusInfo powerStatus)
        {
            backpackClient.remainingPercent = powerStatus.remainingPercent;
            backpackClient.remainingSeconds = powerStatus.remainingSeconds;
            backpackClient.onBattery        = powerStatus.onBattery;
        }

        #endregion

        #region APPLICATION INFO

        /// <summary>
        /// Requests each client's application list; the replies go through ReceiveApplicationInfos.
        /// </summary>
        public static void UpdateAllApplicationInfos()
        {
            lock (backpackClients)
            {
                if (backpackClients != null && backpackClients.Count > 0)
                {
                    // iterate all clients
                    foreach (BackpackClient client in backpackClients)
                    {
                        Send<string>(PacketHandler.PacketHandlerID.GetApplicationInfo, "", client.connection);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the client's array reference with the one received, so a reply with fewer apps
        /// drops entries that no longer appear.
        /// </summary>
        private static void UpdateApplicationInfos(BackpackClient backpackClient, ApplicationInfo[] applicationInfos)
        {
            backpackClient.applicationInfos = applicationInfos;
        }

        #endregion

        #region REMOTE USER CONFIG

        /// <summary>
        /// Builds a backpack config that points at this host's LocalIP and SERVER_PORT, saves it to
        /// the desktop or to outputPath, and then opens explorer with the saved file selected. The
        /// log message is written before the save, so it appears even when saving throws.
        /// </summary>
        public static void CreateBackpackConfig(string outputPath = null)
        {
            BackpackConfig backpackConfig = BackpackConfig.CreateBackpackConfig(LSSettings.LocalIP, SERVER_PORT);

            if (outputPath == null)
            {
                string desktopPath  = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                Log.LSLogController.AddLogMessage(Log.LSLogMessageType.INFO, "Saved RemoteUserConfig to " + desktopPath);

                BackpackConfig.SaveBackpackConfig(desktopPath, backpackConfig, false);
                // OpenExplorerAtPath checks that the file exists, so explorer is not opened when
                // nothing was written.
                OpenExplorerAtPath(Path.Combine(desktopPath, BackpackConfig.FILE_NAME));
            }
            else
            {
                Log.LSLogController.AddLogMessage(Log.LSLogMessageType.INFO, "Saved RemoteUserConfig to " + outputPath);
                BackpackConfig.SaveBackpackConfig(outputPath, backpackConfig, false);
                OpenExplorerAtPath(Path.Combine(outputPath, BackpackConfig.FILE_NAME));
            }
        }

        /// <summary>
        /// Opens the explorer at the directory of the specified file and selects the file.
        /// Does nothing when the file does not exist.
        /// </summary>
        /// <param name="filepath">File path to open explorer with</param>
        public static void OpenExplorerAtPath(string filepath)
        {
            // A missing file returns quietly instead of opening explorer on a path that does not
            // exist.
            if (!File.Exists(filepath))
                return;

            // Example: C:\out\cfg.json becomes /select, "C:\out\cfg.json", and the quotes keep a
            // path that contains spaces as a single argument.
            var argument = "/select, \"" + filepath + "\"";
            Process.Start("explorer.exe", argument);
        }

        /// <summary>
        /// Overwrites the host-side fields of the client's existing unityStartConfig with this
        /// host's settings; fields not set here keep the values the backpack sent. A null config,
        /// or any other failure, is caught and reported as a log event instead of being thrown.
        /// </summary>
        private static void UpdateUnityStartConfig(BackpackClient backpackClient)
        {
            try
            {
                // The whole display name goes into firstname, and lastname is left empty.
                backpackClient.unityStartConfig.firstname           = backpackClient.GetDisplayName();
                backpackClient.unityStartConfig.lastname            = "";
                backpackClient.unityStartConfig.holodeckID          = MainWindow.HolodeckID;
                backpackClient.unityStartConfig.isHostedWindow      = false;
                backpackClient.unityStartConfig.hccIP               = LSSettings.LocalIP;
                backpackClient.unityStartConfig.hccPort             = Network.LSUIRemoteServer.REMOTE_SERVER_PORT;

                backpackClient.unityStartConfig.webserverIP         = LSSettings.WebserverIP;
                backpackClient.unityStartConfig.webserverPort       = LSSettings.WebserverHttpsPort;
                backpackClient.unityStartConfig.tokenNeeded         = true;

                backpackClient.unityStartConfig.photonHostingType   = LSSettings.PhotonHostingType;
                backpackClient.unityStartConfig.conferencingIP      = LSSettings.ConferencingIP;
                backpackClient.unityStartConfig.conferencingPort    = LSSettings.ConferencingPort;
                backpackClient.unityStartConfig.conferencingAppId   = LSSettings.ConferencingAppId;
                backpackClient.unityStartConfig.conferencingRegionCode = LSSettings.ConferencingRegionCode;

                backpackClient.unityStartConfig.motiveIP            = LSSettings.MotiveIP;
                backpackClient.unityStartConfig.motivePort          = -1;

                // Looks up a known user by the backpack's MAC address to reuse a stable user ID.
                User.LSUser user = User.LSUserManager.GetLSUserByMacAddress(backpackClient.macAddress);

                if (user != null)
                {
                    backpackClient.unityStartConfig.userID = user.UserID;
                }
                else
                {
                    // With no matching user, every call generates a fresh ShortGuid, so such a
                    // client gets a different userID each time its config is refreshed.
                    backpackClient.unityStartConfig.userID = ShortGuid.NewGuid().ToString();
                }
            }
            catch (Exception e)
            {
                Utils.LSConsole.WriteLine("[RemoteBackpackManager] could not update unity start config: " + e.Message, ConsoleColor.Yellow);
                Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.ERROR, "[RemoteBackpackManager] could not update unity start config. Please contact Support if needed.");
            }
        }

        #endregion

        #region SEND

        public static void SendRestartLeapMotion(NetworkCommsDotNet.Connections.Connection connection)
        {
            Send<string>(PacketHandler.PacketHandlerID.RestartLeapMotion, "", connection);
        }
        /// <summary>
        /// Restart and shutdown requests carry an empty payload; the packet type alone identifies
        /// the command.
        /// </summary>
        internal static void SendRestartWindows(BackpackClient backpackClient)
        {
            Send<string>(PacketHandler.PacketHandlerID.RestartWindows, "", backpackClient.connection);
        }
        internal static void SendShutdownWindows(BackpackClient backpackClient)
        {
            Send<string>(PacketHandler.PacketHandlerID.ShutdownWindows, "", backpackClient.connection);
        }
        internal static void SendRemoteDesktopConnection(BackpackClient backpackClient, bool value)
        {
            // bool.ToString sends "True" or "False".
            Send<string>(PacketHandler.PacketHandlerID.RemoteDesktopConnectionInfo, value.ToString(), backpackClient.connection);
        }

        /// <summary>
        /// Sends only the app id; nothing local changes until a later application info reply
        /// arrives.
        /// </summary>
        public static void DeleteApp(BackpackClient backpackClient, string id)
        {
            Send<string>(PacketHandler.PacketHandlerID.DeleteApp, id, backpackClient.connection);
        }

        /// <summary>
        /// Starts an app according to its appType string, which Enum.Parse must match exactly in
        /// case; an unknown name throws ArgumentException, and this method does not catch it.
        /// </summary>
        public static void Start(BackpackClient backpackClient, ApplicationInfo applicationInfo)
        {
            ApplicationTypes.ApplicationType appType = (ApplicationTypes.ApplicationType)Enum.Parse(typeof(ApplicationTypes.ApplicationType), applicationInfo.appType);
            switch (appType)
            {
                case ApplicationTypes.ApplicationType.Unity3D:

                    // The refreshed start config is sent before the StartApp packet on the same
                    // connection.
                    UpdateUnityStartConfig(backpackClient);
                    SendUnityStartConfig(backpackClient);

                    // create the startup parameter list
                    List<string> parameter = new List<string>();

                    // start program
                    parameter.Add(applicationInfo.id);

                    // place into room on standalone start up
                    if (Conferencing.LSConferencingManager.CurrentRoom != null)
                    {
                        // Each option string starts with a space and is a separate array element.
                        // Example: app id "app42" in room "R1" gives ["app42"," -roomname R1","
                        // -roomoption join"].
                        parameter.Add(" -roomname " + Conferencing.LSConferencingManager.CurrentRoom.UniqueName);
                        parameter.Add(" -roomoption join");
                    }
                    else
                    {
                        // With no current room, the app is told to create a room named Test rather
                        // than join one.
                        parameter.Add(" -roomname Test");
                        parameter.Add(" -roomoption create");
                    }


                    // The argument list travels as a JSON string array inside a string packet.
                    string args = JsonConvert.SerializeObject(parameter.ToArray());
                    Send<string>(PacketHandler.PacketHandlerID.StartApp, args, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Unreal:
                    // Unreal apps are only logged and are not sent to the backpack.
                    Utils.LSConsole.WriteLine("[LSRemoteBackpackManager] TODO: start Unreal app: " + applicationInfo.name, ConsoleColor.Gray);
                    break;

                case ApplicationTypes.ApplicationType.Streaming:
                    // The service types all send StartService with the app name, and only when the
                    // app is not already running; a running app sends nothing.
                    if (applicationInfo.isRunning == false)
                        Send<string>(PacketHandler.PacketHandlerID.StartService, applicationInfo.name, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Capturing:
                    if (applicationInfo.isRunning == false)
                        Send<string>(PacketHandler.PacketHandlerID.StartService, applicationInfo.name, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Vive:
                    if (applicationInfo.isRunning == false)
                        Send<string>(PacketHandler.PacketHandlerID.StartService, applicationInfo.name, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Unknown:
                    if (applicationInfo.isRunning == false)
                        Send<string>(PacketHandler.PacketHandlerID.StartService, applicationInfo.name, backpackClient.connection);
                    break;
            }
        }

        /// <summary>
        /// Sends the client's own stored config through the overload below, which refreshes its
        /// host fields before sending.
        /// </summary>
        internal static void SendUnityStartConfig(BackpackClient backpackClient)
        {
            SendUnityStartConfig(backpackClient, backpackClient.unityStartConfig);
        }

        /// <summary>
        /// A non-null config replaces the stored one, has its host fields refreshed and is sent as
        /// JSON. A null config sends an empty string and leaves the stored config unchanged, which
        /// is how OnBackpackConnected greets a new client.
        /// </summary>
        internal static void SendUnityStartConfig(BackpackClient backpackClient, LSUnityStartConfig unityStartConfig)
        {
            if (unityStartConfig != null)
            {
                backpackClient.unityStartConfig = unityStartConfig;
                UpdateUnityStartConfig(backpackClient);
                string args = JsonConvert.SerializeObject(backpackClient.unityStartConfig);
                if (args != null && args != "")
                {
                    Send<string>(PacketHandler.PacketHandlerID.UnityStartConfig, args, backpackClient.connection);
                }
                else
                {
                    Utils.LSConsole.WriteLine("[UnityStartConfig] no data available to send. Could not load backpack client unitystartconfig", ConsoleColor.Yellow);
                }
            }
            else
            {
                Send<string>(PacketHandler.PacketHandlerID.UnityStartConfig, "", backpackClient.connection);
            }
        }

        /// <summary>
        /// Defaults to killing the process, so the Unity3D case also sends StopApp.
        /// </summary>
        public static void Stop(BackpackClient backpackClient, ApplicationInfo applicationInfo)
        {
            Stop(backpackClient, applicationInfo, true);
        }

        /// <summary>
        /// Stops an app according to its appType; the appType string is parsed in the same way as
        /// in Start.
        /// </summary>
        public static void Stop(BackpackClient backpackClient, ApplicationInfo applicationInfo, bool killProcess)
        {
            ApplicationTypes.ApplicationType appType = (ApplicationTypes.ApplicationType)Enum.Parse(typeof(ApplicationTypes.ApplicationType), applicationInfo.appType);
            switch (appType)
            {
                case ApplicationTypes.ApplicationType.Unity3D:
                    // Unity3D always raises the local STOP_BACKPACK event with the client's MAC
                    // address; StopApp with the app id is sent only when killProcess is true.
                    if(killProcess == true)
                    {
                        Event.LSEventHandler.DispatchLocalEvent(Event.LSModule.APPLICATION, (int)Applications.LSApplicationEvent.STOP_BACKPACK, backpackClient.macAddress);
                        Send<string>(PacketHandler.PacketHandlerID.StopApp, applicationInfo.id, backpackClient.connection);
                    }
                    else
                    {
                        Event.LSEventHandler.DispatchLocalEvent(Event.LSModule.APPLICATION, (int)Applications.LSApplicationEvent.STOP_BACKPACK, backpackClient.macAddress);
                    }
                        
                    break;

                case ApplicationTypes.ApplicationType.Unreal:
                    break;

                case ApplicationTypes.ApplicationType.Streaming:
                    // Service types send StopService only when the app is reported as running.
                    if (applicationInfo.isRunning == true)
                        Send<string>(PacketHandler.PacketHandlerID.StopService, applicationInfo.name, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Capturing:
                    if (applicationInfo.isRunning == true)
                        Send<string>(PacketHandler.PacketHandlerID.StopService, applicationInfo.name, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Vive:
                    if (applicationInfo.isRunning == true)
                        Send<string>(PacketHandler.PacketHandlerID.StopService, applicationInfo.name, backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Unknown:
                    if (applicationInfo.isRunning == true)
                        Send<string>(PacketHandler.PacketHandlerID.StopService, applicationInfo.name, backpackClient.connection);
                    break;
            }
        }

        /// <summary>
        /// Only the Vive case does anything, by sending a restart request; every other type,
        /// including unparsed default values, returns without sending.
        /// </summary>
        public static void Restart(BackpackClient backpackClient, ApplicationInfo applicationInfo)
        {
            ApplicationTypes.ApplicationType appType = (ApplicationTypes.ApplicationType)Enum.Parse(typeof(ApplicationTypes.ApplicationType), applicationInfo.appType);
            switch (appType)
            {
                case ApplicationTypes.ApplicationType.Unity3D:
                    break;

                case ApplicationTypes.ApplicationType.Unreal:
                    break;

                case ApplicationTypes.ApplicationType.Streaming:
                    break;

                case ApplicationTypes.ApplicationType.Capturing:
                    break;

                case ApplicationTypes.ApplicationType.Vive:
                    SendRestartLeapMotion(backpackClient.connection);
                    break;

                case ApplicationTypes.ApplicationType.Unknown:
                default:
                    break;
            }
        }

        #endregion

        #region EVENTS

        // from other modules dispatching an event
        private static void OnLocalEvent(Event.LSModule _module, int _internalEvent, params object[] _data)
        {
            // Only the REMOTE_UI start-config-changed event is handled; all other modules and
            // events are ignored.
            switch (_module)
            {
                case Event.LSModule.REMOTE_UI:
                    {
                        switch (_internalEvent)
                        {
                            case (int)Event.LSRemoteUIEvent.REMOTEBACKPACK_UNITY_STARTCONFIG_CHANGED:
                                {
                                    try
                                    {
                                        // _data[0] is the client and _data[1] is the config. A
                                        // wrong type becomes null through "as"; a null config
                                        // sends an empty packet, while a null client or a short
                                        // array throws, and the catch below logs the error.
                                        BackpackClient unityStartBackpackClient         = _data[0] as BackpackClient;
                                        LSUnityStartConfig unityStartConfig = _data[1] as LSUnityStartConfig;
                                        SendUnityStartConfig(unityStartBackpackClient, unityStartConfig);
                                    }
                                    catch (Exception e)
                                    {
                                        Utils.LSConsole.WriteLine("[LSRemoteBackpackManager] " + e.Message, ConsoleColor.Gray);
                                    }
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends data under the PacketHandlerID name as the packet type. Any exception, including
        /// one from a null or closed connection, is printed and swallowed, so loops over many
        /// clients continue past a failed one.
        /// </summary>
        public static void Send<T>(PacketHandler.PacketHandlerID packetHandler, T data, NetworkCommsDotNet.Connections.Connection connection)
        {
            Console.WriteLine("Send: " + packetHandler.ToString());
            try
            {
                connection.SendObject(packetHandler.ToString(), data);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in Send: " + e.Message + " " + e.StackTrace);
            }
        }

        // Handlers handling incoming packets from connections
        static void OnCommand(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
        }
        /// <summary>
        /// Reply handlers below only forward to the matching Receive* method, which does the lookup
        /// and the state change.
        /// </summary>
        static void OnRemoteDesktopConnectionInfo(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            ReceiveRemoteDesktopConnectionInfo(connection, incomingObject);
        }
        static void OnUnityStartConfig(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            ReceiveUnityStartConfig(connection, incomingObject);
        }

        /// <summary>
        /// Writes the received guardian files locally only when the config path from
        /// GetSteamVRConfigPath is non-empty, and then forwards the same files to every other
        /// connected client. The forwarding happens even when the local write was skipped.
        /// </summary>
        static void OnUpdateGuardian(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, byte[][] files)
        {
            string path = SharedClasses.Utils.Utils.GetSteamVRConfigPath();
            if (String.IsNullOrEmpty(path))
            {
                Console.WriteLine("It seems like steam is not installed on this computer");
            }
            else
            {
                SharedClasses.Utils.Utils.WriteSteamVRFiles(files);
            }

            // Logs the path found, which is empty or null when the check above failed.
            Console.WriteLine("OnUpdateGuardian, SteamPath is: " + path);

            // forward to other backpacks
            lock (LSRemoteBackpackManager.backpackClients)
            {
                foreach (BackpackClient backpackClient in backpackClients)
                {
                    // The sender is skipped so it does not receive its own files back.
                    if (backpackClient.connection != connection)
                    {
                        Send<byte[][]>(PacketHandler.PacketHandlerID.UpdateGuardian, files, backpackClient.connection);
                        Utils.LSConsole.WriteLine("Sending guardian config to " + backpackClient.GetDisplayName(), ConsoleColor.Cyan);
                    }
                }
            }
        }

        static void OnGetBackpackInfo(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, BackpackInfo incomingObject)
        {
            ReceiveBackpackInfo(connection, incomingObject);
        }
        static void OnGetPowerStatusInfo(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, PowerStatusInfo incomingObject)
        {
            ReceivePowerStatus(connection, incomingObject);
        }
        static void OnGetApplicationInfo(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, ApplicationInfo[] incomingObjects)
        {
            ReceiveApplicationInfos(connection, incomingObjects);
        }

        static void OnStartService(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            ReceiveStartService(connection, incomingObject);
        }
        static void OnStopService(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            ReceiveStopService(connection, incomingObject);
        }

        static void OnGetRestartLeapMotion(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            ReceiveRestartLeapMotion(incomingObject);
        }

        /// <summary>
        /// Registers a new backpack. The packet is accepted only on a connection whose local port
        /// matches the backpack listener, with a version of at least VALID_VERSION and no existing
        /// client for that connection.
        /// </summary>
        static void OnBackpackConnected(NetworkCommsDotNet.PacketHeader packetHeader, NetworkCommsDotNet.Connections.Connection connection, BackpackInfo incomingObject)
        {
            // LSNetworkCommsManager may run other listeners; the port comparison ignores connect
            // packets that arrive through them.
            if (LSNetworkCommsManager.HasSamePort(tcpConnectionListener.LocalListenEndPoint, connection.ConnectionInfo.LocalEndPoint))
            {
                if (incomingObject.version < VALID_VERSION)
                {
                    Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.WARNING, "Connecting Backpack " + GetDisplayUserName(incomingObject) + ", has invalid version: " + incomingObject.version + " needs: " + VALID_VERSION);
                    return;
                }

                // A repeated connect packet on the same connection is ignored, so the existing
                // client is neither replaced nor announced a second time.
                if (GetBackpackClient(connection) != null)
                {
                    Console.WriteLine("BackpackClient already exists.");
                    return;
                }

                BackpackClient backpackClient = new BackpackClient(connection, incomingObject);
                lock (backpackClients)
                    backpackClients.Add(backpackClient);
                backpackClientAddedDelegate?.Invoke(backpackClient);

                // These requests go to every client, not only the new one, so all clients refresh
                // their info each time a backpack connects.
                UpdateAllBackpackInfos();
                UpdateAllPowerStatusInfos();
                UpdateAllApplicationInfos();
                // A null config sends an empty UnityStartConfig packet and leaves the client's
                // stored config unchanged.
                SendUnityStartConfig(backpackClient, null);
                Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.INFO, "Backpack connected: " + GetDisplayUserName(incomingObject));
            }
        }

        /// <summary>
        /// Prefers a non-empty customName and otherwise uses winUser; a null info gives "".
        /// Example: customName "" with winUser "bob" returns "bob".
        /// </summary>
        private static string GetDisplayUserName(BackpackInfo incomingObject)
        {
            if (incomingObject == null)
            {
                return "";
            }
            if (!String.IsNullOrEmpty(incomingObject.customName))
            {
                return incomingObject.customName;
            }
            return incomingObject.winUser;
        }

        /// <summary>
        /// Subscribed in Initialize but empty; a backpack becomes a client only when its
        /// BackpackConnected packet arrives.
        /// </summary>
        static void OnConnectionEstablished(NetworkCommsDotNet.Connections.Connection _connection)
        {
        }
        /// <summary>
        /// Handles only connections on the backpack listener's port: it logs the disconnect when a
        /// client is known and then removes it, which changes nothing for an unknown connection.
        /// </summary>
        static void OnConnectionClosed(NetworkCommsDotNet.Connections.Connection _connection)
        {
            // check if we are looking at the connection for the backpack
            if (LSNetworkCommsManager.HasSamePort(tcpConnectionListener.LocalListenEndPoint, _connection.ConnectionInfo.LocalEndPoint))
            {
                BackpackClient backpackClient = GetBackpackClient(_connection);
                if (backpackClient != null)
                {
                    Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.INFO, "Backpack disconnected: " + backpackClient.GetDisplayName());
                }

                RemoveBackpackClient(_connection);
            }
        }

        /// <summary>
        /// A null payload or an unknown connection is ignored; otherwise the identity fields are
        /// updated and listeners are told the client changed.
        /// </summary>
        static void ReceiveBackpackInfo(NetworkCommsDotNet.Connections.Connection connection, BackpackInfo incomingData)
        {
            if (incomingData == null)
                return;

            BackpackClient backpackClient = GetBackpackClient(connection);
            if (backpackClient == null)
                return;
            UpdateBackpackInfo(backpackClient, incomingData);
            backpackClientChangedDelegate?.Invoke(backpackClient);
        }
        /// <summary>
        /// Works the same way as ReceiveBackpackInfo, but for the three power fields.
        /// </summary>
        static void ReceivePowerStatus(NetworkCommsDotNet.Connections.Connection connection, PowerStatusInfo incomingData)
        {
            if (incomingData == null)
                return;

            BackpackClient backpackClient = GetBackpackClient(connection);
            if (backpackClient == null)
                return;
            UpdatePowerStatusInfo(backpackClient, incomingData);
            backpackClientChangedDelegate?.Invoke(backpackClient);
        }
        /// <summary>
        /// Parses the reply with Boolean.Parse, which accepts "True" or "False" in any case, and
        /// only logs the result; the stored remoteDesktopEnabled is not changed here. Text other
        /// than those two values throws FormatException, which is not caught in this method.
        /// </summary>
        static void ReceiveRemoteDesktopConnectionInfo(NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            BackpackClient backpackClient = GetBackpackClient(connection);

            if (backpackClient != null)
            {
                if (incomingObject != "")
                {
                    bool remoteDesktopEnabled = Boolean.Parse(incomingObject);
                    Utils.LSConsole.WriteLine(backpackClient.GetDisplayName() + ": remote Desktop Connection is " + (remoteDesktopEnabled == true ? "enabled" : "disabled"), ConsoleColor.Gray);
                }
            }
        }
        /// <summary>
        /// Replaces the client's stored config with the one the backpack sent; JSON that
        /// deserializes to null, or an unknown connection, changes nothing.
        /// </summary>
        static void ReceiveUnityStartConfig(NetworkCommsDotNet.Connections.Connection connection, string incomingObject)
        {
            LSUnityStartConfig unityStartConfig = JsonConvert.DeserializeObject<LSUnityStartConfig>(incomingObject);
            if (unityStartConfig != null)
            {
                BackpackClient backpackClient = GetBackpackClient(connection);
                if (backpackClient == null)
                    return;
                backpackClient.unityStartConfig = unityStartConfig;
                backpackClientChangedDelegate?.Invoke(backpackClient);

                // Dispatcher.Invoke runs the log dispatch on the application's UI thread and
                // blocks this handler until it finishes.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Event.LSEventHandler.DispatchLogEvent(Log.LSLogMessageType.INFO, "Remote Backpack Setup applied for: " + backpackClient.GetDisplayName());
                });
            }
        }

        /// <summary>
        /// A null or empty reply is normalized to an empty array, so after any reply
        /// applicationInfos is non-null and lists exactly what the backpack reported.
        /// </summary>
        static void ReceiveApplicationInfos(NetworkCommsDotNet.Connections.Connection connection, ApplicationInfo[] incomingData)
        {
            if (incomingData == null || incomingData.Length == 0)
                incomingData = new ApplicationInfo[0];

            BackpackClient backpackClient = GetBackpackClient(connection);
            if (backpackClient == null)
                return;
            UpdateApplicationInfos(backpackClient, incomingData);
            backpackClientChangedDelegate?.Invoke(backpackClient);
        }

        /// <summary>
        /// Replies to StartService and StopService are accepted, but no client state changes for
        /// them.
        /// </summary>
        static void ReceiveStartService(NetworkCommsDotNet.Connections.Connection connection, string incomingData)
        {
            if (incomingData == null || incomingData == "")
                return;
        }
        static void ReceiveStopService(NetworkCommsDotNet.Connections.Connection connection, string incomingData)
        {
            if (incomingData == null || incomingData == "")
                return;
        }

        /// <summary>
        /// Prints the backpack's restart reply to the console between separator lines.
        /// </summary>
        static void ReceiveRestartLeapMotion(string incomingObject)
        {
            try
            {
                Console.WriteLine("--------------RESPONSE--------------");
                Console.WriteLine("[RestartLeapMotion] " + incomingObject);
                Console.WriteLine("------------------------------------");
            }
            catch (Exception e)
            {
                Console.WriteLine("[Error] could not get RestartLeapMotion response. " + e.Message);
            }
        }
        #endregion

        #region PRINT

        /// <summary>
        /// Writes one line per client and one per application to the console; nothing at all is
        /// printed when the list is empty.
        /// </summary>
        public static void PrintBackpackClients()
        {
            if (backpackClients != null && backpackClients.Count > 0)
            {
                lock (backpackClients)
                {
                    Utils.LSConsole.WriteLine("-------- Print BackpackClients " + backpackClients.Count + " --------", ConsoleColor.Gray);
                    for (int i = 0; i < backpackClients.Count; i++)
                    {
                        Utils.LSConsole.WriteLine("[BackpackClient] " + backpackClients[i].ID + ",  WinUser: " + backpackClients[i].GetDisplayName() + ", remainingPercent: " + backpackClients[i].remainingPercent, ConsoleColor.Gray);
                        if (backpackClients[i].applicationInfos != null)
                        {
                            for (int j = 0; j < backpackClients[i].applicationInfos.Length; j++)
                            {
                                Utils.LSConsole.WriteLine("[Apps] Name: " + backpackClients[i].applicationInfos[j].name + ", Type: " + backpackClients[i].applicationInfos[j].appType + ", state: " + backpackClients[i].applicationInfos[j].isRunning, ConsoleColor.Gray);
                            }
                        }
                    }
                }

                // The closing separator is printed after the lock has been released.
                Utils.LSConsole.WriteLine("---------------------------------------", ConsoleColor.Gray);
            }
        }

        /// <summary>
        /// Prints one line per entry; a null array throws NullReferenceException at the Length
        /// read.
        /// </summary>
        public static void PrintApplicationInfos(ApplicationInfo[] applicationInfos)
        {
            Utils.LSConsole.WriteLine("----------- Appinfo ------------", ConsoleColor.Gray);
            for (int i = 0; i < applicationInfos.Length; i++)
            {
                Utils.LSConsole.WriteLine("id: " + applicationInfos[i].id + ", name: " + applicationInfos[i].name + ", version: " + applicationInfos[i].version + ", state: " + applicationInfos[i].isRunning + ", type: " + applicationInfos[i].appType, ConsoleColor.Gray);
            }
            Utils.LSConsole.WriteLine("-----------  ------------", ConsoleColor.Gray);
        }

        #endregion
    }
}
