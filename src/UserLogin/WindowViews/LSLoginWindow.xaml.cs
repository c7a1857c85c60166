/*
 * Code-behind that links the login window to its view model. It closes the window when the view
 * model asks, copies the password into the view model, sends toggle clicks to the remember
 * commands and keeps the connection status icon in step with the view model.
 */
using HolodeckClient.Utils.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HolodeckClient.UserLogin.ViewModels;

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
				// Hooks RequestClose once the window has loaded; if the DataContext is not
				// ICloseable, nothing is hooked.
				if (DataContext is ICloseable) (DataContext as ICloseable).RequestClose += delegate (object _, EventArgs __) { SystemCommands.CloseWindow(this); };
			};
		}

		/// <summary>
		/// Brings the remember toggles in line with the restored flags and lets the connection
		/// status icon follow the view model.
		/// </summary>
		private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
		{
			LSLoginWindowViewModel viewModel = (LSLoginWindowViewModel)DataContext;
			if (viewModel.rememberUser)
				rememberUserToggle.Toggle_Dot_ByScript();
			if (viewModel.rememberGuest)
				rememberGuestToggle.Toggle_Dot_ByScript();

			ShowConnectionStatus(viewModel);
			viewModel.PropertyChanged += (_, args) =>
			{
				if (args.PropertyName == nameof(viewModel.ConnectionInactive) || args.PropertyName == nameof(viewModel.ConnectionActive) || args.PropertyName == nameof(viewModel.ConnectionError))
					Dispatcher.Invoke(() => ShowConnectionStatus(viewModel));
			};
		}

		private void ShowConnectionStatus(LSLoginWindowViewModel viewModel)
		{
			// Status codes are 1 for active, 2 for error and 0 otherwise, and active wins over
			// error. For example, active false with error true gives 2.
			connectionStatus.SetConnectionStatus(viewModel.ConnectionActive ? 1 : viewModel.ConnectionError ? 2 : 0);
		}

		/// <summary>
		/// PasswordBox.Password is not a dependency property, so it is copied into the view model
		/// on every change.
		/// </summary>
		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			((LSLoginWindowViewModel)DataContext).PasswordInput = passwordBox.Password;
		}

		private void RememberUserToggle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			((LSLoginWindowViewModel)DataContext).RememberCommandUser.Execute(null);
		}

		private void RememberGuestToggle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			((LSLoginWindowViewModel)DataContext).RememberCommandGuest.Execute(null);
		}
	}
}
