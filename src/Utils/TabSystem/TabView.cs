using System.Linq;
using System.Windows.Controls;

namespace HolodeckClient.Utils.TabSystem
{
    /// <summary>
    /// Holds the main view's tabs.
    /// </summary>
    public class TabView : TabControl
    {
        public void AddTab(TabItemBase tab)
        {
            Items.Add(tab);
        }

        public void SelectTab(TabItemBase tab)
        {
            SelectedItem = tab;
        }

        /// <summary>
        /// Releases every tab's listeners.
        /// </summary>
        public void Destroy()
        {
            foreach (TabItemBase tab in Items.OfType<TabItemBase>())
                tab.Destroy();
        }
    }
}
