using System.Windows;
using System.Windows.Input;

namespace Sytazo.Windows
{
    /// <summary>
    /// 触摸时的光标：设为 Hidden 时元素上不显示光标
    /// </summary>
    public static class TouchCursor
    {
        public enum CursorMode
        {
            Visible,
            Hidden
        }

        /// <summary>
        /// The default is Visible, and the callback runs only on a change, so elements that never
        /// set this property keep their cursor untouched.
        /// </summary>
        public static readonly DependencyProperty IsTouchCursorVisibleProperty =
            DependencyProperty.RegisterAttached("IsTouchCursorVisible", typeof(CursorMode), typeof(TouchCursor),
                new PropertyMetadata(CursorMode.Visible, OnChanged));

        public static CursorMode GetIsTouchCursorVisible(DependencyObject obj) => (CursorMode)obj.GetValue(IsTouchCursorVisibleProperty);

        public static void SetIsTouchCursorVisible(DependencyObject obj, CursorMode value) => obj.SetValue(IsTouchCursorVisibleProperty, value);

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Visible sets Cursor to null rather than restoring a previous value, so a cursor
                // set directly on the element is cleared.
                element.Cursor = (CursorMode)e.NewValue == CursorMode.Hidden ? Cursors.None : null;
            }
        }
    }
}
