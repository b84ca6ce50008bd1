/*
 * Registers an attached boolean AutoHide property that defaults to true, with static get and set
 * accessors. No change callback is registered, so setting it has an effect only where something
 * reads the value.
 */
using System.Windows;

namespace SOLLEVO.UIStandard
{
    public static class ScrollViewerHelper
    {
        /// <summary>
        /// 当鼠标进入 ScrollViewer 进行滚动时 是否隐藏自身ScrollViewer
        /// </summary>
        public static readonly DependencyProperty AutoHideProperty = DependencyProperty.RegisterAttached("AutoHide", typeof(bool), typeof(ScrollViewerHelper), new PropertyMetadata(true));

        public static bool GetAutoHide(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoHideProperty);
        }

        public static void SetAutoHide(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoHideProperty, value);
        }
    }
}
