using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using HolodeckClient.Applications;
using HolodeckClient.Event;
using HolodeckClient.Network;
using HolodeckClient.User;
using HolodeckClient.Utils;
using Newtonsoft.Json;

namespace HolodeckClient.Asset
{
    /// <summary>
    /// Keeps the asset list of the web server and the instances the hosted application has loaded,
    /// and sends the asset requests to the hosted application as local ASSET events, which
    /// LSUIRemoteServer forwards to the host connection.
    /// </summary>
    public static class LSAssetManager
    {
        /// <summary>
        /// One instance of a bundle, as the hosted application reported it with ASSET_LOADED.
        /// </summary>
        public class LoadedAsset
        {
            public string BundleID;
            public string InstanceID;
            public int TrackingID;
            public LSAssetType RootType;
            public bool IsLocalAsset;
        }

        public delegate void AssetsDBChanged(List<LSAsset> assets);
        public delegate void LoadedAssetsChanged();
        public delegate void ConnectionChanged(bool isConnected);

        public static AssetsDBChanged assetsDBChangedListener = null;
        public static LoadedAssetsChanged loadedAssetsChangedListener = null;
        public static ConnectionChanged assetServerConnectionChangedListener = null;
        public static ConnectionChanged applicationConnectionChangedListener = null;

        /// <summary>
        /// Keyed by instance ID. Changed only from the remote events, which run on the UI thread.
        /// </summary>
        public static Dictionary<string, LoadedAsset> loadedAssets = new Dictionary<string, LoadedAsset>();

        /// <summary>
        /// Path of the asset list on the web server, beside "applications".
        /// </summary>
        private const string ASSETS_PATH = "assets";

        private static List<LSAsset> assets = new List<LSAsset>();

        /// <summary>
        /// The web server answered the last connection check.
        /// </summary>
        public static bool IsConnected { get; private set; }

        /// <summary>
        /// The local user's hosted application is connected to the remote-UI server.
        /// </summary>
        public static bool ApplicationRunning { get; private set; }

        public static void Initialize()
        {
            LSEventHandler.localEventListener += OnLocalEvent;
            LSEventHandler.remoteEventListener += OnRemoteEvent;
            Http.responseEventListener += OnHttpResponse;
        }

        public static void Destroy()
        {
            LSEventHandler.localEventListener -= OnLocalEvent;
            LSEventHandler.remoteEventListener -= OnRemoteEvent;
            Http.responseEventListener -= OnHttpResponse;
        }

        public static LSAsset GetAsset(string bundleID)
        {
            return assets.FirstOrDefault(x => x.Description != null && x.Description.Id == bundleID);
        }

        /// <summary>
        /// Requests the asset list from the web server with the user's token. The answer arrives
        /// in OnHttpResponse.
        /// </summary>
        public static void RefreshAssets()
        {
            if (LSUserManager.localUser == null || LSUserManager.localUser.Token == null)
                return;

            string url = Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort, true) + ASSETS_PATH;
            Http.SendRequest(Method.GET, url, "", LSUserManager.localUser.Token, "{}");
        }

        /// <summary>
        /// Probes the web server, sets IsConnected and, once it is reachable, requests the asset list.
        /// </summary>
        public static async void CheckConnection()
        {
            bool connected = await Http.GetAsync(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort.ToString(), "/tryconnection");
            if (connected != IsConnected)
            {
                IsConnected = connected;
                assetServerConnectionChangedListener?.Invoke(connected);
            }
            if (connected)
                RefreshAssets();
        }

        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 input, the same on every installation. Hashing.SHA256
        /// computes it, so the caller's algorithm object is not needed.
        /// </summary>
        public static string GetSha256Hash(SHA256 sha256, string input)
        {
            return Hashing.SHA256(input);
        }

        #region Requests to the hosted application

        /// <summary>
        /// Sends the bundle's description with a new instance ID.
        /// </summary>
        public static void LoadAsset(string bundleID)
        {
            LSAsset asset = GetAsset(bundleID);
            if (asset == null)
                return;

            LSAssetDescription description = (LSAssetDescription)asset.Description.Clone();
            description.InstanceId = Guid.NewGuid().ToString();
            LSEventHandler.DispatchLocalEvent(LSModule.ASSET, (int)LSAssetEvent.ASSET_LOAD, JsonConvert.SerializeObject(description));
        }

