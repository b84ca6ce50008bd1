/*
 * Arranges children in a grid of uniform slots, filled left to right with wrapping, where Columns
 * and Rows set the grid size and a zero value is derived from the count of visible children.
 * MeasureOverride first calls UpdateComputedValues to fix _rows and _columns, then sizes the panel
 * so each cell fits the largest child. ArrangeOverride reuses those counts: the adaptive path uses
 * slots as wide as the widest child with even gaps between columns, and the default path uses
 * equal cells. Collapsed children are arranged but take no slot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sytazo.Mathematics;

namespace ResidentSideBar.UI.SideSlipBar
{
    public class AdaptiveUniformGrid : Panel
    {
        /// <summary>
        /// Empty slots before the first child in the first row; negative values fail validation,
        /// and a value not below the computed column count is reset to 0 during measure.
        /// </summary>
        public static readonly DependencyProperty FirstColumnProperty =
            DependencyProperty.Register("FirstColumn", typeof(int), typeof(AdaptiveUniformGrid),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateFirstColumn);

        /// <summary>
        /// Zero means the count is derived in UpdateComputedValues; Rows below works the same way.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(AdaptiveUniformGrid),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateColumns);

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(int), typeof(AdaptiveUniformGrid),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateRows);

        public static readonly DependencyProperty IsAdaptiveProperty =
            DependencyProperty.Register("IsAdaptive", typeof(bool), typeof(AdaptiveUniformGrid),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateIsAdaptive);

        public bool IsAdaptive
        {
            get { return (bool)GetValue(IsAdaptiveProperty); }
            set { SetValue(IsAdaptiveProperty, value); }
        }

        private static bool ValidateIsAdaptive(object o)
        {
            return o is bool;
        }


        public int FirstColumn
        {
            get { return (int)GetValue(FirstColumnProperty); }
            set { SetValue(FirstColumnProperty, value); }
        }

        private static bool ValidateFirstColumn(object o)
        {
            return (int)o >= 0;
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        private static bool ValidateColumns(object o)
        {
            return (int)o >= 0;
        }

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        private static bool ValidateRows(object o)
        {
            return (int)o >= 0;
        }

        /// <summary>
        /// Counts actually used for layout, refreshed at every measure; both arrange methods divide
        /// by the values from the last measure.
        /// </summary>
        private int _rows;

        private int _columns;

        #region methods
        protected override Size MeasureOverride(Size constraint)
        {
            // Must run before the divisions below; afterwards both counts are at least 1, since a
            // zero setting is derived from a visible count that is itself at least 1.
            UpdateComputedValues();

            // Each child is offered one cell: a 300x200 constraint with 3 columns and 2 rows gives
            // 100x100.
            var childConstraint = new Size(constraint.Width / _columns, constraint.Height / _rows);
            double maxWidth = 0;
            double maxHeight = 0;

            for (int i = 0, count = InternalChildren.Count; i < count; ++i)
            {
                UIElement element = InternalChildren[i];
                element.Measure(childConstraint);

                Size size = element.DesiredSize;

                if (maxWidth < size.Width) maxWidth = size.Width;
                if (maxHeight < size.Height) maxHeight = size.Height;
            }

            // Every cell is sized to fit both the widest and the tallest child.
            return new Size(maxWidth * _columns, maxHeight * _rows);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return IsAdaptive && InternalChildren.Count > 0 ? AdaptiveArrangeOverride(arrangeSize) : DefaultArrangeOverride(arrangeSize);
        }

        #region 自适应布局

        /// <summary>
        /// Slots are as wide as the widest child, and the leftover width is shared as equal gaps
        /// between columns, so the outer columns reach both edges up to the rounding of the gap.
        /// </summary>
        private Size AdaptiveArrangeOverride(Size arrangeSize)
        {
            // 居中操作坐标偏移
            var arrangeRect = new Rect(0, 0, arrangeSize.Width / _columns, arrangeSize.Height / _rows);

            // 获取对应的最大尺寸
            var maxChildWidth = double.MinValue;
            var maxChildHeight = double.MinValue;
            foreach (UIElement element in InternalChildren)
            {
                maxChildWidth = Math.Max(maxChildWidth, element.DesiredSize.Width);
                maxChildHeight = Math.Max(maxChildHeight, element.DesiredSize.Height);
            }

            // 计算每列的左右内边距
            var columnWidthWithoutPadding = maxChildWidth;
            var gridWidth = columnWidthWithoutPadding * _columns;
            // With width 400, 3 columns and a widest child of 100, the grid width is 300 and the
            // gap is floor(100 / 2) = 50; a single column gets the whole leftover width as its
            // gap.
            var padding = Math.Floor(_columns - 1 == 0 ? arrangeSize.Width - gridWidth : (arrangeSize.Width - gridWidth) / (_columns - 1));

            // 判断最后一行开始换行
            var spacerForRow = arrangeSize.Width - 1;

            // 开始布局
            arrangeRect.X += columnWidthWithoutPadding * FirstColumn;
            // When starting mid-row, one gap per skipped column is added so the first item lines
            // up with later columns.
            if (!Nearly.Equals(FirstColumn, 0))
            {
                arrangeRect.X += padding * FirstColumn;
            }
            arrangeRect.Width = columnWidthWithoutPadding;

            foreach (UIElement element in InternalChildren)
            {
                // A collapsed child is still arranged at the current slot but does not advance it,
                // so the next visible child shares that slot.
                element.Arrange(arrangeRect);

                if (element.Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                // 这里要进行换行操作
                arrangeRect.X += padding + columnWidthWithoutPadding;
                // Wraps once X is within one unit of the right edge; in the example above X runs
                // 0, 150, 300, then 450 wraps, giving three per row.
                if (arrangeRect.X >= spacerForRow)
                {
                    // Rows step by the tallest child rather than the cell height and restart at X
                    // 0, so FirstColumn shifts only the first row.
                    arrangeRect.Y += maxChildHeight;
                    arrangeRect.X = 0;
                }
            }

            return arrangeSize;
        }

        private Size DefaultArrangeOverride(Size arrangeSize)
        {
            // 居中操作坐标偏移
            var arrangeRect = new Rect(0, 0, arrangeSize.Width / _columns, arrangeSize.Height / _rows);
            var columnWidthWithoutPadding = arrangeRect.Width;
            var spacerForRow = arrangeSize.Width - 1;
            // Width 300, 3 columns and FirstColumn 2 put the first child at X 200, and the next
            // one wraps to the second row.
            arrangeRect.X += arrangeRect.Width * FirstColumn;

            foreach (UIElement element in InternalChildren)
            {
                element.Arrange(arrangeRect);

                if (element.Visibility == Visibility.Collapsed)
                {
                    continue;
                }

                arrangeRect.X += columnWidthWithoutPadding;
                if (arrangeRect.X >= spacerForRow)
                {
                    arrangeRect.Y += arrangeRect.Height;
                    arrangeRect.X = 0;
                }
            }

            return arrangeSize;
        }
        #endregion

        private void UpdateComputedValues()
        {
            _columns = Columns;
            _rows = Rows;

            // Checked before any zero column count is derived, so with Columns 0 every FirstColumn
            // is reset to 0; changing the property here invalidates measure again.
            if (FirstColumn >= _columns)
            {
                FirstColumn = 0;
            }

            if (_rows != 0 && _columns != 0)
            {
                return;
            }

            var visibleItemCount = 0;
            for (int index = 0, value = InternalChildren.Count; index < value; index++)
            {
                if (InternalChildren[index].Visibility != Visibility.Collapsed)
                {
                    ++visibleItemCount;
                }
            }
            if (visibleItemCount == 0)
            {
                visibleItemCount = 1;
            }

            if (_rows == 0)
            {
                if (_columns > 0)
                {
                    // Ceiling of (visible + FirstColumn) / columns: 7 items, FirstColumn 2 and 4
                    // columns give (7 + 2 + 3) / 4 = 3.
                    _rows = (visibleItemCount + FirstColumn + (_columns - 1)) / _columns;
                }
                else
                {
                    // Neither count set: a square of ceiling(sqrt(n)) per side; 5 items give 2,
                    // raised to 3 because 4 < 5, so the grid is 3 x 3.
                    _rows = (int)Math.Sqrt(visibleItemCount);
                    if (_rows * _rows < visibleItemCount)
                    {
                        ++_rows;
                    }
                    _columns = _rows;
                }
            }
            else if (_columns == 0)
            {
                // Ceiling of visible / rows, ignoring FirstColumn: 7 items over 3 rows give (7 +
                // 2) / 3 = 3.
                _columns = (visibleItemCount + (_rows - 1)) / _rows;
            }
        }
        #endregion
    }
}
