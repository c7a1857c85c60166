using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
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
        /// Self-signed certificate for CN=127.0.0.1 (PKCS#12, empty password), made once with openssl for these tests.
        /// </summary>
        private const string TestCertificate =
            "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSI" +
            "b3DQEMAQMwDgQIsp/wttUN6M8CAggAgIIDaG5WKVuOoOSZaCfklEG0r3TtVqgcBt5qVjTtaMeUbxAtkYthxqXSsxUxFSqaFiY+dltDLY70+JIG" +
            "mI5tzue16QPpcq8iYP723DpqXYwjbsnen3fN5LWuPP/n6vJ7vzkIrz9onCgDDG444VIOahvoRoVC1kgpvFlDoyKCtC0E7AGcAFeNFD7fU5Mkj9" +
            "evLOxU+nVmv4jOqUne0YGaC1vMyXzxxflG+0tl3/PPbGjlKLR0HNbM17Pk8wIFzODWhYiS8FZ5oTyVxX60qgppylx1Z4EP2wDMB738PKeMUkw2" +
            "EVuvoKuuBIS5ZzQmyhhDBwUsdYz0vG59T64smHoKPSeTi5CZ6PzzZu4z+zR9UEbsIMByCzJGWfsrEcNjazx5NvHM8V1YDV/5wQnXh5alzVvACb" +
            "yXBBbBUmqwzSVRGCZfY+wyQIWI9MnYm3yeROrZy9XfHJz9FWd8M/iuwohoD7PvO/IzXzwpmptrwrdebWtTiH11ikojzl3QU03AXrAFUlxbYLPY" +
            "4WUYf5kBu1LY5mgVlc9KgL7D/EVrIGH2lwV7MUxzrhFKq0FB3Ytwm9s83BViqi2lF7MwGPHvORrpCNcY+XOKVtRk9XmihsoCO04CbGbKI7ScMW" +
            "ZPgZEZp4e6XCrRs8wdGTYO+zLtZWJa9P9jhzvaDijd619zNiBiKU9NR+FcJqbPbDn12kLZTYfKonoGVe1jLJZyps0cD5Z8j9J/JQ7AVHDz9zt7" +
            "xFLeqZfaYAPKfCR3ly1EDTiMzqVvBkLLgF0jd1Q5p3Ahp4CXG5hVKQe+DsdpO2BW15G9lsNcuafnkk7Tk3O6UJBV+KO1uaTZAz8wYCequ+HNlx" +
            "z9TkBrGnwY0pmUiFVAQsMZ1NhZc3i0Uyt4hhWCIKgnDKxfgCYU4Y2RgO6CKrzofQKqfkjaybQWtZa3x61+4F2iK+9rkCAvo5GJYj8QcpHdiKaH" +
            "ZG/YyKvewUeFY4IgS0TuRnaB+M6WXzdwQF/VdL0LN6VTvZelEtDXJC5mzdMVw0G9kkq0bgn84DF0jz2HLD49euqWvjaLZOSBixyVK6P2sp+PoY" +
            "PRoQGotVfbKTuDlH4TBb5S/PCJTVIi9lXB22y9ksnZWq7VyoEIhITBccONVi9x17NPjY6HxXDst3lsXtTV8rc6gNevqjBnrIuqMIIFQQYJKoZI" +
            "hvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECJ7AHwLnWq2GAgIIAASCBMjQUYovbS" +
            "l0oXhwtQo7yNxVowk35uVCJaDuRd7lsJvpkJmVys4Nz/XEQDs50FAmUkpib9u9paVPIXLVURXGq4XarXwKrQZN2m8tmzzyhKTDi8a+a2W8IA0r" +
            "6USek909btbnNCQpIvGsWeV9ojTX7w1rLtGr1sILX/+raiqLCuWh7Dfkwsn5QdgiixGU4kuGOlyBgkkYi+vFOC0ws14kqMCH3zI+H1dXoqo68W" +
            "9+xjtuGbYEy3R2m73hS1oe7HKjjqiQ63Aq3H1VPn7bGjtJFPMChp0Ixk5OhiJFscMyTtYOvbtsXR1+d0QyDlekBAqLU6+CiPsabJeIsIjyYpH+" +
            "yG1m4uNLmqfqjF+iASKwrBrjSNDopYyEyr8CDg0s0yfmHQSVlPI3Z0BhQishqRRPAT7Kh0qRgKSGTtzjQIO006VtMJW9Vo+K8ttsnlkMND6Jvw" +
            "1vhUYYzTKCen1XviizvbmAmvkcSdD/ONNiWzZcL7aYGjCMAM/0bQf0Qq4MoLvkb3F7kZTBddOIQY5G1hp3EyWsfdrVVkV8Sdx1Ef/NtmqLv5ye" +
            "NVcnVMB7XukTqdVdojiHR2vKOJcS6OD0rCaM9XdQ8QQgToYNElSnURrc9cBJIZxkF0qIHKYIzR0xhYUmZKnNETKJvMY3NK4MSdYqfNA2MHaqyF" +
            "uK6Kh8QFQuny65ijsRvSpUvFqJ8UE+0AaDKpBm4ArMBzLY2IJhDC/d1050MlHSRl52Z+/tuamlHPwWbeUUNGs4rCO/VHfa2ajTeJ4mkqkArukW" +
            "4AfiUTkymJ/OrkrRV8/54zpKPYMrY0mCJlC/72I1gWRlTlMRiGmipxIe3H64NKW3iKCQfe3h++wnjJYqiuLmemyigM4Hnn3A0N9d7oKdzaUoMD" +
            "dNw5AB57n0YC47MV2tlgqOx6kUL7pVrP2p+3JUzrJ5F0kaKymiyt1a8rUwQQ023f1oemFnp43eFBWmz0+1+AVuPy+2p3HF8GgWJfytBiSZtJfa" +
            "4GaaRQ5lPaUzxmcoQQbvIeZAOJlMYNN2hi/8h9diP4DtTGe1T9kCaiw5BJ7Ikz5SUIAAdPSudLo+J987X0oxHpJyBRSgZlr5ozyAqW70WnQwwi" +
            "qts/fd5TI9tZuma70BXgFrIXe1FNT4nXEFcGxCAqcHuAOY0KzQ6yF8LIgZaCZoPxoQoQmEsFJmPiEHq7JhInyiRNWPuLaAxIgim5uo04KZvMk8" +
            "CesffNEkIMIb9qUtl5QgiceQ76n3xDheA1yLWQ4MXYpx5O9GBKdQegyMbpI5+Zcyop6PA4XVEJWctSRhaLtdBEahVVCDGs6KkMjLo5rS86pifo" +
            "ctGrDZ//lJUBVGowxzRBzxIF66kX0etYnfitr3LADMBqsl+gz9TI66w9HVR1gCIgVmS/7O7RHIi8g2KY0FAEPogDs7nSneaPI4qyeT9U/snJEl" +
            "TPhnt4iX0tM55Lx+TNHaRIVd9o/HVI2ullFxk9yPT8tTO9ISdPvbzHGONg7Hi2Dy7rfPgslTwtYyrzsP+1NCha5xq/O5jDZs4elKBH/GUaqlPa" +
            "BjzvvInBJIimq5QoqcXsVn659ul7hAA639GzneDru5puKhxQmT4iQoz1fYJmMih2nZuyAMB0V9Kf+XVHhQh84xJTAjBgkqhkiG9w0BCRUxFgQU" +
            "rUBYcM8X6sCDvle0tkot3BmopJAwMTAhMAkGBSsOAwIaBQAEFIqtjwSORl12UU3gvIZvTRwDz3IWBAipdlDq8Njm/gICCAA=";

        private const string AssetListJson =
            "[{\"Description\":{\"Id\":\"b-2\",\"DisplayName\":\"Room\",\"RootType\":0,\"Date\":\"2021-03-04T05:06:07.1234567+01:00\"},\"prefabs\":[]}," +
            "{\"Description\":{\"Id\":\"b-1\",\"DisplayName\":\"Chair\",\"BundleName\":\"chair\",\"RootType\":3,\"TrackingId\":7," +
            "\"Date\":\"2020-01-31T12:00:00.0000000+01:00\",\"Colliders\":[{\"type\":0,\"size\":{\"x\":1.0,\"y\":2.0,\"z\":3.0}}]}," +
            "\"prefabs\":[{\"displayName\":\"Seat\",\"prefabType\":1}]}]";

        /// <summary>
        /// Answers one HTTPS request on 127.0.0.1 with the body and hands back the request line and headers it read.
        /// </summary>
        private static Task<string> ServeOnce(TcpListener listener, X509Certificate2 certificate, string body)
        {
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (SslStream ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificate);
                    StringBuilder request = new StringBuilder();
                    StreamReader reader = new StreamReader(ssl);
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        request.AppendLine(line);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(head, 0, head.Length);
                    ssl.Write(bytes, 0, bytes.Length);
                    ssl.Flush();
                    return request.ToString();
                }
            });
        }

        [Fact]
        public async Task RefreshAssets_ParsesTheWebServersAssetList()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string ip = LSSettings.WebserverIP;
            int port = LSSettings.WebserverHttpsPort;
            LSUser user = LSUserManager.localUser;
            TaskCompletionSource<List<LSAsset>> handedOn = new TaskCompletionSource<List<LSAsset>>();
            LSAssetManager.AssetsDBChanged onAssets = list => handedOn.TrySetResult(list);
            X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(TestCertificate), "");
            RemoteCertificateValidationCallback validation = ServicePointManager.ServerCertificateValidationCallback;
            // The web server's certificate is trusted by the machine; here only the test's own one is accepted.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert != null && cert.GetCertHashString() == certificate.GetCertHashString();
            try
            {
                LSSettings.WebserverIP = "127.0.0.1";
                LSSettings.WebserverHttpsPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                LSUserManager.localUser = new LSUser("asset-user", null);
                LSUserManager.localUser.AssignToken("asset-token");
                LSAssetManager.Initialize();
                LSAssetManager.assetsDBChangedListener += onAssets;
                Task<string> served = ServeOnce(listener, certificate, AssetListJson);

                LSAssetManager.RefreshAssets();

                Assert.True(await Task.WhenAny(served, Task.Delay(10000)) == served, "the asset list was not requested");
                string request = await served;
                Assert.StartsWith("GET /assets ", request);
                Assert.Contains("asset-token", request);
                Assert.True(await Task.WhenAny(handedOn.Task, Task.Delay(10000)) == handedOn.Task, "the asset list was not handed on");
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
                DateTime date = DateTime.ParseExact(chair.Description.Date, "yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture);
                Assert.Equal("31.01.2020", date.ToString("dd.MM.yyyy"));
                Assert.Equal("2021-03-04T05:06:07.1234567+01:00", LSAssetManager.GetAsset("b-2").Description.Date);
                // The colliders go on to the hosted application with every value they came with.
                Assert.Contains("\"size\":{\"x\":1.0,\"y\":2.0,\"z\":3.0}", JsonConvert.SerializeObject(chair.Description));
            }
            finally
            {
                LSAssetManager.assetsDBChangedListener -= onAssets;
                LSAssetManager.Destroy();
                ServicePointManager.ServerCertificateValidationCallback = validation;
                LSUserManager.localUser = user;
                LSSettings.WebserverIP = ip;
                LSSettings.WebserverHttpsPort = port;
                listener.Stop();
            }
        }

        [Fact]
        public async Task RefreshAssets_WithoutATokenSendsNothing()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string ip = LSSettings.WebserverIP;
            int port = LSSettings.WebserverHttpsPort;
            LSUser user = LSUserManager.localUser;
            try
            {
                LSSettings.WebserverIP = "127.0.0.1";
                LSSettings.WebserverHttpsPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                LSUserManager.localUser = new LSUser("asset-user", null);

                LSAssetManager.RefreshAssets();

                Task<TcpClient> accept = listener.AcceptTcpClientAsync();
                Assert.NotSame(accept, await Task.WhenAny(accept, Task.Delay(1000)));
            }
            finally
            {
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
            object circle = Activator.CreateInstance(circleType, true);
            circleType.GetField("circleRadius").SetValue(circle, 1.5f);
            circleType.GetField("circleHeight").SetValue(circle, 2.5f);
            circleType.GetField("positionX").SetValue(circle, -4f);
            IList list = (IList)Activator.CreateInstance(listType);
            list.Add(circle);
            JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
            string json = JsonConvert.SerializeObject(list, settings);
            string saved = ConfigManager.ReadSetting("ObstacleJson", "");
            try
            {
                LSSettings.ObstacleJson = json;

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
                ConfigManager.AddUpdateSetting("ObstacleJson", saved);
            }
        }
    }
}
