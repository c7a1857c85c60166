// Stand-in for the Photon Realtime SDK (no network, no server): a lobby named by the client that joins it.
namespace Photon.Realtime
{
    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby(null, LobbyType.Default);

        public string Name { get; private set; }
        public LobbyType Type { get; private set; }

        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }
    }
}
