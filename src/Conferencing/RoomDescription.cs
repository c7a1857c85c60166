/*
 * Holds a bindable view of a Photon room for the interface, raising change notifications through
 * SetProperty. The raw room name is kept for Photon through UniqueName, while Name hides a guid
 * prefix. The password hash lives in the custom properties under the PASSWORD key, and the
 * write-only Password hashes trimmed text into it.
 */
using System.Collections;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;
using HolodeckClient.Conferencing;
using SharedClasses.Utils;

namespace HolodeckClient.Conferencing
{
    // describes a room
    public class RoomDescription : BindableBase
    {
        private string name;  // internal room name
        
        public string Name
        {
            get
            {
                // Converted on every read, so bindings always show the name without the guid
                // prefix.
                return ConvertRoomname(name);
            }
            set
            {
                SetProperty(ref this.name, value);
            }
        }

        public static string ConvertRoomname(string roomName)
        {
            // Assumes every ShortGuid value has the length of ShortGuid.Empty: the prefix plus
            // that many characters are removed. A null name throws.
            if(roomName.StartsWith(LSConferencingManager.ROOM_GUID_INDICATOR))
            {
                return roomName.Substring(LSConferencingManager.ROOM_GUID_INDICATOR.Length + ShortGuid.Empty.Value.Length);
            }
            return roomName;
        }

        private int playerCount;
        private int maxPlayerCount;
        private Hashtable customProperties;

        // get sthe unique name of the room. use this for identifying a room with photon
        public string UniqueName { get { return name; } }

        // current player count
        public int PlayerCount
        {
            get
            {
                return playerCount;
            }
            set
            {
                SetProperty(ref this.playerCount, value);
            }
        }

        // maximum player count
        public int MaxPlayerCount
        {
            get
            {
                return maxPlayerCount;
            }
            set
            {
                SetProperty(ref this.maxPlayerCount, value);
            }
        }
        
        // holodeck-specific custom properties
        public Hashtable CustomProperties
        {
            get
            {
                return customProperties;
            }
            set
            {
                SetProperty(ref this.customProperties, value);
            }
        }
        
        public string HashedPassword {
            get {
                string pw = "";
                // CustomProperties must be set; the key is the enum's integer value as text, and a
                // missing key gives an empty string.
                if (CustomProperties.ContainsKey(((int) RoomProperties.PASSWORD).ToString())) {
                    pw = CustomProperties[((int) RoomProperties.PASSWORD).ToString()].ToString();
                }
                return pw;
            }
            set {
                CustomProperties[((int) RoomProperties.PASSWORD).ToString()] = value;
            }
        }

        public string Password
        {
            set
            {
                // Trimmed before hashing, like CreateRoom, so both produce the same hash for the
                // same password.
                HashedPassword = Hashing.SHA256(value.Trim());
            }
        }
    }
}
