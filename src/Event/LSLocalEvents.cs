using HolodeckClient.Log;

namespace HolodeckClient.Event
{
    /// <summary>
    /// Values are sent as integers with local and remote events, so existing members keep their
    /// numbers. PHOTON is pinned to 0 after INVALID = -1, and OBJECT_SLICER falls on 18.
    /// </summary>
    public enum LSModule
    {
        INVALID = -1,
        PHOTON = 0,
        USER,
        ASSET,
        LASERPOINTER,
        CAPTURE,
        WORKSPACE,
        REMOTE_UI,
        INPUT,
        APPLICATION,
        TRANSFORMATION,
        INTERACTION,
        TELEPORT,
        SLICER,
        FLASHLIGHT,
        VARIANT,
        SESSION,
        MEASUREMENT,
        INTERACTABLE_OPTIONS,
        OBJECT_SLICER,
        /// <summary>
        /// Pinned to 20, which leaves 19 unused. SETTINGS follows as 21.
        /// </summary>
        LOCAL_UI = 20,
        SETTINGS,
        CONNECTION_CONTROLLER,
    }

    /// <summary>
    /// Delegate: Local Logic Event raised by some module to inform a local other module
    /// </summary>
    public delegate void LSLocalEvent(LSModule _module, int _internalEvent, params object[] _data);

    /// <summary>
    /// Delegate: Log Event for calling local log on another module
    /// </summary>
    public delegate void LSLogEvent(LSLogMessageType _type, string _msg);
}
