using Newtonsoft.Json;

namespace HolodeckClient.User
{
    /// <summary>
    /// Participant data exchanged as JSON with the hosted application; the field names are the
    /// JSON names.
    /// </summary>
    public class LSUserInfoDescription
    {
        public string userID;
        public string holodeckID;
        public string macAddress;
        public string firstname;
        public string lastname;
        public string workspace;
        public int userPrefabType;
        public int inputDevice;
        public int trackingType;
        public int userRightsLevel;
        public LSVoiceSettings voiceSettings;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class LSUserImageDescription
    {
        /// <summary>
        /// PNG data URI, or "".
        /// </summary>
        public string image;
    }

    public class LSVoiceSettings
    {
        public bool voiceTransmitting;
        public float voiceThreshold;
        public bool isMuted;
    }
}
