/*
 * Backs one model asset view. Initialize copies the description fields and builds one prefab view
 * model per prefab. AddInstance and ClearInstances, called by the asset-manager view model,
 * maintain a list of instance view models and a matching count. Commands toggle the details,
 * prefabs and instances sections, load one more copy of the bundle, or unload all its instances;
 * the last two act only while the application is running. Handlers for the two manager events are
 * added in the constructor, removed in Destroy, and run on the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Asset.TabViewModel
{
    public class ModelViewModel : BindableBase
    {
        public bool ShowDetails { get { return showDetails; } set { SetProperty(ref showDetails, value); } }
        public bool ShowPrefabs { get { return showPrefabs; } set { SetProperty(ref showPrefabs, value); } }
        public bool ShowInstances { get { return showInstances; } set { SetProperty(ref showInstances, value); } }
        public ObservableCollection<AssetPrefabViewModel> PrefabViewModels { get { return prefabViewModels; } set { SetProperty(ref prefabViewModels, value); } }
        public ObservableCollection<AssetInstanceViewModel> InstanceViewModels { get { return instanceViewModels; } set { SetProperty(ref instanceViewModels, value); } }
        public string Image { get { return image; } set { SetProperty(ref image, value); } }
        public string DisplayName { get { return displayName; } set { SetProperty(ref displayName, value); } }
        public string BundleName { get { return bundleName; } set { SetProperty(ref bundleName, value); } }
        public string ExporterVersion { get { return exporterVersion; } set { SetProperty(ref exporterVersion, value); } }
        public string ExportDate { get { return exportDate; } set { SetProperty(ref exportDate, value); } }
        public int InstanceCount { get { return instanceCount; } set { SetProperty(ref instanceCount, value); } }

        public LSAssetType RootType { get { return rootType; } set { SetProperty(ref rootType, value); } }
        public string BundleID { get { return bundleID; } set { SetProperty(ref bundleID, value); } }
        /// <summary>
        /// The getter reads the manager directly, not the backing field. The setter writes the
        /// field through SetProperty, which gives bindings their change notification; the field
        /// itself is never returned.
        /// </summary>
        public bool IsApplicationRunning { get { return LSAssetManager.ApplicationRunning; } set { SetProperty(ref isApplicationRunning, value); } }
        public bool IsConnected { get { return isConnected; } set { SetProperty(ref isConnected, value); } }
        public ICommand DropdownStateCommand { get { return dropdownStateCommand; } set { SetProperty(ref dropdownStateCommand, value); } }
        public ICommand AddAssetCommand { get { return addAssetCommand; } set { SetProperty(ref addAssetCommand, value); } }
        public ICommand RemoveAllInstances { get { return removeAllInstances; } set { SetProperty(ref removeAllInstances, value); } }


        private bool showDetails = false;

        private bool showPrefabs = false;

        private bool showInstances = false;

        /// <summary>
        /// Only Initialize adds to this list, so calling Initialize twice on one instance would
        /// list each prefab twice.
        /// </summary>
        private ObservableCollection<AssetPrefabViewModel> prefabViewModels = new ObservableCollection<AssetPrefabViewModel>();

        private ObservableCollection<AssetInstanceViewModel> instanceViewModels = new ObservableCollection<AssetInstanceViewModel>();

        private string image;

        private string displayName;

        private string bundleName;

        private string exporterVersion;

        private string exportDate;

        /// <summary>
        /// Kept apart from InstanceViewModels.Count. AddInstance increments it and ClearInstances
        /// zeroes it, so the two stay equal only while those methods are the only ones that change
        /// the list.
        /// </summary>
        private int instanceCount = 0;

        private LSAssetType rootType;

        private string bundleID;

        private bool isApplicationRunning;

        private bool isConnected;

        private ICommand dropdownStateCommand;

        private ICommand addAssetCommand;

        private ICommand removeAllInstances;

        public ModelViewModel()
        {
            DropdownStateCommand = new RelayCommand<string>((arg) => { OnChangeDropdown(arg); });
            AddAssetCommand = new RelayCommand<string>((arg) => { OnAddAsset(arg); });
            RemoveAllInstances = new RelayCommand<string>((arg) => { OnRemoveAllInstances(arg); });
            IsConnected = LSAssetManager.IsConnected;
            LSAssetManager.applicationConnectionChangedListener += OnApplicationRunningChanged;
            LSAssetManager.assetServerConnectionChangedListener += OnAssetServerConnectionChanged;
        }

        public void Destroy()
        {
            LSAssetManager.applicationConnectionChangedListener -= OnApplicationRunningChanged;
            LSAssetManager.assetServerConnectionChangedListener -= OnAssetServerConnectionChanged;
        }

        internal void Initialize(LSAsset asset)
        {
            Image = asset.Description.Image;
            DisplayName = asset.Description.DisplayName;
            BundleName = asset.Description.BundleName;
            // Same exact date format as the environment view: the text is converted to local time
            // and shown as day.month.year, and text that does not match throws before the prefabs
            // are built.
            ExportDate = DateTime.ParseExact(asset.Description.Date, "yyyy-MM-ddTHH:mm:ss.fffffffzzz", System.Globalization.CultureInfo.InvariantCulture).ToString("dd.MM.yyyy");
            ExporterVersion = asset.Description.ExporterVersion;
            RootType = asset.Description.RootType;
            BundleID = asset.Description.Id;

            // Builds one prefab view model per entry, in the order of asset.prefabs.
            for (int i = 0; i < asset.prefabs.Count; i++)
            {
                AssetPrefabViewModel apvm = new AssetPrefabViewModel(asset.prefabs[i].displayName, asset.prefabs[i].prefabType);
                PrefabViewModels.Add(apvm);
            }

            IsApplicationRunning = LSAssetManager.ApplicationRunning;
        }

        #region Instances

        /// <summary>
        /// Each loaded instance of this bundle gets its own view model. For example, after a clear
        /// and three calls, the list holds three entries and InstanceCount is 3.
        /// </summary>
        internal void AddInstance(LSAssetManager.LoadedAsset loadedAsset)
        {
            AssetInstanceViewModel vm = new AssetInstanceViewModel(loadedAsset);
            InstanceViewModels.Add(vm);
            InstanceCount = InstanceCount + 1;
            IsApplicationRunning = LSAssetManager.ApplicationRunning;
        }

        internal void ClearInstances()
        {
            // The instance view models are simply dropped; they subscribe to no manager events, so
            // nothing needs to be detached.
            InstanceViewModels.Clear();
            InstanceCount = 0;
            IsApplicationRunning = LSAssetManager.ApplicationRunning;
        }

        #endregion

        #region Listener

        private void OnApplicationRunningChanged(bool isRunning)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { IsApplicationRunning = isRunning; }));
        }

        /// <summary>
        /// Ignores the event argument and reads LSAssetManager.IsConnected again instead.
        /// </summary>
        private void OnAssetServerConnectionChanged(bool isConnected)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { IsConnected = LSAssetManager.IsConnected; }));
        }
        #endregion

        /// <summary>
        /// Unloads every instance of the bundle passed as the command argument, only while the
        /// application is running.
        /// </summary>
        private void OnRemoveAllInstances(string bundleID)
        {
            if (LSAssetManager.ApplicationRunning)
            {
                LSConsole.WriteLine("OnRemoveAllInstances: " + bundleID, ConsoleColor.Gray);
                LSAssetManager.UnloadAllAssets(bundleID);
            }
        }

        /// <summary>
        /// Asks the manager to load one more instance of the bundle, only while the application is
        /// running.
        /// </summary>
        private void OnAddAsset(string bundleID)
        {
            if (LSAssetManager.ApplicationRunning)
            {
                LSConsole.WriteLine("OnAddAsset: " + bundleID, ConsoleColor.Gray);
                LSAssetManager.LoadAsset(bundleID);
            }
        }

        /// <summary>
        /// The argument names the section to toggle. For example "ShowPrefabs" flips ShowPrefabs
        /// from false to true; any other string is ignored.
        /// </summary>
        private void OnChangeDropdown(string propertyName)
        {
            if (propertyName == "ShowDetails")
            {
                ShowDetails = !ShowDetails;
            }
            else if (propertyName == "ShowPrefabs")
            {
                ShowPrefabs = !ShowPrefabs;
            }
            else if (propertyName == "ShowInstances")
            {
                ShowInstances = !ShowInstances;
            }
        }
    }
}
