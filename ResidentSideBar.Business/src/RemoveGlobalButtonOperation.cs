/*
 * Has the global manager delete a button named by the content string, and returns the boolean
 * outcome as text along with the manager's message.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    public class RemoveGlobalButtonOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            //移除全局按钮
            var isDeleted = Service.GlobalManager.DeleteByButtonId(sessionId, content, out var msg);

            return (isDeleted.ToString(), msg);
        }
    }
}
