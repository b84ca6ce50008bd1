/*
 * Base for sidebar actions: Execute checks a request, hands its session id and content to the
 * subclass's InterExecute, then wraps the returned result and error text in a response that it
 * logs and returns as JSON.
 */
using System;
using Sytazo.IO;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 对侧边栏进行操作的基类
    /// </summary>
    public abstract class OperationBase
    {
        /// <summary>
        /// 实际的执行器
        /// </summary>
        /// <returns>string：执行结果      string：错误消息</returns>
        public abstract (string, string) InterExecute(string sessionId, string content);

        public string Execute(SideBarRequestModel command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (string.IsNullOrEmpty(command.SessionId))
            {
                throw new ArgumentNullException(nameof(command.SessionId));
            }

            // Content must be non-empty for every action, including those whose InterExecute
            // ignores it.
            if (string.IsNullOrEmpty(command.Content))
            {
                throw new ArgumentException(nameof(command.Content));
            }

            //执行操作
            var (result, errorMsg) = InterExecute(command.SessionId, command.Content);
            // ReturnCode is fixed at 200, so failure shows only through Result and ErrorMsg; for
            // example an unknown action type gives an empty Result and an error message.
            var commandResult = new SideBarResponseModel
            {
                ReturnCode = 200,
                Result = result,
                ErrorMsg = errorMsg,
            };
            Log.Info($"操作执行结果：{commandResult.Result},异常信息：{commandResult.ErrorMsg}");

            return commandResult.ToJson();
        }
    }
}
