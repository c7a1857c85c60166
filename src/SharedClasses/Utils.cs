using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;

namespace SharedClasses.Utils
{
    public static class Utils
    {
        /// <summary>
        /// The SteamVR files that make up the chaperone (guardian) setup, relative to the SteamVR config folder.
        /// GetSteamChaperoneBytes and WriteSteamVRFiles use this order, because only the contents travel.
        /// </summary>
        private static readonly string[] chaperoneFiles = { "chaperone_info.vrchap" };

        /// <summary>
        /// The config folder of the local Steam installation, or null if Steam is not installed.
        /// </summary>
        public static string GetSteamVRConfigPath()
        {
            string steamPath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string;
            if (string.IsNullOrEmpty(steamPath))
                return null;

            string configPath = Path.Combine(steamPath, "config");
            return Directory.Exists(configPath) ? configPath : null;
        }

        /// <summary>
        /// Contents of the local chaperone files; a missing file gives an empty entry.
        /// </summary>
        public static byte[][] GetSteamChaperoneBytes()
        {
            string configPath = GetSteamVRConfigPath();
            byte[][] files = new byte[chaperoneFiles.Length][];
            for (int i = 0; i < chaperoneFiles.Length; i++)
            {
                string path = configPath == null ? null : Path.Combine(configPath, chaperoneFiles[i]);
                files[i] = path != null && File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            }
            return files;
        }

        /// <summary>
        /// Writes chaperone files received from another PC into the local SteamVR config folder; empty entries are skipped.
        /// </summary>
        public static void WriteSteamVRFiles(byte[][] files)
        {
            string configPath = GetSteamVRConfigPath();
            if (configPath == null || files == null)
                return;

            for (int i = 0; i < chaperoneFiles.Length && i < files.Length; i++)
            {
                if (files[i] != null && files[i].Length > 0)
                {
                    File.WriteAllBytes(Path.Combine(configPath, chaperoneFiles[i]), files[i]);
                }
            }
        }

        public static string GetMacAddress()
        {
            return HolodeckClient.Utils.Helper.GetMacAddress();
        }

        /// <summary>
        /// Display text of a backpack program version (a single increasing number, see LSRemoteBackpackManager.VALID_VERSION).
        /// </summary>
        public static string FormatVersionNumber(int version)
        {
            return "v" + version;
        }

        /// <summary>
        /// IPv4 addresses of this PC's network interfaces that are up.
        /// </summary>
        public static string[] GetLocalIPv4Addresses()
        {
            List<string> addresses = new List<string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                    continue;

                addresses.AddRange(nic.GetIPProperties().UnicastAddresses
                    .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(x => x.Address.ToString()));
            }
            return addresses.Distinct().ToArray();
        }
    }
}
