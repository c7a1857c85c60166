using System.IO;

namespace SharedClasses.Backpack.Utils
{
    /// <summary>
    /// The connection file for a backpack PC (RemoteUserConfig.cfg): where its client program finds this program.
    /// </summary>
    public class BackpackConfig
    {
        public const string FILE_NAME = "RemoteUserConfig.cfg";

        public string hccIP;
        public int hccPort;

        public static BackpackConfig CreateBackpackConfig(string hccIP, int port)
        {
            return new BackpackConfig { hccIP = hccIP, hccPort = port };
        }

        /// <summary>
        /// Writes directory\RemoteUserConfig.cfg in the "[General]" / "Key = Value" form of config.cfg.
        /// With keepExisting an existing file is left as it is.
        /// </summary>
        public static void SaveBackpackConfig(string directory, BackpackConfig config, bool keepExisting)
        {
            string path = Path.Combine(directory, FILE_NAME);
            if (keepExisting && File.Exists(path))
                return;

            Directory.CreateDirectory(directory);
            File.WriteAllLines(path, new[]
            {
                "[General]",
                "hccIP = " + config.hccIP,
                "hccPort = " + config.hccPort
            });
        }
    }
}
