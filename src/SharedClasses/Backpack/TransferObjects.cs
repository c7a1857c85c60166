namespace SharedClasses.Backpack.Utils
{
    /// <summary>
    /// What a backpack PC says about itself: sent with "BackpackConnected" and as the reply to GetBackpackInfo.
    /// </summary>
    public class BackpackInfo
    {
        public int version;
        public string winUser;
        public string customName;
        public string machineName;
        public string macAddress;
        public bool remoteDesktopEnabled;
    }

    /// <summary>
    /// Battery state of a backpack PC, the reply to GetPowerStatus.
    /// </summary>
    public class PowerStatusInfo
    {
        /// <summary>Charge as a fraction from 0 to 1.</summary>
        public float remainingPercent;
        /// <summary>Seconds of battery left; -1 while charging.</summary>
        public int remainingSeconds;
        public bool onBattery;
    }

    /// <summary>
    /// One application installed on a backpack PC; an array of them is the reply to GetApplicationInfo.
    /// </summary>
    public class ApplicationInfo
    {
        public string id;
        public string name;
        /// <summary>The application's version; for AutoUpdater entries the download percentage.</summary>
        public string version;
        public bool isRunning;
        /// <summary>The name of an ApplicationType member.</summary>
        public string appType;
    }
}
