/*
 * View model for a cylinder-shaped obstacle: it adds radius and height to the shared obstacle
 * state and turns that state into a workspace description sent on the local event bus. The first
 * AddNotifyRemote call creates the description with a fresh GUID and sends ADD. Later property
 * changes rebuild it under the same id and send SET_PARAM, then fire the change hook that the
 * owning list uses to save.
 */
using System;

using HolodeckClient.Event;
using HolodeckClient.Utils;

namespace HolodeckClient.Workspace.TabViewModel
{
    /// <summary>
    /// Serialized form of a cylinder; the two extra fields sit in the same object as the base
    /// position, rotation and target radius.
    /// </summary>
    class CircleObstacleData : ObstacleData
    {
        public float circleRadius;
        public float circleHeight;
    }

    public class CircleObstacleViewModel : ObstacleBase
    {
        /// <summary>
        /// The cast holds because the InitObstacleData override, run from the base constructor,
        /// always stores a CircleObstacleData.
        /// </summary>
        internal CircleObstacleData circleObstacleData
        {
            get
            {
                return (CircleObstacleData) m_obstacleData;
            }
        }

        public float CircleRadius
        {
            get
            {
                return circleObstacleData.circleRadius;
            }

            set
            {
                // Order per set: store the value, push the rebuilt description, then run the save
                // hook, so saved and sent state match.
                SetProperty(ref circleObstacleData.circleRadius, value, "CircleRadius");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public float CircleHeight
        {
            get
            {
                return circleObstacleData.circleHeight;
            }

            set
            {
                SetProperty(ref circleObstacleData.circleHeight, value, "CircleHeight");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public CircleObstacleViewModel()
        {
            IsCube = false;
            ObstacleImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/HolodeckClient;component/Resources/Icons/NewAsset Cylinder_64px.png"));
        }

        public override void AddNotifyRemote()
        {
            if(WorkspaceDescription == null)
            {
                // The description is built only on the first call; later calls resend ADD with the
                // description as NotifyRemote last rebuilt it. The size vector is (radius, height,
                // radius), so radius 1 and height 3 give (1, 3, 1); Y position is fixed at 0 and
                // only Y rotation is used.
                WorkspaceDescription = new LSWorkspaceDescription(
                    Guid.NewGuid().ToString(),
                    LSWorkspaceType.CYLINDER,
                    "Red",
                    new LSVector3(PositionX, 0, PositionZ),
                    new LSVector3(0, RotationY, 0),
                    new LSVector3(CircleRadius, CircleHeight, CircleRadius),
                    TargetRadius
                );
            }
            LSEventHandler.DispatchLocalEvent(LSModule.WORKSPACE, (int)LSWorkspaceEvent.ADD, WorkspaceDescription);
        }

        public override void NotifyRemote()
        {
            // Without a description nothing is sent, so setters run during object initialisation,
            // before AddNotifyRemote, dispatch nothing.
            if(WorkspaceDescription != null)
            {
                WorkspaceDescription = new LSWorkspaceDescription(
                    WorkspaceDescription.id,
                    LSWorkspaceType.CYLINDER,
                    "Red",
                    new LSVector3(PositionX, 0, PositionZ),
                    new LSVector3(0, RotationY, 0),
                    new LSVector3(CircleRadius, CircleHeight, CircleRadius),
                    TargetRadius
                );
                LSEventHandler.DispatchLocalEvent(LSModule.WORKSPACE, (int)LSWorkspaceEvent.SET_PARAM, WorkspaceDescription);
            }
        }

        protected override void InitObstacleData()
        {
            m_obstacleData = new CircleObstacleData();
        }
    }
}
