/*
 * Holds, as public fields with no logic, the values a client needs to join a conferencing session;
 * marked Serializable so the whole set can be stored or passed along as one object.
 */
namespace HolodeckClient.Conferencing
{
    //Stores related information for joining a Conferencing session
    [System.Serializable]
    class InviteInformation
    {
        public string       HostID;

        public string        InviteCode;
        public string       WebserverIP;
        public int          PhotonHostingType;
        public string       ConferencingIP;
        public int          ConferencingPort;
        public string       ConferencingAppId;
        public int          ConferencingRegionCode;
        public int          WebserverPort;
        public string       Token;
        public string       RoomName;
        public string       RoomPassword;

        public string       AppID;
        public string       MinHolodeckVersion;
    }
}
