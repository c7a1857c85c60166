/*
 * Collider shapes for assets; BOX is currently the only member.
 */
namespace HolodeckClient.Asset
{
    public enum LSColliderType
    {
        BOX
    }
}
