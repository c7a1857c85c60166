/*
 * Backs one application entry in the remote-backpack view, pairing the application ID with the ID
 * of the backpack client that reports it. Its start, stop and delete commands act on that one
 * client. When LSRemoteBackpackManager.applyOnAll is set, they act instead on every client in the
 * shared backpackClients list that has an application with the same ID. A static room-left event
 * from LSConferencingManager clears CanJoinSession on the UI thread. The constructor subscribes to
 * that event and Destroy unsubscribes from it, so the two calls belong together.
 */
using HolodeckClient.Conferencing;
using HolodeckClient.Utils.BaseClasses;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using HolodeckControlCenter_UserInterface;
using static HolodeckClient.Conferencing.LSConferencingManager;
using SharedClasses;

namespace HolodeckClient.RemoteBackpack.ViewModels
{
    public class ApplicationViewModel : BindableBase
    {
        public static Boolean joinSessionCheck = true;

        /// <summary>
        /// Each command ignores its argument and calls the matching handler. The static event keeps
        /// a reference to this instance until Destroy runs.
        /// </summary>
        public ApplicationViewModel()
        {
            StartApplicationCommand = new RelayCommand((arg) => { OnStartApplication(); });
            StopApplicationCommand = new RelayCommand((arg) => { OnStopApplication(); });
            DeleteApplicationCommand = new RelayCommand((arg) => { OnDeleteApplication(); });

            LSConferencingManager.roomLeftListener += OnRoomLeft;
        }

        /// <summary>
        /// Call this when the entry is dropped. Otherwise the static event keeps the instance alive
        /// and keeps calling OnRoomLeft on it.
        /// </summary>
        public void Destroy()
        {
            LSConferencingManager.roomLeftListener -= OnRoomLeft;
        }

