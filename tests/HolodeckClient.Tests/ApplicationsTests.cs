/*
 * Exercises the Applications area's download, persistence and start-config code against real local
 * resources. Each test gets its own temporary folder, created by the constructor and deleted by
 * Dispose. DownloadManager runs against an HttpListener that answers exactly one request through
 * ServeOnce. Download turns the manager's success and failure events into one awaited string.
 * FileHandler and LSUnityStartConfig are checked by writing a file and reading it back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using HolodeckClient.Applications;
using SharedClasses.Applications;
using SharedClasses.Utils;
using Xunit;

namespace HolodeckClient.Tests
{
    /// <summary>
    /// The download, identity, application list and start config jobs of the Applications area. The unzip-and-find-exe
    /// step (ApplicationManagerViewModel.Unzip) goes through WPF's Dispatcher and cannot run here.
    /// </summary>
    public class ApplicationsTests : IDisposable
    {
        /// <summary>
        /// The GUID makes each test's folder unique, so no test sees files left behind by another.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ApplicationsTests_" + Guid.NewGuid().ToString("N"));

        public ApplicationsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Passing true deletes the folder together with everything written into it, including
            // subfolders such as HCC.
            Directory.Delete(folder, true);
        }


        /// <summary>
        /// Serves one request with the given status and body; returns the Authorization header it received.
        /// </summary>
        private static Task<string> ServeOnce(HttpListener listener, int status, byte[] body)
        {
            // Task.Run lets the blocking GetContext wait on a pool thread while the test thread
            // sends the request; the task completes only after the response is closed.
            return Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = status;
                // Setting ContentLength64 before writing sends a Content-Length header instead of
                // chunked encoding, so the client knows the total size up front.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                // This gives null when the request carried no Authorization header, which the
                // equality check would then reject.
                return context.Request.Headers["Authorization"];
            });
        }

        /// <summary>
        /// Downloads url with DownloadManager and waits for its outcome; progress percents go into progress.
        /// </summary>
        private string Download(string url, List<int> progress)
        {
            // Only the first of the success or failure events sets the result; TrySetResult
            // ignores any later call instead of throwing.
            var outcome = new TaskCompletionSource<string>();
            var manager = new DownloadManager();
            // The lock guards the list because progress events may arrive on another thread; tags
            // is the array passed to DownloadFile, so tags[1] should be "app".
            manager.OnDownloadProgress += (percent, u, f, file, tags) => { lock (progress) progress.Add(percent); Assert.Equal("app", tags[1]); };
            manager.OnSuccessfulDownload += (u, f, file) => outcome.TrySetResult("success " + f + " " + file);
            manager.OnFailedDownload += (u, f, file) => outcome.TrySetResult("failed " + f + " " + file);

            // The arguments are the URL, the token, the target folder, the file name and the tags;
            // the first test expects the token back as "Bearer token-1".
            manager.DownloadFile(url, "token-1", folder, "42.zip", new object[] { 0, "app" });

            // The 20-second bound makes a manager that never raises either event fail the test
            // instead of hanging it.
            Assert.True(outcome.Task.Wait(TimeSpan.FromSeconds(20)));
            return outcome.Task.Result;
        }

        [Fact]
        public async Task DownloadManager_StoresTheFileSendsTheTokenAndReportsProgress()
        {
            // The 300000 bytes cycle through 0..255, because the byte cast wraps, so the byte
            // comparison catches a truncated or altered file.
            byte[] body = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            int port = TestWebServer.FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The server is started before the download so its task can be awaited once the
                // download has finished.
                Task<string> served = ServeOnce(listener, 200, body);

                var progress = new List<int>();
                string result = Download("http://127.0.0.1:" + port + "/applications/42.zip", progress);

                // The success event carries the folder and file name given to DownloadFile, joined
                // as "success <folder> 42.zip".
                Assert.Equal("success " + folder + " 42.zip", result);
                Assert.Equal("Bearer token-1", await served);
                Assert.Equal(body, File.ReadAllBytes(Path.Combine(folder, "42.zip")));
                // Comparing with a sorted copy checks the percentages never go down: [10, 40, 100]
                // passes, [40, 10, 100] fails.
                Assert.Equal(100, progress.Last());
                Assert.Equal(progress.OrderBy(p => p), progress);
            }
        }

        [Fact]
        public void DownloadManager_ReportsFailureOnNotFound()
        {
            int port = TestWebServer.FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The served task is not awaited; the 404 must still end in the failure event.
                ServeOnce(listener, 404, new byte[] { 1, 2, 3 });

                var progress = new List<int>();
                Assert.Equal("failed " + folder + " 42.zip", Download("http://127.0.0.1:" + port + "/applications/42.zip", progress));
                // A failed response reports no progress at all.
                Assert.Empty(progress);
            }
        }

        [Fact]
        public void FileHandler_GivesNullForAMissingOrUnreadableFile()
        {
            // AddApplicationWithCheck adds nothing when the identity cannot be read.
            string path = Path.Combine(folder, "ApplicationIdentity.cfg");
            // Both a missing file and content that cannot be parsed give null rather than an
            // exception.
            Assert.Null(FileHandler.ReadFile<LSApplicationIdentity>(path));
            File.WriteAllText(path, "not xml");
            Assert.Null(FileHandler.ReadFile<LSApplicationIdentity>(path));
        }

        [Fact]
        public void FileHandler_SavesAndLoadsTheApplicationListWithoutRunningState()
        {
            string path = Path.Combine(folder, "ApplicationInfo.xml");
            // The first entry fills every field and sets isRunning; the second leaves most fields
            // unset and checks that the order is kept.
            var applications = new ObservableCollection<LSApplication>
            {
                new LSApplication { Name = "Viewer", ID = "42", Version = "1.2", Company = "Maker", Path = @"C:\VRApps\42\Viewer.exe",
                    UserRoles = new[] { new UserRole { Name = "Guest", Level = 1 } }, isRunning = true },
                new LSApplication { Name = "Editor", ID = "43", Path = "/apps/editor.exe" },
            };

            FileHandler.WriteFile(applications, path);
            ObservableCollection<LSApplication> loaded = FileHandler.ReadFile<ObservableCollection<LSApplication>>(path);

            Assert.Equal(new[] { "Viewer", "Editor" }, loaded.Select(a => a.Name));
            Assert.Equal(@"C:\VRApps\42\Viewer.exe", loaded[0].Path);
            Assert.Equal("1.2", loaded[0].Version);
            Assert.Equal("Guest", loaded[0].UserRoles.Single().Name);
            // isRunning was true when written, so reading back false shows that the flag does not
            // survive the round trip.
            Assert.False(loaded[0].isRunning);
        }

        [Fact]
        public void UnityStartConfig_WriteThenReadKeepsEveryKindOfValue()
        {
            // The test does not create the HCC subfolder, so it only passes if saving creates it.
            string path = Path.Combine(folder, "HCC", "startup.ini");
            // The values cover edge cases: a space inside a name, an empty string, '=' inside a
            // value, a negative int, and both booleans.
            var config = new LSUnityStartConfig
            {
                userID = "u-1", firstname = "Ada Maria", lastname = "", holodeckID = "a=b", hccIP = "127.0.0.1", hccPort = 8989,
                micMutedOnStart = -1, isHostedWindow = true, tokenNeeded = false, conferencingAppId = "abc-123",
                motiveHMDID = 7, trackingType = 2,
            };

            LSUnityStartConfig.SaveStartConfig(config, path);
            LSUnityStartConfig loaded = LSUnityStartConfig.LoadStartConfig(path);

            Assert.Equal("u-1", loaded.userID);
            Assert.Equal("Ada Maria", loaded.firstname);
            Assert.Equal("", loaded.lastname);
            Assert.Equal("a=b", loaded.holodeckID);
            Assert.Equal("127.0.0.1", loaded.hccIP);
            Assert.Equal(8989, loaded.hccPort);
            Assert.Equal(-1, loaded.micMutedOnStart);
            Assert.True(loaded.isHostedWindow);
            Assert.False(loaded.tokenNeeded);
            Assert.Equal("abc-123", loaded.conferencingAppId);
            Assert.Equal(7, loaded.motiveHMDID);
            Assert.Equal(2, loaded.trackingType);
        }
    }
}