        public static void UnloadAsset(string instanceID)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.ASSET, (int)LSAssetEvent.ASSET_UNLOAD, instanceID);
        }

        public static void UnloadAllAssets(string bundleID)
        {
            foreach (LoadedAsset loadedAsset in loadedAssets.Values.Where(x => x.BundleID == bundleID).ToList())
                UnloadAsset(loadedAsset.InstanceID);
        }

        public static void ResetAsset(string instanceID)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.ASSET, (int)LSAssetEvent.ASSET_RESET_TRANSFORM, instanceID);
        }

        public static void SetAssetVisibility(string instanceID, bool visible)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.ASSET, (int)LSAssetEvent.ASSET_CHANGE_VISIBILITY, instanceID, visible);
        }

        public static void SetAssetTrackingCollisionWarning(string instanceID, bool enabled)
        {
            LSEventHandler.DispatchLocalEvent(LSModule.ASSET, (int)LSAssetEvent.ASSET_CHANGE_TRACKING_COLLISION_WARNING, instanceID, enabled);
        }

        /// <summary>
        /// Sends only a changed tracking ID, so rebuilding the instance rows does not send it again.
        /// </summary>
        public static void UpdateAssetTrackingId(string instanceID, string assetID, int trackingID)
        {
            LoadedAsset loadedAsset;
            if (!loadedAssets.TryGetValue(instanceID, out loadedAsset) || loadedAsset.TrackingID == trackingID)
                return;

            loadedAsset.TrackingID = trackingID;
            LSEventHandler.DispatchLocalEvent(LSModule.ASSET, (int)LSAssetEvent.ASSET_CHANGE_TRACKING_ID, instanceID, assetID, trackingID);
        }

        #endregion

        #region Listener

        /// <summary>
        /// Called off the UI thread with the web server's answer.
        /// </summary>
        private static void OnHttpResponse(Method _method, string _url, string _response)
        {
            if (_method != Method.GET || _url != Http.BuildUri(LSSettings.WebserverIP, true) + ASSETS_PATH)
                return;

            assets = JsonConvert.DeserializeObject<List<LSAsset>>(_response) ?? new List<LSAsset>();
            assetsDBChangedListener?.Invoke(assets);
            // The rebuilt views start without instances, so they are handed out again.
            loadedAssetsChangedListener?.Invoke();
        }

        private static void OnLocalEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            if (_module == LSModule.APPLICATION && _internalEvent == (int)LSApplicationEvent.LOGIN_DONE)
            {
                CheckConnection();
            }
            else if (_module == LSModule.USER && _internalEvent == (int)LSUserEvent.WEBSERVER_URL_CHANGED)
            {
                CheckConnection();
            }
            else if (_module == LSModule.REMOTE_UI && _internalEvent == (int)LSRemoteUIEvent.CONNECTED)
            {
                if (LSUserManager.IsLocalUser((string)_data[0]))
                    SetApplicationRunning(true);
            }
            else if (_module == LSModule.REMOTE_UI && _internalEvent == (int)LSRemoteUIEvent.DISCONNECTED)
            {
                LSConnectionDescription connection = (LSConnectionDescription)_data[0];
                if (connection.isHost && LSUserManager.IsLocalUser(connection.userID))
                {
                    loadedAssets.Clear();
                    SetApplicationRunning(false);
                    loadedAssetsChangedListener?.Invoke();
                }
            }
        }

        /// <summary>
        /// The hosted applications answer with [0] the user ID and [1] the JSON of the instance's
        /// description.
        /// </summary>
        private static void OnRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            if (_module != LSModule.ASSET)
                return;

            switch ((LSAssetEvent)_internalEvent)
            {
                case LSAssetEvent.ASSET_LOADED:
                    {
                        LSAssetDescription description = JsonConvert.DeserializeObject<LSAssetDescription>(_data[1].ToString());
                        LoadedAsset known;
                        loadedAssets.TryGetValue(description.InstanceId, out known);
                        loadedAssets[description.InstanceId] = new LoadedAsset
                        {
                            BundleID = description.Id,
                            InstanceID = description.InstanceId,
                            TrackingID = description.TrackingId,
                            RootType = description.RootType,
                            IsLocalAsset = LSUserManager.IsLocalUser(_data[0].ToString()) || (known != null && known.IsLocalAsset)
                        };
                        loadedAssetsChangedListener?.Invoke();
                        break;
                    }
                case LSAssetEvent.ASSET_UNLOADED:
                    {
                        LSAssetDescription description = JsonConvert.DeserializeObject<LSAssetDescription>(_data[1].ToString());
                        if (loadedAssets.Remove(description.InstanceId))
                            loadedAssetsChangedListener?.Invoke();
                        break;
                    }
            }
        }

        private static void SetApplicationRunning(bool isRunning)
        {
            if (ApplicationRunning == isRunning)
                return;

            ApplicationRunning = isRunning;
            applicationConnectionChangedListener?.Invoke(isRunning);
        }

        #endregion
    }
}
