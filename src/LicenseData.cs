using System;

namespace HolodeckClient
{
    /// <summary>
    /// The licence's terms: MainWindow.LicenseData, null without a valid licence.
    /// </summary>
    public class LicenseData
    {
        public DateTime ValidUntil;
        public uint UserCount;
    }
}
