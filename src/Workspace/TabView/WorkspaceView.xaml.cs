using System.Windows.Controls;
using HolodeckClient.Workspace.TabViewModel;

namespace HolodeckClient.Workspace.TabView
{
    /// <summary>
    /// Name, colour, size, position and alert radius of the workspace.
    /// </summary>
    public partial class WorkspaceView : UserControl
    {
        public WorkspaceView()
        {
            InitializeComponent();
        }

        public WorkspaceViewModel GetViewModel()
        {
            return DataContext as WorkspaceViewModel;
        }
    }
}
