/*
 * Loads the markup of the view for continuing as an unverified guest.
 */
using System.Windows.Controls;

namespace HolodeckClient.UserLogin.Views.Logout
{
    public partial class ContinueUnverifiedView : UserControl
    {
        public ContinueUnverifiedView()
        {
            InitializeComponent();
        }
    }
}
