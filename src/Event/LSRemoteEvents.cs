namespace HolodeckClient.Event
{
    /// <summary>
    /// Delegate: Remote Logic Event raised by some module to inform a remote other module
    /// </summary>
    public delegate void LSRemoteEvent(LSModule _module, int _internalEvent, params object[] _data);

    /// <summary>
    /// Members are numbered 0 to 5 without gaps. The explicit 4 and 5 match what implicit numbering
    /// would give.
    /// </summary>
    public enum LSRemoteUIEvent
    {
        CONNECTED,
        DISCONNECTED,
        CONFIGURATION_CHANGED,
        REMOTEBACKPACK_UNITY_STARTCONFIG_CHANGED,
        APPLICATION_STATE_CHANGED = 4,
        WORKSPACE_CHANGED = 5,
    }
}
