namespace HolodeckClient.Asset
{
    /// <summary>
    /// One prefab of a bundle, as listed in the web server's asset list.
    /// </summary>
    public class LSPrefabDescription
    {
        public string displayName;
        public LSAssetType prefabType;
    }
}
