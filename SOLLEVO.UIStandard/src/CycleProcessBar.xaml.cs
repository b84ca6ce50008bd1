/*
 * A user control that shows a circular progress bar, whose XAML takes its colours, size and
 * progress from the values declared here. BarBrush, BackBrush and BarSize are attached properties
 * with static accessors, while ProgressValue is a normal instance dependency property. The
 * constructor sets the control as its own DataContext so its XAML bindings resolve against it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// 循环进度条类型
    /// </summary>
    public partial class CycleProcessBar : UserControl
    {
        #region BarBrush
        /// <summary>
        /// 表示循环进度条线的颜色
        /// </summary>
        public static readonly DependencyProperty BarBrushProperty =
            DependencyProperty.RegisterAttached("BarBrush", typeof(SolidColorBrush), typeof(CycleProcessBar), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 238, 238, 228))));

        /// <summary>
        /// 获取bar brush
        /// </summary>
        public static SolidColorBrush GetBarBrush(DependencyObject obj)
        {
            // Returns an opaque light brush (alpha 255) when unset. That default instance is
            // shared by every element that does not set its own brush.
            return (SolidColorBrush)obj.GetValue(BarBrushProperty);
        }

        /// <summary>
        /// 设置bar brush
        /// </summary>
        public static void SetBarBrush(DependencyObject obj, SolidColorBrush value)
        {
            obj.SetValue(BarBrushProperty, value);
        }
        #endregion
        #region BackBrush
        /// <summary>
        /// 表示循环进度条背景的颜色
        /// </summary>
        public static readonly DependencyProperty BackBrushProperty =
            DependencyProperty.RegisterAttached("BackBrush", typeof(SolidColorBrush), typeof(CycleProcessBar), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(77, 238, 238, 228))));

        /// <summary>
        /// 获取back brush
        /// </summary>
        public static SolidColorBrush GetBackBrush(DependencyObject obj)
        {
            // Unset, this returns the same colour as BarBrush but with alpha 77, about 30 percent
            // opaque (77/255 ≈ 0.30).
            return (SolidColorBrush)obj.GetValue(BackBrushProperty);
        }

        /// <summary>
        ///  set back brush
        /// </summary>
        public static void SetBackBrush(DependencyObject obj, SolidColorBrush value)
        {
            obj.SetValue(BackBrushProperty, value);
        }
        #endregion

        #region BarSize
        /// <summary>
        /// 循环进度条大小属性
        /// </summary>
        public static readonly DependencyProperty BarSizeProperty =
            DependencyProperty.RegisterAttached("BarSize", typeof(double), typeof(CycleProcessBar), new PropertyMetadata(36d));


        /// <summary>
        /// 获取bar大小
        /// </summary>
        public static double GetBarSize(DependencyObject obj)
        {
            // Returns 36 when unset. The default is the double literal 36d so it matches the
            // registered type.
            return (double)obj.GetValue(BarSizeProperty);
        }

        /// <summary>
        /// 设置bar大小
        /// </summary>
        public static void SetBarSize(DependencyObject obj, double value)
        {
            obj.SetValue(BarSizeProperty, value);
        }
        #endregion

        #region ProgressValue
        /// <summary>
        /// 标识 ProgressValue 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(CycleProcessBar), new PropertyMetadata(0d));
        #endregion
        #region ProgressValue
        /// <summary>
        /// ProgressValue
        /// </summary>
        public double ProgressValue
        {
            // No coercion or validation is registered, so any double, including negative values,
            // is stored as given. The value is 0 when unset.
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }
        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public CycleProcessBar()
        {
            this.InitializeComponent();
            // Bindings in this control's XAML that have no explicit source resolve against the
            // control's own properties, such as ProgressValue. This also replaces the DataContext
            // the control would otherwise inherit from its parent.
            this.DataContext = this;
        }
        #endregion

    }
}
