/*
 * Runs a TCP server for remote UI clients and bridges it with the local event system. Initialize
 * opens a listener on the first free port from REMOTE_SERVER_PORT upward, registers the two packet
 * types and subscribes to connection-closed, local and remote events. A client first announces
 * itself with an "LSUIConnection" packet, whose description is stored in the shared connections
 * list; its later "LSUIEvent" packets are unpacked and re-dispatched as remote events. In the
 * other direction OnLocalEvent picks selected local events and sends them, wrapped in an
 * LSNetworkPackage, to the host connection, to the connection of one user, or to every connection.
 * The connections list is created in Initialize, so every other member needs Initialize to have
 * run.
 */
using HolodeckClient.Applications;
using HolodeckClient.Asset;
using HolodeckClient.Conferencing;
using HolodeckClient.Event;
using HolodeckClient.Log;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.Workspace;
using Newtonsoft.Json;
using NetworkCommsDotNet;
using NetworkCommsDotNet.Connections;
using NetworkCommsDotNet.Connections.TCP;
using SharedClasses.Network;
using System;
using System.Collections.Generic;

namespace HolodeckClient.Network
{
    public static class LSUIRemoteServer
    {

        /// <summary>
        /// Start of the port search in Initialize; afterwards it holds the last port tried, which
        /// is the listening port when the search succeeded, and 9088 with the default start when
        /// none of the 100 ports worked.
        /// </summary>
        public static int REMOTE_SERVER_PORT = 8989;


        /// <summary>
        /// Stays null or not listening when none of the tried ports could be opened.
        /// </summary>
        private static TCPConnectionListener tcpConnectionListener = null;

        /// <summary>
        /// One entry per announced client, in arrival order; the Find calls below return the first
        /// match, so with several host entries only the first one receives host traffic.
        /// </summary>
        private static List<LSConnectionDescription> connections;

        /// <summary>
        /// Initialize Connection-Listener and -ClosedListener and Event-Listeners.
        /// </summary>
        public static void Initialize()
        {
            // Create connection container.
            connections = new List<LSConnectionDescription>();

            //Finding open Port by listening on diff. ports.
            int firstPort = REMOTE_SERVER_PORT;
            // Tries up to 100 consecutive ports, 8989 to 9088 with the default start, and stops at
            // the first listener that reports IsListening.
            for (int i = 0; i < 100; ++i)
            {
                REMOTE_SERVER_PORT = firstPort + i;
                tcpConnectionListener = LSNetworkCommsManager.CreateTCPConnectionListener(REMOTE_SERVER_PORT);

                if (tcpConnectionListener != null && tcpConnectionListener.IsListening)
                {
                    // Packet handlers are attached only to the listener that succeeded; both
                    // packet type names must match what the clients send.
                    tcpConnectionListener.AppendIncomingPacketHandler<LSNetworkPackage>("LSUIEvent", OnUIRemoteEvent);
                    tcpConnectionListener.AppendIncomingPacketHandler<LSConnectionDescription>("LSUIConnection", OnUIConnection);
                    break;
                }
            }

            // Add connection closed listener
            LSNetworkCommsManager.connectionClosedListener += OnConnectionClosed;

            // Add local event listener.
            LSEventHandler.localEventListener += OnLocalEvent;
            // These subscriptions are made whether or not a listening port was found.
            LSEventHandler.remoteEventListener += OnRemoteEvent;
        }

        public static void Destroy()
        {
        }

        /// <summary>
        /// Check if user is currently connected to server.
        /// </summary>
        /// <param name="userID">User identifier - <see cref="LSUser.UserID"/> since 1.4</param>
        public static bool IsUserConnected(string userID)
        {
            // Compares with the userID stored at connection time, which for a host that sent an
            // empty ID is the local user's ID.
            return connections.Exists(x => x.userID == userID);
        }

        /// <summary>
        /// Gets the connection description.
        /// </summary>
        /// <returns>The connection description.</returns>
        /// <param name="macAddress">Mac address.</param>
        public static LSConnectionDescription GetConnectionDescription(String macAddress)
        {
            // Linear search returning the first description whose macAddress matches, or null when
            // none does.
            for (int i = 0; i < connections.Count; ++i)
            {
                if (connections[i].macAddress == macAddress)
                {
                    return connections[i];
                }
            }
            return null;
        }

        #region Incoming Events from Remote-UI

