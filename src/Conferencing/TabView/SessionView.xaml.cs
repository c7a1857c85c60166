using System.Windows;
using System.Windows.Controls;
using HolodeckClient.Conferencing.TabViewModel;

namespace HolodeckClient.Conferencing.TabView
{
    /// <summary>
    /// Interaction logic for SessionView.xaml
    /// </summary>
    public partial class SessionView : UserControl
    {
        public SessionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Destroys the associated view model, if there is one
        /// </summary>
        public void Destroy()
        {
            // Destroy does nothing when no SessionViewModel is attached.
            SessionViewModel model = GetViewModel();
            if (model != null)
            {
                model.Destroy();
            }
        }

        /// <summary>
        /// Retrieves the associated UI View Model
        /// </summary>
        public SessionViewModel GetViewModel()
        {
            // The as cast yields null when DataContext is unset or holds another type, so callers
            // must handle a null result rather than expect an exception.
            return DataContext as SessionViewModel;
        }
    }
}
