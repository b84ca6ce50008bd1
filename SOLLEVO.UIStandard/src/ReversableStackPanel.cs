/*
 * Stack panel that, while ReversedOrientation is true, stacks its children in reverse order,
 * placing the last child at the top or left and the first child at the end. Measuring is left to
 * StackPanel, which supplies each child's DesiredSize; only arrangement changes. The property is
 * registered with AffectsArrange, so toggling it re-arranges the children without re-measuring
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using static System.Math;

namespace SOLLEVO.UIStandard
{
    public class ReversableStackPanel : StackPanel
    {
        public static readonly DependencyProperty ReversedOrientationProperty =
            DependencyProperty.Register("ReversedOrientation", typeof(bool), typeof(ReversableStackPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        ///     是否变序
        /// </summary>
        public bool ReversedOrientation
        {
            get { return (bool)GetValue(ReversedOrientationProperty); }
            set { SetValue(ReversedOrientationProperty, value); }
        }


        /// <summary>Content arrangement.</summary>
        /// <param name="arrangeSize">Size that stack panel should use to arrange its children.</param>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (ReversedOrientation)
            {
                var children = Children;
                var fHorizontal = Orientation == Orientation.Horizontal;
                var rcChild = new Rect(arrangeSize);
                var fitChildrenWidth = 0.0;
                // Walks backwards while fitChildrenWidth holds the previous child's extent along
                // the stacking axis, so each offset is the sum of the extents placed before it.
                // Example, horizontal with child 0 at width 30 and child 1 at width 50: child 1
                // gets X 0 and width 50, then child 0 gets X 50 and width 30.
                for (var i = children.Count - 1; i >= 0; --i)
                {
                    var child = children[i];
                    // Null entries add no offset.
                    if (child == null) continue;
                    double childWidth;
                    if (fHorizontal)
                    {
                        rcChild.X += fitChildrenWidth;
                        rcChild.Width = childWidth = child.DesiredSize.Width;
                        fitChildrenWidth = childWidth;
                        rcChild.Height = Max(arrangeSize.Height, child.DesiredSize.Height);
                    }
                    else
                    {
                        rcChild.Y += fitChildrenWidth;
                        rcChild.Height = childWidth = child.DesiredSize.Height;
                        fitChildrenWidth = childWidth;
                        rcChild.Width = Max(arrangeSize.Width, child.DesiredSize.Width);
                    }

                    child.Arrange(rcChild);
                }

                // Returns the full arrange size, however much of it the children used.
                return arrangeSize;
            }

            return base.ArrangeOverride(arrangeSize);
        }
    }
}
