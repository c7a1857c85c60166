using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HolodeckClient.Asset
{
    /// <summary>
    /// A collider of a bundle. The client reads none of its values; it keeps every value it was
    /// given, so a description sent on to the hosted application carries its colliders unchanged.
    /// </summary>
    public class LSCollider
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> values;
    }
}
