/*
 * Holds red, green and blue as fractions starting at 0.5 and exposes them as one Color with a
 * fixed alpha of 0.7. Each channel setter also announces CombinedColor, so bindings and
 * PropertyChanged listeners refresh after any channel change.
 */
using HolodeckClient.Utils.BaseClasses;
using System.Windows.Media;

namespace HolodeckControlCenter_UserInterface
{
    public class ColorPickerHCCModel : BindableBase
    {
        private float colorRed = 0.5f;
        public float ColorRed
        {
            get
            {
                return colorRed;
            }
            set
            {
                SetProperty(ref colorRed, value);
                OnPropertyChanged(nameof(CombinedColor));

            }
        }

        private float colorGreen = 0.5f;
        public float ColorGreen
        {
            get
            {
                return colorGreen;
            }
            set
            {
                SetProperty(ref colorGreen, value);
                OnPropertyChanged(nameof(CombinedColor));
            }
        }

        private float colorBlue = 0.5f;
        public float ColorBlue
        {
            get
            {
                return colorBlue;
            }
            set
            {
                SetProperty(ref colorBlue, value);
                OnPropertyChanged(nameof(CombinedColor));
            }
        }
        public float ColorAlpha
        {
            get
            {
                return 0.7f;
            }
        }

        public Color CombinedColor
        {
            get
            {
                // Byte casts truncate. The defaults give alpha 0.7*255 → 178 and channels 0.5*255
                // = 127.5 → 127, so the result is ARGB(178,127,127,127).
                return Color.FromArgb((byte)(ColorAlpha * 255), (byte)(ColorRed * 255), (byte)(ColorGreen * 255), (byte)(ColorBlue * 255));
            }
        }

        public ColorPickerHCCModel()
        {

        }

    }
}
