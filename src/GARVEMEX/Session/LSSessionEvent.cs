namespace GARVEMEX.Session 
{
    /// <summary>
    /// Values 0 to 4 are used as _internalEvent in session events.
    /// </summary>
    public enum LSSessionEvent
    {
        SESSION_SNAPSHOT_CREATED = 0,
        SESSION_CREATED,
        SESSION_LOAD,
        SESSION_SAVE,
        SESSION_NEW
    }
}