        /// <summary>
        /// Forwards a client request into the event system; no reply is sent back over the
        /// connection.
        /// </summary>
        private static void OnUIRemoteEvent(PacketHeader _header, NetworkCommsDotNet.Connections.Connection _connection, LSNetworkPackage _package)
        {
            LSModule module = _package.module;
            int eventId = _package.internalEvent;
            // The payload is decoded by LSNetworkPackage, and the module and event number are
            // passed on unchanged.
            object[] data = _package.DeserializeData();

            LSEventHandler.DispatchRemoteEvent(module, eventId, data);
        }

        /// <summary>
        /// Handles the description a client sends right after connecting; isHost marks the host UI,
        /// which receives most forwarded events.
        /// </summary>
        private static void OnUIConnection(PacketHeader _header, NetworkCommsDotNet.Connections.Connection _connection, LSConnectionDescription _description)
        {
            if (_description.isHost)
            {
                // A host that announces no user ID is given the local user's ID, so events
                // addressed to the local user reach the host connection.
                if (string.IsNullOrEmpty(_description.userID))
                {
                    _description.userID = LSUserManager.localUser.UserID;
                }
            }
            // The live connection is stored with the description so events can later be sent back
            // over it and the entry found again when it closes.
            _description.connection = _connection;

            // Add connection to list
            connections.Add(_description);
            // Listeners receive only the user ID here, while the DISCONNECTED event carries the
            // whole description.
            LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.CONNECTED, new object[] { _description.userID });
        }

        /// <summary>
        /// Called when a connection is closed. Logs out the user of the closed remote-ui connection and removes it.
        /// </summary>
        /// <param name="_connection">Closed connection.</param>
        private static void OnConnectionClosed(Connection _connection)
        {
            // Closed connections are matched by network identifier; a connection that never sent
            // its description finds no entry and is ignored.
            LSConnectionDescription description = connections.Find(x => x.connection.ConnectionInfo.NetworkIdentifier == _connection.ConnectionInfo.NetworkIdentifier);

            if (description != null)
            {
                // The user of the closed connection is logged out through a remote USER event,
                // then the entry is removed and DISCONNECTED is announced locally.
                LSEventHandler.DispatchRemoteEvent(LSModule.USER, (int)LSUserEvent.LS_USER_LOGOUT, new object[] { description.userID });
                connections.Remove(description);
                LSEventHandler.DispatchLocalEvent(LSModule.REMOTE_UI, (int)LSRemoteUIEvent.DISCONNECTED, new object[] { description });
            }
        }

        #endregion
        #region Incoming Events from LSUIManager

