// Replacement for the NetworkCommsDotNet library.
// A small working transport over real TCP sockets with only the members HolodeckClient calls.
// Wire format (its own, not NetworkComms' original): each packet is two length-prefixed UTF-8 strings
// (System.IO.BinaryWriter.Write(string)): the packet-type string, then the object serialized with Newtonsoft.Json.
using System;
using NetworkCommsDotNet.Connections;
using Newtonsoft.Json;

namespace NetworkCommsDotNet
{
    public static class NetworkComms
    {
        public delegate void PacketHandlerCallBackDelegate<T>(PacketHeader packetHeader, Connection connection, T incomingObject);

        public delegate void ConnectionEstablishShutdownDelegate(Connection connection);

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            // Keep strings that look like dates exactly as they were sent.
            DateParseHandling = DateParseHandling.None
        };

        private static readonly object handlerLock = new object();
        private static ConnectionEstablishShutdownDelegate establishHandlers;
        private static ConnectionEstablishShutdownDelegate closeHandlers;

        /// <summary>Called for every connection accepted by any listener.</summary>
        public static void AppendGlobalConnectionEstablishHandler(ConnectionEstablishShutdownDelegate handler)
        {
            lock (handlerLock)
                establishHandlers += handler;
        }

        /// <summary>Called once for every connection of any listener when it closes.</summary>
        public static void AppendGlobalConnectionCloseHandler(ConnectionEstablishShutdownDelegate handler)
        {
            lock (handlerLock)
                closeHandlers += handler;
        }

        internal static void RaiseConnectionEstablished(Connection connection)
        {
            ConnectionEstablishShutdownDelegate handlers;
            lock (handlerLock)
                handlers = establishHandlers;
            Raise(handlers, connection);
        }

        internal static void RaiseConnectionClosed(Connection connection)
        {
            ConnectionEstablishShutdownDelegate handlers;
            lock (handlerLock)
                handlers = closeHandlers;
            Raise(handlers, connection);
        }

        private static void Raise(ConnectionEstablishShutdownDelegate handlers, Connection connection)
        {
            if (handlers == null)
                return;

            foreach (ConnectionEstablishShutdownDelegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(connection);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[NetworkComms] connection handler failed: " + e);
                }
            }
        }
    }
}
