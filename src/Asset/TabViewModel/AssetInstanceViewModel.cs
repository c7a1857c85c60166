/*
 * Wraps one loaded asset instance for data binding: it shows the instance's IDs, bundle display
 * name and state, and offers four commands that pass user actions to LSAssetManager using the
 * instance ID. The constructor reads the loaded-asset record and looks up its bundle through
 * LSAssetManager.GetAsset to get the display name. The visibility and collision-warning toggles
 * flip the local bound flag first and then send the new value to the manager. Reset and remove
 * send only the ID.
 */
using System;
using System.Windows.Input;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Utils;

namespace HolodeckClient.Asset.TabViewModel
{
    public class AssetInstanceViewModel : BindableBase
    {
        public ICommand VisibilityInstanceCommand { get { return visibilityInstanceCommand; } set { SetProperty(ref visibilityInstanceCommand, value); } }
        public ICommand TrackingCollisionWarningInstanceCommand { get { return trackingCollisionWarningInstanceCommand; } set { SetProperty(ref trackingCollisionWarningInstanceCommand, value); } }
        public ICommand ResetInstanceCommand { get { return resetInstanceCommand; } set { SetProperty(ref resetInstanceCommand, value); } }
        public ICommand RemoveInstanceCommand { get { return removeInstanceCommand; } set { SetProperty(ref removeInstanceCommand, value); } }

        /// <summary>
        /// Backing fields for the command properties; the constructor fills them and nothing else
        /// replaces them here.
        /// </summary>
        private ICommand visibilityInstanceCommand;

        private ICommand trackingCollisionWarningInstanceCommand;

        private ICommand resetInstanceCommand;

        private ICommand removeInstanceCommand;

        private string instanceID;

        private string instanceName;

        private string motiveID;

        /// <summary>
        /// Starts as true and is never read back from the manager, so the first visibility toggle
        /// always sends false.
        /// </summary>
        private bool visible = true;

        private LSAssetType rootType;

        /// <summary>
        /// Same as visible: starts as true locally, so the first toggle sends false whatever the
        /// manager's current setting is.
        /// </summary>
        private bool trackingCollisionWarningEnabled = true;

        private bool isLocalAsset;

        public AssetInstanceViewModel(LSAssetManager.LoadedAsset asset)
        {
            // Every command ignores its argument and acts only on this instance's ID.
            VisibilityInstanceCommand = new RelayCommand((arg) => { OnVisibility(arg); });
            TrackingCollisionWarningInstanceCommand = new RelayCommand((arg) => { OnTrackingCollisionWarning(arg); });
            ResetInstanceCommand = new RelayCommand((arg) => { OnReset(arg); });
            RemoveInstanceCommand = new RelayCommand((arg) => { OnRemove(arg); });

            // The display name comes from the bundle description, not from the loaded-instance
            // record.
            LSAsset bundleAsset = LSAssetManager.GetAsset(asset.BundleID);

            // InstanceID must be set before MotiveID, because the MotiveID setter sends instanceID
            // to the manager. Because of that, building this view model already pushes the
            // instance's existing tracking ID back to LSAssetManager once.
            InstanceID = asset.InstanceID;
            MotiveID = asset.TrackingID.ToString();
            InstanceName = bundleAsset.Description.DisplayName;
            RootType = asset.RootType;
            IsLocalAsset = asset.IsLocalAsset;
        }

        private void OnVisibility(object arg)
        {
            // Goes through the property so the UI is notified, then passes the backing field,
            // which now holds the toggled value.
            Visible = !Visible;
            LSAssetManager.SetAssetVisibility(instanceID, visible);
        }

        private void OnTrackingCollisionWarning(object arg)
        {
            TrackingCollisionWarningEnabled = !TrackingCollisionWarningEnabled;
            LSAssetManager.SetAssetTrackingCollisionWarning(instanceID, TrackingCollisionWarningEnabled);
        }

        private void OnReset(object arg)
        {
            LSAssetManager.ResetAsset(instanceID);
        }

        private void OnRemove(object arg)
        {
            LSAssetManager.UnloadAsset(instanceID);
        }

        public string InstanceID { get { return instanceID; } set { SetProperty(ref instanceID, value); } }
        public string InstanceName { get { return instanceName; } set { SetProperty(ref instanceName, value); } }
        /// <summary>
        /// Text bound to the tracking ID; only text that parses as an Int32 reaches the manager.
        /// </summary>
        public string MotiveID
        {
            get { return motiveID; }
            set
            {
                SetProperty(ref motiveID, value);
                int trackingID;

                // For example "12" stores the text and sends 12, while "abc" or "" is stored and
                // shown but sends nothing. The instance ID is passed as both of the first two
                // arguments.
                if (Int32.TryParse(motiveID, out trackingID))
                {
                    LSAssetManager.UpdateAssetTrackingId(instanceID, instanceID, trackingID);
                }
            }
        }
        public bool Visible { get { return visible; } set { SetProperty(ref visible, value); } }

        public bool TrackingCollisionWarningEnabled { get { return trackingCollisionWarningEnabled; } set { SetProperty(ref trackingCollisionWarningEnabled, value); } }
        
        public LSAssetType RootType { get { return rootType; } set { SetProperty(ref rootType, value); } }

        public bool IsLocalAsset { get { return isLocalAsset; } set { SetProperty(ref isLocalAsset, value); } }
    }
}
