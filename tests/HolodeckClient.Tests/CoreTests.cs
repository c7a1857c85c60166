/*
 * Tests config reading, HTTP request and error events, log filtering for display, the log
 * controller's in-memory cap and file output, and the pruning of old log files. Several of these
 * keep private static state, such as the config path, cached config and log folder. The tests
 * overwrite those fields through reflection and restore the saved values in finally. HTTP tests
 * wait on TaskCompletionSources fed by the static listener events, filtered by URL, with a 10 s
 * limit so a missing callback fails instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using HolodeckClient.Log;
using HolodeckClient.Log.ViewModel;
using HolodeckClient.Utils;
using Xunit;

namespace HolodeckClient.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Private static fields only, which covers ConfigManager's and LSLogController's state
        /// touched below.
        /// </summary>
        private static readonly BindingFlags StaticField = BindingFlags.NonPublic | BindingFlags.Static;

        private static string NewTempDir()
        {
            // The folder is created here, unlike in BackpackTests, because the callers write files
            // into it at once.
            string dir = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }


        [Fact]
        public void ConfigManager_ReadsConfigFileValuesIntact()
        {
            string dir = NewTempDir();
            string file = Path.Combine(dir, "config.cfg");
            // The values hold ';', a second '=' and backslashes, all of which must survive reading
            // literally. "Raw" uses braces, which the config reader treats as an array.
            File.WriteAllText(file, "[General]\n"
                + "WorkspaceColor = #0000AA55\n"
                + "LastSessionName = a; b = c\n"
                + "VRAppsPath = C:\\Users\\Public\\Documents\\Syrador\\HCC\\VR Apps\n"
                + "WebserverHttpsPort = 8443\n"
                + "Raw = {1, 2}\n");
            // In order: the config file path, then the loaded config and settings objects. Their
            // values are saved so finally can put them back.
            FieldInfo[] fields = { typeof(ConfigManager).GetField("ConfigFilename", StaticField), typeof(ConfigManager).GetField("config", StaticField), typeof(ConfigManager).GetField("settings", StaticField) };
            object[] saved = fields.Select(f => f.GetValue(null)).ToArray();
            try
            {
                // Must be set before LoadSettings, which reads from ConfigManager's path field.
                fields[0].SetValue(null, file);
                ConfigManager.LoadSettings();

                Assert.Equal("#0000AA55", LSSettings.WorkspaceColor);
                // Everything after the first " = " is kept: the line "a; b = c" is neither cut at
                // ';' nor at the second '='.
                Assert.Equal("a; b = c", LSSettings.LastSessionName);
                Assert.Equal(@"C:\Users\Public\Documents\Syrador\HCC\VR Apps", LSSettings.VRAppsPath);
                // A value in SharpConfig's array syntax is not a plain string: the default comes back.
                Assert.Equal("default", ConfigManager.ReadSetting("Raw", "default"));
                // A key absent from the file also gives the caller's default.
                Assert.Equal("default", ConfigManager.ReadSetting("Missing", "default"));
                // Listeners compare with BuildUri(ip), requests use the saved port: both must agree.
                Assert.Equal("https://10.1.2.3:8443/", Http.BuildUri("10.1.2.3"));
                // Both overloads must produce the same text, port 8443 from the file included.
                Assert.Equal(Http.BuildUri("10.1.2.3", LSSettings.WebserverHttpsPort, true), Http.BuildUri("10.1.2.3", true));

                // A file that cannot be read gives the defaults, as a missing one does.
                File.WriteAllText(file, "[General\nWorkspaceColor = #0000AA55\n");
                // Clearing the loaded config and settings keeps ReadSetting from answering with
                // the values loaded above. It must then read the broken file.
                fields[1].SetValue(null, null);
                fields[2].SetValue(null, null);
                Assert.Equal("default", ConfigManager.ReadSetting("WorkspaceColor", "default"));
            }
            finally
            {
                // Restores all three fields even after a failed assertion, since other tests use
                // ConfigManager too.
                for (int i = 0; i < fields.Length; i++)
                    fields[i].SetValue(null, saved[i]);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task Http_SendRequest_HandsTheReplyToListenersWithTheRequestedUrl()
        {
            // A plain HttpListener on loopback at a free port stands in for the server over http.
            int port = TestWebServer.FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            string url = Http.BuildUri("127.0.0.1", port, false) + "login/refresh";
            TaskCompletionSource<string> reply = new TaskCompletionSource<string>();
            // The listener event is static, so only a callback for this URL completes the task.
            // TrySetResult ignores repeats.
            HttpResponseEvent onResponse = (method, u, response) => { if (u == url) reply.TrySetResult(method + " " + response); };
            Http.responseEventListener += onResponse;
            try
            {
                // Serves one request on a pool thread, echoing the method, path, Authorization
                // header and body as the reply.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext context = server.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"] + " " + body);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                });

                // The token arrives at the server as "Bearer token-1" and the JSON as the request
                // body.
                Http.SendRequest(Method.POST, url, "", "token-1", "{\"userID\":\"u1\"}");

                Assert.True(await Task.WhenAny(reply.Task, Task.Delay(10000)) == reply.Task, "no response reached the listener");
                // The first "POST" is the method passed to the listener event. The rest is the
                // server's echo.
                Assert.Equal("POST POST /login/refresh Bearer token-1 {\"userID\":\"u1\"}", await reply.Task);
                await serve;
            }
            finally
            {
                Http.responseEventListener -= onResponse;
                server.Close();
            }
        }

        [Fact]
        public async Task Http_RefusedPort_ReachesErrorListenerAndGetAsyncFalse()
        {
            // Nothing listens on this port, so the connection is refused.
            int port = TestWebServer.FreePort();
            string url = Http.BuildUri("127.0.0.1", port, false) + "applications";
            TaskCompletionSource<ResponseCode> error = new TaskCompletionSource<ResponseCode>();
            HttpResponseErrorEvent onError = (method, u, message, code) => { if (u == url) error.TrySetResult(code); };
            Http.errorEventListener += onError;
            try
            {
                Http.SendRequest(Method.GET, url, "", null, "{}");

                Assert.True(await Task.WhenAny(error.Task, Task.Delay(10000)) == error.Task, "no error reached the listener");
                // A refused connection reaches the error listener with the requested URL and
                // ResponseCode.REQUEST_FAILED.
                Assert.Equal(ResponseCode.REQUEST_FAILED, await error.Task);
                // The port is passed as a string together with a path. Against a closed port the
                // task must finish and yield false, not throw.
                Task<bool> reachable = Http.GetAsync("127.0.0.1", port.ToString(), "/tryconnection");
                Assert.True(await Task.WhenAny(reachable, Task.Delay(10000)) == reachable, "GetAsync did not finish");
                Assert.False(await reachable);
            }
            finally
            {
                Http.errorEventListener -= onError;
            }
        }

        private static LSLogMessageDescription Message(LSLogMessageType type, string text)
        {
            // Only date, type and message are filled, which is all FilterLog's output uses.
            return new LSLogMessageDescription { date = DateTime.Now, type = type, message = text };
        }

        [Fact]
        public void LSLogViewModel_FilterLog_ShowsEnabledSeveritiesAndEmptiesOnClear()
        {
            LSLogViewModel vm = new LSLogViewModel();
            // Its change handler needs WPF's dispatcher; only FilterLog is under test here.
            LSLogController.logMessageChangeListeners -= (LogMessageChangedEvent)Delegate.CreateDelegate(typeof(LogMessageChangedEvent), vm, "OnLogMessagesChanged");
            List<LSLogMessageDescription> log = new List<LSLogMessageDescription>
            {
                Message(LSLogMessageType.INFO, "i"), Message(LSLogMessageType.WARNING, "w"),
                Message(LSLogMessageType.ERROR, "e"), Message(LSLogMessageType.DEBUG, "d"),
            };
            // Each entry reads "[date]: text". Taking the text after the last "]: " and joining
            // gives "iwed" when all four are shown in order.
            Func<string> shown = () => string.Concat(vm.EntryList.Select(entry => entry.Substring(entry.LastIndexOf("]: ") + 3)));

            vm.FilterLog(log);
            // DEBUG ("d") stays shown in every case below, since no switch for it is changed.
            Assert.Equal("iwed", shown());
            // The date is written with DateTime.ToString() in the current culture.
            Assert.StartsWith("[" + log[0].date.ToString() + "]: ", vm.EntryList[0]);

            vm.ShowInfo = false;
            vm.FilterLog(log);
            Assert.Equal("wed", shown());

            vm.ShowInfo = true;
            vm.ShowWarning = false;
            vm.FilterLog(log);
            Assert.Equal("ied", shown());

            vm.ShowWarning = true;
            vm.ShowError = false;
            vm.FilterLog(log);
            Assert.Equal("iwd", shown());

            // Clear hands on an empty list: nothing may stay on screen.
            vm.FilterLog(new List<LSLogMessageDescription>());
            // An empty input must empty EntryList rather than leave the previous entries.
            Assert.Empty(vm.EntryList);
        }

        [Fact]
        public void LSLogController_AddLogMessage_KeepsLast300AndWritesTheLogFile()
        {
            string dir = NewTempDir();
            FieldInfo dirPath = typeof(LSLogController).GetField("m_dirPath", StaticField);
            FieldInfo date = typeof(LSLogController).GetField("m_date", StaticField);
            object savedDir = dirPath.GetValue(null), savedDate = date.GetValue(null);
            try
            {
                // Redirects the log folder and date part of the file name, so the file becomes
                // HCC-Log_test.txt in the temp folder.
                dirPath.SetValue(null, dir);
                date.SetValue(null, "test");
                // The message list is static and shared, so it is emptied before counting.
                LSLogController.messages.Clear();

                for (int i = 0; i < 305; i++)
                    LSLogController.AddLogMessage(i % 2 == 0 ? LSLogMessageType.INFO : LSLogMessageType.ERROR, "m" + i);

                // Only the last 300 stay in memory: 305 − 300 = 5, so m0 to m4 are dropped, giving
                // m5 first and m304 last. The file keeps all 305 lines.
                Assert.Equal(300, LSLogController.messages.Count);
                Assert.Equal("m5", LSLogController.messages.First().message);
                Assert.Equal("m304", LSLogController.messages.Last().message);
                string[] lines = File.ReadAllLines(Path.Combine(dir, "HCC-Log_test.txt"));
                Assert.Equal(305, lines.Length);
                // A file line reads "TYPE --- [date]: text".
                Assert.StartsWith("INFO --- [", lines[0]);
                Assert.EndsWith("]: m0", lines[0]);
                Assert.StartsWith("ERROR --- [", lines[1]);
            }
            finally
            {
                LSLogController.messages.Clear();
                dirPath.SetValue(null, savedDir);
                date.SetValue(null, savedDate);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LSLogController_RemoveOldestFile_KeepsTheTenNewestLogs()
        {
            string dir = NewTempDir();
            try
            {
                // Twelve .txt files, one hour apart, with log0 the oldest and log11 the newest.
                for (int i = 0; i < 12; i++)
                {
                    string file = Path.Combine(dir, "log" + i + ".txt");
                    File.WriteAllText(file, "x");
                    // Later i is newer; Mono on Linux reports the write time as the creation time.
                    File.SetCreationTime(file, new DateTime(2020, 1, 1).AddHours(i));
                    // Both times are set so the order is the same whichever one the controller
                    // sorts by.
                    File.SetLastWriteTime(file, new DateTime(2020, 1, 1).AddHours(i));
                }
                // Not a .txt file, so it must be left untouched.
                File.WriteAllText(Path.Combine(dir, "other.dat"), "x");

                LSLogController.RemoveOldestFile(dir);

                string[] left = Directory.GetFiles(dir, "*.txt").Select(Path.GetFileName).OrderBy(n => n).ToArray();
                // 12 − 10 = 2, so exactly the two oldest, log0 and log1, are deleted.
                Assert.Equal(10, left.Length);
                Assert.DoesNotContain("log0.txt", left);
                Assert.DoesNotContain("log1.txt", left);
                Assert.True(File.Exists(Path.Combine(dir, "other.dat")));

                // Ten or fewer are left alone.
                LSLogController.RemoveOldestFile(dir);
                // A second call finds ten files and deletes nothing.
                Assert.Equal(10, Directory.GetFiles(dir, "*.txt").Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
