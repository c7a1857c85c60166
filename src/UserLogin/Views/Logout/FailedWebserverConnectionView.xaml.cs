/*
 * Loads the markup of the view shown when the web server cannot be reached.
 */
using System.Windows.Controls;

namespace HolodeckClient.UserLogin.Views.Logout
{
    public partial class FailedWebserverConnectionView : UserControl
    {
        public FailedWebserverConnectionView()
        {
            InitializeComponent();
        }
    }
}
