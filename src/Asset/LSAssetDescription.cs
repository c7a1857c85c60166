using System;
using PhotonWrapper;
#if UNITY_STANDALONE_WIN
using PhotonWrapper.UnityImplementation;
# endif

namespace HolodeckClient.Asset
{
    public class LSAssetDescription : ICloneable
    {
        public string Id;
        public string Image;
        public string InstanceId;
        public string BundleName;
        public string DisplayName;
        public string Url;
        public LSAssetType RootType;
        public bool HasTextures;
        public float ScaleMultiplier;
        public LSAssetTrackingType TrackingType;
        public int TrackingId = -1;
        public string HolodeckSpawnId;
        public string ExporterVersion;
        public string Date;
        public float CachingDuration = -1;
        public bool IsEncrypted;
        public string EncryptionHash;
        public LSCollider[] Colliders;
        public float FileSize;

        public LSAssetDescription() { }

        public LSAssetDescription(string _id, string _instanceId, string _bundleName, string _displayName, string _url, LSAssetType _rootType, bool _hasTextures, float _scaleMultiplier, LSAssetTrackingType _trackingType, int _trackingId, string _holodeckSpawnId, string _exporterVersion, string _date, float _cachingDuration = -1)
        {
            this.Id = _id;
            this.InstanceId = _instanceId;
            this.BundleName = _bundleName;
            this.DisplayName = _displayName;
            this.Url = _url;
            this.RootType = _rootType;
            this.HasTextures = _hasTextures;
            this.ScaleMultiplier = _scaleMultiplier;
            this.TrackingType = _trackingType;
            this.TrackingId = _trackingId;
            this.HolodeckSpawnId = _holodeckSpawnId;
            this.ExporterVersion = _exporterVersion;
            this.Date = _date;
            this.CachingDuration = _cachingDuration;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
