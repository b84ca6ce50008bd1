/*
 * Contract for side-bar buttons that are shared across sessions. Buttons are added and removed
 * under a session id, and each change is announced through the events here. Adding a button,
 * hiding the window and showing it each return a pair of strings. Deleting by button id returns a
 * bool and passes its text back through an out message.
 */
using System;

namespace ResidentSideBar.Api.Interface
{
    public interface IGlobalManager
    {

        /// <summary>
        /// Settable, so the session manager is supplied from outside.
        /// </summary>
        ISessionManager SessionManager { get; set; }

        /// <summary>
        /// 步骤： 1插入控件2生成数据3向前端发回消息
        /// </summary>
        event EventHandler<ISideBarButtonBase> AddGlobalButtonEvent;
        event EventHandler<string> DeleteGlobalButtonEvent;
        event EventHandler GlobalBtnClicked;
        event EventHandler<bool> ChangeWindowVisibility;

        /// <summary>
        /// 添加静态全局函数（白板启动，屏幕共享启动）
        /// </summary>
        void AddStaticGlobalButton();
        /// <summary>
        /// 添加全局按钮
        /// </summary>
        (string, string) AddGlobalButton(string sessionId, string content);
        /// <summary>
        /// 删除全局按钮
        /// </summary>
        bool DeleteByButtonId(string sessionId, string buttonId, out string message);
        /// <summary>
        /// 根据线程删除所有对应全局按钮
        /// </summary>
        void DeleteBySessionId(string sessionId);

        (string, string) HideSideBarWindow(string sessionId);
        (string, string) ShowSlideBarWindow(string sessionId);
    }
}
