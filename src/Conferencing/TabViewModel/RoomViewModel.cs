using HolodeckClient.Applications;
using HolodeckClient.Conferencing.RoomLogin;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using System;
using System.Windows;
using System.Windows.Input;

namespace HolodeckClient.Conferencing.TabViewModel
{
    /// <summary>
    /// One row of the lobby room list. All values are read once in the constructor and never
    /// refreshed; UpdateLobby rebuilds every row instead.
    /// </summary>
    public class RoomViewModel : BindableBase
    {
        #region Private Functions

        #region Members
        // stores the session name of the room
        private string sessionName = "SessionName";

        // indicated if room is password protected
        private bool isPublic = true;

        // stores the room creator
        private string sessionCreator = "SessionCreator";

        // stores all player states in the format: current/max
        private string playerCountState = "0/10";

        // stores the application name
        private string applicationName = "ApplicationName";

        //stores the applicatoin version
        private string applicationVersion = "AppVersion";

        //stores the applicatoin ID
        private string applicationID;

        /// <summary>
        /// Written as a field in the constructor, before any binding exists, so no change
        /// notification is needed there.
        /// </summary>
        bool canJoin;

        // stores the description of the room
        private RoomDescription m_roomDescription;
        #endregion Members

        #region Functions
        public RoomViewModel(RoomDescription roomDescription)
        {
            // store the room description
            m_roomDescription = roomDescription;

            //creates a execute command and passes the function
            JoinRoomCommand = new RelayCommand((arg) => OnJoin());

            // update our visible properties
            UpdateProperties(roomDescription);

            // Join is allowed only when an application with the room's ID is installed and its
            // version string matches exactly. "1.2" and "1.2.0" count as different. A room whose
            // ID or version fell back to "not set" is never joinable unless an installed value
            // equals that text.
            LSApplication application = LSApplicationManager.GetApplication(ApplicationID);
            if (application != null && application.Version == ApplicationVersion)
                canJoin = true;
            else
                canJoin =  false;
        }

        /// <summary>
        /// This function updates the room properties
        /// </summary>
        /// <param name="roomDescription"></param>
        private void UpdateProperties(RoomDescription roomDescription)
        {
            //store
            m_roomDescription = roomDescription;

            // get the room name
            try
            {
                // Each property falls back to "not set" on its own, so one missing or malformed
                // entry does not blank the others.
                SessionName = roomDescription.Name;
            }
            catch (Exception)
            {
                SessionName = "not set";
            }

            //get the isPublic variable
            IsPublic = string.IsNullOrWhiteSpace(roomDescription.HashedPassword);

            // get the room creator
            try
            {
                // Anything thrown by the lookup or by the cast to string ends in "not set". A
                // value that is null without throwing is shown as empty.
                SessionCreator = (string)roomDescription.CustomProperties[((int)RoomProperties.APP_HOST_ID).ToString()];

            }
            catch (Exception)
            {
                SessionCreator = "not set";
            }

            // get the player count status ( current players/max players )
            PlayerCountState = roomDescription.PlayerCount.ToString() + "/" + roomDescription.MaxPlayerCount.ToString();

            // get the application from the room info
            try
            {
                ApplicationName = (string)roomDescription.CustomProperties[((int)RoomProperties.APP_NAME).ToString()];
            }
            catch (Exception)
            {
                ApplicationName = "not set";
            }

            // get the application version from the room
            try
            {
                ApplicationVersion = (string)roomDescription.CustomProperties[((int)RoomProperties.APP_VERSION).ToString()];
            }
            catch (Exception)
            {
                ApplicationVersion = "not set";
            }

            // get the application ID from the room
            try
            {
                // This ID is used both for the install check and for joining. "not set" here means
                // no installed application will normally match.
                ApplicationID = (string)roomDescription.CustomProperties[((int)RoomProperties.APP_ID).ToString()];
            }
            catch (Exception)
            {
                ApplicationID = "not set";
            }
        }
        #endregion Functions

        #region Get / Set
        /// <summary>
        /// Get / Set for the SessionName
        /// </summary>
        public string SessionName
        {
            get { return sessionName; }
            set { SetProperty(ref sessionName, value); }
        }

        /// <summary>
        /// Get / Set for the isPublic status
        /// </summary>
        public bool IsPublic
        {
            get { return isPublic; }
            set { SetProperty(ref isPublic, value); }
        }

        /// <summary>
        /// Get / Set for the SessionCreator
        /// </summary>
        public string SessionCreator
        {
            get { return sessionCreator; }
            set { SetProperty(ref sessionCreator, value); }
        }

        /// <summary>
        /// Get / Set for the PlayerCount
        /// </summary>
        public string PlayerCountState
        {
            get { return playerCountState; }
            set { SetProperty(ref playerCountState, value); }
        }

        /// <summary>
        /// Get / Set for the application
        /// </summary>
        public string ApplicationName
        {
            get { return applicationName; }
            set { SetProperty(ref applicationName, value); }
        }

        /// <summary>
        /// Get / Set for the application version
        /// </summary>
        public string ApplicationVersion
        {
            get { return applicationVersion; }
            set { SetProperty(ref applicationVersion, value); }
        }

        /// <summary>
        /// Get / Set for the application ID
        /// </summary>
        public string ApplicationID
        {
            get { return applicationID; }
            set { SetProperty(ref applicationID, value); }
        }

        public bool CanJoin
        {
            get { return canJoin; }
            // The setter notifies the binding; use it for any change made after construction.
            set { SetProperty(ref canJoin, value); }
        }
        #endregion Get / Set

        #endregion Private Functions

        #region Members
        /// <summary>
        /// This variable stores the command which will be called when
        /// the join button is clicked
        /// </summary>
        private ICommand joinRoomCommand;
        #endregion Members

        #region Get / Set
        /// <summary>
        /// Get / Set for the JoinRoomCommand
        /// </summary>
        public ICommand JoinRoomCommand
        {
            get { return joinRoomCommand; }
            set { SetProperty(ref joinRoomCommand, value); }
        }
        #endregion Get / Set

        #region Callbacks
        /// <summary>
        /// This function gets called when someone wants to
        /// join a room
        /// </summary>
        public void OnJoin()
        {
            // A room is private when its hashed password is not null, empty or whitespace. Private
            // rooms go through the login dialog; open rooms are joined directly by UniqueName. The
            // version check sits only in the Join button's IsEnabled binding, not here.
            if (!IsPublic)
            {
                // create a login to the room
                LSConferencingRoomLogin loginView = new LSConferencingRoomLogin();
                // Owner makes the dialog stay above the main window and minimize with it.
                // ShowDialog blocks until the dialog closes.
                loginView.Owner = System.Windows.Application.Current.MainWindow;

                // set login room description
                LSConferencingRoomLoginModel viewModel = (LSConferencingRoomLoginModel)loginView.DataContext;
                // The dialog receives the full description, ID and name, because it performs the
                // join itself after the password check.
                viewModel.RoomDescription = m_roomDescription;
                viewModel.ApplicationID = ApplicationID;
                viewModel.SessionName = SessionName;

                // open login window
                loginView.ShowDialog();
            }
            else
                LSConferencingManager.JoinRoom(ApplicationID, m_roomDescription.UniqueName);
            
        }
        #endregion Callbacks
    }
}