        private void OnRoomLeft()
        {
            // Dispatcher.Invoke runs the setter on the UI thread and blocks the raising thread
            // until it finishes. Any exception the setter throws is discarded.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate {
                try
                {
                    CanJoinSession = false;
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Asks for confirmation first, even in all-clients mode. The dialog text needs the client
        /// found by BackpackClientID, so when that lookup returns null nothing is deleted anywhere.
        /// </summary>
        private void OnDeleteApplication()
        {
            Utils.LSConsole.WriteLine("Delete application: " + ID, ConsoleColor.Gray);

            if (ID != "")
            {
                BackpackClient backpackClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                if (backpackClient != null)
                {
                    MessageBoxHCC messageBox = new MessageBoxHCC("Do you really want to delete " + backpackClient.GetApplicationInfo(ID).name + " from " + (LSRemoteBackpackManager.applyOnAll ? "all connected computers " : backpackClient.GetDisplayName()), "Delete " + backpackClient.GetApplicationInfo(ID).name + "?", true, false, false, "");
                    bool? result = messageBox.ShowDialog();

                    // ShowDialog returns a nullable bool. Only an explicit true goes on; false or
                    // null, as when the dialog is closed, cancels.
                    if (result.HasValue && result.Value == true)
                    {
                        if (!LSRemoteBackpackManager.applyOnAll)
                        {
                            LSRemoteBackpackManager.DeleteApp(backpackClient, ID);
                        }
                        else
                        {
                            // Holding the list's lock stops other code that locks the same list
                            // from changing it while the loop indexes through it.
                            lock (LSRemoteBackpackManager.backpackClients)
                            {
                                if (LSRemoteBackpackManager.backpackClients != null && LSRemoteBackpackManager.backpackClients.Count > 0)
                                {
                                    for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                                    {
                                        var tmpClient = LSRemoteBackpackManager.backpackClients[i];
                                        // Clients that don't have this application are skipped
                                        // rather than sent a delete.
                                        if (tmpClient != null && tmpClient.GetApplicationInfo(ID) != null)
                                        {
                                            LSRemoteBackpackManager.DeleteApp(tmpClient, ID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void OnStartApplication()
        {
            Utils.LSConsole.WriteLine("Start application: " + ID, ConsoleColor.Gray);

            // An empty ID leaves all three handlers doing nothing but logging.
            if (ID != "")
            {
                if (!LSRemoteBackpackManager.applyOnAll)
                {
                    BackpackClient backpackClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                    if (backpackClient != null)
                    {
                        LSRemoteBackpackManager.Start(backpackClient, backpackClient.GetApplicationInfo(ID));
                    }
                }
                else
                {
                    lock (LSRemoteBackpackManager.backpackClients)
                    {
                        if (LSRemoteBackpackManager.backpackClients != null && LSRemoteBackpackManager.backpackClients.Count > 0)
                        {
                            for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                            {
                                var tmpClient = LSRemoteBackpackManager.backpackClients[i];
                                // Starts are staggered by index: with three clients, the starts
                                // run after 0, 2000 and 4000 ms. StartRemoteUser returns at its
                                // first pending await, so the loop doesn't wait and the lock is
                                // released before the later starts run. Task.Delay(0) is already
                                // complete, so client 0 starts while the lock is still held.
                                StartRemoteUser(tmpClient, (i * 2000));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The client and ID are checked only after the delay. ID is read at that moment, so it
        /// reflects any change made during the wait.
        /// </summary>
        private async void StartRemoteUser(BackpackClient backpackClient, int delay)
        {
            await Task.Delay(delay);
            if (backpackClient != null && backpackClient.GetApplicationInfo(ID) != null)
            {
                LSRemoteBackpackManager.Start(backpackClient, backpackClient.GetApplicationInfo(ID));
            }
        }

        /// <summary>
        /// Same selection as start and delete, but in all-clients mode every stop is sent at once
        /// inside the lock, with no delay.
        /// </summary>
        private void OnStopApplication()
        {
            Utils.LSConsole.WriteLine("Stop application: " + ID, ConsoleColor.Gray);

            if (ID != "")
            {
                if (!LSRemoteBackpackManager.applyOnAll)
                {
                    BackpackClient backpackClient = LSRemoteBackpackManager.GetBackpackClient(BackpackClientID);
                    if (backpackClient != null)
                    {
                        LSRemoteBackpackManager.Stop(backpackClient, backpackClient.GetApplicationInfo(ID));
                    }
                }
                else
                {
                    lock (LSRemoteBackpackManager.backpackClients)
                    {
                        if (LSRemoteBackpackManager.backpackClients != null && LSRemoteBackpackManager.backpackClients.Count > 0)
                        {
                            for (int i = 0; i < LSRemoteBackpackManager.backpackClients.Count; i++)
                            {
                                var tmpClient = LSRemoteBackpackManager.backpackClients[i];
                                if (tmpClient != null && tmpClient.GetApplicationInfo(ID) != null)
                                {
                                    LSRemoteBackpackManager.Stop(tmpClient, tmpClient.GetApplicationInfo(ID));
                                }                            
                            }
                        }
                    }
                }
            }
        }

        private string backpackClientID;
        /// <summary>
        /// Key passed to GetBackpackClient to find the single target client.
        /// </summary>
        public string BackpackClientID
        {
            get { return backpackClientID; }
            set
            {
                SetProperty(ref backpackClientID, value);
            }
        }

        private string id;
        /// <summary>
        /// Key passed to GetApplicationInfo on each client.
        /// </summary>
        public string ID
        {
            get { return id; }
            set
            {
                SetProperty(ref id, value);
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string version;
        public string Version
        {
            get { return version; }
            set { SetProperty(ref version, value); }
        }

        private bool canJoinSession;
        /// <summary>
        /// Cleared when the conferencing room is left. Nothing in this class sets it back to true.
        /// </summary>
        public bool CanJoinSession
        {
            get { return canJoinSession; }
            set { SetProperty(ref canJoinSession, value); }
        }
        private bool isNotRunning = true;
        /// <summary>
        /// Starts as true. This class never changes it.
        /// </summary>
        public bool IsNotRunning
        {
            get { return isNotRunning; }
            set { SetProperty(ref isNotRunning, value); }
        }

        private ICommand deleteApplicationCommand;
        public ICommand DeleteApplicationCommand
        {
            get => deleteApplicationCommand;
            set { SetProperty(ref deleteApplicationCommand, value); }
        }

        private ICommand startApplicationCommand;
        public ICommand StartApplicationCommand
        {
            get => startApplicationCommand;
            set { SetProperty(ref startApplicationCommand, value); }
        }

        private ICommand stopApplicationCommand;
        public ICommand StopApplicationCommand
        {
            get => stopApplicationCommand;
            set { SetProperty(ref stopApplicationCommand, value); }
        }
    }
}
