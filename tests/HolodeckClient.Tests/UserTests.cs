/*
 * Tests the login controller's connection check and login callbacks against a one-shot loopback
 * server. Each network test binds a listener to an OS-chosen port, serves one reply through
 * TestWebServer.ServeOnce, and checks the start of the request text that task returns. Login turns
 * the three callbacks into one awaited string.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using HolodeckClient.UserLogin;
using Xunit;

namespace HolodeckClient.Tests
{
    /// <summary>
    /// Login client. The token-refresh response path is not tested: every branch of it
    /// goes through LSEventHandler.DispatchLocalEvent or the logout window, which name WPF types.
    /// </summary>
    public class UserTests
    {
        [Fact]
        public async Task CheckConnectionAsync_IsTrueWhenTheServerAnswersTryconnection()
        {
            // Port 0 makes the OS pick a free port, which is read back after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task<string> served = TestWebServer.ServeOnce(listener, "");
            try
            {
                // The test certificate is trusted only for the single call inside this using
                // statement.
                using (TestWebServer.TrustTestCertificate())
                    Assert.True(await LSUserLoginController.CheckConnectionAsync("127.0.0.1", port.ToString()));
                // Awaiting served shows the server really received the tryconnection request.
                Assert.StartsWith("GET /tryconnection ", await served);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion throws.
                listener.Stop();
            }
        }

        [Fact]
        public async Task CheckConnectionAsync_IsFalseForAnEmptyAddress()
        {
            // Either an empty address or an empty port must give false.
            Assert.False(await LSUserLoginController.CheckConnectionAsync("", "443"));
            Assert.False(await LSUserLoginController.CheckConnectionAsync("127.0.0.1", ""));
        }

        [Fact]
        public async Task LoginUser_RefusedConnectionEndsInTheTimeoutCallback_AReplyWithoutUserInfoInTheFailureCallback()
        {
            // No one listens on this port, so the refused connection must end in the timeout
            // callback.
            Assert.Equal("timeout", await Login(TestWebServer.FreePort()));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The reply body holds no user info, so the failure callback is expected.
            Task<string> served = TestWebServer.ServeOnce(listener, "{}");
            try
            {
                using (TestWebServer.TrustTestCertificate())
                    Assert.Equal("failure", await Login(((IPEndPoint)listener.LocalEndpoint).Port));
                Assert.StartsWith("POST /login ", await served);
            }
            finally
            {
                listener.Stop();
            }
        }

        private static async Task<string> Login(int port)
        {
            // TrySetResult keeps the first callback's outcome and ignores any later call without
            // throwing.
            var outcome = new TaskCompletionSource<string>();
            Action success = () => outcome.TrySetResult("success");
            Action failure = () => outcome.TrySetResult("failure");
            Action timeout = () => outcome.TrySetResult("timeout");

            LSUserLoginController.LoginUser("127.0.0.1", port.ToString(), "user", "password", true, success, failure, timeout);

            // If no callback fires within 20 seconds, WhenAny returns the delay task and this
            // assertion fails instead of the test hanging.
            Assert.Same(outcome.Task, await Task.WhenAny(outcome.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            return await outcome.Task;
        }
    }
}
