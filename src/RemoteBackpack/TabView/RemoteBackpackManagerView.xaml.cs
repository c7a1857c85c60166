using HolodeckClient.RemoteBackpack.ViewModels;
using System.Windows.Controls;

namespace HolodeckClient.RemoteBackpack.TabView
{
    /// <summary>
    /// Content of the remote backpack tab: the "apply on all" switch and the backpack cards.
    /// </summary>
    public partial class RemoteBackpackManagerView : UserControl
    {
        readonly RemoteBackpackManagerViewModel viewModel;

        public RemoteBackpackManagerView()
        {
            InitializeComponent();
            DataContext = viewModel = new RemoteBackpackManagerViewModel();
        }

        internal void Destroy()
        {
            viewModel.Destroy();
        }
    }
}
