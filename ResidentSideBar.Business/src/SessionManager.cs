/*
 * Connects a server connection to the sidebar's operations. Assigning a new non-null Server
 * registers OnRequest as its responder and subscribes OnClientClosed. Each request is
 * deserialized, stamped with the connection's session id, and sent to the operation chosen by its
 * action type, whose string result becomes the reply. A closed session has its global buttons and
 * scenes removed, and SendCallback pushes data to one target client.
 */
using Sytazo.IO;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Api;
using System;

namespace ResidentSideBar.Business
{
    public class SessionManager : ISessionManager
    {
        private ServerService _server;

        /// <summary>
        /// 当前引用的Server，如果为null，则不能进行操作
        /// </summary>
        public ServerService Server
        {
            get => _server;
            set
            {
                // 如果是当前使用的，则不进行其他判定
                if (_server != null && _server == value)
                {
                    // Returning early keeps the same server from getting the responder and close
                    // handler registered a second time.
                    return;
                }

                _server = value;
                if (_server != null)
                {
                    // 会话Id即发请求的客户端Id
                    _server.RegisterResponder(OnRequest);
                    _server.ClientClosed += OnClientClosed;
                }
            }
        }

        /// <summary>
        /// 处理客户端发给侧边栏的请求（SideBarRequestModel 的 JSON），返回 SideBarResponseModel 的 JSON
        /// </summary>
        private static string OnRequest(string sessionId, string content)
        {
            var request = Serializer.ToObject<SideBarRequestModel>(content);
            // The session id comes from the connection and overwrites any value carried in the
            // JSON.
            request.SessionId = sessionId;
            return OperationCollection.FindOperation(request.ActionType).Execute(request);
        }

        /// <summary>
        /// 会话结束时移除它添加的全局按钮和场景
        /// </summary>
        private static void OnClientClosed(object sender, string sessionId)
        {
            Log.Info($"会话 {sessionId} 已断开");
            // The null-conditional calls skip a manager that isn't set.
            Service.GlobalManager?.DeleteBySessionId(sessionId);
            Service.SceneManager?.DeleteSceneBySessionId(sessionId);
        }

        public SessionManager(ServerService server)
        {
            Server = server;
        }

        public void SendCallback(string callbackData, string targetId)
        {
            // Read once so the null check and the Notify call use the same server even if Server
            // is replaced meanwhile.
            var server = _server;
            // A null server, null data or empty target logs an error and sends nothing.
            if (server == null || callbackData == null || string.IsNullOrEmpty(targetId))
            {
                Log.Error("Sendcallback参数异常");
                return;
            }

            var request = new RequestMessage(
                header: new RequestMessageHeader(targetId, 5),
                body: callbackData);

            // Send failures are logged and swallowed, so callers never see them.
            try
            {
                server.Notify(request);
            }
            catch (Exception ex)
            {
                Log.Error($"发送按钮回调发生异常：{ex}");
            }
        }
    }
}
