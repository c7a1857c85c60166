/*
 * Lets the user pick an RGB color either through the bound ColorPickerHCCModel channels or by
 * typing into hexColorBox and pressing Enter. Every model property change rewrites the text box
 * from the combined color. Text confirmed with Enter is parsed back into the three channels, and
 * those channel changes rewrite the box in turn. SelectedColor is set on Enter, or when Yes is
 * pressed in a modal dialog, and its alpha always comes from the model's fixed value.
 */
using HolodeckClient.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace HolodeckControlCenter_UserInterface
{
    /// <summary>
    /// Interaktionslogik für ColorPickerHCC.xaml
    /// </summary>
    public partial class ColorPickerHCC : Window
    {
        public Color SelectedColor { get; private set; }

        public ColorPickerHCC(Color startColor)
        {
            InitializeComponent();

            // Channels are stored as fractions, so a red byte of 255 becomes 1.0; the start
            // color's alpha is dropped.
            this.DataContext = new ColorPickerHCCModel()
            {
                ColorRed = startColor.R / 255f,
                ColorGreen = startColor.G / 255f,
                ColorBlue = startColor.B / 255f,
            };

            (DataContext as ColorPickerHCCModel).PropertyChanged += ColorPickerHCC_PropertyChanged;
        }

        private void ColorPickerHCC_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ctx = DataContext as ColorPickerHCCModel;
            hexColorBox.Text = Helper.ColorToRGBA(ctx.CombinedColor).Substring(0,7);
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog, so a window opened
            // modelessly just closes and SelectedColor is not updated here.
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = true;
                var ctx = (DataContext as ColorPickerHCCModel);
                SelectedColor = ctx.CombinedColor;
            }

            // Close the window 
            SystemCommands.CloseWindow(this);
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = false;
            }

            // Close the window 
            SystemCommands.CloseWindow(this);
        }

        
        private void hexColorBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void hexColorBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                try
                {
                    // "00" is appended before parsing. Text that Helper.RGBAToColor rejects is
                    // swallowed by the catch, so the channels stay unchanged.
                    SelectedColor = Helper.RGBAToColor(hexColorBox.Text+"00");

                    var ctx = (DataContext as ColorPickerHCCModel);
                    ctx.ColorRed = SelectedColor.R / 255f;
                    ctx.ColorGreen = SelectedColor.G / 255f;
                    ctx.ColorBlue = SelectedColor.B / 255f;
                }
                catch
                {
                    //Probaly string to wrong
                }

            }
        }
    }
}
