using ResidentSideBar.Api.Service;

namespace ResidentSideBar.Business
{
    internal class ShowSideBarWindow : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            // Content is ignored; only the session decides which window is shown.
            return GlobalManager.ShowSlideBarWindow(sessionId);
        }
    }
}
