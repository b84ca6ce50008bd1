using Sytazo.IO;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Api;
using System;

namespace ResidentSideBar.Business
{
    class SessionManager : ISessionManager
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
                    return;
                }

                _server = value;
            }
        }

        public SessionManager(ServerService server)
        {
            Server = server;
        }

        public void SendCallback(string callbackData, string targetId)
        {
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
