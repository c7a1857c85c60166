// Stand-in for the Photon SDK's EventData (no network): an event code and its parameters.
namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;

        public Hashtable Parameters = new Hashtable();

        public string ToStringFull()
        {
            string text = "Event " + Code + ":";
            foreach (System.Collections.DictionaryEntry entry in Parameters)
                text += " " + entry.Key + "=" + entry.Value;
            return text;
        }
    }
}
