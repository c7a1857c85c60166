using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Media;

namespace HolodeckClient.Utils
{
    class Helper
    {
        /// <summary>
        /// IP4v address
        /// </summary>
        /// <returns>String of IP4v of local adapter here The app is running</returns>
        public static string GetLocalIPAddress()
        {
            string ip = "";
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress _ip in host.AddressList)
            {
                // Takes the first IPv4 address the resolver lists; returns an empty string when
                // there is none.
                if (_ip.AddressFamily.ToString() == "InterNetwork")
                {
                    ip = _ip.ToString();
                    break;
                }
            }
            return ip;
        }

        /// <summary>
        /// Retrieves the MAC address of the first interface that is up
        /// </summary>
        /// <returns>MAC address</returns>
        public static string GetMacAddress()
        {
            // Returns null when no interface is up; order follows the system enumeration.
            return (from nic in NetworkInterface.GetAllNetworkInterfaces()
                    where nic.OperationalStatus == OperationalStatus.Up
                    select nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
        }

        /// <summary>
        /// Generates 128bit ID in string format
        /// </summary>
        public static string GenerateID()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Generates slightly shorter ID by using base-64
        /// </summary>
        public static string GenerateShortID()
        {
            return SharedClasses.Utils.ShortGuid.NewGuid().ToString();
        }

        /// <summary>
        /// Convert angle in degrees to radians
        /// </summary>
        public static float DegToRad(float _deg) { return 0.01745329252f * _deg; } // Pi/180

        /// <summary>
        /// Convert angle in radians to degrees
        /// </summary>
        public static float RadToDeg(float _rad) { return 57.295776f * _rad; } // 180/Pi
        
        /// <summary>
        /// Converts Color value into a hexadecimal string representing RGBA colour
        /// </summary>
        public static string ColorToRGBA(Color _color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", _color.R, _color.G, _color.B, _color.A);
        }

        /// <summary>
        /// Converts hexadecimal string representing RGBA colour into @Color value
        /// </summary>
        public static Color RGBAToColor(string _rgba)
        {
            if (string.IsNullOrEmpty(_rgba))
            {
                // A missing colour falls back to the colour derived from this client's own ID
                // instead of failing.
                return IdToColor(MainWindow.HolodeckID);
            }

            // Expects "#RRGGBBAA" as written by ColorToRGBA; shorter strings throw and characters
            // past index 8 are ignored.
            byte r = System.Convert.ToByte(_rgba.Substring(1, 2), 16);
            byte g = System.Convert.ToByte(_rgba.Substring(3, 2), 16);
            byte b = System.Convert.ToByte(_rgba.Substring(5, 2), 16);
            byte a = System.Convert.ToByte(_rgba.Substring(7, 2), 16);

            // FromArgb takes alpha first, while the string stores it last.
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Generates color of given string (typically GUID/UUID)
        /// </summary>
        /// <param name="id">String for which will be the color generated</param>
        /// <returns>Unique color</returns>
        public static Color IdToColor(string id)
        {
            // GetHashCode on a .NET Framework string gives the same value for the same text within
            // one process, but it is not guaranteed across platforms or runtimes, so colours may
            // differ between machines.
            int rgb = id.GetHashCode();
            // Only the low 24 bits are used; the top byte of the hash is dropped and alpha is
            // always opaque.
            byte r = (byte)((rgb & 0xFF0000) >> 16);
            byte g = (byte)((rgb & 0xFF00) >> 8);
            byte b = (byte)(rgb & 0xFF);

            return Color.FromRgb(r, g, b);
        }
    }
}
