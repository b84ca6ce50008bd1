/*
 * Handles the create-scene action by passing the session id and JSON content straight to the scene
 * manager.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    public class CreateSceneOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            return Service.SceneManager.CreateSceneBar(sessionId, content);
        }
    }
}
