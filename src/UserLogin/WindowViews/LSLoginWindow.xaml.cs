using HolodeckClient.Utils.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HolodeckClient.UserLogin.WindowViews
{
	/// <summary>
	/// Interaction logic for LSLoginWindow.xaml
	/// </summary>
	public partial class LSLoginWindow : Window
	{
		public LSLoginWindow() : base()
		{
			InitializeComponent();
			Loaded += delegate (object s, RoutedEventArgs e) {
				if (DataContext is ICloseable) (DataContext as ICloseable).RequestClose += delegate (object _, EventArgs __) { SystemCommands.CloseWindow(this); };
			};
		}

		private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
		{

		}
	}
}
