/*
 * Keeps cached facts about the attached screens: the bounding rectangle of the whole virtual
 * desktop and a logical screen count. Both are computed in the static constructor and recomputed
 * on each display settings change, before DisplaySettingsChanged is raised. The logical count sets
 * the width of a fixed layout of 1920 by 1080 units per screen, and ScreenToWindowPoint scales
 * pixel points into that layout.
 */
using Sytazo.Windows;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace SideSlipService
{
    public class ScreenHelper
    {
        public static double PrimaryScreenHeight => Monitor.PrimaryDevice.PixelBounds.Height;
        public static double PrimaryScreenWidth => Monitor.PrimaryDevice.PixelBounds.Width;
        public static Rect ScreenBounds;
        public static double ScreenWidth => ScreenBounds.Width;
        public static double ScreenHeight => ScreenBounds.Height;

        public static double ScreenTop => ScreenBounds.Top;
        public static double ScreenLeft => ScreenBounds.Left;

        public static double Dpi => Monitor.PrimaryDevice.Dpi.FactorX;

        /// <summary>
        /// Each logical screen counts as 1920 units wide, so two screens side by side give 3840.
        /// </summary>
        public static double WPFWidth => 1920 * LogicScreenCount;
        public static double WPFHeight => 1080;

        public static int ScreenCount => System.Windows.Forms.Screen.AllScreens.Length;
        public static int LogicScreenCount { get; private set; }

        public static event EventHandler DisplaySettingsChanged;

        static ScreenHelper()
        {
            SystemEvents.DisplaySettingsChanged += (s, e) =>
            {
                Update();
                DisplaySettingsChanged?.Invoke(null, EventArgs.Empty);
            };

            Update();
        }

        private static void Update()
        {
            ScreenBounds = GetAllScreenBounds();
            LogicScreenCount = GetLogicScreenCount();
        }

        /// <summary>
        /// 获得当前虚拟桌面屏幕的像素
        /// </summary>
        /// <returns></returns>
        private static Rect GetAllScreenBounds()
        {
            // The union runs from the smallest left and top edges to the largest right and bottom
            // edges; for example, screens at (0,0,1920,1080) and (1920,0,1920,1080) give (0,0) to
            // (3840,1080).
            var left = System.Windows.Forms.Screen.AllScreens.Min(p => p.Bounds.X);
            var top = System.Windows.Forms.Screen.AllScreens.Min(p => p.Bounds.Y);
            var right = System.Windows.Forms.Screen.AllScreens.Max(p => p.Bounds.X + p.Bounds.Width);
            var bottom = System.Windows.Forms.Screen.AllScreens.Max(p => p.Bounds.Y + p.Bounds.Height);

            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        /// <summary>
        /// 获得逻辑屏幕数量，当副屏与主屏位置重合的时候，则返回1
        /// </summary>
        /// <returns></returns>
        private static int GetLogicScreenCount()
        {
            var primaryScreen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(p => p.Primary);
            if (primaryScreen == null) return ScreenCount;
            // A non-primary screen whose top-left corner matches the primary's, as with duplicated
            // displays, makes the count 1; otherwise the count equals the number of physical
            // screens.
            return System.Windows.Forms.Screen.AllScreens.Any(p => !p.Primary && p.Bounds.X.Equals(primaryScreen.Bounds.X) && p.Bounds.Y.Equals(primaryScreen.Bounds.Y)) ? 1 : ScreenCount;
        }

        public static Point ScreenToWindowPoint(Point point)
        {
            var zoomX = ScreenWidth / WPFWidth;
            var zoomY = ScreenHeight / WPFHeight;

            // Divides by the ratio of desktop pixels to layout units. For example, one 2560×1440
            // screen gives a zoom of 1.333 on both axes, which maps (1280, 720) to (960, 540).
            return new Point(point.X / zoomX, point.Y / zoomY);
        }
    }
}
