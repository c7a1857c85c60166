/*
 * Keeps the values edited in the start configuration window in one shared instance, so every view
 * bound to Instance sees the same data. Each of the three enums becomes a name/value pair array
 * once, when the instance is built. The combo boxes list these pairs and write the chosen member's
 * int back into UserPrefabType, InputDevice or TrackingType. The Motive address and IDs stay as
 * text here.
 */
using HolodeckClient.Utils.BaseClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HolodeckClient.RemoteBackpack.WindowView
{
    /// <summary>
    /// The shared model of StartConfigWindow: the Motive IP and IDs as text, the user prefab, input device and
    /// tracking type as enum values.
    /// </summary>
    public class LSStartConfigWindowModel : BindableBase
    {
        /// <summary>
        /// Shared by every window that binds to it, and its values last for the life of the
        /// process.
        /// </summary>
        public static LSStartConfigWindowModel Instance { get; } = new LSStartConfigWindowModel();

        /// <summary>Name and value of each member, for the combo boxes (SelectedValuePath "Value").</summary>
        public KeyValuePair<string, int>[] UserPrefabTypes { get; } = Members(typeof(User.UserPrefabType));
        public KeyValuePair<string, int>[] InputDevices { get; } = Members(typeof(User.InputDevice));
        public KeyValuePair<string, int>[] TrackingTypes { get; } = Members(typeof(User.TrackingType));

        public string MotiveIP { get => motiveIP; set => SetProperty(ref motiveIP, value); }
        string motiveIP;

        public string HmdID { get => hmdID; set => SetProperty(ref hmdID, value); }
        string hmdID;

        public string BackpackID { get => backpackID; set => SetProperty(ref backpackID, value); }
        string backpackID;

        public string LeftControllerID { get => leftControllerID; set => SetProperty(ref leftControllerID, value); }
        string leftControllerID;

        public string RightControllerID { get => rightControllerID; set => SetProperty(ref rightControllerID, value); }
        string rightControllerID;

        public int UserPrefabType { get => userPrefabType; set => SetProperty(ref userPrefabType, value); }
        int userPrefabType;

        public int InputDevice { get => inputDevice; set => SetProperty(ref inputDevice, value); }
        int inputDevice;

        public int TrackingType { get => trackingType; set => SetProperty(ref trackingType, value); }
        int trackingType;

        static KeyValuePair<string, int>[] Members(Type enumType)
        {
            // Enum.GetValues returns boxed enum values, and unboxing them with (int)x only
            // succeeds when the enum's underlying type is int. Each enum passed here must
            // therefore be int-based. ToString gives the member's name.
            return Enum.GetValues(enumType).Cast<object>().Select(x => new KeyValuePair<string, int>(x.ToString(), (int)x)).ToArray();
        }
    }
}
