/*
 * Wraps the button callback payload so that it serializes under the single JSON key data.
 */
using System.Net.Http;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business
{
    [DataContract]
    public class CallbackData
    {
        //按钮回调参数
        [DataMember(Name = "data")]
        public ButtonCallbackDataModel DataModel { get; set; }
    }
}
