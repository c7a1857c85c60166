using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using HolodeckClient.UserLogin;
using Xunit;

namespace HolodeckClient.Tests
{
    /// <summary>
    /// Login client (issue 4). The token-refresh response path is not tested: every branch of it
    /// goes through LSEventHandler.DispatchLocalEvent or the logout window, which name WPF types.
    /// </summary>
    public class UserTests
    {
        // LSUserLoginController's members are internal.
        static object Call(string method, params object[] args) =>
            typeof(LSUserLoginController).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Self-signed certificate for CN=127.0.0.1 without password, made with openssl for these
        // tests only: the web server speaks https.
        const string TestCertificatePfx =
            "MIIJQQIBAzCCCQcGCSqGSIb3DQEHAaCCCPgEggj0MIII8DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcB" +
            "MBwGCiqGSIb3DQEMAQMwDgQIz0ZDmAQNXWACAggAgIIDaHOqrh1IRdmlk4fgBQptw19HemhVC8w8lBbQm/cljKv4C9SkM6m0sbFW" +
            "FW314Z0nhI4JPHWDTV9M14OIe2/g9rjb1pyCi0Jf/CnJlxTRISubF6yEOa1Vg7ERZlX7EdFkIV4NESalEXvF+oUL0YqFupN43OFg" +
            "Jzq7SdoG3/5w7Xhh8rZpae+SJ8vsSkXWPBwTqteaPG0a/Ck+fyKSOMbG4Uy7kQNYzyL9Dhm2XGA3mlxbqWOPWpJaiRMPiXYQa1Iu" +
            "iwbpz2N2hkh05yhYWOYSS5mcGIKArwZTYydFmPcKUEJqkZajlqq9aI3CW3KhxUsJiJdzoBjhtYB+ErQd+e+Pm+YkuQ5WZEgHx9CT" +
            "6c3wCEGf1s1US/JW9LwFCey7rosvBta4Qpe2eRq3VsQdX2K6XXGkUUWaIlk51yyiQ/HAw9dW4rYI+X3S/A/H00ihbQcfq471dBG1" +
            "0aMFKAw8wS4ESfKew6JWAT2QYqJIjqux2tbz2NXq1R0agEycHycQXwRx07rshSGWlRHOcTqty1A0/XVSPFXNUWKJumdyZWJxsGSE" +
            "LSYVPo1hRe7p9DWt2fvoOpvyFAPYJ8gg5TY6tvO4Hx0OCsyuWDaXSAhBO+4eXuez+bhAZYqaBgwFaNeXU+IhMTaMvmCAjAxEAd2h" +
            "abPOtK5U0d/8qAzMc4rjjhF0qeMwN0Bd1rSuTARAHN5QXHRnvLFWtJKdj4wcGkwrsBko6XonctLclNAZAPwL+XvjSX0DN9o9m8MK" +
            "syNVt18kJF1dSi781Ur0TZR4RLy85+i6x1kFYsY6wIQlk3p9OY9FZPPvDEHB2e2+USM+YoKSFxSAq26az3RLsOH3tKKsP2xmkf/F" +
            "t1Ny1RRiy95x3PMkyRwmXnt6FzcRz0tvAEXcuIXbLnjz/fxSwChvrwCg57s2vCF6B06wcbO7IZdmNNElYilJMD2ElE34Ys3ntjZI" +
            "i9ISWr0xiYRGNMR4AOX23ndL5nPi4pZUvCwxklFxZq7BoomOcCdXYW5Jn5AFd1MvFu2ESpfzUxihWpcVzZbpWVU3jeMYrJJEmHhs" +
            "ioAH6v5KQOub7XpcqmuXi64ZGOglVxeqdV93W0RgcNFcuk7Wzj7/ZQOAGaQf1a8Hz0omzGk11sISK34gu/ZmCVL6bKYSIFApp6f8" +
            "D9jMTnSpMIIFOQYJKoZIhvcNAQcBoIIFKgSCBSYwggUiMIIFHgYLKoZIhvcNAQwKAQKgggTmMIIE4jAcBgoqhkiG9w0BDAEDMA4E" +
            "CLT6KH18RdJ1AgIIAASCBMCV1jWCsgmbSYXpUhmGwcYL558vA2iT4FTHabbvPdrYQH8inwyCEFDULOBNGXLbxAjMevelW9Ty6p3Q" +
            "Jxa4C1M0/zQi9/gUVvnvuM5iO2u7tnatyZ5n4iw94rcuclGfUA38KTDcTwyXtXl0iZUE6xkVva9tens1KRxszFYDZOmYgyhCKHhs" +
            "0MYaC+z9ZD+GfRD6t5KTzU2Zjaqu8P9Hnqa7mtdbz1TU8D5shWtvZh1TmUdhtLm0eviWX1txUZM6ImGseCEq/6SnHGeCrRUKnE5Y" +
            "uZ1OePuFIga/DJoIUpwJrjXtcGG9REDBAewNsfkYxo3fmKqgypmoYWDRdO2d63oWHOwcIUaHuxmtTULttBgK2eFmhAzi5x97b2Gf" +
            "TWU64AmnZnIuqzeAdiUdONEfq9wiLomJujbwDYIhgmIoTm30VQQPq0SHJXzKcpJRFkj5ydHhxBGftWZ0tOaX4BLPrF0XXmgBrkK5" +
            "2UBlHiMlIQ4RZao09qohTFdh/bIU9jvI4DyG9dhGYSvJbSWkpSrU7Lhjy+J9zxIwifUyG79/RGIR6dnmtmmh4tByTtbcW27I1DD7" +
            "ijyJAa8Az/u1niCclU3XhTsA5DZLwH6fVL2AiBSnRyiCACStMG+DoS6hxseem56cTmJxEYMEEkXAOPfbBc82QJSawnkTTWRvvOwM" +
            "lerpen2U5+ee7UEh+iQpsrezGfFbb1IJK/pqBvgQhdOxDlbVPIyIilSDheu6dZoSQrJCxI2MSfy1cEmNrFj+OUCs1pHqKAo0yYM5" +
            "Q4uIDqtcTAL6rRwRPsC/EfXX9ulIvtflhoF9zbVGxpXJqB/oZkjSVQRVDr3YwnfCEHzh9TBcOaC0tcSYneOeWBLv1tHjaUi20/Nc" +
            "WzQ3VCN9nITcJ7VV/T3lQ+/LwL98Hgxc2t54uelkJ7nTS32WWSJ0YCd5PVSGnByAkaF+wtA3WBUu7fMZu4bBwvyV/VIecnMX4lNf" +
            "hHLb9K1JfPnf3LcjssNPftt6S/mKKuPIG68kKbBG2X05kvD7kYCh0LPr2ajvnaiM/WZg5EKLrMdLHUHp8jgbkt9oZB+c06dUewB8" +
            "XBdu1TRA64PaF/rfsLgRyP7fZwVQeQBCj2MMhZqppQMZExkHgdb3gdXer6xWrgJn5xGjfK9scgEX2fFLEg0stJmfP8zN3FLsU70M" +
            "GBbZTNI8JTbcNbjGRg6Fb92WgR4Q0yHodkDBiIJDFK5TpNueSm2gv37G82DiSUgO1j9ih7durRIFHGT8PpFf0r4IsmC7BV4fW5eJ" +
            "qAGVlC6tLBvqWNvfUFzFRtF+qKimT9z+oTRxqBzlrKvTFzS4bIP5++yw6sO0an4r4H+EdmWqfCSn//PG9EASW8uf1NndOUXjWnHO" +
            "JN+JxINEOkbGAjkLtcPFc+aHi4ihDofvODmOdlhLdYw4HXCHweGBoUIqyBRXL5m7U5LQdrS/6NkKnqIJ+mfRPM5M2ba7oduU8Jzq" +
            "QRPpL3KRRTnmD9JPR89WR9e383alb+RU0RMyHnj8AA+VzxS3+N/jTOm7ArZ5nKCTxyYKh+wjmb59QXVj60fH2iis132k7ixYLREM" +
            "AqiORe0uvymT9sfEjLZNaaEqXBedqlU449D7vsNPv3ySMSUwIwYJKoZIhvcNAQkVMRYEFIGpm9eXLPGksn/xZlOOb8vxbCxQMDEw" +
            "ITAJBgUrDgMCGgUABBQbEszw7p7moVv6zct1hJqOFWoo4QQI0V+Jf4zTG18CAggA";

