/*
 * Bindable asset holder whose Description setter goes through SetProperty so bound views hear of
 * changes; it also carries a public prefab list, and its Initialize and Destroy do nothing.
 */
using System.Collections.Generic;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Asset
{
    public class LSAsset : BindableBase
    {
        private LSAssetDescription description;

        public LSAssetDescription Description
        {
            get { return description; }
            set { SetProperty(ref this.description, value); }
        }

        public List<LSPrefabDescription> prefabs;

        public void Initialize() { }
        public void Destroy() { }
    }
}
