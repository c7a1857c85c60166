using HolodeckClient.Event;
using Newtonsoft.Json;

namespace SharedClasses.Network
{
    /// <summary>
    /// One event sent to or received from a remote UI: the module, the module's event number and its data.
    /// The data travels as a JSON array, so strings, bools and numbers keep their kind (whole numbers come back as
    /// long, others as double; objects are sent as JSON strings).
    /// </summary>
    public class LSNetworkPackage
    {
        private static readonly JsonSerializerSettings dataSettings = new JsonSerializerSettings
        {
            // A string that looks like a date stays a string.
            DateParseHandling = DateParseHandling.None
        };

        public LSModule module;
        public int internalEvent;
        public string data;

        public LSNetworkPackage()
        {
        }

        public LSNetworkPackage(LSModule module, int internalEvent)
        {
            this.module = module;
            this.internalEvent = internalEvent;
        }

        public void SerializeData(object[] data)
        {
            this.data = JsonConvert.SerializeObject(data, dataSettings);
        }

        public object[] DeserializeData()
        {
            if (string.IsNullOrEmpty(data))
                return new object[0];

            return JsonConvert.DeserializeObject<object[]>(data, dataSettings) ?? new object[0];
        }
    }
}
