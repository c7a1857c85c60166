/*
 * Drives the remote backpack manager through its real TCP listener, using a fake backpack that
 * sends and reads frames on loopback. A lazily built listener on a system-chosen port is shared by
 * every socket test. Reflection binds the manager's private packet handlers and its
 * connection-closed handler to that listener, so the manager behaves as it would after start-up.
 * Handlers run on network threads, so the tests poll the manager's locked client list until a
 * client appears or disappears. Two further tests check the config file written for a backpack and
 * the setup dialog's mapping onto a client's start config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using HolodeckClient.RemoteBackpack;
using HolodeckClient.Utils;
using NetworkCommsDotNet;
using NetworkCommsDotNet.Connections.TCP;
using Newtonsoft.Json;
using SharedClasses.Backpack.Interfaces;
using SharedClasses.Backpack.Utils;
using SharedClasses.Network;
using Xunit;

namespace HolodeckClient.Tests
{
    public class BackpackTests
    {
        [Fact]
        public void CreateBackpackConfigWritesHccAddressAndPort()
        {
            // A fresh folder name per run keeps runs apart. The folder is not created here, so the
            // test only passes if SaveBackpackConfig creates it.
            string dir = Path.Combine(Path.GetTempPath(), "bp-" + Guid.NewGuid().ToString("N"));
            try
            {
                BackpackConfig.SaveBackpackConfig(dir, BackpackConfig.CreateBackpackConfig(LSSettings.LocalIP, LSRemoteBackpackManager.SERVER_PORT), false);

                // The literal 9011 pins the value of LSRemoteBackpackManager.SERVER_PORT, so
                // changing that constant fails this test. The IP line must match whatever Helper
                // reports for this machine.
                Assert.Equal(new[] { "[General]", "hccIP = " + Helper.GetLocalIPAddress(), "hccPort = 9011" },
                    File.ReadAllLines(Path.Combine(dir, "RemoteUserConfig.cfg")));
            }
            finally
            {
                // Runs in finally so the folder is removed even when the assertion fails.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        // Initialize() needs MainWindow.HasValidLic (a WPF Window, and false without a licence), so the test opens the
        // listener itself and registers the manager's own handlers on it, as Initialize does.
        static readonly Lazy<TCPConnectionListener> listener = new Lazy<TCPConnectionListener>(() =>
        {
            // Port 0 lets the system choose a free port. FakeBackpack reads the real port back
            // from LocalListenEndPoint.
            TCPConnectionListener l = LSNetworkCommsManager.CreateTCPConnectionListener(0);
            // Stored in the manager's static field so manager code that refers to its listener
            // finds this one.
            LSRemoteBackpackManager.tcpConnectionListener = l;
            // The type argument must match the handler's payload parameter, or CreateDelegate
            // throws when the listener is first built.
            Register<BackpackInfo>(l, "BackpackConnected", "OnBackpackConnected");
            Register<PowerStatusInfo>(l, PacketHandler.PacketHandlerID.GetPowerStatus.ToString(), "OnGetPowerStatusInfo");
            Register<ApplicationInfo[]>(l, PacketHandler.PacketHandlerID.GetApplicationInfo.ToString(), "OnGetApplicationInfo");
            // OnConnectionClosed is what removes a client from backpackClients once its socket
            // closes. The last assertion of the connect test depends on it.
            MethodInfo closed = typeof(LSRemoteBackpackManager).GetMethod("OnConnectionClosed", BindingFlags.NonPublic | BindingFlags.Static);
            // The static event keeps this subscription for the whole test run, because it is never
            // removed.
            LSNetworkCommsManager.connectionClosedListener += (LSNetworkCommsManager.ConnectionEvent)Delegate.CreateDelegate(typeof(LSNetworkCommsManager.ConnectionEvent), closed);
            return l;
        });

        /// <summary>
        /// Wraps a private static manager method, found by name, as a typed packet handler. If the
        /// method is renamed, GetMethod returns null and CreateDelegate throws.
        /// </summary>
        static void Register<T>(TCPConnectionListener l, string packetType, string method)
        {
            MethodInfo m = typeof(LSRemoteBackpackManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static);
            // Every packet whose type string equals packetType is handed to the bound method, with
            // its payload deserialized as T.
            l.AppendIncomingPacketHandler(packetType, (NetworkComms.PacketHandlerCallBackDelegate<T>)Delegate.CreateDelegate(typeof(NetworkComms.PacketHandlerCallBackDelegate<T>), m));
        }

        /// <summary>A backpack PC as the manager sees it: a TCP peer speaking the replacement's frames.</summary>
        class FakeBackpack : IDisposable
        {
            /// <summary>
            /// A frame is two BinaryWriter strings, the packet type and then the JSON payload, each
            /// with a 7-bit length prefix. This matches what Send writes and Receive reads.
            /// </summary>
            readonly TcpClient client = new TcpClient();
            readonly BinaryWriter writer;
            readonly BinaryReader reader;

            public FakeBackpack()
            {
                // Reading listener.Value here is what builds the shared listener and registers its
                // handlers, on first use only.
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.Value.LocalListenEndPoint).Port);
                // An overdue reply makes ReadString throw after 5 s instead of blocking the test
                // forever.
                client.ReceiveTimeout = 5000;
                // UTF-8 without a byte-order mark, so nothing extra comes before the first length
                // prefix.
                writer = new BinaryWriter(client.GetStream(), new UTF8Encoding(false));
                reader = new BinaryReader(client.GetStream(), new UTF8Encoding(false));
            }

            public void Send(string packetType, object payload)
            {
                writer.Write(packetType);
                writer.Write(JsonConvert.SerializeObject(payload));
                writer.Flush();
            }

            public string Receive()
            {
                string packetType = reader.ReadString();
                // The payload is read only to consume it from the stream. Callers check just the
                // packet type.
                reader.ReadString();
                return packetType;
            }

            /// <summary>
            /// Closing the socket is what the manager sees as the backpack leaving.
            /// </summary>
            public void Dispose() => client.Close();
        }

        /// <summary>
        /// Name, user and MAC are all derived from one name, so Lookup finds the client by name and
        /// tests can predict its macAddress ("Left" gives "Left-mac"). The version is passed in so
        /// rejection can be tested.
        /// </summary>
        static BackpackInfo Info(string name, int version) =>
            new BackpackInfo { version = version, winUser = "win-" + name, customName = name, machineName = "PC", macAddress = name + "-mac" };

        static BackpackClient Lookup(string name)
        {
            // Locks the list object itself, as the other tests here do when they change it.
            lock (LSRemoteBackpackManager.backpackClients)
                return LSRemoteBackpackManager.backpackClients.Find(x => x.customUsername == name);
        }

        /// <summary>
        /// Returns null if the client has not appeared after polling.
        /// </summary>
        static BackpackClient Find(string name) => WaitFor(() => Lookup(name));

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 s), and returns the first value that is not
        /// default(T). On timeout it returns default, so callers assert on the result.
        /// </summary>
        static T WaitFor<T>(Func<T> get)
        {
            for (int i = 0; i < 100; i++)
            {
                T value = get();
                if (!EqualityComparer<T>.Default.Equals(value, default(T)))
                    return value;
                Thread.Sleep(50);
            }
            return default(T);
        }

        [Fact]
        public void BackpackConnectedAddsClientAsksForItsStateTakesRepliesAndIsRemovedOnClose()
        {
            // Leaving this using block closes the socket. The final check maps a null lookup to
            // "gone" because WaitFor treats null as "not yet".
            using (FakeBackpack backpack = new FakeBackpack())
            {
                // Each Receive below blocks until a frame arrives, or throws after the 5 s receive
                // timeout.
                backpack.Send("BackpackConnected", Info("Left", 1));

                // The manager asks every backpack for its info, power and applications, then asks the new one for its config.
                Assert.Equal(new[] { "GetBackpackInfo", "GetPowerStatus", "GetApplicationInfo", "UnityStartConfig" },
                    Enumerable.Range(0, 4).Select(_ => backpack.Receive()).ToArray());
                // The requests were received before this, but Find still polls because the client
                // is added on a network thread.
                BackpackClient client = Find("Left");
                Assert.NotNull(client);
                Assert.Equal("Left", client.GetDisplayName());
                Assert.Equal("Left-mac", client.macAddress);

                // Replies arrive with no tab subscribed to the changed delegate.
                backpack.Send("GetPowerStatus", new PowerStatusInfo { remainingPercent = 0.5f, remainingSeconds = 4000, onBattery = true });
                backpack.Send("GetApplicationInfo", new[] { new ApplicationInfo { id = "app1", name = "App", version = "1.0", appType = "UnityApplication" } });
                // Waits for the applications reply to be handled before the power fields are read.
                Assert.NotNull(WaitFor(() => client.GetApplicationInfo("app1")));
                Assert.Equal(4000, client.remainingSeconds);
                Assert.True(client.onBattery);
            }

            // Its disconnect removes it, with no subscriber to the removed delegate.
            Assert.Equal("gone", WaitFor(() => Lookup("Left") == null ? "gone" : null));
        }

        [Fact]
        public void SetupDialogMapsComboIndexAndEnumValueBothWays()
        {
            // A client with no connection, added to the list by hand so the dialog can find it by
            // "Setup-mac" without any socket.
            BackpackClient client = new BackpackClient(null, Info("Setup", 1));
            client.unityStartConfig.userPrefabType = (int)User.UserPrefabType.Custom;
            client.unityStartConfig.trackingType = (int)User.TrackingType.OptiTrack;
            lock (LSRemoteBackpackManager.backpackClients)
                LSRemoteBackpackManager.backpackClients.Add(client);
            try
            {
                var dialog = new RemoteBackpack.ViewModels.BackpackConfigWindowViewModel();
                // The dialog looks the client up by MAC address.
                dialog.Initialize("Setup-mac", false);
                // The stored enum value must come back as the combo index of its name. The test
                // also expects the tracking type set above to make ShowMotive true.
                Assert.Equal("Custom", dialog.UserPrefabTypes[dialog.SelectedUserPrefabType]);
                Assert.True(dialog.ShowMotive);

                // Selects by index in InputDevices. Saving must turn that index back into the
                // User.InputDevice value, not store the index itself.
                dialog.SelectedInputDevice = Array.IndexOf(dialog.InputDevices, "Custom");
                dialog.MotiveIP = "motive-pc";
                dialog.SaveCommand.Execute(null);
                Assert.Equal("motive-pc", client.unityStartConfig.motiveIP);
                Assert.Equal((int)User.InputDevice.Custom, client.unityStartConfig.inputDevice);
                // The prefab type, untouched in the dialog, must survive the save unchanged.
                Assert.Equal((int)User.UserPrefabType.Custom, client.unityStartConfig.userPrefabType);
            }
            finally
            {
                // Removed in finally so later lookups by other tests never see this client.
                lock (LSRemoteBackpackManager.backpackClients)
                    LSRemoteBackpackManager.backpackClients.Remove(client);
            }
        }

        [Fact]
        public void BackpackWithOldVersionIsRejected()
        {
            using (FakeBackpack backpack = new FakeBackpack())
            {
                // Version 0 must be refused and version 1 accepted, both on one connection.
                backpack.Send("BackpackConnected", Info("Old", 0));
                backpack.Send("BackpackConnected", Info("Old2", 1));

                // Old2 follows Old on the same connection, so once Old2 is found the test relies
                // on Old's frame having been handled too, and checks it without polling.
                Assert.NotNull(Find("Old2"));
                Assert.Null(Lookup("Old"));
            }
        }
    }
}
