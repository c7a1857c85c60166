using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using HolodeckClient.Applications;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils;
using HolodeckClient.Conferencing.RoomLogin;
using HolodeckClient.Conferencing.TabView;


namespace HolodeckClient.Conferencing.TabViewModel
{
    /// <summary>
    /// This class defines the interaction logic for the LobbyViewModel.
    /// The room creation ui will be shown
    /// </summary>
    public class LobbyViewModel : BindableBase
    {
        #region Private Members
        /// <summary>
        /// Indicates whether we are connected to the Conferencing server
        /// </summary>
        private bool connected;

        /// <summary>
        /// The info string showing the connection state
        /// </summary>
        private string connectionStateInfo = "Not Connected";

        /// <summary>
        /// This variable contains the room name input from the UI
        /// </summary>
        private string roomNameInput;

        /// <summary>
        /// This variable contains the room password input from the UI
        /// </summary>
        private string roomPasswordInput;

        /// <summary>
        /// This variable contains the list of available applications
        /// </summary>
        private ObservableCollection<LSApplication> applications = new ObservableCollection<LSApplication>();

        /// <summary>
        /// This variable contains the selected application from the applications list
        /// </summary>
        private LSApplication selectedApplication;

        /// <summary>
        /// List of room views represented by the room view model
        /// </summary>
        private ObservableCollection<RoomViewModel> roomViews = new ObservableCollection<RoomViewModel>();

        /// <summary>
        /// This command is used to request room creation on the conferencing server
        /// </summary>
        private ICommand createRoomCommand;

        /// <summary>
        /// This command request a connection to the conferencing server
        /// </summary>
        private ICommand connectCommand;

        /// <summary>
        /// This command request disconnecting from the conferencing server
        /// </summary>
        private ICommand disconnectCommand;



        #endregion Private Members

        #region Public Function

        /// <summary>
        /// Subscribes to three static manager events. The owning view must call Destroy, or the
        /// events keep this object alive and keep updating it.
        /// </summary>
        public LobbyViewModel()
        {
            // creates a relayCommand and passes it the function which should be executed when
            // the command gets called
            CreateRoomCommand = new RelayCommand(OnCreateRoom);
            // Connect and Disconnect ignore the command parameter. Only CreateRoom uses it, to
            // reach the LobbyView.
            ConnectCommand = new RelayCommand((param) => OnConnect());
            DisconnectCommand = new RelayCommand((param) => OnDisconnect());

            //set last room name as default input
            RoomNameInput = HolodeckClient.LSSettings.LastSessionName;
            
            //get applications from applicationManager
            UpdateApplicationsList();

            // creates a listeners for any changed on application and roomInfo list
            LSApplicationManager.applicationsChangedListener += OnApplicationsChanged;
            LSConferencingManager.roomInfosChangedListener += OnRoomInfosChanged;
            LSConferencingManager.connectionChangedListener += OnConnectionChanged;
        }

        /// <summary>
        /// called from parent view destroy
        /// </summary>
        public void Destroy()
        {
            //remove listeners
            LSApplicationManager.applicationsChangedListener -= OnApplicationsChanged;
            // Each removal matches a subscription in the constructor. Keep the two lists in step
            // when adding a listener.
            LSConferencingManager.roomInfosChangedListener -= OnRoomInfosChanged;
            LSConferencingManager.connectionChangedListener -= OnConnectionChanged;
        }
        #endregion Public Functions

        #region Public Properties
        /// <summary>
        /// Indicates whether we are connected to the photon server
        /// </summary>
        public bool Connected
        {
            get { return connected; }
            // Bound to the Create Session button's IsEnabled, so rooms can only be created while
            // Connected is true.
            set { SetProperty(ref connected, value); }
        }

        /// <summary>
        /// UI element to show the current connection state
        /// </summary>
        public string ConnectionStateInfo
        {
            // Starts as "Not Connected", the same text the DISCONNECTED case sets.
            get { return connectionStateInfo; }
            set { SetProperty(ref connectionStateInfo, value); }
        }

        /// <summary>
        /// The room name from the UI
        /// </summary>
        public string RoomNameInput
        {
            get { return roomNameInput; }
            set { SetProperty(ref roomNameInput, value); }
        }

        /// <summary>
        /// The room password from the UI
        /// </summary>
        public string RoomPasswordInput
        {
            get { return roomPasswordInput; }
            set { SetProperty(ref roomPasswordInput, value); }
        }

        /// <summary>
        /// List of available applications
        /// </summary>
        public ObservableCollection<LSApplication> Applications
        {
            get { return applications; }
            // UpdateApplicationsList replaces the whole collection, so the ComboBox learns of new
            // entries through this setter, not through collection events.
            set { SetProperty(ref applications, value); }
        }

        /// <summary>
        /// Current selected application
        /// </summary>
        public LSApplication SelectedApplication
        {
            get { return selectedApplication; }
            set { SetProperty(ref selectedApplication, value); }
        }

        /// <summary>
        /// List of rooms already created on the conferencing server
        /// </summary>
        public ObservableCollection<RoomViewModel> RoomViews
        {
            get { return roomViews; }
            set { SetProperty(ref roomViews, value); }
        }
        #endregion Public Properties

