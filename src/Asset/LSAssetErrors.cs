/*
 * Asset error codes, with unknown as zero and explicit values up to 3.
 */
namespace HolodeckClient.Asset
{
    public enum LSAssetErrors
    {
        UNKNOWN_ERROR = 0,
        BAD_PASSWORD = 1,
        UNSUPPORTED_VERSION = 2,
        SERVER_ERROR = 3,
    }
}
