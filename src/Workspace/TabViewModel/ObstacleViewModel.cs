/*
 * Backs the obstacle tab: it holds the form values for a new box or cylinder and the list of
 * existing obstacles, and keeps that list saved as JSON in LSSettings.ObstacleJson. On
 * construction it subscribes to the static local and remote event streams and rebuilds the
 * obstacles from the saved JSON. The create command builds an obstacle from the form fields, adds
 * it to the list, sends an ADD event, hooks its change callback to saving, then saves. A local
 * REMOVE event removes the matching obstacle and saves. A remote GET_OBSTACLE_PARAMS request
 * resends ADD for every obstacle.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using HolodeckClient.Event;
using HolodeckClient.Utils.BaseClasses;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace HolodeckClient.Workspace.TabViewModel
{
    public class ObstacleViewModel : BindableBase
    {
        private ICommand cubeObstacleChosenCommand;
        private ICommand circleObstacleChosenCommand;
        private ICommand createCommand;

        /// <summary>
        /// Picks which form the create command reads: true for a box, false for a cylinder.
        /// </summary>
        private bool cubeCreationActive = true;
        /// <summary>
        /// Form defaults only: a new box is 1 by 1 by 3 at X 0, Z 0 with target radius 3; existing
        /// obstacles keep their own data.
        /// </summary>
        private float cubeLength = 1f;
        private float cubeWidth = 1f;
        private float cubeHeight = 3f;
        private float cubeX;
        private float cubeZ;
        private float cubeRotationY;
        private float cubeTargetRadius = 3f;

        /// <summary>
        /// A new cylinder defaults to radius 1 and height 3 at the origin.
        /// </summary>
        private float circleRadius = 1f;
        private float circleHeight = 3f;
        private float circleX;
        private float circleZ;
        private float circleRotationY;
        private float circleTargetRadius = 3f;

        private ObservableCollection<ObstacleBase> obstacleList = new ObservableCollection<ObstacleBase>();

        /// <summary>
        /// TypeNameHandling.All writes each item's concrete class into the JSON, which
        /// LoadObstacles needs to get CircleObstacleData and CubeObstacleData back out of a
        /// List&lt;ObstacleData&gt;; without it every item would come back as plain ObstacleData
        /// and be skipped.
        /// </summary>
        JsonSerializerSettings jsonConvertSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public bool CubeCreationActive
        {
            get
            {
                return cubeCreationActive;
            }

            set
            {
                SetProperty(ref cubeCreationActive, value, "CubeCreationActive");
            }
        }

        public ICommand CubeObstacleChosenCommand
        {
            get
            {
                return cubeObstacleChosenCommand;
            }

            set
            {
                SetProperty(ref cubeObstacleChosenCommand, value, "CubeObstacleChosenCommand");
            }
        }

        public ICommand CircleObstacleChosenCommand
        {
            get
            {
                return circleObstacleChosenCommand;
            }

            set
            {
                SetProperty(ref circleObstacleChosenCommand, value, "CircleObstacleChosenCommand");
            }
        }

        public ICommand CreateCommand
        {
            get
            {
                return createCommand;
            }

            set
            {
                SetProperty(ref createCommand, value, "CreateCommand");
            }
        }

        public float CubeLength
        {
            get
            {
                return cubeLength;
            }

            set
            {
                SetProperty(ref cubeLength, value, "CubeLength");
            }
        }

        public float CubeWidth
        {
            get
            {
                return cubeWidth;
            }

            set
            {
                SetProperty(ref cubeWidth, value, "CubeWidth");
            }
        }

        public float CubeHeight
        {
            get
            {
                return cubeHeight;
            }

            set
            {
                SetProperty(ref cubeHeight, value, "CubeHeight");
            }
        }

        public float CubeX
        {
            get
            {
                return cubeX;
            }

            set
            {
                SetProperty(ref cubeX, value, "CubeX");
            }
        }

        public float CubeZ
        {
            get
            {
                return cubeZ;
            }

            set
            {
                SetProperty(ref cubeZ, value, "CubeZ");
            }
        }

        public float CubeRotationY
        {
            get
            {
                return cubeRotationY;
            }

            set
            {
                SetProperty(ref cubeRotationY, value, "CubeRotationY");
            }
        }

        public float CubeTargetRadius
        {
            get
            {
                return cubeTargetRadius;
            }

            set
            {
                SetProperty(ref cubeTargetRadius, value, "CubeTargetRadius");
            }
        }

        public float CircleRadius
        {
            get
            {
                return circleRadius;
            }

            set
            {
                SetProperty(ref circleRadius, value, "CircleRadius");
            }
        }

        public float CircleHeight
        {
            get
            {
                return circleHeight;
            }

            set
            {
                SetProperty(ref circleHeight, value, "CircleHeight");
            }
        }

        public float CircleX
        {
            get
            {
                return circleX;
            }

            set
            {
                SetProperty(ref circleX, value, "CircleX");
            }
        }

        public float CircleZ
        {
            get
            {
                return circleZ;
            }

            set
            {
                SetProperty(ref circleZ, value, "CircleZ");
            }
        }

        public float CircleRotationY
        {
            get
            {
                return circleRotationY;
            }

            set
            {
                SetProperty(ref circleRotationY, value, "CircleRotationY");
            }
        }

        public float CircleTargetRadius
        {
            get
            {
                return circleTargetRadius;
            }

            set
            {
                SetProperty(ref circleTargetRadius, value, "CircleTargetRadius");
            }
        }

        public ObservableCollection<ObstacleBase> ObstacleList
        {
            get
            {
                return obstacleList;
            }

            set
            {
                SetProperty(ref obstacleList, value, "ObstacleList");
            }
        }

        public ObstacleViewModel()
        {
            createCommand = new RelayCommand(CreateObstacle);
            // These two commands only switch the form mode; nothing is created until CreateCommand
            // runs.
            cubeObstacleChosenCommand = new RelayCommand((_) => CubeCreationActive = true);
            CircleObstacleChosenCommand = new RelayCommand((_) => CubeCreationActive = false);
            LSEventHandler.remoteEventListener += OnRemoteEvent;
            LSEventHandler.localEventListener += OnLocalEvent;
            // Runs after the subscriptions, and sends an ADD for each stored obstacle while still
            // inside the constructor.
            LoadObstacles();
        }

        private void OnRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            // Replies by resending ADD for each obstacle with its existing id, not SET_PARAM.
            if(_module == LSModule.WORKSPACE && _internalEvent == (int)LSWorkspaceEvent.GET_OBSTACLE_PARAMS)
            {
                foreach (ObstacleBase x in obstacleList)
                {
                    x.AddNotifyRemote();
                }
            }
        }

        private void OnLocalEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            if (_module == LSModule.WORKSPACE && _internalEvent == (int)LSWorkspaceEvent.REMOVE)
            {
                // Matches on the id string sent as the first data item by
                // ObstacleBase.DeleteObstacle; First expects exactly such an obstacle to be in the
                // list.
                var obstacleToDelete = ObstacleList.First(x => x.WorkspaceDescription.id == _data[0].ToString());
                ObstacleList.Remove(obstacleToDelete);
                SaveObstacles();
            }
        }

        void SaveObstacles()
        {
            // Only the data objects are stored, not descriptions or ids, so obstacles loaded later
            // get new GUIDs.
            LSSettings.ObstacleJson = JsonConvert.SerializeObject(obstacleList.Select(x => x.m_obstacleData).ToList<ObstacleData>(), jsonConvertSettings);
            LSSettings.Save();
        }

        void LoadObstacles()
        {
            // Items that are neither cylinder nor box data fall through both branches and are
            // dropped.
            var listObstacles = JsonConvert.DeserializeObject<List<ObstacleData>>(LSSettings.ObstacleJson, jsonConvertSettings);
            foreach (ObstacleData o in listObstacles)
            {
                if(o is CircleObstacleData)
                {
                    CircleObstacleData c = (CircleObstacleData)o;
                    CreateCircleObstacle(c.circleRadius, c.circleHeight, c.positionX, c.positionZ, c.rotationY, c.targetRadius);
                }
                else if (o is CubeObstacleData)
                {
                    CubeObstacleData c = (CubeObstacleData)o;
                    CreateCubeObstacle(c.cubeLength, c.cubeWidth, c.cubeHeight, c.positionX, c.positionZ, c.rotationY, c.targetRadius);
                }
            }
        }

        CubeObstacleViewModel CreateCubeObstacle(float length, float width, float height, float x, float z, float rot, float radius)
        {
            // The initializer setters run before a description exists and before onObstacleChanged
            // is hooked, so they neither send updates nor save.
            var cube = new CubeObstacleViewModel
            {
                CubeLength = length,
                CubeWidth = width,
                CubeHeight = height,
                PositionX = x,
                PositionZ = z,
                RotationY = rot,
                TargetRadius = radius,
            };
            // Order matters: list first, then ADD creates the id, then the save hook, so later
            // edits save but building the obstacle does not.
            ObstacleList.Add(cube);
            cube.AddNotifyRemote();
            cube.onObstacleChanged += SaveObstacles;
            return cube;
        }

        CircleObstacleViewModel CreateCircleObstacle(float radius, float height, float x, float z, float rot, float targetRadius)
        {
            // Same pattern as the box: initializer values are set silently, and the send and save
            // hook come after.
            var circle = new CircleObstacleViewModel
            {
                CircleRadius = radius,
                CircleHeight = height,
                PositionX = x,
                PositionZ = z,
                RotationY = rot,
                TargetRadius = targetRadius,
            };
            ObstacleList.Add(circle);
            circle.AddNotifyRemote();
            circle.onObstacleChanged += SaveObstacles;
            return circle;
        }

        private void CreateObstacle(object param)
        {
            // The mode flag decides which set of form fields is used; the other set is ignored.
            if (CubeCreationActive)
            {
                CreateCubeObstacle(
                    CubeLength,
                    CubeWidth,
                    CubeHeight,
                    CubeX,
                    CubeZ,
                    CubeRotationY,
                    CubeTargetRadius
                );
            }
            else
            {
                CreateCircleObstacle(
                    CircleRadius,
                    CircleHeight,
                    CircleX,
                    CircleZ,
                    CircleRotationY,
                    CircleTargetRadius
                );
            }
            // Saves once here because the create helpers never save, which also keeps
            // LoadObstacles from rewriting the JSON it just read.
            SaveObstacles();
        }
    }
}
