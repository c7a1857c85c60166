// Stand-in for the Photon SDK's Hashtable (no network): a System.Collections.Hashtable, so a missing key reads as null.
namespace ExitGames.Client.Photon
{
    public class Hashtable : System.Collections.Hashtable
    {
    }
}
