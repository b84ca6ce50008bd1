/*
 * Handles the destroy-scene action by asking the scene manager to delete the scene given in the
 * content for this session.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    public class DestroySceneOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            var isDeleted = Service.SceneManager.DeleteSceneBySceneId(sessionId, content, out var msg);

            // ToString turns the outcome into True or False, which is returned together with the
            // scene manager's message.
            return (isDeleted.ToString(), msg);
        }
    }
}
