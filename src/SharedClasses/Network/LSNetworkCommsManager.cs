using System;
using System.Net;
using HolodeckClient.Utils;
using NetworkCommsDotNet;
using NetworkCommsDotNet.Connections;
using NetworkCommsDotNet.Connections.TCP;

namespace SharedClasses.Network
{
    /// <summary>
    /// Creates the TCP listeners and passes on the connection events of all of them.
    /// </summary>
    public static class LSNetworkCommsManager
    {
        public delegate void ConnectionEvent(Connection connection);

        /// <summary>Raised for every connection accepted by any listener.</summary>
        public static event ConnectionEvent connectionEstablishedListener;

        /// <summary>Raised once for every connection of any listener when it closes.</summary>
        public static event ConnectionEvent connectionClosedListener;

        static LSNetworkCommsManager()
        {
            NetworkComms.AppendGlobalConnectionEstablishHandler(connection => connectionEstablishedListener?.Invoke(connection));
            NetworkComms.AppendGlobalConnectionCloseHandler(connection => connectionClosedListener?.Invoke(connection));
        }

        /// <summary>
        /// Listens on the given port of all interfaces. Never throws: if the port cannot be used, the listener returned
        /// has IsListening false.
        /// </summary>
        public static TCPConnectionListener CreateTCPConnectionListener(int port)
        {
            TCPConnectionListener listener = new TCPConnectionListener();
            try
            {
                Connection.StartListening(listener, new IPEndPoint(IPAddress.Any, port));
            }
            catch (CommsException e)
            {
                LSConsole.WriteLine("[LSNetworkCommsManager] " + e.Message, ConsoleColor.Red);
            }
            return listener;
        }

        /// <summary>
        /// True if both end points are IP end points with the same port, e.g. a listener and a connection it accepted.
        /// </summary>
        public static bool HasSamePort(EndPoint endPoint1, EndPoint endPoint2)
        {
            return endPoint1 is IPEndPoint ip1 && endPoint2 is IPEndPoint ip2 && ip1.Port == ip2.Port;
        }
    }
}
