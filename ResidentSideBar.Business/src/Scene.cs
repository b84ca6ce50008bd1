/*
 * Payload shapes for scene and scene-bar button requests: the four scene payloads add nothing to
 * their base, so each serializes to a single scene_id field, while the button payloads carry
 * either a full button description or just a button_id.
 */
using System.Runtime.Serialization;

namespace ResidentSideBar.Business
{
    [DataContract]
    public class SceneOperationBase
    {
        //场景Id  
        [DataMember(Name = "scene_id")]
        public string SceneId { get; set; }
    }

    //创建场景
    public class CreateSceneByTemplate : SceneOperationBase
    {
    }

    //销毁场景
    public class DestroyScene : SceneOperationBase
    {
    }

    //锁住场景
    public class Lock : SceneOperationBase
    {
    }

    //解锁场景
    public class Unlock : SceneOperationBase
    {
    }

    [DataContract]
    //添加场景栏按钮
    public class AddButton
    {
        [DataMember(Name = "button")]
        public ButtonInfo Button { get; set; }
    }

    [DataContract]
    //移除场景栏按钮
    public class RemoveButton
    {
        [DataMember(Name = "button_id")]
        public string ButtonId { get; set; }
    }
}
