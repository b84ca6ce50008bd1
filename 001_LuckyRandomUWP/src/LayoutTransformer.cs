using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace LuckyRandom.UWP
{
    /// <summary>
    /// 对内容做布局变换的容器：内容按 LayoutTransform 变换后占用的大小参与布局（UWP 只有 RenderTransform）
    /// </summary>
    public class LayoutTransformer : ContentControl
    {
        public static readonly DependencyProperty LayoutTransformProperty =
            DependencyProperty.Register(nameof(LayoutTransform), typeof(Transform), typeof(LayoutTransformer),
                new PropertyMetadata(null, (d, e) => ((LayoutTransformer)d).InvalidateMeasure()));

        public Transform LayoutTransform
        {
            get => (Transform)GetValue(LayoutTransformProperty);
            set => SetValue(LayoutTransformProperty, value);
        }

        private FrameworkElement Child => Content as FrameworkElement;

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Child == null)
            {
                return new Size();
            }

            Child.Measure(availableSize);
            return Transformed(Child.DesiredSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Child == null)
            {
                return finalSize;
            }

            // 内容按自身大小排列，变换后的外接矩形居中放在本控件里
            var size = Child.DesiredSize;
            var bounds = LayoutTransform?.TransformBounds(new Rect(0, 0, size.Width, size.Height)) ?? new Rect(0, 0, size.Width, size.Height);
            Child.RenderTransform = new TransformGroup
            {
                Children =
                {
                    LayoutTransform ?? new MatrixTransform(),
                    new TranslateTransform { X = -bounds.X + (finalSize.Width - bounds.Width) / 2, Y = -bounds.Y + (finalSize.Height - bounds.Height) / 2 },
                },
            };
            Child.Arrange(new Rect(0, 0, size.Width, size.Height));
            return finalSize;
        }

        private Size Transformed(Size size)
        {
            var bounds = LayoutTransform?.TransformBounds(new Rect(0, 0, size.Width, size.Height)) ?? new Rect(0, 0, size.Width, size.Height);
            return new Size(bounds.Width, bounds.Height);
        }
    }
}
