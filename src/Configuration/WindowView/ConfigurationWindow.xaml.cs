/*
 * Code-behind for the configuration window. It gives the window a fresh
 * ConfigurationWindowViewModel, closes the window when that model raises RequestClose, and checks
 * text boxes as the user types. OnTextChanged picks a pattern from the bound property path, and
 * OnFloatChanged requires a float. Invalid text gets a one-pixel red border, which is hidden again
 * once the text is valid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Media;
using HolodeckClient.Utils.Interfaces;

namespace HolodeckClient.Configuration.WindowView
{
    /// <summary>
    /// Interaction logic for ConfigurationWindow.xaml
    /// </summary>
    public partial class ConfigurationWindow : Window
    {
        public ConfigurationWindow()
        {
            InitializeComponent();
            DataContext = new ConfigurationWindowViewModel();

            // The hookup waits for Loaded, so a DataContext assigned after the constructor is
            // used. A view model without ICloseable cannot close the window.
            Loaded += (s, e) =>
            {
                if (DataContext is ICloseable)
                    (DataContext as ICloseable).RequestClose += (_, __) => SystemCommands.CloseWindow(this);
            };
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;

            
            string pattern = "";
            // The binding path chooses the rule, so any box wired to this handler needs a Text
            // binding.
            string binding = box.GetBindingExpression(TextBox.TextProperty).ParentBinding.Path.Path.ToString();
            switch (binding)
            {
                case "MotiveIP":
                case "WebserverIP":
                case "AssetIP":
                case "ConferencingIP":
                    // Four dot-separated octets, each from 0 to 255; a fifth octet or a 256 fails.
                    pattern = @"\A(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\z";
                    break;
                case "MotiveDataPort":
                case "MotiveCommandPort":
                case "WebserverPort":
                case "AssetPort":
                case "ConferencingPort":
                    // Accepts 0 to 65535 without signs: "8080" passes, and "65536" fails every
                    // branch.
                    pattern = @"^([0-9]{1,4}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])$";
                    break;
                // Other paths keep the empty pattern, which matches any text, so those boxes never
                // turn red.
                default:
                    break;
            }
            

            if (CheckValue(box.Text, pattern))
            {
                // Hiding sets the thickness to 0 and leaves the brush red, which is why the else
                // branch also checks the thickness.
                if (box.BorderBrush == Brushes.Red)
                    box.BorderThickness = new Thickness(0);
            }
            else
            {
                if (box.BorderBrush != Brushes.Red || box.BorderThickness.Bottom == 0)
                {
                    box.BorderBrush = Brushes.Red;
                    box.BorderThickness = new Thickness(1);
                }
            }
        }

        private bool CheckValue(string value, string pattern)
        {
            Regex exp = new Regex(pattern, RegexOptions.IgnoreCase);
            if (exp.IsMatch(value))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uses the same marking rule as OnTextChanged, with float.TryParse in the current culture
        /// instead of a pattern.
        /// </summary>
        private void OnFloatChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;

            if (float.TryParse(box.Text, out float result))
            {
                if (box.BorderBrush == Brushes.Red)
                    box.BorderThickness = new Thickness(0);
            }
            else
            {
                if (box.BorderBrush != Brushes.Red || box.BorderThickness.Bottom == 0)
                {
                    box.BorderBrush = Brushes.Red;
                    box.BorderThickness = new Thickness(1);
                }
            }
        }
    }
}
