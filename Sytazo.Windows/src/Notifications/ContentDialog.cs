using System.Windows;
using System.Windows.Controls;

namespace Sytazo.Windows.Notifications
{
    /// <summary>
    /// 浮在 Owner 上的内容对话框，样式见 SOLLEVO.UIStandard 的 style.contentdialog.xaml
    /// </summary>
    public class ContentDialog : ContentControl
    {
        /// <summary>
        /// 对话框所属的元素，对话框关闭后焦点回到它
        /// </summary>
        public UIElement Owner { get; set; }
    }
}
