/*
 * Keeps two bound lists of asset views, environments and models, in step with LSAssetManager. The
 * constructor subscribes to three manager events, and Destroy removes those subscriptions and
 * destroys the views. A change to the asset database throws away every view and rebuilds them in
 * display-name order. A change to the loaded instances clears every view's instances and re-adds
 * them from LSAssetManager.loadedAssets. Each handler runs its work through the WPF dispatcher,
 * because bound ObservableCollections and properties must be changed on the UI thread.
 */
using HolodeckClient.Asset.TabView;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace HolodeckClient.Asset.TabViewModel
{
    public class AssetManagerViewModel : BindableBase
    {
        private bool isConnected;
        public ObservableCollection<EnvironmentView> EnvAssets { get { return envAssets; } set { SetProperty(ref envAssets, value); } }
        public ObservableCollection<ModelView> ModelAssets { get { return modelAssets; } set { SetProperty(ref modelAssets, value); } }
        public bool IsConnected { get { return isConnected; } set { SetProperty(ref isConnected, value); } }


        private ObservableCollection<EnvironmentView> envAssets = new ObservableCollection<EnvironmentView>();
        private ObservableCollection<ModelView> modelAssets = new ObservableCollection<ModelView>();

        public AssetManagerViewModel()
        {
            IsConnected = LSAssetManager.IsConnected;
            LSAssetManager.assetsDBChangedListener += OnAssetsChanged;
            LSAssetManager.loadedAssetsChangedListener += OnLoadedAssetsChanged;
            LSAssetManager.assetServerConnectionChangedListener += OnAssetServerConnectionChanged;
        }

        public void Destroy()
        {
            // Views are torn down first, then the three handlers are removed, so the manager stops
            // calling into this instance.
            ClearDestroyAllViews();
            LSAssetManager.assetsDBChangedListener -= OnAssetsChanged;
            LSAssetManager.loadedAssetsChangedListener -= OnLoadedAssetsChanged;
            LSAssetManager.assetServerConnectionChangedListener -= OnAssetServerConnectionChanged;
        }

        /// <summary>
        /// Calls Destroy on every non-null view before emptying both lists; clearing alone would
        /// drop the views without calling their Destroy.
        /// </summary>
        public void ClearDestroyAllViews()
        {
            for (int i = 0; i < envAssets.Count; i++)
            {
                if (envAssets[i] != null)
                    envAssets[i].Destroy();
            }
            envAssets.Clear();

            for (int i = 0; i < modelAssets.Count; i++)
            {
                if (modelAssets[i] != null)
                    modelAssets[i].Destroy();
            }
            modelAssets.Clear();
        }

        /// <summary>
        /// Full rebuild. Both lists are emptied first, so a null or empty asset list leaves no
        /// views at all. Rebuilt views carry no instances; those come only from
        /// OnLoadedAssetsChanged.
        /// </summary>
        private void UpdateAssetViews(List<LSAsset> assets)
        {
            ClearDestroyAllViews();

            if (assets == null || assets.Count <= 0)
                return;

            // Stable sort by display name, so for example "Table" and then "Chair" are added as
            // Chair, then Table, each into its own list.
            var assetsAlphabetically = assets.OrderBy(asset => asset.Description.DisplayName);

            foreach (var asset in assetsAlphabetically)
            {
                AddAsset(asset);
            }
        }

        private void AddAsset(LSAsset asset) 
        {
            // Anything whose root type is not ENVIRONMENT becomes a ModelView.
            if (asset.Description.RootType == LSAssetType.ENVIRONMENT)
            {
                EnvironmentView envView = new EnvironmentView(asset);
                EnvAssets.Add(envView);
            }
            else
            {
                ModelView modelView = new ModelView(asset);
                ModelAssets.Add(modelView);
            }
        }

        /// <summary>
        /// Each view is cleared inside its own try, so one failing view does not stop the others
        /// from being cleared; failures are only logged in red.
        /// </summary>
        private void ClearAllInstancesFromAllAssetViews()
        {
            for (int i = 0; i < EnvAssets.Count; i++)
            {
                try { EnvAssets[i].GetViewModel().ClearInstances(); }
                catch (Exception e) { LSConsole.WriteLine("[ClearAllInstancesFromAllAssetViews] EnvAssets catch: " + e, ConsoleColor.Red); }
            }

            for (int i = 0; i < ModelAssets.Count; i++)
            {
                try { ModelAssets[i].GetViewModel().ClearInstances(); }
                catch (Exception e) { LSConsole.WriteLine("[ClearAllInstancesFromAllAssetViews] ModelAssets catch: " + e, ConsoleColor.Red); }
            }
        }

        /// <summary>
        /// Finds the model view whose BundleID equals the asset's Description.Id and returns the
        /// first match. It searches only the model list and returns null for a null asset or when
        /// nothing matches.
        /// </summary>
        private ModelView GetAssetView(LSAsset asset)
        {
            if (asset == null)
                return null;

            try 
            {
                for (int i = 0; i < modelAssets.Count; i++)
                {
                    if (modelAssets[i].GetViewModel().BundleID == asset.Description.Id)
                        return modelAssets[i];
                }
            }
            catch (Exception e) { LSConsole.WriteLine("[GetAssetView] catch: " + e, ConsoleColor.Red); }
            if (asset != null && asset.Description != null)
                LSConsole.WriteLine("[GetAssetView] no asset view with ID: " + asset.Description.Id, ConsoleColor.Red);
            return null;
        }

        /// <summary>
        /// Environment counterpart of GetAssetView: it searches only envAssets by BundleID and logs
        /// and returns null when nothing matches.
        /// </summary>
        private EnvironmentView GetEnvironmentView(LSAsset asset)
        {
            try 
            {
                for (int i = 0; i < envAssets.Count; i++)
                {
                    if (envAssets[i].GetViewModel().BundleID == asset.Description.Id)
                        return envAssets[i];
                }
            }
            catch (Exception e) { LSConsole.WriteLine("[GetEnvironmentView] catch: " + e, ConsoleColor.Red); }
            LSConsole.WriteLine("[GetEnvironmentView] no asset view with ID: " + asset.Description.Id, ConsoleColor.Red);
            return null;
        }

        private void OnAssetServerConnectionChanged(bool isConnected)
        {
            // Runs synchronously on the UI thread so the bound IsConnected changes there.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { IsConnected = isConnected; }));
        }

        #region LSAssetManager Listener

        private void OnAssetsChanged(List<LSAsset> assets)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { UpdateAssetViews(assets); }));
        }

        /// <summary>
        /// Rebuilds all instance lists from scratch instead of working out what changed. Every view
        /// is cleared, then each entry in loadedAssets is added to the view of its bundle.
        /// </summary>
        private void OnLoadedAssetsChanged()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                ClearAllInstancesFromAllAssetViews();

                foreach (string instanceID in LSAssetManager.loadedAssets.Keys) 
                {
                    // If the bundle is unknown, asset is null and falls into the else branch.
                    // GetAssetView then returns null, so that instance is skipped and no view
                    // shows it.
                    var asset = LSAssetManager.GetAsset(LSAssetManager.loadedAssets[instanceID].BundleID);
                    if (asset != null && asset.Description.RootType == LSAssetType.ENVIRONMENT)
                    {
                        var view = GetEnvironmentView(asset);
                        if (view != null)
                            view.GetViewModel().AddInstance(LSAssetManager.loadedAssets[instanceID]);
                    }
                    else
                    {
                        var view = GetAssetView(asset);
                        if (view != null)
                            view.GetViewModel().AddInstance(LSAssetManager.loadedAssets[instanceID]);
                    }
                }
            }));
        }
        #endregion
    }
}
