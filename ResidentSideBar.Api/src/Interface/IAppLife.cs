using System;
using System.ComponentModel;
using System.Windows;

namespace ResidentSideBar.Api.Interface
{
    /// <summary>
    /// Lifecycle of the UI main window; the Raise methods let the host fire these events from
    /// outside the implementation.
    /// </summary>
    public interface IAppLife
    {
        /// <summary>
        /// UI主窗体是否加载完成
        /// </summary>
        bool IsReady { get; set; }

        /// <summary>
        /// UI主窗体已加载完成
        /// </summary>
        event EventHandler Ready;

        /// <summary>
        /// UI主窗体已关闭
        /// </summary>
        event ExitEventHandler Exit;

        /// <summary>
        /// UI主窗体将要关闭
        /// </summary>
        event EventHandler<CancelEventArgs> Closing;

        /// <summary>
        /// 引发Ready事件
        /// </summary>
        void RaiseReady(object sender, EventArgs args);

        /// <summary>
        /// 引发Closing事件
        /// </summary>
        void RaiseClosing(object sender, CancelEventArgs args);

        /// <summary>
        /// 引发Exit事件
        /// </summary>
        void RaiseExit(object sender, ExitEventArgs args);

    }
}
