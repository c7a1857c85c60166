using Newtonsoft.Json;

namespace HolodeckClient.Network
{
    /// <summary>
    /// A remote UI connected to LSUIRemoteServer: sent by the application as the "LSUIConnection" packet, then kept
    /// with its connection.
    /// </summary>
    public class LSConnectionDescription
    {
        public string userID;
        public string macAddress;
        public bool isHost;

        /// <summary>
        /// Set by the server on arrival; not part of the packet.
        /// </summary>
        [JsonIgnore]
        public NetworkCommsDotNet.Connections.Connection connection;
    }
}
