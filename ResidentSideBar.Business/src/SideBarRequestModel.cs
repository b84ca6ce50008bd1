using System.Runtime.Serialization;

namespace ResidentSideBar.Business
{
    [DataContract]
    public class SideBarRequestModel
    {
        /// <summary>
        /// Not a data member, so it is never read from request JSON; code must set it before
        /// Execute, which rejects it when empty.
        /// </summary>
        internal string SessionId { get; set; }

        //操作类型
        [DataMember(Name = "actionType")]
        public SideBarActionType ActionType { get; set; }

        //json 参数
        [DataMember(Name = "content")]
        public string Content { get; set; }
    }
}
