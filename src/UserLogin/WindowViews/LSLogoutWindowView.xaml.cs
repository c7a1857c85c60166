/*
 * Code-behind for the logout window: once loaded, it closes itself when its ICloseable DataContext
 * raises RequestClose.
 */
using HolodeckClient.Utils.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HolodeckClient.UserLogin.WindowViews
{
	/// <summary>
	/// Interaction logic for LSLogoutWindowView.xaml
	/// </summary>
	public partial class LogoutWindowView : Window
	{
		public LogoutWindowView() : base()
		{
			InitializeComponent();
			Loaded += delegate (object s, RoutedEventArgs e) {
				if (DataContext is ICloseable) (DataContext as ICloseable).RequestClose += delegate (object _, EventArgs __) { SystemCommands.CloseWindow(this); };
			};
		}
	}
}
