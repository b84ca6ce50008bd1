/*
 * Code-behind for a vertical application list that uses an AppViewModel as its data context and
 * relays the view model's ProcessHadOpened. Once loaded, it starts registry monitoring of the
 * current user hive. An expand button toggles the small item list between shown and hidden and
 * swaps the button image; ResetState returns to the shown state. Mouse wheel previews on either
 * list are re-raised as wheel events on that same list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SOLLEVO.UIStandard;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// AppVerticalControl.xaml 的交互逻辑
    /// </summary>
    public partial class AppVerticalControl : UserControl
    {
        #region  事件

        /// <summary>
        /// Relays the view model's ProcessHadOpened with the original sender and arguments; it is
        /// null while nothing is attached.
        /// </summary>
        public EventHandler ProcessHadOpened;
        #endregion

        #region  字段
        /// <summary>
        /// Applications ViewModel
        /// </summary>
        private readonly AppViewModel _appViewModel;

        /// <summary>
        /// 展开按钮 展开图
        /// </summary>
        private readonly ImageSource _expandImage;

        /// <summary>
        /// 展开按钮 关闭图
        /// </summary>
        private readonly ImageSource _collapseImage;

        /// <summary>
        /// 是否主界面展开 
        /// <para>判断展开按钮是否点击过</para>
        /// </summary>
        private bool _isMainExpand;

        #endregion

        public AppVerticalControl()
        {
            InitializeComponent();
            _appViewModel = new AppViewModel();
            _appViewModel.InitInfos();
            DataContext = _appViewModel;
            _appViewModel.ProcessHadOpened += AppViewModel_OnProcessHadOpened;
            // TryFindResource yields null for a missing key, and the as cast yields null for a
            // non-image value, so either image may be null.
            _expandImage = TryFindResource("IconExpand") as ImageSource;
            _collapseImage = TryFindResource("IconCollapsed") as ImageSource;
            Loaded += AppVerticalControl_Loaded; 
        }

        private async void AppVerticalControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded, which WPF can raise more than once if the control is removed
            // from the tree and added again.
            await _appViewModel.StartMonitorRegistry(RegistryHive.CurrentUser);
        }

        /// <summary>
        /// 设定资源展示是否为右边，控制文字展示的方式
        /// </summary>
        /// <param name="isRight"></param>
        public void SetPosition(bool isRight)
        {
            _appViewModel.IsRight = isRight;
        }

        /// <summary>
        /// 重置状态
        /// </summary>
        public void ResetState()
        {
            _isMainExpand = false;
            ControlsHelper.SetImage(ExpandItemsButton, _expandImage);
            SmallAmountItemsControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 应用资源展示完成回调事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppViewModel_OnProcessHadOpened(object sender, EventArgs e)
        {
            ProcessHadOpened?.Invoke(sender, e);
        }

        /// <summary>
        /// 展开按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExpandMainItemsButton_OnClick(object sender, RoutedEventArgs e)
        {
            // False means the small list is visible with the expand image. A click hides the list
            // and shows the collapse image, and the next click restores both.
            if (_isMainExpand)
            {
                SmallAmountItemsControl.Visibility = Visibility.Visible;
                ControlsHelper.SetImage(ExpandItemsButton, _expandImage);
            }
            else
            {
                SmallAmountItemsControl.Visibility = Visibility.Collapsed;
                ControlsHelper.SetImage(ExpandItemsButton, _collapseImage);
            }

            _isMainExpand = !_isMainExpand;
        }

        /// <summary>
        /// 鼠标滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LotItemsControl_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Builds a new MouseWheel event with the same device, timestamp and delta and raises
            // it on the items control, so it bubbles from there to the control's ancestors; the
            // preview event itself is not marked handled.
            var eventArg =
                new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent, Source = sender
                };
            LotItemsControl.RaiseEvent(eventArg);
        }

        /// <summary>
        /// 鼠标滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SmallAmountItemsControl_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var eventArg =
                new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent, Source = sender
                };
            SmallAmountItemsControl.RaiseEvent(eventArg);
        }
    }
}
