/*
 * Holds a settable ServerService and sends callback text to a single target id.
 */
using SOLLEVO.WCF.Framework;

namespace ResidentSideBar.Api.Interface
{
    public interface ISessionManager
    {
        ServerService Server { get; set; }

        /// <summary>
        /// 向指定线程发送callback数据（用在新开进程回调局部效果）
        /// </summary>
        /// <param name="callbackData">回调数据</param>
        /// <param name="targetId">指定线程号</param>
        void SendCallback(string callbackData, string targetId);
    }
}
