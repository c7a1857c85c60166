/*
 * Holds one bindable row of a participant's asset queue. The bundle ID and display name are fixed
 * by the constructor, while the import phase and the three progress values are settable. Each
 * write to those passes through BindableBase's SetProperty, so bound views can follow the row as
 * it changes.
 */
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.SceneData.DataGridItems
{
    /// <summary>
    /// One row of a participant's asset queue: the bundle, its import phase and its progress.
    /// </summary>
    public class AssetQueueViewModel : BindableBase
    {
        private string importPhase;
        private float downloadProgress;
        private float copyInMemory;
        private float sceneLoadProgress;

        public AssetQueueViewModel(string bundleID, string displayName)
        {
            BundleID = bundleID;
            DisplayName = displayName;
        }

        /// <summary>
        /// Get-only, so a row stays tied to the bundle it was made for; another bundle needs a new
        /// row.
        /// </summary>
        public string BundleID { get; }
        public string DisplayName { get; }
        public string ImportPhase { get { return importPhase; } set { SetProperty(ref importPhase, value); } }
        public float DownloadProgress { get { return downloadProgress; } set { SetProperty(ref downloadProgress, value); } }
        public float CopyInMemory { get { return copyInMemory; } set { SetProperty(ref copyInMemory, value); } }
        public float SceneLoadProgress { get { return sceneLoadProgress; } set { SetProperty(ref sceneLoadProgress, value); } }
    }
}
