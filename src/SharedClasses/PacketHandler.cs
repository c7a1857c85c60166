namespace SharedClasses.Backpack.Interfaces
{
    public class PacketHandler
    {
        /// <summary>
        /// Packets between the control center and the backpacks. The member names are the packet types on the wire.
        /// </summary>
        public enum PacketHandlerID
        {
            GetBackpackInfo,
            GetPowerStatus,
            GetApplicationInfo,
            RestartLeapMotion,
            StartService,
            StopService,
            RemoteDesktopConnectionInfo,
            Command,
            UnityStartConfig,
            UpdateGuardian,
            ReceiveLogs,
            RestartWindows,
            ShutdownWindows,
            DeleteApp,
            StartApp,
            StopApp,
            VRSETTINGS_CHAPERONE_REQUEST,
            VRSETTINGS_CHAPERONE,
            DOWNLOAD_APPLICATION,
            GET_LOG,
        }
    }
}
