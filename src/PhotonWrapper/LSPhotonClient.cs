using System;
using System.Collections.Generic;
using System.Threading;
using Photon.Realtime;

namespace PhotonWrapper
{
    /// <summary>
    /// Conferencing client over Photon's LoadBalancingClient. A background tick services the Photon client and then
    /// calls OnUpdate, so OnUpdate and StateChanged run off the UI thread. It keeps the lobby's room list by room name.
    /// </summary>
    public class LSPhotonClient
    {
        private const int TICK_MILLISECONDS = 500;

        private readonly LoadBalancingClient client = new LoadBalancingClient();
        private readonly Dictionary<string, RoomInfo> roomInfos = new Dictionary<string, RoomInfo>();

        // called on every tick after the Photon client was serviced
        public Action OnUpdate;

        // raised with (previous, new) state on every state change of the Photon client
        public event Action<ClientState, ClientState> StateChanged;

        // false when the last connection attempt ended before the master server was reached
        public bool couldConnect = true;

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        public int RoomsCount
        {
            get { lock (roomInfos) { return roomInfos.Count; } }
        }

        // a copy of the lobby's rooms by room name
        public Dictionary<string, RoomInfo> RoomInfoList
        {
            get { lock (roomInfos) { return new Dictionary<string, RoomInfo>(roomInfos); } }
        }

        public LSPhotonClient()
        {
            client.StateChanged += OnStateChanged;
            client.RoomListUpdated += OnRoomListUpdated;

            Thread tick = new Thread(Tick);
            tick.IsBackground = true;
            tick.Start();
        }

        // connects to a self-hosted server, address "ip:port"
        public bool ConnectUsingServerAddress(string address)
        {
            client.MasterServerAddress = address;
            return client.ConnectToMasterServer();
        }

        // connects to the Photon cloud; region is a PhotonRegionCode name such as "Eu", Photon's region codes are lower case
        public bool ConnectUsingAppId(string appId, string region)
        {
            client.AppId = appId;
            return client.ConnectToRegionMaster(region == null ? null : region.ToLowerInvariant());
        }

        public void Disconnect(DisconnectCause cause)
        {
            if (client.State == ClientState.Disconnected)
            {
                // nothing to close: report the state, so listeners waiting for the disconnect see it
                StateChanged?.Invoke(ClientState.Disconnected, ClientState.Disconnected);
                return;
            }
            client.Disconnect(cause);
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            return client.OpJoinLobby(lobby);
        }

        private void OnStateChanged(ClientState oldState, ClientState state)
        {
            if (state == ClientState.ConnectedToMasterServer)
            {
                couldConnect = true;
            }
            else if (state == ClientState.Disconnected)
            {
                if (oldState == ClientState.ConnectingToMasterServer)
                    couldConnect = false;
                lock (roomInfos) { roomInfos.Clear(); }
            }
            StateChanged?.Invoke(oldState, state);
        }

        private void OnRoomListUpdated(List<RoomInfo> rooms)
        {
            lock (roomInfos)
            {
                roomInfos.Clear();
                foreach (RoomInfo room in rooms)
                    roomInfos[room.Name] = room;
            }
        }

        private void Tick()
        {
            while (true)
            {
                try
                {
                    client.Service();
                    OnUpdate?.Invoke();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[LSPhotonClient] tick failed: " + e.Message);
                }
                Thread.Sleep(TICK_MILLISECONDS);
            }
        }
    }
}
