/*
 * Tab titled "Applications" that creates an application manager view as its content and passes
 * Destroy on to that view.
 */
using System.Windows.Controls;
using HolodeckClient.Utils.TabSystem;
using HolodeckClient.Applications.View;

namespace HolodeckClient.Applications.TabView
{

    public class ApplicationManagerTab : TabItemBase
    {
        ApplicationManagerView applicationManagerView;
		
		protected override string TabHeader => "Applications";

		protected override UserControl TabContent => applicationManagerView;

        public ApplicationManagerTab()
        {
			// Content
			applicationManagerView = new ApplicationManagerView();
			// Content and Header read the overridden properties only once, here. The view must
			// exist first, because TabContent returns it.
			Content = TabContent;

			// Tabname
			Header = TabHeader;


		}

        public override void Destroy()
        {
            applicationManagerView.Destroy();
        }
    }
}
