using NetworkCommsDotNet.Connections;
using SharedClasses.Applications;
using SharedClasses.Backpack.Utils;
using SharedClasses.Utils;
using System;

namespace HolodeckClient.RemoteBackpack
{
    /// <summary>
    /// One connected backpack PC: its connection and the latest state it reported.
    /// </summary>
    public class BackpackClient
    {
        public Connection connection;
        public string ID;

        public int version;
        public string winUser;
        public string customUsername;
        public string machineName;
        public string macAddress;
        public bool remoteDesktopEnabled;

        public float remainingPercent;
        public int remainingSeconds;
        public bool onBattery;

        public ApplicationInfo[] applicationInfos;

        /// <summary>
        /// Never null: replaced by the backpack's own when it sends its UnityStartConfig.
        /// </summary>
        public LSUnityStartConfig unityStartConfig = new LSUnityStartConfig();

        public BackpackClient(Connection connection, BackpackInfo info)
        {
            this.connection = connection;
            ID = Guid.NewGuid().ToString();

            version = info.version;
            winUser = info.winUser;
            customUsername = info.customName;
            machineName = info.machineName;
            macAddress = info.macAddress;
            remoteDesktopEnabled = info.remoteDesktopEnabled;
        }

        /// <summary>
        /// The custom name when the backpack has one, else its Windows user.
        /// </summary>
        public string GetDisplayName()
        {
            if (!String.IsNullOrEmpty(customUsername))
                return customUsername;
            return winUser;
        }

        /// <summary>
        /// The installed application with this id, or null.
        /// </summary>
        public ApplicationInfo GetApplicationInfo(string id)
        {
            if (applicationInfos == null)
                return null;
            return Array.Find(applicationInfos, x => x.id == id);
        }
    }
}
