/*
 * Lists user rig, input device and tracking choices, each pinning Custom at 99. Vive is 3 here but
 * 1 in InputDevice, so casting between them by number mismatches names.
 */
namespace HolodeckClient.User
{
    public enum UserPrefabType
    {
        DesktopFlying = 0,
        DesktopWalking,
        Oculus,
        Vive,
        XTAL,
        ValveIndex,
        WindowsMR,
        Custom = 99
    }

    public enum InputDevice
    {
        MouseKeyboard = 0,
        Vive,
        OculusTouch,
        PsMoveMotion,
        LeapMotion,
        Touch,
        ViveCosmos,
        WindowsMR,
        ValveIndex,
        Custom = 99
    }

    public enum TrackingType
    {
        None = 0,
        Standard,
        OptiTrack,
        BaseStation,
        OculusSensor,
        InsideOut,
        Custom = 99
    }
}
