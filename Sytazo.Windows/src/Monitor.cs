using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sytazo.Windows
{
    /// <summary>
    /// 显示器：像素范围和 DPI 缩放
    /// </summary>
    public class Monitor
    {
        public class DpiScale
        {
            public double FactorX { get; internal set; }

            public double FactorY { get; internal set; }
        }

        /// <summary>
        /// 主显示器（每次读取都是当前值）
        /// </summary>
        public static Monitor PrimaryDevice
        {
            get
            {
                // A new Monitor is built on every read, so callers see current bounds and DPI but
                // should not cache the result expecting it to update.
                var bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                // GetDC with a null window returns the whole-screen DC, which must be released in
                // the finally even if building the object throws.
                var hdc = GetDC(IntPtr.Zero);
                try
                {
                    return new Monitor
                    {
                        PixelBounds = new Int32Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height),
                        Dpi = new DpiScale { FactorX = GetDeviceCaps(hdc, LogPixelsX) / 96.0, FactorY = GetDeviceCaps(hdc, LogPixelsY) / 96.0 }
                    };
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, hdc);
                }
            }
        }

        public Int32Rect PixelBounds { get; private set; }

        public DpiScale Dpi { get; private set; }

        private const int LogPixelsX = 88;
        private const int LogPixelsY = 90;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int index);
    }
}
