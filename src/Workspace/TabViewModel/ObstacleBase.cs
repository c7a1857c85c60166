/*
 * Base view model shared by box and cylinder obstacles. Position, Y rotation, target radius and
 * the shape flag live in an ObstacleData object; subclasses swap in their own derived type through
 * InitObstacleData, and the obstacle list serializes that object as it is. Each editable setter
 * stores the value, calls the virtual NotifyRemote, then runs onObstacleChanged. Deleting only
 * sends a REMOVE event carrying the description id and leaves the actual removal to whoever
 * handles that event.
 */
using System;

using HolodeckClient.Event;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;

using System.Windows.Input;
using System.Windows.Media;

namespace HolodeckClient.Workspace.TabViewModel
{
    /// <summary>
    /// A plain field bag, so JSON serialization captures the whole obstacle; a new obstacle starts
    /// at the origin with target radius 3.
    /// </summary>
    class ObstacleData
    {
        public bool isCube = false;
        public float rotationY = 0;
        public float positionX = 0;
        public float positionZ = 0;
        public float targetRadius = 3;
    }

    public class ObstacleBase : BindableBase
    {
        /// <summary>
        /// Internal so the obstacle list can serialize it directly.
        /// </summary>
        internal ObstacleData m_obstacleData;
        ImageSource obstacleImage;
        ICommand deleteCommand;
        LSWorkspaceDescription workspaceDescription;
        /// <summary>
        /// Set by the owning list after creation; until then it is null and setters run no hook.
        /// </summary>
        internal Action onObstacleChanged;

        public bool IsCube
        {
            get
            {
                return m_obstacleData.isCube;
            }
            // Unlike the other setters, this one neither notifies remote nor runs the save hook.
            set
            {
                SetProperty(ref m_obstacleData.isCube, value , "IsCube");
            }
        }

        public float TargetRadius
        {
            get
            {
                return m_obstacleData.targetRadius;
            }

            set
            {
                SetProperty(ref m_obstacleData.targetRadius, value, "TargetRadius");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public float RotationY
        {
            get
            {
                return m_obstacleData.rotationY;
            }

            set
            {
                SetProperty(ref m_obstacleData.rotationY, value, "RotationY");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public float PositionX
        {
            get
            {
                return m_obstacleData.positionX;
            }

            set
            {
                SetProperty(ref m_obstacleData.positionX, value, "PositionX");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public float PositionZ
        {
            get
            {
                return m_obstacleData.positionZ;
            }

            set
            {
                SetProperty(ref m_obstacleData.positionZ, value, "PositionZ");
                NotifyRemote();
                onObstacleChanged?.Invoke();
            }
        }

        public ImageSource ObstacleImage
        {
            get
            {
                return obstacleImage;
            }

            set
            {
                SetProperty(ref obstacleImage, value, "ObstacleImage");
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return deleteCommand;
            }

            set
            {
                SetProperty(ref deleteCommand, value, "DeleteCommand");
            }
        }

        public LSWorkspaceDescription WorkspaceDescription
        {
            get
            {
                return workspaceDescription;
            }

            set
            {
                SetProperty(ref workspaceDescription, value, "WorkspaceDescription");
            }
        }

        public ObstacleBase()
        {
            DeleteCommand = new RelayCommand(DeleteObstacle);
            // The virtual call runs the subclass override before the subclass constructor body,
            // which is why subclass constructors can set IsCube and read their typed data.
            InitObstacleData();
        }

        protected virtual void InitObstacleData()
        {
            m_obstacleData = new ObstacleData();
        }

        private void DeleteObstacle(object obj)
        {
            // Needs AddNotifyRemote to have run, since it reads WorkspaceDescription.id;
            // ObstacleViewModel's local REMOVE handler removes the obstacle and saves.
            LSEventHandler.DispatchLocalEvent(LSModule.WORKSPACE, (int)LSWorkspaceEvent.REMOVE, WorkspaceDescription.id);
        }

        /// <summary>
        /// Both are no-ops here; the shape subclasses supply the real dispatching.
        /// </summary>
        public virtual void AddNotifyRemote() { }
        public virtual void NotifyRemote() { }
    }
}
