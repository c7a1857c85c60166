/*
 * Builds an environment card: its view model is the DataContext, filled from the asset after
 * InitializeComponent and torn down through Destroy.
 */
using System.Windows.Controls;
using HolodeckClient.Asset.TabViewModel;

namespace HolodeckClient.Asset.TabView
{
    /// <summary>
    /// Card of one environment bundle.
    /// </summary>
    public partial class EnvironmentView : UserControl
    {
        public EnvironmentView(LSAsset asset)
        {
            InitializeComponent();
            GetViewModel().Initialize(asset);
        }

        public EnvironmentViewModel GetViewModel()
        {
            // The as-cast gives null when DataContext is not an EnvironmentViewModel, so
            // Initialize and Destroy would then throw.
            return DataContext as EnvironmentViewModel;
        }

        public void Destroy()
        {
            GetViewModel().Destroy();
        }
    }
}
