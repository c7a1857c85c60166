/*
 * Keeps the client's user settings as named text entries in ConfigManager and exposes each one as
 * a static property. Each getter calls ReadSetting with a key and a fallback string, then parses
 * the text back to int, float or bool where needed. Each setter writes the value's text with
 * AddUpdateSetting. Public default* fields hold the fallbacks: some are enum members cast to int,
 * and the folder defaults are built once from CommonDocuments when the class is first used.
 * Several string setters turn null or empty input into the default before storing it. Only
 * LastSessionName and LastApplicationID call Save themselves; no other setter does.
 */
using HolodeckClient.Utils;
using System;
using System.Windows;

namespace HolodeckClient
{
    /// <summary>
    /// Nothing is cached here: every getter reads ConfigManager again on each access, so a value
    /// written through a setter is what the next read parses.
    /// </summary>
    public static class LSSettings
    {
        

        public static DateTime? EXPIRATION_DATE = null;

        /// <summary>
        /// Always Collapsed, whatever is stored, so any element whose Visibility comes from this
        /// stays hidden.
        /// </summary>
        public static Visibility IsDebug{
        get{
                return Visibility.Collapsed;
                        }
        }

        /// <summary>
        /// Worked out from MainWindow.HasValidLic on every get: Visible only while that flag is
        /// true. No change notification is raised here, so a bound element sees a new value only
        /// when the binding reads the property again.
        /// </summary>
        public static Visibility HasLicense
        {
            get
            {
                if(!MainWindow.HasValidLic)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Relative folder under CommonDocuments. Its trailing backslash lets the Logs and Sessions
        /// defaults append a folder name by plain string concatenation.
        /// </summary>
        public const String DOCUMENTSPATH = @"Syrador\HCC\";

        /// <summary>
        /// Enum settings are stored as the member's integer value, as a number and not a name, so
        /// renumbering the enum changes what already-stored values mean.
        /// </summary>
        public static int defaultUserPrefabType = (int)User.UserPrefabType.DesktopWalking;
        public static int UserPrefabType
        {
            get
            {
                // int.Parse throws FormatException when the stored text is not an integer; the
                // default is used only when ReadSetting falls back to it, not after a failed
                // parse. The other int getters behave the same way.
                return int.Parse(ConfigManager.ReadSetting("UserPrefabType", defaultUserPrefabType.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("UserPrefabType", value.ToString());
            }
        }

        public static int defaultInputDevice = (int)User.InputDevice.MouseKeyboard;
        /// <summary>
        /// Stored as a plain int with no check that it matches a defined InputDevice member.
        /// </summary>
        public static int InputDevice
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("InputDevice", defaultInputDevice.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("InputDevice", value.ToString());
            }
        }

        public static int defaultTrackingType = (int)User.TrackingType.None;
        public static int TrackingType
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("TrackingType", defaultTrackingType.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("TrackingType", value.ToString());
            }
        }

        /// <summary>
        /// Same int-cast pattern as the User enums, with its default taken from
        /// Photon.PhotonHostingType.
        /// </summary>
        public static int defaultPhotonHostingType = (int)Photon.PhotonHostingType.SelfHosted;
        public static int PhotonHostingType
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("PhotonHostingType", defaultPhotonHostingType.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("PhotonHostingType", value.ToString());
            }
        }

        public static string ConferencingIP
        {
            get
            {
                // The fallback is WebserverIP's value at the moment of the read, so with no
                // ConferencingIP stored the two stay in step.
                return ConfigManager.ReadSetting("ConferencingIP", WebserverIP);
            }
            set
            {
                // Empty input stores a copy of the current WebserverIP text. After that,
                // ConferencingIP no longer follows later WebserverIP changes, because a stored
                // entry now exists.
                if(String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("ConferencingIP", WebserverIP);
                else
                    ConfigManager.AddUpdateSetting("ConferencingIP", value);
            }
        }

        /// <summary>
        /// No range check here or in the other port setters, so any int, including values outside
        /// 0–65535, is stored as given.
        /// </summary>
        public static int defaultConferencingPort = 5055;
        public static int ConferencingPort
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("ConferencingPort", defaultConferencingPort.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("ConferencingPort", value.ToString());
            }
        }

        public static String defaultConferencingAppId = "";
        public static String ConferencingAppId
        {
            get
            {
                return ConfigManager.ReadSetting("ConferencingAppId", defaultConferencingAppId);
            }
            set
            {
                // Unlike most string setters here, empty input is not swapped for the default; it
                // is stored as-is.
                ConfigManager.AddUpdateSetting("ConferencingAppId", value.ToString());
            }
        }

        public static int defaultConferencingRegionCode = (int)Photon.PhotonRegionCode.Eu;
        public static int ConferencingRegionCode
        {
            get
            {
                // The number is stored as an integer code, not as a region name.
                return int.Parse(ConfigManager.ReadSetting("ConferencingRegionCode", defaultConferencingRegionCode.ToString()));
            }         
            set
            {
                ConfigManager.AddUpdateSetting("ConferencingRegionCode", value.ToString());
            }
        }

        public static String defaultLastSessionName = "";
        public static String LastSessionName 
        {
            get
            {
                return ConfigManager.ReadSetting("LastSessionName", defaultLastSessionName);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("LastSessionName", defaultLastSessionName);
                else
                    ConfigManager.AddUpdateSetting("LastSessionName", value);

                // Saved right after the entry is written, so this setting is persisted without the
                // caller having to call Save.
                Save();
            }
        }

        public static String defaultLastApplicationID = "";
        public static String LastApplicationID
        {
            get
            {
                return ConfigManager.ReadSetting("LastApplicationID", defaultLastApplicationID);
            }
            set
            {
                // An empty value stores the empty default, which clears the last application
                // rather than leaving the old one in place.
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("LastApplicationID", defaultLastApplicationID);
                else
                    ConfigManager.AddUpdateSetting("LastApplicationID", value);

                Save();
            }
        }

        public static String defaultWebserverIP = "127.0.0.1";
        public static String WebserverIP
        {
            get
            {
                // Also serves as the fallback for ConferencingIP, so changing this value moves
                // ConferencingIP too, as long as ConferencingIP has nothing stored.
                return ConfigManager.ReadSetting("WebserverIP", defaultWebserverIP);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("WebserverIP", defaultWebserverIP);
                else
                    ConfigManager.AddUpdateSetting("WebserverIP", value);
            }
        }

        /// <summary>
        /// The HTTPS and HTTP ports use separate keys, so each is set on its own, with defaults of
        /// 443 and 3000.
        /// </summary>
        public static int defaultHttpsPort = 443;
        public static int WebserverHttpsPort
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("WebserverHttpsPort", defaultHttpsPort.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WebserverHttpsPort", value.ToString());
            }
        }

