/*
 * Shows the sidebar window for the session; the content is ignored here, though Execute still
 * rejects it when empty.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    internal class ShowSideBarWindow : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            return Service.GlobalManager.ShowSlideBarWindow(sessionId);
        }
    }
}
