/*
 * Tab titled "Workspace" whose content is one WorkspaceManagerView created with the tab; selecting
 * the tab and destroying it are passed on to that view.
 */
using System.Windows;
using System.Windows.Controls;
using HolodeckClient.Utils.TabSystem;

namespace HolodeckClient.Workspace.TabView
{
    /// <summary>
    /// Tab editing the workspace and its obstacles.
    /// </summary>
    public class WorkspaceTab : TabItemBase
    {
        private WorkspaceManagerView workspaceManagerView;

        protected override string TabHeader => "Workspace";

        protected override UserControl TabContent => workspaceManagerView;

        public WorkspaceTab()
        {
            // Must come before Content is set, because TabContent returns this field.
            workspaceManagerView = new WorkspaceManagerView();
            Content = TabContent;
            Header = TabHeader;
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            // Runs after the base handling, on each selection of the tab.
            workspaceManagerView.OnTabSelected();
        }

        public override void Destroy()
        {
            workspaceManagerView.Destroy();
        }
    }
}
