/*
 * Builds the remote backpack tab. The constructor creates the view, whose view model subscribes to
 * the backpack manager, and Destroy hands teardown to that view.
 */
using System.Windows.Controls;
using HolodeckClient.Utils.TabSystem;

namespace HolodeckClient.RemoteBackpack.TabView
{
    /// <summary>
    /// Tab showing one card per connected remote backpack.
    /// </summary>
    public class RemoteBackpackTab : TabItemBase
    {
        RemoteBackpackManagerView remoteBackpackManagerView;

        protected override string TabHeader => "Remote Backpacks";

        protected override UserControl TabContent => remoteBackpackManagerView;

        public RemoteBackpackTab()
        {
            // Must come before Content is set, because TabContent returns this field and would
            // otherwise be null.
            remoteBackpackManagerView = new RemoteBackpackManagerView();
            Content = TabContent;
            Header = TabHeader;
        }

        public override void Destroy()
        {
            remoteBackpackManagerView.Destroy();
        }
    }
}
