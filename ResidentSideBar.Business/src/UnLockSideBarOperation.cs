/*
 * Handles the unlock action: the scene manager unlocks the scene named in the content, and the
 * outcome comes back as True or False with its message.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    public class UnLockSideBarOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            var result = Service.SceneManager.UnLockScene(sessionId, content, out var msg);

            return (result.ToString(), msg);
        }
    }
}
