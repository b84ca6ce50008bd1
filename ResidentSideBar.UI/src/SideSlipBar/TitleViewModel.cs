/*
 * Supplies the side bar's title area: a clock, the current weather and a settings button. Two
 * threading timers are created stopped and run only after StartAutoRefreshTime and
 * StartAutoRefreshWeather are called. Each tick marshals its work onto the dispatcher, where the
 * change-checking setters raise PropertyChanged only for values that differ. InitSettings
 * separately decides, from the reported input sources, whether the settings button is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sytazo.IO;
using Sytazo.Windows.Input;
using Sytazo.Windows.Localization;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Weather;
using ResidentSideBar.Util;

namespace ResidentSideBar.UI.SideSlipBar
{
    public class TitleViewModel : PropertyChangeNotification
    {
        private readonly WeatherService _weatherService;

        private readonly Timer _refreshTimer;

        private readonly Timer _weatherTimer;

        private bool _isShowSetting;

        private bool _isGetWeatherSucceed;

        private string _timeContent;

        private string _dateContent;

        private ImageSource _weatherImage;

        private string _weatherContent;

        private DisplayButtonInfo _buttonInfo;

        public event EventHandler ProcessHadOpened;

        /// <summary>
        /// 设置按钮是否展示
        /// </summary>
        public bool IsShowSetting
        {
            get => _isShowSetting;
            private set
            {
                // Every setter here returns early on an equal value, so bindings are notified only
                // of real changes.
                if (_isShowSetting == value)
                {
                    return;
                }
                _isShowSetting = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 天气是否获取成功
        /// </summary>
        public bool IsGetWeatherSucceed
        {
            get => _isGetWeatherSucceed;
            private set
            {
                if (_isGetWeatherSucceed == value)
                {
                    return;
                }

                _isGetWeatherSucceed = value;
                RaisePropertyChanged();
                // Logged only when the flag changes, and only UpdateWeather sets it, always to
                // true.
                Log.Info($"获取天气结果:{_isGetWeatherSucceed}");
            }
        }

        /// <summary>
        /// 时间内容
        /// </summary>
        public string TimeContent
        {
            get => _timeContent;
            private set
            {
                if (_timeContent == value)
                {
                    return;
                }
                _timeContent = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 日期内容
        /// </summary>
        public string DateContent
        {
            get => _dateContent;
            private set
            {
                if (_dateContent == value)
                {
                    return;
                }
                _dateContent = value;
                RaisePropertyChanged();
            }
        }

        public bool IsRight { get; set; }

        /// <summary>
        /// 天气图片
        /// </summary>
        public ImageSource WeatherImage
        {
            get => _weatherImage;
            private set
            {
                if (Equals(_weatherImage, value))
                {
                    return;
                }
                _weatherImage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 天气内容
        /// </summary>
        public string WeatherContent
        {
            get => _weatherContent;
            private set
            {
                if (_weatherContent == value)
                {
                    return;
                }
                _weatherContent = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 设置按钮
        /// </summary>
        public DisplayButtonInfo ButtonInfo
        {
            get => _buttonInfo;
            private set
            {
                if (Equals(_buttonInfo, value))
                {
                    return;
                }
                _buttonInfo = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 开始自动刷新时间
        /// </summary>
        public void StartAutoRefreshTime()
        {
            // Fires at once and then every second; the shown time still changes once a minute,
            // because TimeContent skips equal strings.
            _refreshTimer.Change(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// 结束自动刷新时间
        /// </summary>
        public void StopAutoRefreshTime()
        {
            // Infinite due time and period pause the timer without disposing it, so
            // StartAutoRefreshTime can resume it later.
            _refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// 开始自动刷新天气
        /// </summary>
        public void StartAutoRefreshWeather()
        {
            // First request is immediate, then one every hour.
            _weatherTimer.Change(TimeSpan.FromSeconds(0), TimeSpan.FromHours(1));
        }

        public TitleViewModel()
        {
            _weatherService = new WeatherService();
            // Both timers start with infinite due time, so nothing runs until a Start method is
            // called; their callbacks run on thread-pool threads and reach the bound properties
            // through the dispatcher.
            _refreshTimer = new Timer(state =>
            {
                // 事件代理中使用 Invoke，而不是 BeginInvoke，否则会导致更换位置后时间显示错误
                Application.Current.Dispatcher.Invoke(UpdateTime);
            }, null, Timeout.Infinite, Timeout.Infinite);

            _weatherTimer = new Timer(state =>
            {
                // The async lambda hands control back to the timer thread at its first await, and
                // the rest of UpdateWeather resumes on the dispatcher thread, so a tick does not
                // wait for the request to finish.
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    await UpdateWeather();
                });
            }, null, Timeout.Infinite, Timeout.Infinite);

            ButtonInfo = new DisplayButtonInfo
            {
                Text = Lang.Get("setting"),
                Image = Application.Current.TryFindResource("IconSetting") as ImageSource,
                Executor = new DelegateCommand(async () =>
                {
                    // The event is raised before awaiting OpenSetting, so listeners are told even
                    // if opening the settings fails or is slow.
                    ProcessHadOpened?.Invoke(this, EventArgs.Empty);
                    await UdiControlHardware.GetInstance().OpenSetting();
                })
            };
        }

        /// <summary>
        /// 设置是否初始化成功
        /// 未获取到设置按钮的显示信息前则为不成功
        /// </summary>
        public bool IsInitSettingsSuccess { get; private set; }

        /// <summary>
        /// 初始化配置项
        /// </summary>
        /// <returns></returns>
        public async Task InitSettings()
        {
            // i is declared outside the loop so the code after it can tell whether a break
            // happened: a non-empty result on the second call leaves i at 2, while three empty
            // results end the loop with i at 4.
            int i;
            List<SourceInfo> sourceInfos = null;
            for (i = 1; i <= 3; i++)
            {
                var sources = await UdiControlHardware.GetInstance().GetAllInputSource();
                sourceInfos = sources.Sources;
                if (sourceInfos != null && sourceInfos.Any())
                {
                    break;
                }

                Log.Info($"第 {i} 次未获取到通道信息, 1s 后重新获取");
                // The delay also runs after the third empty result, so giving up takes about three
                // seconds plus the time of the calls.
                await Task.Delay(1000);
            }

            if (i > 3)
            {
                Log.Info("重试三次仍未获取到安卓通道信息，不显示设置按钮");
                IsShowSetting = false;
                return;
            }

            // 接口成功返回，但不代表获取到通道
            IsInitSettingsSuccess = true;
            // IsInitSettingsSuccess is already true here even when no Android source follows; the
            // name is compared after ToUpper, so "Android" and "android" both match.
            if (!sourceInfos.Where(x => x.Name.ToUpper().Contains("ANDROID")).Any())
            {
                Log.Info("未获取到安卓通道, 不显示设置按钮");
                IsShowSetting = false;
                return;
            }

            IsShowSetting = true;
        }

        /// <summary>
        /// 更新天气信息
        /// </summary>
        /// <returns></returns>
        public async Task UpdateWeather()
        {
            try
            {
                // Any failure, from the service or from building the image, is logged and leaves
                // earlier values in place; the text is set before the image, so a bad icon URL can
                // update the text while the image and the flag stay unchanged.
                Business.Weather.Weather weatherInfo = await _weatherService.GetCurrentWeather("", "");
                WeatherContent = $"{weatherInfo.WeatherText} {weatherInfo.CurTemperature}℃";
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // A null icon URL becomes an empty string, which is not a valid absolute URI, so
                // the Uri constructor throws into the catch below.
                bitmapImage.UriSource = new Uri(weatherInfo.WeatherIconSmall ?? "", UriKind.Absolute);
                bitmapImage.EndInit();
                WeatherImage = bitmapImage;
                IsGetWeatherSucceed = true;
            }
            catch (Exception ex)
            {
                Log.Error($"获取天气异常:{ex}");
            }
        }

        private void UpdateTime()
        {
            // The clock is read three times; DateContent looks like "03-07 Friday" with the
            // weekday name in the current culture, and TimeContent is a 24-hour value such as
            // "14:05".
            string dateValue = DateTime.Now.ToString("MM-dd");
            string weekStr = DateTime.Now.ToString("dddd");
            DateContent = dateValue + " " + weekStr;
            TimeContent = DateTime.Now.ToString("HH:mm");
        }
    }
}
