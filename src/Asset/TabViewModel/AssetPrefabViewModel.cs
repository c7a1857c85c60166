/*
 * Holds a prefab's name and asset type as change-notifying properties for display; the constructor
 * sets both through their setters.
 */
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Asset.TabViewModel
{
    public class AssetPrefabViewModel : BindableBase
    {
        public string PrefabName
        {
            get { return prefabName; }
            set { SetProperty(ref prefabName, value); }
        }

        public LSAssetType PrefabType
        {
            get { return prefabType; }
            set { SetProperty(ref prefabType, value); }
        }

        private string prefabName;
        private LSAssetType prefabType;

        public AssetPrefabViewModel(string prefabName, LSAssetType prefabType)
        {
            PrefabName = prefabName;
            PrefabType = prefabType;
        }

    }
}
