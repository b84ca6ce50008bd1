/*
 * Hides the sidebar window for the session; the content is ignored here, though Execute still
 * requires it.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    internal class HideSideBarWindow : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            return Service.GlobalManager.HideSideBarWindow(sessionId);
        }
    }
}
