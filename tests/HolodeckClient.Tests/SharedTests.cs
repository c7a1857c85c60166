/*
 * Tests ZipHandler extraction and the TCP listener built by LSNetworkCommsManager. The listener
 * test acts as a raw peer, writing each packet as two length-prefixed strings (type, then JSON). A
 * handler on the listener echoes the package back with its event number raised by one. The test
 * then checks that the connection-closed event reports that same connection once the peer
 * disconnects. A second test checks that a listener asked for a port already in use comes back not
 * listening rather than throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HolodeckClient.Event;
using NetworkCommsDotNet;
using NetworkCommsDotNet.Connections;
using NetworkCommsDotNet.Connections.TCP;
using Newtonsoft.Json;
using SharedClasses.Network;
using SharedClasses.Utils;
using Xunit;

namespace HolodeckClient.Tests
{
    public class SharedTests
    {
        [Fact]
        public void ZipHandler_UnzipsBytesAndFile_OverwritingOnlyWhenAsked()
        {
            // One root per run holds the source files, the archive and both extraction targets,
            // and is removed in finally.
            string root = Path.Combine(Path.GetTempPath(), "SharedTests_" + Guid.NewGuid().ToString("N"));
            try
            {
                string source = Path.Combine(root, "source");
                Directory.CreateDirectory(Path.Combine(source, "sub"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "first");
                File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second");
                // The archive holds two files, one of them in a subfolder, so the counts below are
                // 2.
                ZipFile.CreateFromDirectory(source, Path.Combine(root, "app.zip"));
                byte[] zipBytes = File.ReadAllBytes(Path.Combine(root, "app.zip"));

                string logs = Path.Combine(root, "logs");
                // The byte overload returns the number of files extracted.
                Assert.Equal(2, ZipHandler.Unzip(zipBytes, logs));
                // Logs received again replace the old ones.
                Assert.Equal(2, ZipHandler.Unzip(zipBytes, logs));
                // After the second extraction the nested file is still there with its content.
                Assert.Equal("second", File.ReadAllText(Path.Combine(logs, "sub", "b.txt")));

                string app = Path.Combine(root, "app");
                // The folder-plus-name overload with overwrite true succeeds even though earlier
                // extraction is not involved here.
                ZipHandler.Unzip(root, "app.zip", app, true);
                Assert.Equal("first", File.ReadAllText(Path.Combine(app, "a.txt")));
                // With overwrite false, files already present from the previous call make
                // extraction throw IOException.
                Assert.Throws<IOException>(() => ZipHandler.Unzip(root, "app.zip", app, false));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void Listener_CarriesPacketToHandlerAndBack_AndReportsTheClose()
        {
            // Port 0 lets the system choose the port. IsListening confirms the bind worked.
            TCPConnectionListener listener = LSNetworkCommsManager.CreateTCPConnectionListener(0);
            Assert.True(listener.IsListening);

            Connection handlerConnection = null;
            Connection closedConnection = null;
            LSNetworkPackage reply = null;
            ManualResetEventSlim closed = new ManualResetEventSlim();
            // Records the connection for the close check, then replies on it with the same module
            // and data and internalEvent + 1.
            listener.AppendIncomingPacketHandler<LSNetworkPackage>("LSUIEvent", (header, connection, package) =>
            {
                handlerConnection = connection;
                reply = new LSNetworkPackage(package.module, package.internalEvent + 1);
                reply.SerializeData(package.DeserializeData());
                connection.SendObject("LSUIEvent", reply);
            });
            // The closed event is static and shared with other listeners, so only the connection
            // seen by the handler completes the wait.
            LSNetworkCommsManager.ConnectionEvent onClosed = connection =>
            {
                if (connection == handlerConnection)
                {
                    closedConnection = connection;
                    closed.Set();
                }
            };
            LSNetworkCommsManager.connectionClosedListener += onClosed;

            try
            {
                int port = ((System.Net.IPEndPoint)listener.LocalListenEndPoint).Port;
                using (TcpClient client = new TcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    client.Connect("127.0.0.1", port);
                    BinaryWriter writer = new BinaryWriter(client.GetStream(), new UTF8Encoding(false));
                    BinaryReader reader = new BinaryReader(client.GetStream(), new UTF8Encoding(false));

                    // A packet nobody handles is dropped without closing the connection.
                    writer.Write("NoSuchPacket");
                    // An empty JSON string as payload for a type with no handler.
                    writer.Write("\"\"");
                    LSNetworkPackage package = new LSNetworkPackage(LSModule.APPLICATION, 3);
                    package.SerializeData(new object[] { "id", false });
                    // Sent and flushed together with the unhandled frame. A reply arriving at all
                    // shows that the first frame did not close the connection.
                    writer.Write("LSUIEvent");
                    writer.Write(JsonConvert.SerializeObject(package));
                    writer.Flush();

                    Assert.Equal("LSUIEvent", reader.ReadString());
                    LSNetworkPackage answer = JsonConvert.DeserializeObject<LSNetworkPackage>(reader.ReadString());
                    // The package went out with internalEvent 3, and the handler adds 1.
                    Assert.Equal(4, answer.internalEvent);
                    // The data keeps both a string and a bool through two rounds of JSON.
                    Assert.Equal(new object[] { "id", false }, answer.DeserializeData());
                    // The accepted connection's local endpoint must share the listener's port.
                    Assert.True(LSNetworkCommsManager.HasSamePort(listener.LocalListenEndPoint, handlerConnection.ConnectionInfo.LocalEndPoint));
                }

                // Leaving the using block closed the client, which must raise the closed event
                // within 5 s.
                Assert.True(closed.Wait(5000));
                Assert.Same(handlerConnection, closedConnection);
                // Once closed, sending on the server side of the connection throws CommsException.
                Assert.Throws<CommsException>(() => handlerConnection.SendObject("LSUIEvent", reply));
            }
            finally
            {
                LSNetworkCommsManager.connectionClosedListener -= onClosed;
                // Stops the listener even when an assertion failed, freeing its port.
                Connection.StopListening(listener);
            }
        }

        [Fact]
        public void Listener_OnTakenPort_IsReturnedNotListening()
        {
            TCPConnectionListener first = LSNetworkCommsManager.CreateTCPConnectionListener(0);
            try
            {
                // Asks for the port the first listener already holds.
                TCPConnectionListener second = LSNetworkCommsManager.CreateTCPConnectionListener(((System.Net.IPEndPoint)first.LocalListenEndPoint).Port);
                Assert.NotNull(second);
                // The call still returns a listener object, but one that is not listening, instead
                // of throwing.
                Assert.False(second.IsListening);
            }
            finally
            {
                Connection.StopListening(first);
            }
        }
    }
}
