// Stand-in for the Photon Realtime SDK's LoadBalancingClient. There is no network and no server: the client changes
// state as a connection would (connecting, connected to master, joining and joined lobby; disconnecting,
// disconnected) and raises each change. Connect*, OpJoinLobby and Disconnect start a step, Service() completes it,
// as the real client completes them when its Service() handles the server's answer. The room list stays empty.
using System;
using System.Collections.Generic;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        private readonly object stateLock = new object();
        private ClientState state = ClientState.Disconnected;
        // the state Service() moves to next, null when no step is pending
        private ClientState? pendingState;

        // raised with (previous, new) state on every change
        public event Action<ClientState, ClientState> StateChanged;
        // raised with the lobby's rooms when a lobby is joined (always empty: there is no server)
        public event Action<List<RoomInfo>> RoomListUpdated;

        public string AppId { get; set; }
        public string MasterServerAddress { get; set; }

        public ClientState State
        {
            get { lock (stateLock) { return state; } }
        }

        public bool IsConnected
        {
            get
            {
                ClientState s = State;
                return s != ClientState.Disconnected && s != ClientState.ConnectingToMasterServer;
            }
        }

        // connects to the master server at MasterServerAddress ("host:port"); false when already connected
        public bool ConnectToMasterServer()
        {
            return StartConnect(IsValidAddress(MasterServerAddress));
        }

        // connects to the cloud master server of a region with AppId; false when already connected
        public bool ConnectToRegionMaster(string region)
        {
            return StartConnect(!string.IsNullOrEmpty(AppId) && !string.IsNullOrEmpty(region));
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            ClientState s = State;
            if (s != ClientState.ConnectedToMasterServer && s != ClientState.JoinedLobby)
                return false;
            SetState(ClientState.JoiningLobby, ClientState.JoinedLobby);
            return true;
        }

        public void Disconnect(DisconnectCause cause = DisconnectCause.DisconnectByClientLogic)
        {
            if (State == ClientState.Disconnected)
                return;
            SetState(ClientState.Disconnecting, ClientState.Disconnected);
        }

        // completes the pending step and raises its state change (and the room list after a lobby join)
        public void Service()
        {
            ClientState old, next;
            lock (stateLock)
            {
                if (pendingState == null)
                    return;
                old = state;
                next = state = pendingState.Value;
                pendingState = null;
            }
            StateChanged?.Invoke(old, next);
            if (next == ClientState.JoinedLobby)
                RoomListUpdated?.Invoke(new List<RoomInfo>());
        }

        private bool StartConnect(bool reachable)
        {
            if (State != ClientState.Disconnected)
                return false;
            SetState(ClientState.ConnectingToMasterServer, reachable ? ClientState.ConnectedToMasterServer : ClientState.Disconnected);
            return true;
        }

        private static bool IsValidAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;
            int colon = address.LastIndexOf(':');
            ushort port;
            return colon > 0 && ushort.TryParse(address.Substring(colon + 1), out port) && port != 0;
        }

        private void SetState(ClientState newState, ClientState next)
        {
            ClientState old;
            lock (stateLock)
            {
                old = state;
                state = newState;
                pendingState = next;
            }
            StateChanged?.Invoke(old, newState);
        }
    }
}
