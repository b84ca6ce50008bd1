/*
 * Extension helpers that walk the WPF visual tree: upward from an element to the nearest ancestor
 * of a requested type, optionally stopping at a boundary type, and downward depth-first to the
 * first descendant of an exact type. GetElementUnderMouse starts from the element directly under
 * the mouse pointer and falls back to the upward search when that element is not itself of the
 * requested type.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ResidentSideBar.UI
{
    public static class TreeExtensions
    {
        /// <summary>
        /// 在visual树中获取某个父节点对象
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static T FindVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element != null)
            {
                while (element != null)
                {
                    var parent = VisualTreeHelper.GetParent(element);
                    // The starting element itself is never tested; the search begins at its parent
                    // and yields null once GetParent returns null at the root.
                    if (parent is T target)
                    {
                        return target;
                    }

                    element = parent;
                }
            }

            return null;
        }

        /// <summary>
        /// 在visual树中获取某个父节点对象(读取边界对象)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static T FindVisualAncestor<T, TBoundary>(this DependencyObject element)
            where T : DependencyObject
            where TBoundary : DependencyObject
        {
            if (element != null)
            {
                while (element != null)
                {
                    var parent = VisualTreeHelper.GetParent(element);
                    // The boundary test runs before the target test, so a parent that is both
                    // TBoundary and T stops the search and null is returned.
                    if (parent is TBoundary)
                    {
                        break;
                    }

                    if (parent is T target)
                    {
                        return target;
                    }

                    element = parent;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取子元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        public static T FindVisualDescendant<T>(this Visual element) where T : class
        {
            if (element == null)
            {
                return null;
            }

            // This is an exact type comparison, so a subclass of T does not match here, unlike the
            // "is" tests in the ancestor searches.
            if (element.GetType() == typeof(T))
            {
                return element as T;
            }

            (element as FrameworkElement)?.ApplyTemplate();
            T foundElement = null;
            // Applying the template beforehand lets a control that has not been templated yet
            // expose its template-generated children to this count.
            var childNumber = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childNumber; i++)
            {
                // The search is depth-first in child order: the first match ends the loop and
                // later siblings are not visited.
                foundElement = FindVisualDescendant<T>(VisualTreeHelper.GetChild(element, i) as Visual);
                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }
        
        /// <summary>
        /// 获取当前鼠标下的元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetElementUnderMouse<T>() where T : DependencyObject
        {
            // If nothing is under the pointer, found is null and the ancestor search below returns
            // null.
            var found = Mouse.DirectlyOver;
            if (found is T element)
            {
                return element;
            }

            return ((DependencyObject)found).FindVisualAncestor<T>();
        }
    }
}
