/*
 * Numbered events for application lifecycle, login, tokens and the local user. START_BACKPACK is
 * 1, and each later member is one more than the one before it.
 */
namespace HolodeckClient.Applications
{
    public enum LSApplicationEvent 
    {
        START_BACKPACK = 1, 
        STOP_BACKPACK, 
        REMOVE_BACKPACK,

        START_HOST,
        STOP_HOST,
        REMOVE_HOST,

        LOGIN_DONE,

        GET_TOKEN,
        SET_TOKEN,
        CHANGED_TOKEN,

        GET_LOCAL_USER,
        SET_LOCAL_USER,
        CHANGED_LOCAL_USER,

        TOKEN_INVALIDATED,

        LOGOUT_DONE,

        FAILED_WEBSERVER_CONNECTION,
        CONTINUE_UNVERIFIED,
        SET_AVAILABLE_ROLES,
        USERMANAGER_READY,
        TOKEN_SUCCESSFULL_REFRESHED,
        RUN,
        STOP,
    }
}
