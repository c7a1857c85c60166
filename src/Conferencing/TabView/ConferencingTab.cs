using System.Windows.Controls;
using HolodeckClient.Utils.TabSystem;

namespace HolodeckClient.Conferencing.TabView
{
    /// <summary>Conferencing tab, holds the conferencing manager view with lobby and session</summary>
    public class ConferencingTab : TabItemBase
    {
        //tab header string
        protected override string TabHeader
        {
            get
            {
                return "Conferencing";
            }
        }

        //tab content, here the 'ConferencingManagerview'
        protected override UserControl TabContent
        {
            get
            {
                // Always returns the same instance. The constructor must create it before Header
                // and Content are set, or Content would be null.
                return conferencingManagerView;
            }
        }

        //holds the conferencing manager view
        private ConferencingManagerView conferencingManagerView;

        /// <summary>
        /// Order matters: TabContent returns the field, so the manager view is created first.
        /// </summary>
        public ConferencingTab()
        {
            //creates the conferencing manager view
            conferencingManagerView = new ConferencingManagerView();

            //set the tab header
            this.Header = TabHeader;

            //set the tab content
            this.Content = TabContent;
        }

        //called when the tab will be removed and destroyed
        public override void Destroy()
        {
            //destroy the ConferencingManagerView
            conferencingManagerView.Destroy();
        }
    }
}
