/*
 * WPF control code-behind: teardown goes to the view model held in DataContext, and the refresh
 * handler asks LSAssetManager to reload assets.
 */
using System.Windows;
using System.Windows.Controls;
using HolodeckClient.Asset.TabViewModel;

namespace HolodeckClient.Asset.TabView
{
	/// <summary>
	/// Interaction logic for AssetManagerView.xaml
	/// </summary>
	public partial class AssetManagerView : UserControl
	{
		public AssetManagerView() {
			InitializeComponent();
		}

		public void Destroy() {
			GetViewModel().Destroy();
		}

		public AssetManagerViewModel GetViewModel() {
			// The as cast yields null when DataContext holds no AssetManagerViewModel.
			return DataContext as AssetManagerViewModel;
		}

		private void OnRefresh(object sender, RoutedEventArgs e) {
			LSAssetManager.RefreshAssets();
		}
	}
}
