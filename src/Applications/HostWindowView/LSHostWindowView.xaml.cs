/*
 * Hosts the native-window controller inside the UnityPanel of a WPF control and resizes that
 * controller whenever the surrounding grid changes size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HolodeckClient.Applications.HostWindowView
{
    /// <summary>
    /// Interaction logic for LSHostWindowView.xaml
    /// </summary>
    public partial class LSHostWindowView : UserControl
    {
        LSHostWindowController hostWindowController;

        public LSHostWindowView(LSHostWindowController hostWindowController)
        {
            InitializeComponent();

            this.hostWindowController = hostWindowController;

            UnityPanel.Children.Add(hostWindowController); 
        }
       
        public void Destroy()
        {
        }

        void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize(e.NewSize.Width, e.NewSize.Height);
        }

        public void SetSize(double width, double height)
        {
            if (hostWindowController != null)
            {
                // Shrinks each dimension by 2 and clamps it at 0. A 100 by 50 grid gives a 98 by
                // 48 host, and any size under 2 gives 0.
                hostWindowController.Width = Math.Max(width - 2, 0);
                hostWindowController.Height = Math.Max(height - 2, 0);
            }
        }
    }
}