        [Fact]
        public async Task CheckConnectionAsync_IsTrueWhenTheServerAnswersTryconnection()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(TestCertificatePfx), "");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task<string> served = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var tls = new SslStream(client.GetStream()))
                {
                    tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    var reader = new StreamReader(tls);
                    string requestLine = reader.ReadLine();
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    tls.Write(reply, 0, reply.Length);
                    return requestLine;
                }
            });

            // Trusts the test certificate besides whatever was trusted before.
            RemoteCertificateValidationCallback previous = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                cert?.GetCertHashString() == certificate.Thumbprint || (previous?.Invoke(sender, cert, chain, errors) ?? errors == SslPolicyErrors.None);
            try
            {
                Assert.True(await (Task<bool>)Call("CheckConnectionAsync", "127.0.0.1", port.ToString()));
                Assert.StartsWith("GET /tryconnection ", await served);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = previous;
                listener.Stop();
            }
        }

        [Fact]
        public async Task CheckConnectionAsync_IsFalseForAnEmptyAddress()
        {
            Assert.False(await (Task<bool>)Call("CheckConnectionAsync", "", "443"));
            Assert.False(await (Task<bool>)Call("CheckConnectionAsync", "127.0.0.1", ""));
        }

        [Fact]
        public async Task LoginUser_ServerRefusingTheConnection_EndsInTheTimeoutCallback()
        {
            var outcome = new TaskCompletionSource<string>();
            Action success = () => outcome.TrySetResult("success");
            Action failure = () => outcome.TrySetResult("failure");
            Action timeout = () => outcome.TrySetResult("timeout");

            Call("LoginUser", "127.0.0.1", FreePort().ToString(), "user", "password", true, success, failure, timeout);

            Assert.Same(outcome.Task, await Task.WhenAny(outcome.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Equal("timeout", await outcome.Task);
        }

        [Fact]
        public void EncodePassword_ShiftsThePasswordBy17BetweenRandomLetters()
        {
            const string plain = "Secret 1!";
            string sent = (string)Call("EncodePassword", plain);

            int n = plain.Length;
            Assert.Equal(3 * n, sent.Length);
            Assert.All(sent.Substring(0, n) + sent.Substring(2 * n), c => Assert.InRange(c, 'b', 'z'));
            Assert.Equal(plain, new string(sent.Substring(n, n).Select(c => (char)(c - 17)).ToArray()));
        }
    }
}
