using ResidentSideBar.Api.Service;

namespace ResidentSideBar.Business
{
    public class CreatSceneOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            // Returns the scene manager's result pair as is.
            return SceneManager.CreateSceneBar(sessionId, content);
        }
    }
}
