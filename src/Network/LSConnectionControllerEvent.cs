namespace HolodeckClient.Network
{
    /// <summary>
    /// Events of LSModule.CONNECTION_CONTROLLER.
    /// </summary>
    public enum LSConnectionControllerEvent
    {
        DISCONNECT = 0,
    }
}
