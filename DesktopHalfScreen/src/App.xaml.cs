/*
 * At startup, sends one half-screen enable request on a background thread, then switches back to
 * the UI thread to act on the result. On success the process exits at once; on failure the message
 * is shown in a modal tips window, and the process exits once that window closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DesktopHalfScreen
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            RunService();
        }

        private void RunService()
        {
            Task.Run(async () =>
            {
                HalfScreenService service = new HalfScreenService();
                var response = await service.SetHalfScreenEnabledAsync();
                
                // The window has to be created on the UI thread, so the result is marshalled back
                // through the dispatcher; if there is no current application, the null check skips
                // this whole block.
                Application.Current?.Dispatcher.InvokeAsync(() =>
                {
                    if (response.Success)
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        string value = response.Message;
                        // This one exception HResult gets a fixed user-facing text instead of the
                        // raw exception message.
                        if (response.ErrorCode == -2146233083)
                        {
                            value = "环境异常，无法启动半屏！";
                        } 
                        TipsWindow window = new TipsWindow(value);
                        window.ShowDialog();
                        
                        Environment.Exit(0);
                    }
                });
            });
        }
    }
}
