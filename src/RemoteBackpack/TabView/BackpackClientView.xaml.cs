using System.Windows.Controls;

namespace HolodeckClient.RemoteBackpack.TabView
{
    /// <summary>
    /// One backpack's card; its DataContext is a BackpackClientViewModel.
    /// </summary>
    public partial class BackpackClientView : UserControl
    {
        public BackpackClientView()
        {
            InitializeComponent();
        }
    }
}
