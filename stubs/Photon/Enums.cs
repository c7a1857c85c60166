// Stand-in for the Photon Realtime SDK (no network, no server): the client states, disconnect causes and lobby types
// that the project names.
namespace Photon.Realtime
{
    public enum ClientState
    {
        JoiningLobby,
        JoinedLobby,
        DisconnectingFromMasterServer,
        ConnectingToGameServer,
        ConnectedToGameServer,
        Joining,
        Joined,
        Leaving,
        DisconnectingFromGameServer,
        ConnectingToMasterServer,
        Disconnecting,
        Disconnected,
        ConnectedToMasterServer,
        ConnectingToNameServer
    }

    public enum DisconnectCause
    {
        DisconnectByClientLogic
    }

    public enum LobbyType
    {
        Default
    }
}
