/*
 * Lays children out as a uniform grid of equal cells. Each cell's height is the panel height minus
 * the gaps between rows, split equally among the rows. Every measure pass first resolves the
 * effective row and column counts into two fields, deriving a zero count from the number of
 * non-collapsed children, and arrange reuses those counts. FirstColumn shifts the first row to the
 * right, and collapsed children sit in a cell without advancing to the next one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 根据高度自适应的均匀布局，当布局小于高度时，高度被等分
    /// </summary>
    public class AdaptiveHeightUniformGrid : Panel
    {
        /// <summary>
        /// Effective counts set by UpdateComputedValues at the start of every measure;
        /// ArrangeOverride reads them as the last measure left them, and once computed both are at
        /// least 1.
        /// </summary>
        private int _rows;
        private int _columns;

        // Dependency properties
        public static readonly DependencyProperty FirstColumnProperty      = DependencyProperty.Register("FirstColumn",  typeof (int),    typeof (AdaptiveHeightUniformGrid),                  new FrameworkPropertyMetadata(0,   FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateFirstColumn);
        public static readonly DependencyProperty ColumnsProperty            = DependencyProperty.Register("Columns",      typeof (int),    typeof (AdaptiveHeightUniformGrid),                  new FrameworkPropertyMetadata(0,   FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateColumns);
        public static readonly DependencyProperty RowsProperty               = DependencyProperty.Register("Rows",         typeof (int),    typeof (AdaptiveHeightUniformGrid),                  new FrameworkPropertyMetadata(0,   FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateRows);
        /// <summary>
        /// Vertical gap placed once between each pair of adjacent rows; a negative value fails
        /// validation.
        /// </summary>
        public static readonly DependencyProperty ItemHeightIntervalProperty = DependencyProperty.Register("ItemHeightInterval",  typeof (double),    typeof (AdaptiveUniformGrid),                  new FrameworkPropertyMetadata(0d,FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateItemHeightInterval);

        public double ItemHeightInterval
        {
            get => (double) GetValue(ItemHeightIntervalProperty);
            set => SetValue(ItemHeightIntervalProperty, value);
        }

        private static bool ValidateItemHeightInterval(object o)
        {
            return (double) o >= 0;
        }
        public int FirstColumn
        {
            get => (int) GetValue(FirstColumnProperty);
            set => SetValue(FirstColumnProperty, value);
        }

        private static bool ValidateFirstColumn(object o)
        {
            return (int) o >= 0;
        }

        public int Columns
        {
            get => (int) GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        private static bool ValidateColumns(object o)
        {
            return (int) o >= 0;
        }

        public int Rows
        {
            get => (int) GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }
        
        private static bool ValidateRows(object o)
        {
            return (int) o >= 0;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UpdateComputedValues();
            // Each child is offered an equal share of the constraint; the row gap is not
            // subtracted here, only in arrange.
            var itemSize = new Size(constraint.Width / _columns, constraint.Height / _rows);
            var maxWidth = 0.0;
            var maxHeight = 0.0;
            for (int i = 0, cnt = InternalChildren.Count; i < cnt; ++i)
            {
                var child = InternalChildren[i];
                //根据规定大小测量，子元素不考虑自身 margin
                child.Measure(itemSize);
                //获取子元素期望大小
                var desiredSize = child.DesiredSize;
                //期望大小大于当前最大值则赋值给 Max
                if (maxWidth < desiredSize.Width) maxWidth = desiredSize.Width;
                if (maxHeight < desiredSize.Height) maxHeight = desiredSize.Height;
            }
            //返回一个期望所有子元素都按最大子元素大小排列时的空间（网格宽度，网格高度）
            return new Size(maxWidth * _columns, maxHeight * _rows + (_rows - 1) * ItemHeightInterval);
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            //arrangeSize 是 Panel 的 Final 应该是控件在 Arrange 时的范围，一般是跟随窗口大小变化
            var cellRect = new Rect(0.0, 
                0.0, 
                arrangeSize.Width / _columns,
                (arrangeSize.Height - ItemHeightInterval * (_rows - 1)) / _rows);

            var columnHeight = cellRect.Width;
            // One less than the width, so an X that lands slightly short of the full width through
            // rounding still wraps to the next row.
            var maxWidth = arrangeSize.Width - 1.0;
            cellRect.X += cellRect.Width * FirstColumn;
            foreach (UIElement child in InternalChildren)
            {
                // Every child is arranged, collapsed ones included, but only non-collapsed ones
                // move the cursor to the next cell.
                child.Arrange(cellRect);
                if (child.Visibility != Visibility.Collapsed)
                {
                    cellRect.X += columnHeight;
                    if (cellRect.X < maxWidth) continue;
                    cellRect.Y += cellRect.Height + ItemHeightInterval;
                    cellRect.X = 0.0;
                }
            }

            return arrangeSize;
        }

        private void UpdateComputedValues()
        {
            _columns = Columns;
            _rows = Rows;
            // Writes back to the property, so while Columns is 0 any FirstColumn is reset to 0 as
            // well.
            if (FirstColumn >= _columns)
                FirstColumn = 0;

            if (_rows != 0 && _columns != 0)
                return;
            // Find count of visible children
            var visibleChildrenCount = 0;
            for (int i = 0, cnt = InternalChildren.Count; i < cnt; ++i)
            {
                if (InternalChildren[i].Visibility != Visibility.Collapsed)
                    ++visibleChildrenCount;
            }
            // Counting no visible children as one keeps every computed count at least 1, so the
            // divisions in measure and arrange never divide by zero.
            if (visibleChildrenCount == 0) 
                visibleChildrenCount = 1;
            if (_rows == 0)
            {
                if (_columns > 0)
                    _rows = (visibleChildrenCount + FirstColumn + (_columns - 1)) / _columns;
                else
                {
                    // With neither count set the grid is square: 10 children give a square root of
                    // 3, and since 9 < 10 this becomes 4 rows by 4 columns.
                    _rows = (int)Math.Sqrt(visibleChildrenCount);
                    if (_rows * _rows < visibleChildrenCount) ++_rows;
                    _columns = _rows;
                }
            }
            else if (_columns == 0)
                _columns = (visibleChildrenCount + (_rows - 1)) / _rows;
        }
        
    }
}