        #region Private Functions
        /// <summary>
        /// Called when there are changes in our application list
        /// </summary>
        private void OnApplicationsChanged()
        {
            // the update has to run on the ui thread
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // The manager may raise its event off the UI thread. Invoke is synchronous, so
                // that thread waits until the list is rebuilt.
                UpdateApplicationsList();
            }));
        }

        /// <summary>
        /// Called when there are changes in our roomInfos list 
        /// </summary>
        private void OnRoomInfosChanged()
        {
            // the update has to run on the ui thread
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Exceptions are swallowed. Because UpdateLobby clears the list first, a failure
                // partway through leaves only the rooms added before it.
                try
                {
                    UpdateLobby();
                }
                catch (Exception)
                { }
            }));
        }

        /// <summary>
        /// Called when the connection state changes
        /// </summary>
        private void OnConnectionChanged(LSPhotonConnectionState connectionState)
        {
            // the view model state is changed on the ui thread
            try
            {
                // Any exception from dispatching or updating is swallowed, which leaves the
                // previously shown state in place.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    // Only CONNECTED sets Connected to true. Any state not listed leaves both
                    // Connected and the text unchanged.
                    switch (connectionState)
                    {
                        case LSPhotonConnectionState.DISCONNECTED:
                            Connected = false;
                            ConnectionStateInfo = "Not Connected";
                            break;
                        case LSPhotonConnectionState.DISCONNECTING:
                            Connected = false;
                            ConnectionStateInfo = "Disconnecting";
                            break;
                        case LSPhotonConnectionState.CONNECTING:
                            Connected = false;
                            ConnectionStateInfo = "Connecting";
                            break;
                        case LSPhotonConnectionState.CONNECTED:
                            Connected = true;
                            ConnectionStateInfo = "Connected";
                            break;
                        default:
                            break;
                    }
                }));
            }
            catch (Exception)
            { }
        } 

        /// <summary>
        /// Updates lobby rooms
        /// </summary>
        private void UpdateLobby()
        {
            //if there is currently a room, do not update rooms
            if (LSConferencingManager.CurrentRoom != null)
                return;

            //clear rooms for update
            roomViews.Clear();

            // update local application rooms
            if (LSConferencingManager.rooms.Count > 0)
            {
                // enumerate all available rooms from photon
                foreach (KeyValuePair<string, global::Photon.Realtime.RoomInfo> currentRoom in LSConferencingManager.rooms)
                {
                    // GetLSRoomInfo can return null for a room. Such rooms are left out of the
                    // list and only logged.
                    RoomDescription roomDesc = LSConferencingManager.GetLSRoomInfo(currentRoom.Value);
                    if (roomDesc != null)
                    {
                        //create a roomView
                        RoomViewModel roomView = new RoomViewModel(roomDesc);

                        //add room to list
                        roomViews.Add(roomView);
                    }
                    else
                    {
                        Console.WriteLine("no roomInfo: " + currentRoom.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the list available applications
        /// </summary>
        private void UpdateApplicationsList()
        {
            // update local application list
            Applications = LSApplicationManager.applications;

            //sort applications by name
            if (Applications != null && Applications.Count > 1)
            {
                // Sorting builds a new collection, so the manager's own list is never reordered.
                // With zero or one entry, Applications is the manager's own instance, and null
                // stays null.
                var sorted = Applications.OrderBy(x => x.Name);
                Applications = new ObservableCollection<LSApplication>(sorted);

            }


            //try to select last used app from settings
            string lastUsedApp = HolodeckClient.LSSettings.LastApplicationID;
            // If the saved application is no longer found, the selection is left unchanged.
            // LobbyView then picks the first entry when nothing is selected.
            if (lastUsedApp != "")
            {
                LSApplication app = LSApplicationManager.GetApplication(lastUsedApp);
                if (app != null)
                    SelectedApplication = app;
            }
        }
        #endregion Private Functions

        #region Button Events
        /// <summary>
        /// This variable contains the command which gets executed when the user
        /// clicks the create room button
        /// </summary>
        public ICommand CreateRoomCommand
        {
            get { return createRoomCommand; }
            set { SetProperty(ref createRoomCommand, value); }
        }

        /// <summary>
        /// This variable contains the command which gets executed when the user
        /// clicks the connect button
        /// </summary>
        public ICommand ConnectCommand
        {
            get { return connectCommand; }
            set { SetProperty(ref connectCommand, value); }
        }

        /// <summary>
        /// This variable contains the command which gets executed when the user
        /// clicks the disconnect button
        /// </summary>
        public ICommand DisconnectCommand
        {
            get { return disconnectCommand; }
            set { SetProperty(ref disconnectCommand, value); }
        }

        /// <summary>
        /// Creates a new room on photon server
        /// </summary>
        /// <param name="_parameter"></param>
        public void OnCreateRoom(object _parameter)
        {
            //ensure we have selected an application
            if (SelectedApplication != null)
            {
                //create room on photonserver
                LSConferencingManager.CreateRoom(
                    RoomNameInput,
                    (_parameter as LobbyView).RoomPassword,
                    SelectedApplication.ID);

                //save the room name for later
                HolodeckClient.LSSettings.LastSessionName = RoomNameInput;
                // The constructor uses these saved values to prefill the session name, and
                // UpdateApplicationsList uses them to reselect the application next time.
                HolodeckClient.LSSettings.LastApplicationID = SelectedApplication.ID;
            }
            else
            {
                // Without an application no request is sent and the password is not read.
                LSConsole.WriteLine("No selected application", ConsoleColor.Red);
            }
        }

        /// <summary>
        /// Connects to photon server
        /// </summary>
        public void OnConnect()
        {
            LSConferencingManager.Connect();
        }

        /// <summary>
        /// Disconnects from photon server
        /// </summary>
        public void OnDisconnect()
        {
            LSConferencingManager.Disconnect();
        }
        #endregion Button Events

    }
}
