using System.Windows.Controls;
using HolodeckClient.Asset.TabViewModel;

namespace HolodeckClient.Asset.TabView
{
    /// <summary>
    /// Card of one model bundle with its prefabs and loaded instances.
    /// </summary>
    public partial class ModelView : UserControl
    {
        public ModelView(LSAsset asset)
        {
            InitializeComponent();
            GetViewModel().Initialize(asset);
        }

        public ModelViewModel GetViewModel()
        {
            return DataContext as ModelViewModel;
        }

        public void Destroy()
        {
            GetViewModel().Destroy();
        }
    }
}
