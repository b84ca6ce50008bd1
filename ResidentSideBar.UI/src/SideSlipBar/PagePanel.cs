/*
 * Lays out child elements on a Canvas as a horizontal strip of pages, and lets the user flip
 * between pages by dragging. MeasureOverride computes the page count and the strip size, and
 * attaches the preview mouse handlers once there is more than one page. ArrangeOverride then
 * places each child in a grid cell, with each page shifted right by the panel width. A press
 * records the start point, and a move drags the shared TranslateTransform; past a threshold it
 * changes the page index and animates to that page, while a release before the threshold animates
 * back. The _isMouseDown and _isPlayingAnimation flags coordinate these handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 智慧侧边栏控件的面板
    /// </summary>
    internal class PagePanel : Canvas
    {
        /// <summary>
        /// 总页数
        /// </summary>
        private int _pageCount;

        /// <summary>
        /// 当前页索引
        /// </summary>
        private int _currentPageIndex;

        /// <summary>
        /// 总页数更新事件
        /// </summary>
        public event EventHandler PageCountChanged;

        /// <summary>
        /// Called from MeasureOverride on every measure pass, even when the count is unchanged; the
        /// sender passed is null, not this panel.
        /// </summary>
        private void OnPageCountChanged()
        {
            PageCountChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// 当前页更新事件
        /// </summary>
        public event EventHandler PageChanged;

        private void OnPageChanged()
        {
            PageChanged?.Invoke(null, EventArgs.Empty);
        }

        #region 常量

        /// <summary>
        /// 页面容器宽度
        /// </summary>
        private const double PANEL_WIDTH = 312;

        /// <summary>
        /// 列间距
        /// </summary>
        private const double COLUMN_PADDING = 25;

        /// <summary>
        /// 行边距
        /// </summary>
        private const double ROW_PADDING = 20;

        /// <summary>
        /// 元素宽度
        /// </summary>
        private const int ITEM_WIDTH = 60;

        /// <summary>
        /// 元素高度
        /// </summary>
        private const int ITEM_HEIGHT = 72;

        #endregion

        /// <summary>
        /// 行数
        /// </summary>
        private int _rows = 3;

        /// <summary>
        /// 列数
        /// </summary>
        private int _columns = 4;

        /// <summary>
        /// Reused for every child: X and Y are overwritten before each Arrange call, while the
        /// width and height stay at the item size.
        /// </summary>
        private Rect _itemRect = new Rect(0, 0, ITEM_WIDTH, ITEM_HEIGHT);

        /// <summary>
        /// Horizontal offset of the whole strip; page n is in view when X equals -312 * n.
        /// </summary>
        private readonly TranslateTransform _panelTransform;

        public PagePanel()
        {
            _panelTransform = new TranslateTransform();
            RenderTransform = _panelTransform;
        }

        public int PageCount => _pageCount;

        public int CurrentPageIndex => _currentPageIndex;

        protected override Size MeasureOverride(Size constraint)
        {
            // Page count uses a fixed 12 items per page, regardless of _rows and _columns. For
            // example, 13 children give Ceiling(13/12) = 2 pages, and 0 children give 0 pages.
            _pageCount = (int)Math.Ceiling((decimal)InternalChildren.Count / 12);
            if (_pageCount > 1)
            {
                // Removing each handler before adding it keeps a single subscription of each,
                // since measure can run many times.
                PreviewMouseDown -= Panel_PreviewMouseDown;
                PreviewMouseMove -= Panel_PreviewMouseMove;
                PreviewMouseUp -= Panel_PreviewMouseUp;
                PreviewMouseDown += Panel_PreviewMouseDown;
                PreviewMouseMove += Panel_PreviewMouseMove;
                PreviewMouseUp += Panel_PreviewMouseUp;
            }

            OnPageCountChanged();

            // _rows shrinks to the rows actually used, at most 3. For example, 6 children give
            // Ceiling(6/4) = 2 rows, so the height is 2 * (72 + 20) + 16 = 200.
            int count = (int)Math.Ceiling((decimal)InternalChildren.Count / _columns);
            // ArrangeOverride uses _rows as its row count, so its layout depends on the value this
            // measure pass leaves.
            _rows = Math.Min(3, count);

            // Width places all pages side by side; the extra 16 is added below the rows.
            return new Size(_pageCount * PANEL_WIDTH, _rows * (ITEM_HEIGHT + ROW_PADDING) + 16);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            try
            {
                // Walks cells row by row within a page; the cell at row i, column j of page p is
                // child p*rows*columns + i*columns + j. For example, with 3x4, page 1, row 0,
                // column 2 is child 14, placed at left 312 + 120 + 50 = 482.
                int page = 0;
                for (int i = 0; i < _rows; i++)
                {
                    for (int j = 0; j < _columns; j++)
                    {
                        int index = ((_rows * _columns) * page) + _columns * i + j;
                        if (index < InternalChildren.Count)
                        {
                            double left = PANEL_WIDTH * page + (ITEM_WIDTH * j) + (j * COLUMN_PADDING);
                            double top = (ITEM_HEIGHT * i) + (i * ROW_PADDING);
                            _itemRect.X = left;
                            _itemRect.Y = top;
                            InternalChildren[index].Arrange(_itemRect);
                        }
                        else
                        {
                            // The first cell past the last child ends arrangement, since every
                            // later cell would also be empty.
                            return arrangeSize;
                        }

                        // With _rows = 3 and _columns = 4, this is true at index 11, then 23, and so
                        // on, which is the last slot of each page.
                        if (index >= ((_rows * _columns) * (page + 1)) - 1)
                        {
                            page++;
                            // Setting i to -1 and breaking makes the outer loop's i++ restart at
                            // row 0 for the next page.
                            i = -1;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return arrangeSize;
        }

        /// <summary>
        /// _downX is the pointer X at the press and _downTransformX is the strip offset at the
        /// press; a drag moves the strip by the pointer's distance from _downX.
        /// </summary>
        private double _downX;
        private double _downTransformX;
        private bool _isMouseDown;
        private bool _isPlayingAnimation;
        private const int TriggerDistance = 30;

        /// <summary>
        /// 拖动操作前，改变位置，以撤销最后一次非法拖动
        /// </summary>
        private void Panel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Image)
            {
                // 编辑模式下，拖动按钮
                return;
            }
            
            // Presses are ignored while an animation runs, so no drag starts until it completes.
            if (_isPlayingAnimation)
            {
                return;
            }

            _downX = e.GetPosition(this).X;
            _downTransformX = _panelTransform.X;
            _isMouseDown = true;
        }

        private void Panel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isMouseDown)
            {
                return;
            }

            var offsetX = e.GetPosition(this).X - _downX;
            _panelTransform.X = _downTransformX + offsetX;

            // Dragging right by more than 30 pixels goes to the previous page; on the first page
            // the index stays and the slide animation returns the strip to that page's offset.
            // Clearing _isMouseDown ends the gesture, so one drag changes at most one page.
            if (offsetX > TriggerDistance)
            {
                if (_currentPageIndex > 0)
                {
                    _currentPageIndex--;

                    OnPageChanged();
                }

                _isMouseDown = false;
                StartSlideAnimation();
            }
            else if (offsetX < -TriggerDistance)
            {
                // Dragging left past the threshold moves forward only if a later page exists;
                // otherwise the strip slides back to the last page.
                if (_currentPageIndex < _pageCount - 1)
                {
                    _currentPageIndex++;

                    OnPageChanged();
                }

                _isMouseDown = false;
                StartSlideAnimation();
            }
        }

        private void Panel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isMouseDown)
            {
                return;
            }
            _isMouseDown = false;
            StartReturnAnimation();
        }

        private void StartSlideAnimation()
        {
            // The mouse stays captured for the duration of the slide and is released in Completed.
            CaptureMouse();

            var toValue = -PANEL_WIDTH * _currentPageIndex;
            var animation = new DoubleAnimation(toValue, TimeSpan.FromMilliseconds(200));
            animation.DecelerationRatio = 0.9;
            // On completion the target is written as the local value and the animation is cleared
            // with a null BeginAnimation, so later drags can set X directly instead of being
            // overridden by the held animated value.
            animation.Completed += (s, e) =>
            {
                _panelTransform.X = toValue;
                _panelTransform.BeginAnimation(TranslateTransform.XProperty, null);
                _isPlayingAnimation = false;
                ReleaseMouseCapture();
            };

            _isPlayingAnimation = true;
            // SnapshotAndReplace starts from the current dragged value and replaces any running
            // animation.
            _panelTransform.BeginAnimation(TranslateTransform.XProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }

        private void StartReturnAnimation()
        {
            // Returns to the offset recorded at the press, over 50 ms rather than the 200 ms of a
            // slide.
            var toValue = _downTransformX;
            var animation = new DoubleAnimation(toValue, TimeSpan.FromMilliseconds(50));
            animation.DecelerationRatio = 0.9;
            animation.Completed += (s, e) =>
            {
                _panelTransform.X = toValue;
                _panelTransform.BeginAnimation(TranslateTransform.XProperty, null);
                _isPlayingAnimation = false;
            };

            _isPlayingAnimation = true;
            _panelTransform.BeginAnimation(TranslateTransform.XProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }

        public void ResetPanel()
        {
            // Jumps to the first page without animation; PageChanged is raised even if the first
            // page was already current.
            _panelTransform.X = 0;
            _currentPageIndex = 0;

            PageChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
