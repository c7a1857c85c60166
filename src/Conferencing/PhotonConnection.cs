/*
 * Declares the conferencing enums for connection events, room property keys and connection states.
 * Members without a value count up from the one before, so ROOM_JOINED is 0 and ERROR is 10.
 */
namespace HolodeckClient.Conferencing
{
    public enum LSPhotonEvents
    {
        ROOM_JOINED = 0,
        ROOM_LEFT,
        REMOTE_USER_DISCONNECTED,
        CONNECTION_FAILED,
        CLOSE_SESSION,
        LEAVE_ROOM,
        ROOM_CLOSED,
        ROOM_CREATED,
        SET_HOST_LICENSE_INFO,
        LOG,
        ERROR
    }

    public enum RoomProperties
    {
        APP_NAME = 0,
        APP_ID,
        APP_VERSION,
        APP_HOST_ID,
        LOADED_SCENE,
        SESSION_ID,
        JOINED_USERS,
        PASSWORD,
        HOST_LICENSE_INFO,
    }

    public enum LSPhotonConnectionState
    {
        DISCONNECTED = 0,
        DISCONNECTING,
        CONNECTING,
        CONNECTED,
        /// <summary>
        /// The explicit 8 leaves 4 through 7 unnamed after CONNECTED = 3.
        /// </summary>
        HOST_LICENSE_INFO = 8,
    }
}
