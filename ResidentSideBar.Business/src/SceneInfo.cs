/*
 * Reserved scene id strings, kept as constants so callers compare against one spelling.
 */
namespace ResidentSideBar.Business
{
    public class SceneInfo
    {
        public const string DefaultSceneId = "_DEFAULT_APP_SCENE_";
        public const string SystemSceneId = "_SYSTEM_APP_SCENE_";
        public const string InvalidSceneId = "_INVALID_APP_SCENE_";
    }
}
