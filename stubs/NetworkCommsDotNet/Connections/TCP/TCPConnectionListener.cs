// Replacement for NetworkCommsDotNet.Connections.TCP.TCPConnectionListener (see NetworkComms.cs): listens on one port
// and dispatches the packets of the connections it accepted to the handlers registered on it, by packet type.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace NetworkCommsDotNet.Connections.TCP
{
    public class TCPConnectionListener
    {
        private class Handler
        {
            public Type payloadType;
            public Action<PacketHeader, Connection, object> callback;
        }

        private readonly Dictionary<string, List<Handler>> handlers = new Dictionary<string, List<Handler>>();
        private TcpListener tcpListener;

        public bool IsListening { get; private set; }

        /// <summary>The end point listened on (the real port if 0 was asked for); kept after listening stops.</summary>
        public EndPoint LocalListenEndPoint { get; private set; }

        public void AppendIncomingPacketHandler<T>(string packetTypeStr, NetworkComms.PacketHandlerCallBackDelegate<T> packetHandlerDelgatePointer)
        {
            Handler handler = new Handler
            {
                payloadType = typeof(T),
                callback = (header, connection, obj) => packetHandlerDelgatePointer(header, connection, (T)obj)
            };

            lock (handlers)
            {
                if (!handlers.TryGetValue(packetTypeStr, out List<Handler> list))
                {
                    list = new List<Handler>();
                    handlers[packetTypeStr] = list;
                }
                list.Add(handler);
            }
        }

        public void RemoveIncomingPacketHandler(string packetTypeStr)
        {
            lock (handlers)
                handlers.Remove(packetTypeStr);
        }

        internal void StartListening(IPEndPoint endPoint)
        {
            if (IsListening)
                throw new CommsException("Already listening on " + LocalListenEndPoint);

            TcpListener newListener = new TcpListener(endPoint);
            try
            {
                newListener.Start();
            }
            catch (SocketException e)
            {
                throw new CommsException("Could not listen on " + endPoint + ": " + e.Message, e);
            }

            tcpListener = newListener;
            LocalListenEndPoint = newListener.LocalEndpoint;
            IsListening = true;

            Thread thread = new Thread(() => AcceptLoop(newListener)) { IsBackground = true, Name = "NetworkComms listener " + LocalListenEndPoint };
            thread.Start();
        }

        internal void StopListening()
        {
            if (!IsListening)
                return;

            IsListening = false;
            tcpListener.Stop();
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The listener was stopped.
                    return;
                }

                Connection connection;
                try
                {
                    connection = new Connection(client, this);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The peer went away before the connection was set up.
                    client.Close();
                    continue;
                }

                NetworkComms.RaiseConnectionEstablished(connection);
                connection.StartReceiving();
            }
        }

        /// <summary>
        /// Hands one received packet to every handler registered for its type, deserialized as that handler's payload type.
        /// Packets of an unknown type are dropped; the connection stays open.
        /// </summary>
        internal void Dispatch(PacketHeader header, Connection connection, string json)
        {
            Handler[] current;
            lock (handlers)
            {
                if (!handlers.TryGetValue(header.PacketType, out List<Handler> list))
                {
                    Console.WriteLine("[NetworkComms] no handler for packet type " + header.PacketType);
                    return;
                }
                current = list.ToArray();
            }

            foreach (Handler handler in current)
            {
                try
                {
                    object payload = JsonConvert.DeserializeObject(json, handler.payloadType, NetworkComms.JsonSettings);
                    handler.callback(header, connection, payload);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[NetworkComms] handler for " + header.PacketType + " failed: " + e);
                }
            }
        }
    }
}
