/*
 * Shows an about dialog whose XAML bindings read the assembly version and a license summary from
 * the window itself, because the constructor makes the window its own DataContext. Both texts are
 * computed from static MainWindow state when the binding reads them, and no change notification is
 * raised afterwards.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HolodeckClient
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public string Version
        {
            get
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                // Builds below 10 get one leading zero, so version 1.2.3 reads "1.2.03" while
                // build 12 gives "1.2.12"; the revision number is left out.
                return v.Major.ToString() + "." + v.Minor.ToString() + "." + (v.Build < 10 ? "0" : "") + v.Build.ToString();
            }
        }

        public string ExpirationString
        {
            get
            {
                string res = "";
                if (!MainWindow.HasValidLic)
                {
                    res = "No valid license";
                }
                else
                {
                    // The "\n" puts the client count on a second line.
                    res = "License expires: " + MainWindow.LicenseData.ValidUntil.ToString() + "\nValid for " + MainWindow.LicenseData.UserCount.ToString() + " remote clients";
                }
                return res;
            }
        }

        public AboutWindow()
        {
            this.Owner = Application.Current.MainWindow;

            // Binding to itself lets the XAML read Version and ExpirationString directly.
            this.DataContext = this;

            InitializeComponent();


            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
        }

        /// <summary>
        /// Handles the close command binding 
        /// </summary>
        private void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void btn_Accept_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
    }
}
