/*
 * View model for a box-shaped obstacle: it adds length, width and height to the shared obstacle
 * state and turns that state into a workspace description sent on the local event bus. The first
 * AddNotifyRemote call creates the description under a new GUID and sends ADD. After that, every
 * setter rebuilds it under the same id, sends SET_PARAM and runs the change hook that the owning
 * list uses to save.
 */
using System;

using HolodeckClient.Event;
using HolodeckClient.Utils;

namespace HolodeckClient.Workspace.TabViewModel
{
    /// <summary>
    /// Serialized form of a box; the three size fields sit beside the inherited base fields in one
    /// object.
    /// </summary>
    class CubeObstacleData : ObstacleData
    {
        public float cubeLength;
        public float cubeWidth;
        public float cubeHeight;
    }

    public class CubeObstacleViewModel : ObstacleBase
    {
        /// <summary>
        /// The cast is valid because InitObstacleData below, run from the base constructor, always
        /// stores a CubeObstacleData.
        /// </summary>
        internal CubeObstacleData cubeObstacleData
        {
            get
            {
                return (CubeObstacleData) m_obstacleData;
            }
        }

        public float CubeLength
        {
            get
            {
                return cubeObstacleData.cubeLength;
            }
            set
            {
                // Store the value first, then push the rebuilt description, then run the save
                // hook.
                SetProperty(ref cubeObstacleData.cubeLength, value, "CubeLength");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public float CubeWidth
        {
            get
            {
                return cubeObstacleData.cubeWidth;
            }
            set
            {
                SetProperty(ref cubeObstacleData.cubeWidth, value, "CubeWidth");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public float CubeHeight
        {
            get
            {
                return cubeObstacleData.cubeHeight;
            }
            set
            {
                SetProperty(ref cubeObstacleData.cubeHeight, value, "CubeHeight");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public CubeObstacleViewModel()
        {
            IsCube = true;
            ObstacleImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/HolodeckClient;component/Resources/Icons/NewAsset_64px.png"));
        }

        public override void AddNotifyRemote()
        {
            if (WorkspaceDescription == null)
            {
                // The size vector is ordered (length, height, width), so length maps to X, height
                // to Y and width to Z; length 2, width 1, height 3 give (2, 3, 1). The id is made
                // once and kept for every later SET_PARAM.
                WorkspaceDescription = new LSWorkspaceDescription(
                    Guid.NewGuid().ToString(),
                    LSWorkspaceType.CUBE,
                    "Red",
                    new LSVector3(PositionX, 0, PositionZ),
                    new LSVector3(0, RotationY, 0),
                    new LSVector3(CubeLength, CubeHeight, CubeWidth),
                    TargetRadius
                );
            }
            LSEventHandler.DispatchLocalEvent(LSModule.WORKSPACE, (int)LSWorkspaceEvent.ADD, WorkspaceDescription);
        }

        public override void NotifyRemote()
        {
            // Does nothing before AddNotifyRemote has created the description, which keeps
            // initializer setters from sending updates.
            if (WorkspaceDescription != null)
            {
                WorkspaceDescription = new LSWorkspaceDescription(
                    WorkspaceDescription.id,
                    LSWorkspaceType.CUBE,
                    "Red",
                    new LSVector3(PositionX, 0, PositionZ),
                    new LSVector3(0, RotationY, 0),
                    new LSVector3(CubeLength, CubeHeight, CubeWidth),
                    TargetRadius
                );
                LSEventHandler.DispatchLocalEvent(LSModule.WORKSPACE, (int)LSWorkspaceEvent.SET_PARAM, WorkspaceDescription);
            }
        }

        protected override void InitObstacleData()
        {
            m_obstacleData = new CubeObstacleData();
        }
    }
}
