/*
 * Keeps the application's key/value settings in one "General" section of a SharpConfig file under
 * the shared Documents folder. The file is held in two static fields that are loaded lazily on the
 * first read or write. Reads fall back to a default given by the caller, and writes change only
 * the in-memory section; nothing reaches disk until SaveSettings. While an invite is active,
 * saving first restores a fixed list of keys from the file on disk, so an invite cannot overwrite
 * them.
 */
using SharedClasses.UserData;

using SharpConfig;
using System;
using System.Linq;

using System.IO;

namespace HolodeckClient.Utils
{
    public static class ConfigManager
    {
        /// <summary>
        /// CommonDocuments is the machine-wide shared Documents folder, so every user of the
        /// machine reads and writes the same file.
        /// </summary>
        private static String ConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Syrador", "HCC");
        private static String ConfigFilename = Path.Combine(ConfigFolder, "config.cfg");

        /// <summary>
        /// Both fields stay null until LoadSettings runs; settings is always the "General" section
        /// of config, and the two are reassigned together.
        /// </summary>
        private static SharpConfig.Configuration config = null;
        private static Section settings = null;

        /// <summary>
        /// config fields from this list will not be sent by invites
        /// </summary>
        private static string[] DoNotSave = { "WebserverHttpsPort", "WebserverIP", "LastSessionName", "LastApplicationID", "ConferencingIP", "ConferencingPort" };

        /// <summary>
        /// Returns defaultValue when the key is absent, holds an array, or has a null or empty
        /// string value, so a stored empty value reads back as the default; a read error is logged
        /// and also yields the default.
        /// </summary>
        public static String ReadSetting(string _key, String defaultValue)
        {
            if (config == null)
            {
                LoadSettings();
            }
            if (!settings.Contains(_key))
            {
                return defaultValue;
            }
            try
            {
                if (settings[_key].IsArray)
                {
                    return defaultValue;
                }
                else
                {
                    string valueToReturn = settings[_key].StringValue;
                    if (valueToReturn == "" || valueToReturn == null)
                    {
                        return defaultValue;
                    }
                    return valueToReturn;
                }
            }
            catch (Exception e)
            {
                LSConsole.WriteLine("Error reading app settings: " + e.Message, ConsoleColor.Gray);
                return defaultValue;
            }
        }

        /// <summary>
        /// Adds the key when the indexer yields null and overwrites it otherwise; the change stays
        /// in memory until SaveSettings runs.
        /// </summary>
        public static void AddUpdateSetting(string _key, string _value)
        {
            if (settings == null)
                LoadSettings();

            try
            {
                if (settings[_key] == null)
                {
                    settings.Add(_key, _value);
                }
                else
                {
                    settings[_key].StringValue = _value;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error writing app settings: " + e.Message);
            }
        }

        /// <summary>
        /// Every call replaces both fields, so in-memory changes not yet saved are discarded; a
        /// missing or unreadable file gives a fresh, empty "General" section.
        /// </summary>
        public static void LoadSettings()
        {
            try
            {
                if (File.Exists(ConfigFilename))
                {
                    config = SharpConfig.Configuration.LoadFromFile(ConfigFilename);
                    settings = config["General"];
                }
                else
                {
                    config = new SharpConfig.Configuration();
                    settings = new Section("General");
                    config.Add(settings);
                }
            }
            catch (Exception e)
            {
                // An unreadable file is treated like a missing one, so the defaults apply.
                Console.WriteLine("Error loading app settings: " + e.Message);
                config = new SharpConfig.Configuration();
                settings = new Section("General");
                config.Add(settings);
            }
        }

        /// <summary>
        /// Copies only when the source section has the key; otherwise the target keeps its current
        /// value.
        /// </summary>
        private static void CopySetting(String name, Section from, Section to)
        {
            if (from.Contains(name))
            {
                to[name].StringValue = from[name].StringValue;
            }
        }

        /// <summary>
        /// Expects config to be loaded already, by an earlier read, write or LoadSettings call.
        /// </summary>
        public static void SaveSettings()
        {
            if (MainWindow.InviteCode != null)
            {
                // during invite we want to save some configs: The invite should only switch applications and not wreck havoc to the configs

                Console.WriteLine("Not saving all settings because we are in invite mode");
                // For each DoNotSave key present on disk, the in-memory value is replaced by the
                // disk value before writing, so a WebserverIP changed during an invite is saved
                // unchanged; keys missing from the file keep their in-memory value, and with no
                // file nothing is restored.
                if (File.Exists(ConfigFilename))
                {
                    Section backup = SharpConfig.Configuration.LoadFromFile(ConfigFilename)["General"];
                    foreach(string key in DoNotSave)
                    {
                        CopySetting(key, backup, settings);
                    }
                }
            }

            try
            {
                // CreateDirectory does nothing when the folder exists; it is needed on the first
                // save, when the folder may not exist yet.
                Directory.CreateDirectory(ConfigFolder);
                config.SaveToFile(ConfigFilename);

            }
            catch (Exception e)
            {
                Console.WriteLine("Error saving app settings: " + e.Message);
            }
        }
    }
}
