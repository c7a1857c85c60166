/*
 * Code-behind for the room password window. Once the window is loaded, it links a DataContext that
 * implements ICloseable so that the context's RequestClose event closes this window. It also
 * exposes the typed password for the view model to read.
 */
using HolodeckClient.Utils.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace HolodeckClient.Conferencing.RoomLogin 
{
    /// <summary>
    /// Interaktionslogik für LSConferencingRoomLogin.xaml
    /// </summary>
    public partial class LSConferencingRoomLogin : Window
    {
        public LSConferencingRoomLogin()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                if (DataContext is ICloseable)
                    (DataContext as ICloseable).RequestClose += (_, __) => SystemCommands.CloseWindow(this);
            };
        }

        public string RoomPassword 
        {
            get
            {
                return RoomPasswordBox.Password;
            }
        }
    }
}
