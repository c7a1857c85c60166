/*
 * Shows one child control at a time inside GridRoot and swaps it as the room state changes: a
 * lobby view at start and after leaving a room, a session view after joining. Room joined and left
 * callbacks from LSConferencingManager drive the swaps. Each swap first destroys and removes the
 * old child so that its own listeners are released. The owner must call Destroy to unsubscribe
 * these callbacks, because the static events otherwise keep this view referenced and reacting.
 */
using HolodeckClient.Conferencing.TabViewModel;
using System.Windows;
using System.Windows.Controls;

namespace HolodeckClient.Conferencing.TabView
{
    /// <summary>
    /// This class handles the UI flow between the different sub views
    /// </summary>
    public partial class ConferencingManagerView : UserControl
    {
        #region PrivateFunctions
        private UserControl childView;
        #endregion PrivateFunctions

        #region Public Functions

        public ConferencingManagerView()
        {
            InitializeComponent();

            // adding the default child view
            childView = GetLobbyView();
            GridRoot.Children.Add(childView);

            // subscribing to listeners
            LSConferencingManager.roomJoinedListener += OnRoomJoined;
            LSConferencingManager.roomLeftListener += OnRoomLeft;
        }

        /// <summary>
        /// Picks the room-creation lobby only when there is no invite code and the license is
        /// valid; an invite code or an invalid license leads to the viewer lobby.
        /// </summary>
        UserControl GetLobbyView()
        {
            if (MainWindow.InviteCode == null && MainWindow.HasValidLic)
            {
                return new LobbyView();
            }
            else
            {
                return new ViewerLobbyView();
            }
        }

        internal void Destroy()
        {
            LSConferencingManager.roomJoinedListener -= OnRoomJoined;
            LSConferencingManager.roomLeftListener -= OnRoomLeft;
            RemoveCurrentChildView();
        }
        #endregion Public Functions

        #region RoomListener Functions
        private void OnRoomLeft()
        {
            RemoveCurrentChildView();
            childView = GetLobbyView();
            GridRoot.Children.Add(childView);
        }

        private void OnRoomJoined()
        {
            RemoveCurrentChildView();

            SessionView sessionView = new SessionView();
            SessionViewModel viewModel = sessionView.GetViewModel();
            // If the session view yields no view model, nothing is added, so GridRoot stays empty
            // and childView stays null until the next room event.
            if (viewModel != null)
            {
                viewModel.ApplyModel(LSConferencingManager.CurrentRoom);
                childView = sessionView;

                GridRoot.Children.Add(childView);
            }
            else
                Utils.LSConsole.WriteLine("[OnRoomJoind] could not get ViewModel from SessionView", System.ConsoleColor.Red);
        }

        private void RemoveCurrentChildView()
        {
            if (childView != null)
            {
                //call destroy on the specific control
                if (childView is LobbyView)
                    (childView as LobbyView).Destroy();
                else if (childView is SessionView)
                    (childView as SessionView).Destroy();
                else if (childView is ViewerLobbyView)
                    (childView as ViewerLobbyView).Destroy();

                //remove the control visually
                GridRoot.Children.Remove(childView);
            }
            // Clearing the field means a later call finds null and never destroys or removes the
            // same control twice.
            childView = null;
        }
        #endregion RoomListener Functions
    }
}
