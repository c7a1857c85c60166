/*
 * The two tracking systems an asset can use: OPTITRACK and VIVE.
 */
namespace HolodeckClient.Asset
{
    public enum LSAssetTrackingType
    {
        OPTITRACK,
        VIVE
    }
}
