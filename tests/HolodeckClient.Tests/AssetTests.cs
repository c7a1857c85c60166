/*
 * Checks LSAssetManager and LSSettings, both of which keep static state shared with other tests.
 * RefreshAssets is pointed at a one-shot TestWebServer on a loopback port, with the test
 * certificate trusted. The test then checks the request it sent and the assets it parsed. The
 * obstacle test checks that JSON stored through the config survives the brace escape. Each test
 * saves the settings, user and config value it changes, and restores them in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using HolodeckClient.Asset;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.Workspace;
using Newtonsoft.Json;
using Xunit;

namespace HolodeckClient.Tests
{
    public class AssetTests
    {
        /// <summary>
        /// b-2 is a minimal entry with no bundle, tracking id, colliders or prefabs. b-1 fills
        /// those fields, and the asserts expect its RootType 3 to read as TRACKED and its
        /// prefabType 1 as STATIC.
        /// </summary>
        private const string AssetListJson =
            "[{\"Description\":{\"Id\":\"b-2\",\"DisplayName\":\"Room\",\"RootType\":0,\"Date\":\"2021-03-04T05:06:07.1234567+01:00\"},\"prefabs\":[]}," +
            "{\"Description\":{\"Id\":\"b-1\",\"DisplayName\":\"Chair\",\"BundleName\":\"chair\",\"RootType\":3,\"TrackingId\":7," +
            "\"Date\":\"2020-01-31T12:00:00.0000000+01:00\",\"Colliders\":[{\"type\":0,\"size\":{\"x\":1.0,\"y\":2.0,\"z\":3.0}}]}," +
            "\"prefabs\":[{\"displayName\":\"Seat\",\"prefabType\":1}]}]";

        [Fact]
        public async Task RefreshAssets_ParsesTheWebServersAssetList()
        {
            // Port 0 lets the OS choose a free port; the chosen port is read back from
            // LocalEndpoint and written into the setting.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // These static values are captured here so the finally block can put them back.
            string ip = LSSettings.WebserverIP;
            int port = LSSettings.WebserverHttpsPort;
            LSUser user = LSUserManager.localUser;
            TaskCompletionSource<List<LSAsset>> handedOn = new TaskCompletionSource<List<LSAsset>>();
            // The delegate is kept in a variable so the same instance can be removed in finally; a
            // second lambda would be a different delegate and would not unsubscribe.
            LSAssetManager.AssetsDBChanged onAssets = list => handedOn.TrySetResult(list);
            IDisposable trust = TestWebServer.TrustTestCertificate();
            try
            {
                LSSettings.WebserverIP = "127.0.0.1";
                LSSettings.WebserverHttpsPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                LSUserManager.localUser = new LSUser("asset-user", null);
                LSUserManager.localUser.AssignToken("asset-token");
                LSAssetManager.Initialize();
                LSAssetManager.assetsDBChangedListener += onAssets;
                Task<string> served = TestWebServer.ServeOnce(listener, AssetListJson);

                LSAssetManager.RefreshAssets();

                // Racing against a 10-second delay bounds the wait; if the delay wins, the test
                // fails with the message instead of hanging.
                Assert.True(await Task.WhenAny(served, Task.Delay(10000)) == served, "the asset list was not requested");
                string request = await served;
                // The trailing space matches only the exact path: "GET /assets/x" or "GET
                // /assets?x" would fail.
                Assert.StartsWith("GET /assets ", request);
                Assert.Contains("asset-token", request);
                Assert.True(await Task.WhenAny(handedOn.Task, Task.Delay(10000)) == handedOn.Task, "the asset list was not handed on");
                // A count of 2 shows that the minimal b-2 entry was parsed as well.
                Assert.Equal(2, (await handedOn.Task).Count);
                LSAsset chair = LSAssetManager.GetAsset("b-1");
                Assert.Equal("Chair", chair.Description.DisplayName);
                Assert.Equal(LSAssetType.TRACKED, chair.Description.RootType);
                Assert.Equal(7, chair.Description.TrackingId);
                Assert.Equal("Seat", chair.prefabs[0].displayName);
                Assert.Equal(LSAssetType.STATIC, chair.prefabs[0].prefabType);
                Assert.Null(LSAssetManager.GetAsset("missing"));
                // The views read Date with exactly this format; it must come through unchanged.
                Assert.Equal("2020-01-31T12:00:00.0000000+01:00", chair.Description.Date);
                // ParseExact converts to local time, so 12:00+01:00 (11:00 UTC) still falls on 31
                // January in zones from UTC-11 to UTC+12.
                DateTime date = DateTime.ParseExact(chair.Description.Date, "yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture);
                Assert.Equal("31.01.2020", date.ToString("dd.MM.yyyy"));
                Assert.Equal("2021-03-04T05:06:07.1234567+01:00", LSAssetManager.GetAsset("b-2").Description.Date);
                // The colliders go on to the hosted application with every value they came with.
                Assert.Contains("\"size\":{\"x\":1.0,\"y\":2.0,\"z\":3.0}", JsonConvert.SerializeObject(chair.Description));
            }
            finally
            {
                // The cleanup undoes the setup: it unsubscribes, destroys the manager, drops the
                // certificate trust, restores the statics and finally stops the listener.
                LSAssetManager.assetsDBChangedListener -= onAssets;
                LSAssetManager.Destroy();
                trust.Dispose();
                LSUserManager.localUser = user;
                LSSettings.WebserverIP = ip;
                LSSettings.WebserverHttpsPort = port;
                listener.Stop();
            }
        }

        [Fact]
        public void ObstacleJson_KeepsSavedObstaclesThroughTheBraceEscape()
        {
            // Built and read as ObstacleViewModel.SaveObstacles and LoadObstacles do.
            Assembly program = typeof(LSWorkspaceDescription).Assembly;
            Type dataType = program.GetType("HolodeckClient.Workspace.TabViewModel.ObstacleData");
            Type circleType = program.GetType("HolodeckClient.Workspace.TabViewModel.CircleObstacleData");
            Type listType = typeof(List<>).MakeGenericType(dataType);
            // Passing true lets CreateInstance also use a non-public parameterless constructor.
            object circle = Activator.CreateInstance(circleType, true);
            circleType.GetField("circleRadius").SetValue(circle, 1.5f);
            circleType.GetField("circleHeight").SetValue(circle, 2.5f);
            circleType.GetField("positionX").SetValue(circle, -4f);
            IList list = (IList)Activator.CreateInstance(listType);
            list.Add(circle);
            // TypeNameHandling.All writes $type into the JSON, so the list of the base type reads
            // back as CircleObstacleData; it also puts braces into every element.
            JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
            string json = JsonConvert.SerializeObject(list, settings);
            // This is the raw stored text, captured so it can be written back unchanged.
            string saved = ConfigManager.ReadSetting("ObstacleJson", "");
            try
            {
                LSSettings.ObstacleJson = json;

                // The raw config text holds no '{', even though the JSON starts with "[{", while
                // the property still returns json exactly.
                Assert.DoesNotContain("{", ConfigManager.ReadSetting("ObstacleJson", ""));
                Assert.Equal(json, LSSettings.ObstacleJson);
                IList loaded = (IList)JsonConvert.DeserializeObject(LSSettings.ObstacleJson, listType, settings);
                Assert.Equal(circleType, loaded[0].GetType());
                Assert.Equal(1.5f, circleType.GetField("circleRadius").GetValue(loaded[0]));
                Assert.Equal(2.5f, circleType.GetField("circleHeight").GetValue(loaded[0]));
                Assert.Equal(-4f, circleType.GetField("positionX").GetValue(loaded[0]));
            }
            finally
            {
                // Restoring through ConfigManager rather than the property writes the saved raw
                // text back as it was read, without escaping it a second time.
                ConfigManager.AddUpdateSetting("ObstacleJson", saved);
            }
        }
    }
}
