/*
 * Keeps a WPF window topmost through the SetTopmost extension, which creates a helper bound to the
 * window. When the window loads, the helper sets Topmost, then checks the native extended style
 * and toggles Topmost again until the WS_EX_TOPMOST bit appears or the retries run out. It also
 * logs whether a dongle is attached and logs session lock and unlock changes. When the window
 * closes, it detaches its handlers.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Sytazo.IO;

namespace ResidentSideBar.UI.Topmost
{
    public static class TopmostExtension
    {
        #region 类

        private class TopmostSetter
        {
            #region 常量

            private const int GWL_EXSTYLE = -20;
            private const int WS_EX_TOPMOST = 0x00000008;
            /// <summary>
            /// Up to 20 checks 200 ms apart, so the retry loop gives up after about 4 seconds.
            /// </summary>
            private const int RetrySetTopMostMax = 20;
            private const int RetrySetTopMostDelay = 200;

            #endregion
            
            #region 字段

            private readonly Window _window;

            #endregion
            
            [DllImport("user32.dll")]
            private static extern int GetWindowLong(IntPtr hwnd, int index);

            public TopmostSetter(Window window)
            {
                _window = window ?? throw new ArgumentNullException();
                _window.Loaded += _window_Loaded;
                _window.Closed += _window_Closed;
                // This can be the first use of DongleDetect, which then runs its static
                // constructor and starts its USB watchers.
                Log.Info($"是否有Dongle设备{DongleDetect.IsContainDongleDevice()}");
                // SystemEvents is static, so it holds a reference to this helper until the
                // window's Closed handler removes the subscription.
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            }

            private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
            {
                // Only logs; the topmost state is not changed here.
                if (e.Reason == SessionSwitchReason.SessionUnlock ||
                    e.Reason == SessionSwitchReason.SessionLogon ||
                    e.Reason == SessionSwitchReason.ConsoleConnect)
                    Log.Info("用户登录，置顶");
                else if (e.Reason == SessionSwitchReason.SessionLock ||
                         e.Reason == SessionSwitchReason.SessionLogoff ||
                         e.Reason == SessionSwitchReason.ConsoleDisconnect)
                {
                    Log.Info("用户登出，取消置顶");
                }
            }

            private void SetTopmost(bool isTopmost)
            {
                if(isTopmost)
                {
                    _window.Topmost = true;
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(_window).Handle;
                    // The handle exists because this runs from Loaded. The check loop is queued on
                    // the application dispatcher, so its awaits resume on that thread.
                    System.Windows.Application.Current.Dispatcher?.BeginInvoke(new Action(async () => await RetrySetTopMost(hwnd)));
                }
                else
                {
                    _window.Topmost = false;
                }
            }

            private async Task RetrySetTopMost(IntPtr hwnd)
            {
                for (var i = 0; i < RetrySetTopMostMax; i++)
                {
                    await Task.Delay(RetrySetTopMostDelay);
                    // Stops as soon as the native extended style carries the topmost bit;
                    // otherwise, toggling false then true makes WPF apply it again.
                    if ((GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TOPMOST) != 0)
                        break;

                    _window.Topmost = false;
                    _window.Topmost = true;
                }
            }

            private void _window_Closed(object sender, EventArgs e)
            {
                _window.Loaded -= _window_Loaded;
                _window.Closed -= _window_Closed;
                SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            }

            private void _window_Loaded(object sender, RoutedEventArgs e)
            {
                SetTopmost(true);
            }

            private void DongleDetect_DongleRemoved(object sender, EventArgs e)
            {
                Application.Current.Dispatcher?.BeginInvoke(new Action(() => { SetTopmost(true);}));
            }

            private void DongleDetect_DongleInserted(object sender, EventArgs e)
            {
                Application.Current.Dispatcher?.BeginInvoke(new Action(() => { SetTopmost(false); }));
            }
        }

        #endregion
        public static void SetTopmost(this Window window)
        {
            if (window == null) throw new ArgumentNullException();
            
            // The helper is not stored; its subscriptions to the window and to SystemEvents keep
            // it alive.
            new TopmostSetter(window);
        }
    }
}
