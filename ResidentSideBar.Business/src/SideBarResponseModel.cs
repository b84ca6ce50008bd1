/*
 * Response returned for each operation; the JSON names differ from the properties, with Result
 * written as ReturnValue and ErrorMsg as Message.
 */
using System.Runtime.Serialization;

namespace ResidentSideBar.Business
{
    [DataContract]
    public class SideBarResponseModel
    {
        //操作结果
        [DataMember(Name = "ReturnCode")]
        public int ReturnCode { get; set; }

        //字符串返回内容
        [DataMember(Name = "ReturnValue")]
        public string Result { get; set; }

        //错误消息
        [DataMember(Name = "Message")]
        public string ErrorMsg { get; set; }
    }
}
