/*
 * Code-behind for the title bar that binds to a TitleViewModel and starts weather auto-refresh
 * when constructed. The time refresh runs only while the control is visible, and the view model's
 * ProcessHadOpened is relayed through this control's own event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// TitleControl.xaml 的交互逻辑
    /// </summary>
    public partial class TitleControl : UserControl
    {
        #region  事件

        public event EventHandler ProcessHadOpened;
        #endregion
        /// <summary>
        /// WeatherViewModel ViewModel
        /// </summary>
        private readonly TitleViewModel _titleViewModel;

        public TitleControl()
        {
            InitializeComponent();
            _titleViewModel = new TitleViewModel();
            DataContext = _titleViewModel;
            // The time refresh is driven only by visibility changes, so it does not run until the
            // control first becomes visible.
            IsVisibleChanged += TitleControl_OnIsVisibleChanged;
            _titleViewModel.StartAutoRefreshWeather();
            _titleViewModel.ProcessHadOpened += TitleViewModel_OnProcessHadOpened;
        }

        /// <summary>
        /// 标题栏设置按钮打开设置界面回调事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleViewModel_OnProcessHadOpened(object sender, EventArgs e)
        {
            ProcessHadOpened?.Invoke(sender, e);
        }

        /// <summary>
        /// 切换控件显示的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TitleControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On each show, a failed weather fetch or settings load is tried again; on hide only
            // the time refresh stops, and weather refresh keeps running.
            if (IsVisible)
            {
                _titleViewModel.StartAutoRefreshTime();
                //获取天气失败，更新天气信息,否则定时器会自动刷新
                if (!_titleViewModel.IsGetWeatherSucceed)
                    await _titleViewModel.UpdateWeather();
                //刷新
                if (!_titleViewModel.IsInitSettingsSuccess)
                    await _titleViewModel.InitSettings();
            }
            else
            {
                _titleViewModel.StopAutoRefreshTime();
            }
        }
    }
}
