namespace GARVEMEX.Session 
{
    /// <summary>
    /// Values are used as _internalEvent in session events.
    /// </summary>
    public enum LSSessionEvent
    {
        SESSION_SNAPSHOT_CREATED = 0,
        SESSION_CREATED,
        SESSION_LOAD,
        SESSION_SAVE,
        SESSION_NEW,
        SESSION_RESET,
        START_RUNNING,
        STOP_RUNNING,
        SESSION_UPDATED
    }
}
