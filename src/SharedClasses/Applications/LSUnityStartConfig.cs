/*
 * Turns the public fields into an ini file and back by reflection, so a new public field joins
 * both directions with no other change. SaveStartConfig writes a header and then one "name =
 * value" line per field, using invariant culture. LoadStartConfig matches each line's name to a
 * field and converts the text back to that field's type.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace SharedClasses.Applications
{
    /// <summary>
    /// The start settings a Unity application reads (-startconfig): one "name = value" line per field in an ini file.
    /// </summary>
    public class LSUnityStartConfig
    {
        public string userID;
        public string firstname;
        public string lastname;
        public string defaultMicID;
        public short micMutedOnStart;
        public string holodeckID;
        public bool isHostedWindow;
        public string hccIP;
        public int hccPort;
        public string webserverIP;
        public int webserverPort;
        public bool tokenNeeded;
        public int photonHostingType;
        public string conferencingIP;
        public int conferencingPort;
        public string conferencingAppId;
        public int conferencingRegionCode;
        public string motiveIP;
        public int motivePort;
        public int motiveHMDID;
        public int motiveBackpackID;
        public int motiveLeftControllerID;
        public int motiveRightControllerID;
        public int userPrefabType;
        public int inputDevice;
        public int trackingType;

        /// <summary>
        /// Returns null if the file cannot be read; unknown names are skipped, missing ones keep their defaults.
        /// </summary>
        public static LSUnityStartConfig LoadStartConfig(string path)
        {
            try
            {
                LSUnityStartConfig config = new LSUnityStartConfig();
                foreach (string line in File.ReadAllLines(path))
                {
                    // Lines are split at the first '=', so a value may itself contain '='. The
                    // "[StartConfig]" header has no '=' and is skipped.
                    int separator = line.IndexOf('=');
                    if (separator < 0)
                        continue;

                    // The name must match a field exactly, including case, after trimming.
                    FieldInfo field = typeof(LSUnityStartConfig).GetField(line.Substring(0, separator).Trim());
                    // A value that does not convert, such as empty text for an int field, throws,
                    // and the whole load then returns null rather than skipping that line.
                    if (field != null)
                        field.SetValue(config, Convert.ChangeType(line.Substring(separator + 1).Trim(), field.FieldType, CultureInfo.InvariantCulture));
                }
                return config;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SaveStartConfig(LSUnityStartConfig config, string path)
        {
            StringBuilder builder = new StringBuilder("[StartConfig]").AppendLine();
            foreach (FieldInfo field in typeof(LSUnityStartConfig).GetFields())
            {
                // Convert.ToString writes a null string field as empty text, which loads back as
                // "" rather than null. Bools are written as True or False, which convert back on
                // load.
                builder.AppendLine(field.Name + " = " + Convert.ToString(field.GetValue(config), CultureInfo.InvariantCulture));
            }
            // GetFullPath gives a bare file name such as "x.ini" its folder, which
            // GetDirectoryName alone would not find.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, builder.ToString());
        }
    }
}
