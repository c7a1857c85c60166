// Replacement for NetworkCommsDotNet.Connections.Connection (see NetworkComms.cs): one object per accepted TCP socket,
// handed to every packet handler and to the close handlers of that socket.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetworkCommsDotNet.Connections.TCP;
using Newtonsoft.Json;

namespace NetworkCommsDotNet.Connections
{
    public class Connection
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly BinaryWriter writer;
        private readonly TCPConnectionListener listener;
        private readonly object sendLock = new object();
        private int closed;

        internal Connection(TcpClient client, TCPConnectionListener listener)
        {
            this.client = client;
            this.listener = listener;
            stream = client.GetStream();
            writer = new BinaryWriter(stream, new UTF8Encoding(false));
            ConnectionInfo = new ConnectionInfo(Guid.NewGuid().ToString("N"), client.Client.LocalEndPoint, client.Client.RemoteEndPoint);
        }

        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Starts listening with the given listener on the given end point. Throws CommsException if that fails.
        /// </summary>
        public static void StartListening(TCPConnectionListener listener, EndPoint desiredLocalEndPoint)
        {
            listener.StartListening((IPEndPoint)desiredLocalEndPoint);
        }

        /// <summary>
        /// Stops accepting new connections; connections already open stay open.
        /// </summary>
        public static void StopListening(TCPConnectionListener listener)
        {
            listener.StopListening();
        }

        /// <summary>
        /// Sends one packet. Throws CommsException if the connection is closed or the write fails.
        /// </summary>
        public void SendObject<T>(string packetType, T objectToSend)
        {
            string json = JsonConvert.SerializeObject(objectToSend, NetworkComms.JsonSettings);
            Exception failure = null;

            lock (sendLock)
            {
                if (Volatile.Read(ref closed) != 0)
                    throw new CommsException("Could not send " + packetType + ": the connection " + ConnectionInfo + " is closed.");

                try
                {
                    writer.Write(packetType);
                    writer.Write(json);
                    writer.Flush();
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                    failure = e;
                }
            }

            if (failure != null)
            {
                Close();
                throw new CommsException("Could not send " + packetType + " to " + ConnectionInfo + ": " + failure.Message, failure);
            }
        }

        internal void StartReceiving()
        {
            Thread thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "NetworkComms " + ConnectionInfo };
            thread.Start();
        }

        private void ReceiveLoop()
        {
            try
            {
                BinaryReader reader = new BinaryReader(stream, new UTF8Encoding(false));
                while (true)
                {
                    string packetType = reader.ReadString();
                    string json = reader.ReadString();
                    listener.Dispatch(new PacketHeader(packetType), this, json);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // End of stream or a broken socket: the connection is over.
            }
            finally
            {
                Close();
            }
        }

        private void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;

            client.Close();
            NetworkComms.RaiseConnectionClosed(this);
        }
    }
}
