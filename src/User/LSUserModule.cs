/*
 * Defines the user module's event codes, caching options and user roles.
 */
namespace HolodeckClient.User
{
    /// <summary>
    /// Codes count up from USER_ADDED = 0 to CONNECTION_STATE = 25, so inserting a member shifts
    /// every value after it.
    /// </summary>
    public enum LSUserEvent
    {
        USER_ADDED,
        USER_ASSIGN,
        USER_ASSIGNED,
        USER_REMOVE,
        USER_REMOVED,
        USER_CHANGE_VOICE_TRANSMIT,
        USER_CHANGED_VOICE_TRANSMIT,
        USER_MUTE,
        USER_MUTED,
        USER_CHANGE_MOTIVE_ID,
        USER_CHANGED_MOTIVE_ID,
        USER_CHANGE_SERVERDOMAIN,
        USER_TOGGLE_CONTROLLER_MESH,
        USER_CHANGE_TRANSFORM,
        GET_USER_INFO,
        USER_ASSIGN_IMAGE,
        USER_ASSIGNED_IMAGE,
        USER_GET_IMAGE,
        USER_SPECTATE,
        USER_ASSIGNED_ROLE,
        SET_WORKSPACE_COLOR,
        INVITED_USER_JOINED,
        INVITED_USER_LEFT,
        WEBSERVER_URL_CHANGED,
        LS_USER_LOGOUT,
        CONNECTION_STATE
    }

    /// <summary>
    /// None is 0 and so is the default of an unset field.
    /// </summary>
    public enum CachingType
    {
        None,
        Encrypted,
        All
    }

    /// <summary>
    /// Each value is a duration in minutes, e.g. _2_hours = 2 × 60 = 120 and _7_days = 7 × 1440 =
    /// 10080.
    /// </summary>
    public enum CachingTime
    {
        _15_min = 15,
        _2_hours = 120,
        _5_hours = 300,
        _8_hours = 480,
        _12_hours = 720,
        _24_hours = 1440,
        _2_days = 2880,
        _7_days = 10080,
        _30_days = 43200,
    }

    /// <summary>
    /// ADMINISTRATOR is 0, so an unset role defaults to it.
    /// </summary>
    public enum LSUserRole
    {
        ADMINISTRATOR = 0,
        PRESENTER,
        GUEST
    }
}
