/*
 * A switch control that keeps a boolean flag and shows it by filling the background grey for off
 * or blue for on, with the dot moved 8 units right when on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace HolodeckClient.UserLogin.Views
{
	/// <summary>
	/// Interaktionslogik für ToggleButton.xaml
	/// </summary>
	public partial class ToggleButton : UserControl
	{
		private bool toggled;

		/// <summary>
		/// The setter only stores the flag and leaves the colours and dot position unchanged; use
		/// Toggle_Dot_ByScript to flip the state and the visuals together.
		/// </summary>
		public bool Toggled
		{
			get { return toggled; }
			set { toggled = value; }
		}

		private Thickness leftSide = new Thickness(0, 0, 0, 0);
		private Thickness rightSide = new Thickness(8, 0, 0, 0);

		private System.Windows.Media.SolidColorBrush Off = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(160, 160, 160));
		private System.Windows.Media.SolidColorBrush On = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 181, 255));

		public ToggleButton()
		{
			this.InitializeComponent();

			Toggle_Background.Fill = this.Off;
			Toggled = false;
			Toggle_Dot.Margin = leftSide;
		}

		private void Toggle_Dot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Toggled == false)
			{
				Toggle_Background.Fill = this.On;
				Toggled = true;
				Toggle_Dot.Margin = rightSide;
			}
			else
			{
				Toggle_Background.Fill = this.Off;
				Toggled = false;
				Toggle_Dot.Margin = leftSide;
			}
		}
		/// <summary>
		/// Runs the same flip as a mouse click, so code can change the control's state without user
		/// input.
		/// </summary>
		public void Toggle_Dot_ByScript()
		{
			if (Toggled == false)
			{
				Toggle_Background.Fill = this.On;
				Toggled = true;
				Toggle_Dot.Margin = rightSide;
			}
			else
			{
				Toggle_Background.Fill = this.Off;
				Toggled = false;
				Toggle_Dot.Margin = leftSide;
			}
		}
	}
}
