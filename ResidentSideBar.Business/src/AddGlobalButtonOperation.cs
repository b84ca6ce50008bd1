/*
 * Handles the add-global-button action by passing the session id and JSON content to the global
 * manager and returning its result pair unchanged.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    public class AddGlobalButtonOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            //添加全局按钮
            return Service.GlobalManager.AddGlobalButton(sessionId, content);
        }
    }
}
