// The namespace ApplicationManagerViewModel imports; nothing in it is used.
namespace HolodeckClient.Utils.ErrorHandling
{
}
