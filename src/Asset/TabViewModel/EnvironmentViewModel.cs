/*
 * Backs one environment asset view. Initialize copies the asset description into bound properties,
 * and the asset-manager view model switches IsLoaded through AddInstance and ClearInstances.
 * Unlike the model view model, it keeps no list of instances, only whether one is loaded. The
 * constructor subscribes to two manager events and Destroy removes them. AddAssetCommand asks the
 * manager to load the bundle whose ID arrives as the command argument.
 */
using System;
using System.Windows.Input;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Asset.TabViewModel
{
    public class EnvironmentViewModel : BindableBase
    {
        public string Image { get { return image; } set { SetProperty(ref image, value); } }
        public string DisplayName { get { return displayName; } set { SetProperty(ref displayName, value); } }
        public string ExporterVersion { get { return exporterVersion; } set { SetProperty(ref exporterVersion, value); } }
        public string ExportDate { get { return exportDate; } set { SetProperty(ref exportDate, value); } }
        public bool IsLoaded { get { return isLoaded; } set { SetProperty(ref isLoaded, value); } }
        public string BundleID { get { return bundleID; } set { SetProperty(ref bundleID, value); } }

        public bool IsApplicationRunning { get { return isApplicationRunning; } set { SetProperty(ref isApplicationRunning, value); } }
        public bool IsConnected { get { return isConnected; } set { SetProperty(ref isConnected, value); } }

        public ICommand AddAssetCommand { get { return addAssetCommand; } set { SetProperty(ref addAssetCommand, value); } }

        private string image;

        private string displayName;

        private string exporterVersion;

        private string exportDate;

        private bool isLoaded;

        private string bundleID;

        private bool isApplicationRunning;

        private bool isConnected;

        private ICommand addAssetCommand;

        public EnvironmentViewModel()
        {
            AddAssetCommand = new RelayCommand<string>((arg) => { OnAddAsset(arg); });
            // Starts from the manager's current connection state; later changes arrive through
            // OnAssetServerConnectionChanged.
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
            BundleID = asset.Description.Id;
            // The date text must match this pattern exactly, with seven fractional digits and a
            // UTC offset, or ParseExact throws and the remaining fields are not set. The offset is
            // applied and the value converted to local time before it is formatted as
            // day.month.year, so the day shown can differ from the day in the text.
            ExportDate = DateTime.ParseExact(asset.Description.Date,"yyyy-MM-ddTHH:mm:ss.fffffffzzz", System.Globalization.CultureInfo.InvariantCulture).ToString("dd.MM.yyyy");
            ExporterVersion = asset.Description.ExporterVersion;
            IsLoaded = false;
            IsApplicationRunning = LSAssetManager.ApplicationRunning;
        }

        #region Instances

        /// <summary>
        /// The loaded asset itself is ignored. Because the manager view model clears every view and
        /// then re-adds every instance, IsLoaded ends up true exactly when at least one loaded
        /// instance belongs to this bundle.
        /// </summary>
        internal void AddInstance(LSAssetManager.LoadedAsset loadedAsset)
        {
            IsLoaded = true;
            IsApplicationRunning = LSAssetManager.ApplicationRunning;
        }

        internal void ClearInstances()
        {
            IsLoaded = false;
            IsApplicationRunning = LSAssetManager.ApplicationRunning;
        }

        #endregion

        #region Listener

        private void OnApplicationRunningChanged(bool isRunning)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { IsApplicationRunning = isRunning; }));
        }

        private void OnAssetServerConnectionChanged(bool isConnected)
        {
            // Ignores the event argument and reads LSAssetManager.IsConnected again instead.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { IsConnected = LSAssetManager.IsConnected; }));
        }
        #endregion

        /// <summary>
        /// Loads only while the application is running; otherwise the command does nothing and logs
        /// nothing.
        /// </summary>
        private void OnAddAsset(string bundleID)
        {
            if (LSAssetManager.ApplicationRunning)
            {
                LSConsole.WriteLine("OnAddAsset: " + bundleID, ConsoleColor.Gray);
                LSAssetManager.LoadAsset(bundleID);
            }
        }
    }
}
