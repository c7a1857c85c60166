// Replacement for NetworkCommsDotNet.ConnectionInfo (see NetworkComms.cs): the end points and the identifier of one connection.
using System.Net;

namespace NetworkCommsDotNet
{
    public class ConnectionInfo
    {
        internal ConnectionInfo(string networkIdentifier, EndPoint localEndPoint, EndPoint remoteEndPoint)
        {
            NetworkIdentifier = networkIdentifier;
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>Unique per connection; compared by value.</summary>
        public string NetworkIdentifier { get; private set; }

        public EndPoint LocalEndPoint { get; private set; }

        public EndPoint RemoteEndPoint { get; private set; }

        public override string ToString()
        {
            return LocalEndPoint + " <-> " + RemoteEndPoint;
        }
    }
}
