using System.Windows.Controls;
using HolodeckClient.Utils.TabSystem;

namespace HolodeckClient.Asset.TabView
{
    /// <summary>
    /// Tab listing the web server's environments and models and their loaded instances.
    /// </summary>
    public class AssetManagerTab : TabItemBase
    {
        private AssetManagerView assetManagerView;

        protected override string TabHeader => "Assets";

        protected override UserControl TabContent => assetManagerView;

        public AssetManagerTab()
        {
            assetManagerView = new AssetManagerView();
            Content = TabContent;
            Header = TabHeader;
        }

        public override void Destroy()
        {
            assetManagerView.Destroy();
        }
    }
}
