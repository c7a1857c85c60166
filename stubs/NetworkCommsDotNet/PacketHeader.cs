// Replacement for NetworkCommsDotNet.PacketHeader (see NetworkComms.cs): the header of one received packet.
namespace NetworkCommsDotNet
{
    public class PacketHeader
    {
        public PacketHeader(string packetType)
        {
            PacketType = packetType;
        }

        public string PacketType { get; private set; }
    }
}
