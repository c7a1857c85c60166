/*
 * Kinds of assets, from environments and meshes to PDF files and whiteboards.
 */
namespace HolodeckClient.Asset
{
    public enum LSAssetType
    {
        ENVIRONMENT,
        STATIC,
        KINEMATIC,
        TRACKED,
        MESH_KINEMATIC,
        MESH_STATIC,
        PDF_FILE,
        PRESENTATION_SCREEN,
        WHITEBOARD
    }
}
