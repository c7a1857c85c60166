using System.Windows;
using System.Windows.Controls;
using HolodeckClient.Applications.TabViewModel;

namespace HolodeckClient.Applications.View
{
    /// <summary>
    /// Installed applications (remove, stop) and the server's downloadable ones; applications are started from
    /// the Conferencing tab.
    /// </summary>
    public partial class ApplicationManagerView : UserControl
    {
        public ApplicationManagerView()
        {
            InitializeComponent();
            DataContext = new ApplicationManagerViewModel();
        }

        private void OnBrowseApplication(object sender, RoutedEventArgs e)
        {
            LSApplicationManager.BrowseApplication();
        }

        public void Destroy()
        {
            ((ApplicationManagerViewModel)DataContext).Destroy();
        }
    }
}