        public static int defaultHttpPort = 3000;
        public static int WebserverHttpPort
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("WebserverHttpPort", defaultHttpPort.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WebserverHttpPort", value.ToString());
            }
        }

        public static String defaultLocalIP = "127.0.0.1";
        public static String LocalIP
        {
            get
            {
                // Runs address detection on every read, even when a LocalIP value is already
                // stored and the detected one goes unused.
                string ip = Helper.GetLocalIPAddress();
                return ConfigManager.ReadSetting("LocalIP", String.IsNullOrEmpty(ip) ? defaultLocalIP : ip);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("LocalIP", defaultLocalIP);
                else
                    ConfigManager.AddUpdateSetting("LocalIP", value);
            }
        }
      
        public static int defaultCachingType = (int)User.CachingType.None;
        public static int CachingType
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("CachingType", defaultCachingType.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("CachingType", value.ToString());
            }
        }

        /// <summary>
        /// Holds the int value of the CachingTime member, not a number of minutes, so any
        /// arithmetic has to go through the enum.
        /// </summary>
        public static int defaultCachingTime = (int)User.CachingTime._15_min;
        public static int CachingTime
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("CachingTime", defaultCachingTime.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("CachingTime", value.ToString());
            }
        }

        public static String defaultMotiveIP = "127.0.0.1";
        public static String MotiveIP
        {
            get
            {
                return ConfigManager.ReadSetting("MotiveIP", defaultMotiveIP);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("MotiveIP", defaultMotiveIP);
                else
                    ConfigManager.AddUpdateSetting("MotiveIP", value);
            }
        }

        /// <summary>
        /// The command and data ports are kept apart, defaulting to 1510 and 1511, and nothing
        /// stops them from being set to the same number.
        /// </summary>
        public static int defaultMotiveCommandPort = 1510;
        public static int MotiveCommandPort
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("MotiveCommandPort", defaultMotiveCommandPort.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("MotiveCommandPort", value.ToString());
            }
        }

        public static int defaultMotiveDataPort = 1511;
        public static int MotiveDataPort
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("MotiveDataPort", defaultMotiveDataPort.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("MotiveDataPort", value.ToString());
            }
        }



        /// <summary>
        /// This becomes CommonDocuments\Syrador\HCC\VRApps. DOCUMENTSPATH ends with "\", and
        /// Path.Combine joins the three parts. It is computed once, when the class is first used.
        /// </summary>
        public static String defaultVRAppsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), DOCUMENTSPATH, @"VRApps");
        public static String VRAppsPath
        {
            get
            {
                return ConfigManager.ReadSetting("VRAppsPath", defaultVRAppsPath);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("VRAppsPath", defaultVRAppsPath);
                else
                    ConfigManager.AddUpdateSetting("VRAppsPath", value);
            }
        }

        /// <summary>
        /// Combine gets two parts here because DOCUMENTSPATH + "Logs" is already one relative path,
        /// CommonDocuments\Syrador\HCC\Logs.
        /// </summary>
        public static String defaultLogsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), DOCUMENTSPATH + @"Logs");
        public static String LogsPath
        {
            get
            {
                return ConfigManager.ReadSetting("LogsPath", defaultLogsPath);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("LogsPath", defaultLogsPath);
                else
                    ConfigManager.AddUpdateSetting("LogsPath", value);
            }
        }

        /// <summary>
        /// Same layout as LogsPath: CommonDocuments\Syrador\HCC\Sessions.
        /// </summary>
        public static String defaultSessionsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), DOCUMENTSPATH + @"Sessions");
        public static String SessionsPath
        {
            get
            {
                return ConfigManager.ReadSetting("SessionsPath", defaultSessionsPath);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("SessionsPath", defaultSessionsPath);
                else
                    ConfigManager.AddUpdateSetting("SessionsPath", value);
            }
        }

        public static bool LaunchInNewWindow
        {
            get
            {
                // bool.Parse accepts "true" and "false" in any letter case, and bool.ToString
                // writes "True" or "False", so setter output always reads back; any other stored
                // text throws FormatException.
                return bool.Parse(ConfigManager.ReadSetting("LaunchInNewWindow", "false"));
            }
            set
            {
                ConfigManager.AddUpdateSetting("LaunchInNewWindow", value.ToString());
            }
        }

        /// <summary>
        /// Neither setter clamps its value, so volume and sensitivity accept any int, even though
        /// both default to 50.
        /// </summary>
        public static int defaultAudioVolume = 50;
        public static int AudioVolume
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("AudioVolume", defaultAudioVolume.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("AudioVolume", value.ToString());
            }
        }

        public static int defaultMicrophoneSensibility = 50;
        public static int MicrophoneSensibility
        {
            get
            {
                return int.Parse(ConfigManager.ReadSetting("MicrophoneSensibility", defaultMicrophoneSensibility.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("MicrophoneSensibility", value.ToString());
            }
        }

        public static string defaultMicrophoneDevice = "";
        public static string DefaultMicrophoneDevice
        {
            get
            {
                // Reverses the setter's substitution. For example, "{ABC}" is stored as
                // "__asdf__ABC}" and read back as "{ABC}". A name that itself contains "__asdf__"
                // comes back with "{" in its place.
                return ConfigManager.ReadSetting("DefaultMicrophoneDevice", defaultMicrophoneDevice).Replace("__asdf__", "{");
            }
            set
            {
                // Every "{" is replaced before storing, and the getter puts it back.
                ConfigManager.AddUpdateSetting("DefaultMicrophoneDevice", value.Replace("{", "__asdf__"));
            }
        }

        public static bool defaultMicMutedOnStart = true;
        public static bool MicMutedOnStart
        {
            get
            {
                // defaultMicMutedOnStart is true, so with nothing stored the microphone starts muted.
                return bool.Parse(ConfigManager.ReadSetting("MicMutedOnStart", defaultMicMutedOnStart.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("MicMutedOnStart", value.ToString());
            }
        }

        

        public static String defaultWorkspaceName = "";
        public static String WorkspaceName
        {
            get
            {
                return ConfigManager.ReadSetting("WorkspaceName", defaultWorkspaceName);
            }
            set
            {
                // The empty default is stored for null or empty input, so after clearing, the
                // getter returns "" and not null.
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("WorkspaceName", defaultWorkspaceName);
                else
                    ConfigManager.AddUpdateSetting("WorkspaceName", value);
            }
        }

        public static String defaultWorkspaceColor = "#0000AA55";
        public static String WorkspaceColor
        {
            get
            {
                // Stored as free text and not checked, so the code that reads it must handle a
                // value that is not a valid colour string.
                return ConfigManager.ReadSetting("WorkspaceColor", defaultWorkspaceColor);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    ConfigManager.AddUpdateSetting("WorkspaceColor", defaultWorkspaceColor);
                else
                    ConfigManager.AddUpdateSetting("WorkspaceColor", value);
            }
        }

        public static float defaultWorkspaceLength = 5.3f;
        public static float WorkspaceLength
        {
            get
            {
                // float.ToString and float.Parse both use the current culture. Under a culture
                // with a comma decimal separator, 5.3 is written as "5,3". If it is then read
                // under a culture where the comma is a group separator, it parses as 53, so stored
                // floats only read back correctly under a culture with the same separator.
                return float.Parse(ConfigManager.ReadSetting("WorkspaceLength", defaultWorkspaceLength.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspaceLength", value.ToString());
            }
        }

        public static float defaultWorkspaceWidth = 5.5f;
        public static float WorkspaceWidth
        {
            get
            {
                return float.Parse(ConfigManager.ReadSetting("WorkspaceWidth", defaultWorkspaceWidth.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspaceWidth", value.ToString());
            }
        }

        public static float defaultWorkspaceHeight = 2.5f;
        public static float WorkspaceHeight
        {
            get
            {
                return float.Parse(ConfigManager.ReadSetting("WorkspaceHeight", defaultWorkspaceHeight.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspaceHeight", value.ToString());
            }
        }

        /// <summary>
        /// With nothing stored, the workspace sits at the origin, since all three position defaults
        /// are 0.
        /// </summary>
        public static float defaultWorkspacePositionX = 0f;
        public static float WorkspacePositionX
        {
            get
            {
                return float.Parse(ConfigManager.ReadSetting("WorkspacePositionX", defaultWorkspacePositionX.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspacePositionX", value.ToString());
            }
        }

        public static float defaultWorkspacePositionY = 0f;
        public static float WorkspacePositionY
        {
            get
            {
                return float.Parse(ConfigManager.ReadSetting("WorkspacePositionY", defaultWorkspacePositionY.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspacePositionY", value.ToString());
            }
        }

        public static float defaultWorkspacePositionZ = 0f;
        public static float WorkspacePositionZ
        {
            get
            {
                return float.Parse(ConfigManager.ReadSetting("WorkspacePositionZ", defaultWorkspacePositionZ.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspacePositionZ", value.ToString());
            }
        }

        /// <summary>
        /// Same float-text storage as the size settings, so the same culture rule applies.
        /// </summary>
        public static float defaultWorkspaceAlertRadius = 0.7f;
        public static float WorkspaceAlertRadius
        {
            get
            {
                return float.Parse(ConfigManager.ReadSetting("WorkspaceAlertRadius", defaultWorkspaceAlertRadius.ToString()));
            }
            set
            {
                ConfigManager.AddUpdateSetting("WorkspaceAlertRadius", value.ToString());
            }
        }


        public static string ObstacleJson
        {
            get
            {
                // With nothing stored, this returns "[]", which has no placeholder to replace.
                // Stored JSON gets every "{" restored, the same way as DefaultMicrophoneDevice.
                return ConfigManager.ReadSetting("ObstacleJson", "[]").Replace("__asdf__", "{");
            }
            set
            {
                // Every opening brace of the JSON objects is replaced before storing, so the
                // stored text holds no "{" until the getter puts them back.
                ConfigManager.AddUpdateSetting("ObstacleJson", value.Replace("{", "__asdf__"));
            }
        }

        public static bool JoinDefaultLobby
        {
            get
            {
                // Off unless set, while CreateUniqueRoomNames below is on unless set.
                return bool.Parse(ConfigManager.ReadSetting("JoinDefaultLobby", "false"));
            }
            set
            {
                ConfigManager.AddUpdateSetting("JoinDefaultLobby", value.ToString());
            }
        }

        public static bool CreateUniqueRoomNames
        {
            get
            {
                return bool.Parse(ConfigManager.ReadSetting("CreateUniqueRoomNames", "true"));
            }
            set
            {
                ConfigManager.AddUpdateSetting("CreateUniqueRoomNames", value.ToString());
            }
        }

        /// <summary>
        /// Asks ConfigManager to write out its settings. The LastSessionName and LastApplicationID
        /// setters call it directly, and every other setter needs a separate call if its change is
        /// to be saved.
        /// </summary>
        public static void Save()
        {
            ConfigManager.SaveSettings();
        }

    }
}
