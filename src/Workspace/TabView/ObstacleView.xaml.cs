using System.Windows.Controls;

namespace HolodeckClient.Workspace.TabView
{
    /// <summary>
    /// Creates cube and circle obstacles and lists them.
    /// </summary>
    public partial class ObstacleView : UserControl
    {
        public ObstacleView()
        {
            InitializeComponent();
        }
    }
}
