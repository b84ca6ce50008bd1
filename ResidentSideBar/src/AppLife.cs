using System;
using System.ComponentModel;
using System.Windows;
using ResidentSideBar.Api.Interface;

namespace ResidentSideBar
{
    /// <summary>
    /// 主窗体的生命周期，由 Program 从窗体和 App 的事件引发
    /// </summary>
    public class AppLife : IAppLife
    {
        public bool IsReady { get; set; }

        public event EventHandler Ready;

        public event ExitEventHandler Exit;

        public event EventHandler<CancelEventArgs> Closing;

        public void RaiseReady(object sender, EventArgs args)
        {
            // Set before the event, so handlers and anything they call already see true.
            IsReady = true;
            Ready?.Invoke(sender, args);
        }

        public void RaiseClosing(object sender, CancelEventArgs args)
        {
            // Handlers may set args.Cancel. The raiser gets the same args object back and can
            // check it afterwards.
            Closing?.Invoke(sender, args);
        }

        public void RaiseExit(object sender, ExitEventArgs args)
        {
            // Cleared before the Exit handlers run.
            IsReady = false;
            Exit?.Invoke(sender, args);
        }
    }

    /// <summary>
    /// 应用程序信息
    /// </summary>
    public class AppInfo : IAppInfo
    {
    }
}
