namespace SharedClasses.Backpack.Utils.ApplicationTypes
{
    /// <summary>
    /// Kind of an application on a backpack PC. ApplicationInfo.appType carries the member's name, and both this enum
    /// and ApplicationTypes.ApplicationType parse it, so both hold every name with the same values:
    /// UnityApplication and Unity3D are one kind.
    /// </summary>
    public enum ApplicationType
    {
        UnityApplication = 0,
        AutoUpdater,
        Unreal,
        Streaming,
        Capturing,
        Vive,
        Unknown,
        Unity3D = UnityApplication
    }
}

namespace SharedClasses.Backpack.Interfaces
{
    using Joined = SharedClasses.Backpack.Utils.ApplicationTypes.ApplicationType;

    public static class ApplicationTypes
    {
        /// <summary>
        /// The same kinds as SharedClasses.Backpack.Utils.ApplicationTypes.ApplicationType, under the same names and values.
        /// </summary>
        public enum ApplicationType
        {
            Unity3D = (int)Joined.Unity3D,
            AutoUpdater = (int)Joined.AutoUpdater,
            Unreal = (int)Joined.Unreal,
            Streaming = (int)Joined.Streaming,
            Capturing = (int)Joined.Capturing,
            Vive = (int)Joined.Vive,
            Unknown = (int)Joined.Unknown,
            UnityApplication = Unity3D
        }
    }
}
