/*
 * Asks the scene manager to lock with the session and content strings, and returns its boolean
 * outcome as text along with its message.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    public class LockSideBarOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            //锁定场景栏
            var result = Service.SceneManager.LockScene(sessionId, content, out var msg);

            return (result.ToString(), msg);
        }
    }
}