        private static void OnRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            // Of all remote events, only a failed Photon connection is handled here, by turning
            // its first payload item into an ERROR log event.
            if (_module == LSModule.PHOTON)
            {
                if (_internalEvent == (int)LSPhotonEvents.CONNECTION_FAILED)
                {
                    string message = _data[0].ToString();
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Could not connect to Photon-Server: " + message);
                }
            }
        }

        private static void OnLocalEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            // Each handled case picks a recipient and sends the event under the "LSUIEvent" packet
            // type with its module and event number unchanged; unlisted events are not forwarded.
            // Only CommsException is caught, so other exceptions, such as a failed cast of a
            // payload item, leave this handler.
            switch (_module)
            {
                case LSModule.ASSET:
                    switch ((LSAssetEvent)_internalEvent)
                    {
                        case LSAssetEvent.ASSET_CHANGE_TRANSFORM:
                            try
                            {
                                // Asset events go only to the first host connection; with no host
                                // they are dropped without a message.
                                LSConnectionDescription description = connections.Find(x => x.isHost);
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    // The LSVector3 items at index 1 and 2 are replaced by their
                                    // JSON text in the caller's array before SerializeData runs,
                                    // so the caller sees strings there afterwards.
                                    _data[1] = JsonConvert.SerializeObject((LSVector3)_data[1]);
                                    _data[2] = JsonConvert.SerializeObject((LSVector3)_data[2]);
                                    package.SerializeData(_data);
                                    // Only this asset event writes a console line before sending.
                                    LSConsole.WriteLine("Send: ASSET_CHANGE_TRANSFORM", ConsoleColor.Yellow);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        // These asset events are sent to the host with their payload unchanged.
                        case LSAssetEvent.ASSET_LOAD:
                        case LSAssetEvent.ASSET_UNLOAD:
                        case LSAssetEvent.ASSET_RESET_TRANSFORM:
                        case LSAssetEvent.ASSET_CHANGE_TRACKING_ID:
                        case LSAssetEvent.ASSET_LOADED_EVERYWHERE:
                        case LSAssetEvent.ASSET_CHANGE_VISIBILITY:
                        case LSAssetEvent.ASSET_CHANGE_TRACKING_COLLISION_WARNING:
                            try
                            {
                                LSConnectionDescription description = connections.Find(x => x.isHost);
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                case LSModule.USER:
                    switch ((LSUserEvent)_internalEvent)
                    {
                        case LSUserEvent.USER_ASSIGN:
                            try
                            {
                                // The first payload item names the target user; its ToString
                                // result is compared with each stored userID.
                                LSConnectionDescription description = connections.Find(x => x.userID == _data[0].ToString());
                                // If there is no specific user, send to host instead
                                if (description == null)
                                {
                                    // Without a connection for that user, the assignment goes to
                                    // the host instead.
                                    description = connections.Find(x => x.isHost);
                                }

                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    // The user info at index 1 is replaced in place with its JSON
                                    // text, as with the asset vectors.
                                    _data[1] = JsonConvert.SerializeObject((LSUserInfoDescription)_data[1]);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        case LSUserEvent.USER_ASSIGN_IMAGE:
                            try
                            {
                                // Unlike USER_ASSIGN there is no host fallback: an image for a
                                // user without a connection is dropped silently.
                                LSConnectionDescription description = connections.Find(x => x.userID == _data[0].ToString());
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    // The image description at index 1 becomes JSON text before
                                    // the package is built.
                                    _data[1] = JsonConvert.SerializeObject((LSUserImageDescription)_data[1]);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        case LSUserEvent.USER_CHANGE_VOICE_TRANSMIT:
                        case LSUserEvent.USER_MUTE:
                            try
                            {
                                // Voice-transmit and mute events both go only to the named user's
                                // connection; the console message names USER_CHANGE_VOICE_TRANSMIT
                                // in either case.
                                string userId = _data[0].ToString();
                                LSConnectionDescription description = connections.Find(x => x.userID == userId);
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                                else
                                {
                                    LSConsole.WriteLine("[USER_CHANGE_VOICE_TRANSMIT] Wanted connection could not be found", ConsoleColor.Red);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                case LSModule.WORKSPACE:
                    switch ((LSWorkspaceEvent)_internalEvent)
                    {
                        case LSWorkspaceEvent.ADD:
                        case LSWorkspaceEvent.SET_PARAM:
                            try
                            {
                                LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                // The workspace description at index 0 becomes JSON, then one
                                // package is built and sent to every connection.
                                _data[0] = JsonConvert.SerializeObject((LSWorkspaceDescription)_data[0]);

                                package.SerializeData(_data);

                                // The try encloses the whole loop, so a send that throws skips the
                                // connections after it in the list.
                                for (int i = 0; i < connections.Count; ++i)
                                {
                                    connections[i].connection.SendObject("LSUIEvent", package);
                                }

                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        case LSWorkspaceEvent.REMOVE:
                            try
                            {
                                // Removal is broadcast to every connection with the payload as
                                // given.
                                LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);

                                package.SerializeData(_data);

                                for (int i = 0; i < connections.Count; ++i)
                                {
                                    connections[i].connection.SendObject("LSUIEvent", package);
                                }

                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                case LSModule.APPLICATION:
                    switch ((LSApplicationEvent)_internalEvent)
                    {
                        case LSApplicationEvent.RUN:
                        case LSApplicationEvent.STOP:
                            // RUN and STOP are recognised but not forwarded.
                            break;
                        case LSApplicationEvent.STOP_HOST:
                            try
                            {
                                // STOP_HOST goes to the first host connection only; with no host
                                // nothing is sent or logged.
                                LSConnectionDescription description = connections.Find(x => x.isHost);
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        case LSApplicationEvent.STOP_BACKPACK:
                            try
                            {
                                // The first payload item must be a string MAC address; it is
                                // resolved to a user, and that user's ID to a connection, with a
                                // console message when either step finds nothing.
                                String macAddress = (string)_data[0];
                                LSUser user = LSUserManager.GetLSUserByMacAddress(macAddress);
                                if (user != null)
                                {
                                    LSConnectionDescription description = connections.Find(x => x.userID == user.UserID);
                                    if (description != null)
                                    {
                                        LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                        package.SerializeData(_data);
                                        description.connection.SendObject("LSUIEvent", package);
                                    }
                                    else
                                    {
                                        LSConsole.WriteLine($"[STOP_BACKPACK] Could not find connection with mac: {macAddress}", ConsoleColor.Red);
                                    }
                                }
                                else
                                {
                                    LSConsole.WriteLine("[STOP_BACKPACK] could not get user from macaddress", ConsoleColor.Gray);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;

                        case LSApplicationEvent.SET_TOKEN:
                        case LSApplicationEvent.TOKEN_SUCCESSFULL_REFRESHED:
                        case LSApplicationEvent.SET_LOCAL_USER:
                            try
                            {
                                // Token and local-user events go to the connection of the user
                                // whose ID is the first payload item.
                                LSConnectionDescription description = connections.Find(x => x.userID == _data[0].ToString());
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                                else if (LSApplicationManager.IsApplicationRunning)
                                {
                                    // A missing connection is reported only while an application
                                    // is running; otherwise the event is dropped silently.
                                    LSConsole.WriteLine("could not find connection! Event: " + ((LSApplicationEvent)_internalEvent).ToString(), ConsoleColor.Red);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case LSModule.PHOTON:
                    switch ((HolodeckClient.Conferencing.LSPhotonEvents)_internalEvent)
                    {
                        case Conferencing.LSPhotonEvents.LOG:
                        case Conferencing.LSPhotonEvents.ERROR:
                        case Conferencing.LSPhotonEvents.SET_HOST_LICENSE_INFO:
                        case Conferencing.LSPhotonEvents.LEAVE_ROOM:
                        case Conferencing.LSPhotonEvents.CLOSE_SESSION:
                            try
                            {
                                // These Photon events are forwarded to the host only, with their
                                // payload unchanged.
                                LSConnectionDescription description = connections.Find(x => x.isHost);
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case LSModule.SESSION:
                    switch ((GARVEMEX.Session.LSSessionEvent)_internalEvent)
                    {
                        case GARVEMEX.Session.LSSessionEvent.START_RUNNING:
                        case GARVEMEX.Session.LSSessionEvent.STOP_RUNNING:
                        case GARVEMEX.Session.LSSessionEvent.SESSION_UPDATED:
                        case GARVEMEX.Session.LSSessionEvent.SESSION_RESET:
                        case GARVEMEX.Session.LSSessionEvent.SESSION_LOAD:
                        case GARVEMEX.Session.LSSessionEvent.SESSION_SAVE:
                            try
                            {
                                // Session events go to the first host connection; a missing host
                                // is reported only while an application is running.
                                LSConnectionDescription description = connections.Find(x => x.isHost);
                                if (description != null)
                                {
                                    LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                                    package.SerializeData(_data);
                                    description.connection.SendObject("LSUIEvent", package);
                                }
                                else if (LSApplicationManager.IsApplicationRunning)
                                {
                                    LSConsole.WriteLine("could not find connection! Event: " + ((GARVEMEX.Session.LSSessionEvent)_internalEvent).ToString(), ConsoleColor.Red);
                                }
                            }
                            catch (NetworkCommsDotNet.CommsException e)
                            {
                                LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case LSModule.REMOTE_UI:
                    // A saved workspace (Workspace tab, viewer lobby) is announced to every application, as the obstacles are sent.
                    if (_internalEvent == (int)LSRemoteUIEvent.WORKSPACE_CHANGED)
                    {
                        try
                        {
                            LSNetworkPackage package = new LSNetworkPackage(_module, _internalEvent);
                            package.SerializeData(_data);
                            // One package is built and sent over every stored connection in list
                            // order.
                            for (int i = 0; i < connections.Count; ++i)
                            {
                                connections[i].connection.SendObject("LSUIEvent", package);
                            }
                        }
                        catch (NetworkCommsDotNet.CommsException e)
                        {
                            LSConsole.WriteLine(e.Message, ConsoleColor.Red);
                        }
                    }
                    // Other REMOTE_UI events, including the CONNECTED and DISCONNECTED events
                    // raised above, are not sent to clients.
                    break;
            }
        }

        #endregion
    }
}
