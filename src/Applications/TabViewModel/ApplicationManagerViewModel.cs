/*
 * Backs the application manager tab with two lists. The first holds installed applications,
 * rebuilt from LSApplicationManager whenever it signals a change. The second holds downloadable
 * server applications, each with a command that downloads it. A download stores the zip in the VR
 * apps folder and reports progress by rewriting one log message. On success it unzips the archive
 * on a separate thread and registers the first usable exe on the UI thread. On failure it logs an
 * error and clears LSConferencingManager.waitingForAppDownload.
 */
using HolodeckClient.Conferencing;
using HolodeckClient.Event;
using HolodeckClient.Log;
using HolodeckClient.User;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils.ErrorHandling;
using HolodeckControlCenter_UserInterface;
using Newtonsoft.Json;
using SharedClasses;
using SharedClasses.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace HolodeckClient.Applications.TabViewModel
{
    public class ApplicationManagerViewModel : BindableBase
    {
        /// <summary>
        /// Static, so every instance shares it: any instance's webserver listener clears and
        /// refills the same list.
        /// </summary>
        private static ObservableCollection<AppDownloadCommand> downloadableApps = new ObservableCollection<AppDownloadCommand>();
        public ObservableCollection<AppDownloadCommand> DownloadableApps { get { return downloadableApps; } }

        private ObservableCollection<ApplicationViewModel> applications = new ObservableCollection<ApplicationViewModel>();

        public ApplicationManagerViewModel()
        {
            // These are subscriptions to static events, and Destroy removes them.
            LSApplicationManager.applicationsChangedListener += OnApplicationsChanged;
            LSApplicationManager.webserverApplicationsChangedListener += OnWebApplicationsChanged;

            // Fills the installed list once at construction, without waiting for a change event.
            OnApplicationsChanged();
        }

        public void OnWebApplicationsChanged(List<LSServerApplication> serverApplications)
        {
            // The clear and each add are marshalled to the UI dispatcher, so the bound collection
            // is changed only on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    downloadableApps.Clear();
                })
            );

            foreach (var serverApplication in serverApplications)
            {
                // For id 42, this is the HTTPS base built from the configured webserver IP and
                // port, followed by "applications/42.zip".
                string url = Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort, true) + "applications/" + serverApplication.id + ".zip";

                var downloadCommand = new AppDownloadCommand
                {
                    Name = serverApplication.name + " (" + serverApplication.version + ")",
                    Url = url,
                    Command = new RelayCommand<AppDownloadCommand>(Download)
                };


                Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        downloadableApps.Add(downloadCommand);
                    })
                );
            }
        }
        
        public static void Download(AppDownloadCommand appDownloadCommand)
        {
            Download(appDownloadCommand.Url, appDownloadCommand.Name);
        }

        public static void Download(string url, string appName)
        {
            string token = LSUserManager.localUser.Token;
            Uri uri = new Uri(url);

            // Takes the last path segment, so ".../applications/42.zip" gives "42.zip".
            string fileName = Path.GetFileName(uri.LocalPath);

            var downloadManager = new DownloadManager();

            downloadManager.OnSuccessfulDownload += DownloadManager_OnSuccessfulDownload;
            downloadManager.OnFailedDownload += DownloadManager_OnFailedDownload;
            downloadManager.OnDownloadProgress += DownloadManager_OnDownloadProgress;

            LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Downloading...");
            // Takes the index of the last log entry, read right after "Downloading..." is
            // dispatched. Progress rewrites that entry, and -1 (an empty log) turns progress text
            // off.
            var messageIndex = LSLogController.messages.Count - 1;
            string folder = LSSettings.VRAppsPath;
            Directory.CreateDirectory(folder);

            // The tags array carries the message index and the app name. The progress handler
            // reads them back as tags[0] and tags[1].
            downloadManager.DownloadFile(url, token, folder, fileName, new object[] { messageIndex, appName });
        }
        private static void DownloadManager_OnFailedDownload(string url, string folder, string file)
        {
            LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Application could not be downloaded from server.");
            // Each failure path clears this flag.
            LSConferencingManager.waitingForAppDownload = false;
        }

        private static void DownloadManager_OnDownloadProgress(int percentDownloaded, string url, string folder, string file, object[] tags)
        {
            var messageIndex = (int)tags[0];
            if (messageIndex != -1)
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate ()
                {
                    // Produces text such as "Downloading Viewer (1.2) 37 %", because Name already
                    // includes the version.
                    LSLogController.messages[messageIndex].message = "Downloading " + tags[1]?.ToString() + " " + percentDownloaded + " %";
                    LSLogController.MessagesChanged();
                }));
            }
        }

        private static void DownloadManager_OnSuccessfulDownload(string url, string folder, string file)
        {
            // Extracts into a folder named after the zip inside folder, e.g. "C:\Apps" and "42.zip"
            // give "C:\Apps\42".
            string extractPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(file));

            LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Download successful, unzipping...");

            // Unzipping runs on its own thread. Registering the application goes back through the
            // UI dispatcher.
            Thread unzipThread = new Thread(() => Unzip(folder, file, extractPath));
            unzipThread.Start();
        }

        private static void Unzip(string folder, string file, string extractPath)
        {

            try
            {
                ZipHandler.Unzip(folder, file, extractPath, true);
            }
            catch (Exception ex)
            {
                LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Folder could not be unzipped  " + ex.Message);
                LSConferencingManager.waitingForAppDownload = false;
                return; // as it crashes, no other applications to be found in unzipped folder
            }

            // Only the first subfolder is searched. For example, extracting 42.zip to "C:\Apps\42"
            // looks for exe files in "C:\Apps\42\<first folder>".
            var subfolders = Directory.GetDirectories(extractPath);

            if (subfolders != null && subfolders.Length > 0)
            {
                bool didContainExe = false;
                var exeFiles = Directory.GetFiles(subfolders[0], "*.exe");

                foreach (var exePath in exeFiles)
                {
                    var exeFileName = Path.GetFileName(exePath);
                    if (exeFileName.StartsWith("UnityCrashHandler")) // Crashes without filtering this file
                        continue;

                    // Invoke is synchronous, so didContainExe is already set when it is checked
                    // below.
                    Application.Current.Dispatcher.Invoke(new Action(delegate ()
                    {
                        LSApplicationManager.AddApplicationWithCheck(exePath);
                        didContainExe = true;

                        LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Downloaded application successfully added to list.");

                    }));

                    // Only the first exe that passes the filter is added.
                    break;
                }


                if (!didContainExe)
                {
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Could not find .exe in downloaded Application folder: " + folder);
                    LSConferencingManager.waitingForAppDownload = false;
                }
            }
            else
            {
                LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Folder could not be unzipped  " + folder);
                LSConferencingManager.waitingForAppDownload = false;
            }
        }

        public void Destroy()
        {
            LSApplicationManager.applicationsChangedListener -= OnApplicationsChanged;
            LSApplicationManager.webserverApplicationsChangedListener -= OnWebApplicationsChanged;
            // Destroying each child view model removes its event subscription.
            foreach (ApplicationViewModel app in Applications)
                app.Destroy();
        }

        public ObservableCollection<ApplicationViewModel> Applications
        {
            get { return applications; }
            set { SetProperty(ref applications, value); }
        }

        private void OnApplicationsChanged()
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // Old view models are destroyed before the clear, so they stop listening to
                // events.
                foreach (ApplicationViewModel app in Applications)
                    app.Destroy();
                Applications.Clear();

                // A null or empty application list leaves the collection empty.
                if (LSApplicationManager.applications == null || LSApplicationManager.applications.Count == 0)
                    return;

                foreach (LSApplication application in LSApplicationManager.applications)
                {
                    ApplicationViewModel app = new ApplicationViewModel(application);
                    Applications.Add(app);
                }
            }));
        }
    }
}
