using System.Windows.Controls;

namespace HolodeckClient.Utils.TabSystem
{
    /// <summary>
    /// A tab of the main view: a header, a content view and a Destroy that releases the view's listeners.
    /// </summary>
    public abstract class TabItemBase : TabItem
    {
        protected abstract string TabHeader { get; }

        protected abstract UserControl TabContent { get; }

        public abstract void Destroy();
    }
}
