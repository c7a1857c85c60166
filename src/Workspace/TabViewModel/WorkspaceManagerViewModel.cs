/*
 * Workspace-manager tab view model; Destroy simply forwards to ClearDestroyAllViews.
 */
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient.Workspace.TabViewModel
{
    public class WorkspaceManagerViewModel : BindableBase
    {
        public void Destroy()
        {
            ClearDestroyAllViews();
        }

        public void ClearDestroyAllViews()
        {

        }
    }
}
