/*
 * Holds a WPF point and horizontal alignment together as two independently settable properties.
 */
using System.Windows;

namespace ResidentSideBar.UI {
    /// <summary>
    /// 界面按钮的位置和对齐方式
    /// </summary>
    public class ButtonLocation {
        public Point Point { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }
}
