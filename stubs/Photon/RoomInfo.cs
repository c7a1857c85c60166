// Stand-in for the Photon Realtime SDK (no network, no server): a room as listed in a lobby. With no server the
// stand-in never lists one.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public byte MaxPlayers { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public override string ToString()
        {
            return "Room: '" + Name + "' " + PlayerCount + "/" + MaxPlayers;
        }
    }
}
