/*
 * Builds the data a sidebar button reports when it is used: its id, a click, check or uncheck
 * action, the side of the bar it sits on, and its rectangle on screen. The side comes from the
 * BtnPosition attached property, read from the nearest Grid up the visual tree that has it set
 * explicitly; when no such Grid exists, Left is used.
 */
using ResidentSideBar.Api;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup.Primitives;
using System.Windows.Media;

namespace ResidentSideBar.Business
{
    public class ElementHelper
    {

        /// <summary>
        /// Elements without a value read Left, which is also the fallback in GetElementLocation.
        /// </summary>
        public static readonly DependencyProperty BtnPositionProperty =
            DependencyProperty.RegisterAttached("BtnPosition", typeof(Location), typeof(ElementHelper),
                new PropertyMetadata(Location.Left));
        /// <summary>
        /// 获取按钮显示位置
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Location GetBtnPosition(DependencyObject obj)
        {
            return (Location)obj.GetValue(BtnPositionProperty);
        }

        /// <summary>
        /// 设置按钮显示位置
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetBtnPosition(DependencyObject obj, Location value)
        {
            obj.SetValue(BtnPositionProperty, value);
        }

        /// <summary>
        /// 获取当前Grid中元素回调到服务端的数据
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ButtonCallbackDataModel GetCallbackData(FrameworkElement element)
        {
            // 获取数据绑定源
            if (!(element.DataContext is SideBarButtonBase bindingData))
            {
                // Elements bound to anything other than a SideBarButtonBase produce no callback
                // data.
                return null;
            }

            ButtonCallbackDataModel data = new ButtonCallbackDataModel();
            data.ButtonId = bindingData.ButtonId;

            // 获取动作
            if (bindingData.ButtonType == ButtonType.TriggerButton)
            {
                data.ActionType = Action.Click;
            }
            else if (bindingData.ButtonType == ButtonType.SwitchButton)
            {
                // A switch button must be a ToggleButton in a definite state; an indeterminate
                // (null) IsChecked yields null rather than a guessed action. Button types other
                // than trigger and switch keep the model's default action.
                if (!(element is ToggleButton toggleButton) || !toggleButton.IsChecked.HasValue)
                {
                    return null;
                }

                data.ActionType = toggleButton.IsChecked.Value ? Action.Check : Action.Uncheck;
            }

            // 获取按钮位置
            data.Location = GetElementLocation(element);

            // 获取左上角和右下角坐标
            System.Windows.Point topLeft = element.PointToScreen(new System.Windows.Point(0, 0));
            data.TopLeft = new Point() { X = (int)topLeft.X, Y = (int)topLeft.Y };
            // Corners are truncated to ints: a top-left of (100.7, 50.2) with a size of 40 by 30
            // gives (100, 50) and (140, 80). PointToScreen needs the element to be connected to a
            // presentation source.
            data.BottomRight = new Point() { X = (int)(topLeft.X + element.ActualWidth), Y = (int)(topLeft.Y + element.ActualHeight) };
            return data;
        }


        /// <summary>
        /// 逐层查找子元素所属的Grid节点，并查看其是否设置了附属属性按钮显示位置
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Location GetElementLocation(FrameworkElement element)
        {
            // Walks up to the first Grid carrying an explicit BtnPosition; reading the property on
            // just any Grid would not do, because Grids without a value also return the default
            // Left.
            Grid parentGrid = FindVisualParent<Grid>(element);
            Location location = Location.Left;
            if (parentGrid != null)
            {
                location = (Location)parentGrid.GetValue(BtnPositionProperty);
            }

            return location;
        }

        /// <summary>
        /// 逐层查找子元素的指定父元素，并查看其是否设置了指定附属属性
        /// </summary>
        /// <typeparam name="T">T：指定父元素类型</typeparam>
        /// <param name="obj">obj：子元素</param>
        /// <returns></returns>
        private static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            while (obj != null)
            {
                // The element itself is checked first, then each visual parent in turn, and null
                // comes back once the root is passed.
                if (obj is T && IsAttachedPropertySet(obj, BtnPositionProperty))
                {
                    return obj as T;
                }

                obj = VisualTreeHelper.GetParent(obj);
            }

            return null;
        }

        /// <summary>
        /// 遍历元素获取当前元素的附加属性（枚举对象的MarkupProperty集合以获取附加属性）
        /// </summary>
        /// <param name="element"></param>
        /// <param name="property">需要判断是否存在的附加属性</param>
        /// <returns></returns>
        private static bool IsAttachedPropertySet(object element, DependencyProperty property)
        {
            var attachedProperties = new System.Collections.Generic.List<DependencyProperty>();
            if (null != element)
            {
                // The markup writer lists only properties that would be written out, so this tells
                // an explicitly set attached property apart from one still at its default.
                MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(element);
                foreach (MarkupProperty p in markupObject.Properties)
                {
                    if (p.IsAttached)
                    {
                        attachedProperties.Add(p.DependencyProperty);
                    }
                }

                return attachedProperties.Contains(property);
            }

            return false;
        }
    }
}
