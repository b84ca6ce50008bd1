/*
 * Win32 helpers that add extended window styles to a WPF window through its native handle.
 * HideInTaskView adds the tool-window style and clears ShowInTaskbar, and SetWindowNoActivate adds
 * the no-activate style so showing the window does not take focus. If the handle does not exist
 * yet, each method defers itself to the SourceInitialized event.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SOLLEVO.UIStandard
{
    internal static class WindowExtensions
    {
        /// <summary>
        /// Standard Win32 values: -20 selects the extended style word read and written by
        /// GetWindowLong and SetWindowLong.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x8000000;
        private const int WS_EX_TOOLWINDOW = 0x0000080;

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr window, int index, int value);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr window, int index);

        private static IntPtr GetHandle(this Window window)
        {
            // Yields IntPtr.Zero when the window has no presentation source yet or the source is
            // not an HwndSource; callers treat that as "handle not created".
            return (PresentationSource.FromVisual(window) as HwndSource)?.Handle ?? IntPtr.Zero;
        }

        /// <summary>
        /// Hide Window in task bar.
        /// </summary>
        /// <param name="window">the window instance</param>
        public static void HideInTaskView(this Window window)
        {
            if (window.GetHandle() == IntPtr.Zero)
            {
                // Retries once the native window exists, because styles can only be set on a real
                // handle.
                window.SourceInitialized += (sender, args) => window.HideInTaskView();
                return;
            }

            window.ShowInTaskbar = false;

            IntPtr wHandle = window.GetHandle();
            //获取窗口句柄
            int exStyle = GetWindowLong(wHandle, GWL_EXSTYLE);
            // ORing keeps the existing extended styles and adds only the tool-window bit.
            exStyle |= WS_EX_TOOLWINDOW; //修改窗口属性
            SetWindowLong(wHandle, GWL_EXSTYLE, exStyle); //重设窗口属性
        }

        /// <summary>
        /// Window with WS_EX_NOACTIVATE style.
        /// </summary>
        public static void SetWindowNoActivate(this Window window)
        {
            IntPtr windowHandle = window.GetHandle();
            if (windowHandle == IntPtr.Zero)
            {
                // Removing before adding means repeated early calls leave a single subscription.
                window.SourceInitialized -= SetWindowNoActivate_WindowOnSourceInitialized;
                window.SourceInitialized += SetWindowNoActivate_WindowOnSourceInitialized;
                return;
            }

            SetWindowLong(windowHandle, GWL_EXSTYLE, GetWindowLong(windowHandle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
            // Drops any deferred subscription left by an earlier call once the style is applied.
            window.SourceInitialized -= SetWindowNoActivate_WindowOnSourceInitialized;
        }

        /// <summary>
        /// Runs in the deferred case; by then the handle exists, so the call applies the style and
        /// unsubscribes itself.
        /// </summary>
        private static void SetWindowNoActivate_WindowOnSourceInitialized(object sender, EventArgs eventArgs)
        {
            ((Window)sender).SetWindowNoActivate();
        }
    }
}
