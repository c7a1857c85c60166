/*
 * Content of the workspace tab, which forwards the tab's selection to the settings view's model
 * and its Destroy to its own view model.
 */
using System.Windows.Controls;
using HolodeckClient.Workspace.TabViewModel;

namespace HolodeckClient.Workspace.TabView
{
    /// <summary>
    /// Holds the workspace settings and the obstacles.
    /// </summary>
    public partial class WorkspaceManagerView : UserControl
    {
        public WorkspaceManagerView()
        {
            InitializeComponent();
        }

        public WorkspaceManagerViewModel GetViewModel()
        {
            return DataContext as WorkspaceManagerViewModel;
        }

        internal void OnTabSelected()
        {
            WorkspaceSettings.GetViewModel().OnTabSelected();
        }

        public void Destroy()
        {
            // Throws if DataContext is not a WorkspaceManagerViewModel, because GetViewModel then
            // returns null.
            GetViewModel().Destroy();
        }
    }
}
