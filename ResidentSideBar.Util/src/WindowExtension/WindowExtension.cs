/*
 * Win32 interop for WPF windows: it reads a window's native handle and adds the tool-window and
 * no-activate extended styles, which keep the window out of the Alt+Tab switcher and stop it from
 * taking activation when clicked. HideInTaskView waits until the native handle exists before
 * changing styles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ResidentSideBar.Util.WindowExtension
{
    public static class WindowExtension
    {
        private const int GWL_EXSTYLE = -0x14;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr window, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr window, int index, int value);

        /// <summary>
        /// 将指定窗口带到前台,并且激活
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [DllImport("user32")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public static IntPtr GetHandle(this Window window)
        {
            // Returns IntPtr.Zero while the window has no HwndSource, that is, before its native
            // window has been created.
            return (PresentationSource.FromVisual(window) as HwndSource)?.Handle ?? IntPtr.Zero;
        }

        /// <summary>
        /// 隐藏选择菜单中
        /// </summary>
        /// <param name="window"></param>
        public static void HideInTaskView(this Window window)
        {
            if (window.GetHandle() == IntPtr.Zero)
            {
                // The handler reruns this method after SourceInitialized, once a handle exists;
                // each call made before then adds another handler.
                window.SourceInitialized += (sender, args) => window.HideInTaskView();
                return;
            }

            window.ShowInTaskbar = false;
            var handle = window.GetHandle();
            // Read-modify-write keeps the existing extended styles and only ORs in the two extra
            // bits.
            var flags = GetWindowLong(handle, GWL_EXSTYLE);
            flags |= WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW;
            SetWindowLong(handle, GWL_EXSTYLE, flags);
        }
    }
}
