using System.Windows.Controls;

namespace HolodeckClient.UserLogin.Views
{
    /// <summary>
    /// Interaction logic for ConnectionStatus.xaml
    /// </summary>
    /// 
    /// This UI element provides visual feedback of the connectivity states.
    /// It simply provides the UI feedback and does not encapsulate any other
    /// logic besides displaying the result.
    /// 
    public partial class ConnectionStatus : UserControl
    {
        public int currentStatus;

        public ConnectionStatus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Until this is first called, all three images keep their default Visible state in one
        /// Grid cell, so Error, declared last, draws on top.
        /// </summary>
        public void SetConnectionStatus(int status)
        {
            // Stored before the switch, so an unknown value is still recorded here while the
            // images keep showing the previous state.
            currentStatus = status;
            switch (status)
            {
                // possible states are 0 = inactive, 1 = active, 2 = error

                case 0:
                    // Exactly one image stays visible in each known state; Collapsed frees its
                    // layout space.
                    Inactive.Visibility = System.Windows.Visibility.Visible;
                    Active.Visibility = System.Windows.Visibility.Collapsed;
                    Error.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case 1:
                    Inactive.Visibility = System.Windows.Visibility.Collapsed;
                    Active.Visibility = System.Windows.Visibility.Visible;
                    Error.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case 2:
                    Inactive.Visibility = System.Windows.Visibility.Collapsed;
                    Active.Visibility = System.Windows.Visibility.Collapsed;
                    Error.Visibility = System.Windows.Visibility.Visible;
                    break;

                default:
                    break;
            }
        }
    }
}
