/*
 * Drives a maximized sidebar window whose expand buttons sit on a canvas 1080 units high, scaled
 * to the primary screen. The buttons can be dragged up and down, and expanded or collapsed by a
 * short tap, a Ctrl hotkey, window messages or command-line arguments. Layout values (_ratio,
 * _scale, _screenCenter and the 10% margins) are computed in the constructor and LoadResources and
 * reused by the drag, panel-placement and display-change code. A shared thread-pool timer
 * collapses an expanded bar after 30 seconds unless it is paused. An optional touch-driven timer
 * hides the window when there has been no input. Many handlers hook into the singleton
 * SideBarViewModel, so the window can only react after MainWindow_Loaded has subscribed.
 */
using Sytazo.Windows;
using Sytazo.Windows.Input;
using Sytazo.IO;
using ResidentSideBar.Api;
using ResidentSideBar.Business;
using ResidentSideBar.UI.SideSlipBar;
using ResidentSideBar.Util;
using ResidentSideBar.Util.ScreenInput;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Win.AppConfig;
using Win32Api = ResidentSideBar.Util.Win32Util;
using Forms = System.Windows.Forms;
using LogHelper = Sytazo.IO.Log;
using SetWindow = ResidentSideBar.Util.WindowExtension.WindowExtension;
using System.IO;
using Point = System.Windows.Point;
using ResidentSideBar.UI.Topmost;

namespace ResidentSideBar.UI
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Expanded or collapsed state of the bar, starting as Shrink; every expand and collapse
        /// path in this class ends by assigning it.
        /// </summary>
        public static readonly DependencyProperty SideBarStateProperty =
           DependencyProperty.Register("SideBarState", typeof(SideState), typeof(MainWindow), new PropertyMetadata(SideState.Shrink));
        public SideState SideBarState
        {
            get => (SideState)GetValue(SideBarStateProperty);
            set => SetValue(SideBarStateProperty, value);
        }

        /// <summary>
        /// Primary-screen pixel height divided by the 1080-unit reference height; it turns
        /// screen-pixel Y values into canvas units (1200 px on a 2160 px screen gives 600).
        /// </summary>
        private double _scale;
        /// <summary>
        /// Runs in the constructor after LoadResources, so the size set here overrides the default
        /// 12x60 buttons; hiding the shrink buttons also makes MainWindow_Loaded register the Ctrl
        /// hotkey instead.
        /// </summary>
        private void CheckModelType()
        {
            //到机型
            if (IsPidVidMatch(_pidVidListForCollapse))
            {
                //锁定状态
                IsShrinkBtnVisible = false;
            }

            //瓷白机型
            if (IsPidVidMatch(new List<string>() { _lecturePidVid }))
            {
                ChangeShrinkBtnSize();
            }

        }

        /// <summary>
        /// Enlarges the shrink buttons and re-centres both grids on the new height, e.g. with
        /// _screenCenter 540 the top becomes 540 - 64 = 476.
        /// </summary>
        private void ChangeShrinkBtnSize()
        {
            // Fixed size for the model matched by _lecturePidVid.
            this.ShrinkBtnWidth = 32;
            this.ShrinkBtnHeight = 128;
            //重新设置位置
            Canvas.SetTop(LeftGrid, _screenCenter - this.ShrinkBtnHeight / 2);
            Canvas.SetTop(RightGrid, _screenCenter - this.ShrinkBtnHeight / 2);
        }

        /// <summary>
        /// 匹配当前设备机型 pidVid，返回 true，否则返回 false
        /// </summary>
        /// <param name="pidVidList">需要匹配的 pidVid</param>
        /// <returns>是否匹配</returns>
        private bool IsPidVidMatch(List<string> pidVidList)
        {
            // Queries WMI for USB controller/device associations and returns true on the first
            // device whose VID/PID is in the list; a WMI failure is logged and reported as no
            // match.
            ManagementObjectCollection collection;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice");
                collection = searcher.Get();
            }
            catch (Exception e)
            {
                LogHelper.Error($"读取识别机型时发生异常：{e}");
                return false;
            }

            // Enumerates every association and stops as soon as one matches, so an empty list or a
            // list with no present device scans them all and returns false.
            foreach (var device in collection)
            {
                ManagementObject usbDevice = device as ManagementObject;
                if (usbDevice != null)
                {
                    // Dependent is a WMI object path string for the device; anything that is not a
                    // string is skipped.
                    var dependent = usbDevice["Dependent"] as string;
                    if (dependent != null)
                    {
                        // Keeps the second '='-separated segment, which holds the device instance
                        // id the regex searches.
                        string matchParameter = dependent.Split('=')[1];
                        if (!string.IsNullOrEmpty(matchParameter))
                        {
                            // Extracts a token of the form VID_xxxx&PID_xxxx with four upper-case
                            // hex digits each; the list comparison is exact and case-sensitive.
                            Regex regex = new Regex(@"VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
                            Match match = regex.Match(matchParameter);
                            var pidVid = match.Value;
                            if (match.Success && pidVidList.Contains(pidVid))
                            {
                                LogHelper.Info("机型到需要的机型，pidvid为" + pidVid);
                                return true;
                            }
                        }
                    }
                }
            }
            // Reached when WMI returned no matching device, including when the list is empty.
            LogHelper.Info("未识别到需要的机型");
            return false;
        }

        /// <summary>
        /// Bar opacity, 1 by default and replaced in LoadResources by the sidebar_opacity setting
        /// from the sidebarsetting section.
        /// </summary>
        public static readonly DependencyProperty SideBarOpacityProperty =
           DependencyProperty.Register("SideBarOpacity", typeof(double), typeof(MainWindow), new PropertyMetadata(1d));
        public double SideBarOpacity
        {
            get => (double)GetValue(SideBarOpacityProperty);
            set => SetValue(SideBarOpacityProperty, value);
        }

        /// <summary>
        /// The constructor order matters: LoadResources sets default sizes and _screenCenter,
        /// CheckModelType may then override them, and the event hooks are added last.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            FontFamily = new FontFamily("Microsoft YaHei,SimSun");
            MoveCanvas.Height = _referenceHeight;
            // The canvas keeps the screen's aspect ratio at a fixed height of 1080, e.g. a
            // 2560x1440 screen gives a 1920-unit-wide canvas.
            MoveCanvas.Width = _referenceHeight * Forms.Screen.PrimaryScreen.Bounds.Width / Forms.Screen.PrimaryScreen.Bounds.Height;
            // Converts window DIPs to canvas units for drags: a 1440-DIP-high screen gives 0.75,
            // so a 100-DIP drag moves the buttons 75 units.
            _ratio = _referenceHeight / SystemParameters.PrimaryScreenHeight;
            // Pixel scale used to map screen-pixel points into canvas units when placing the
            // display panel.
            _scale = Forms.Screen.PrimaryScreen.Bounds.Height / _referenceHeight;
            // 用于在简约版下关闭折叠按钮功能
            IsShrinkBtnVisible = true;
            // Keeps the window out of the task view from the start; the same call runs again on
            // every collapse path.
            SetWindow.HideInTaskView(this);
            LoadResources();
            CheckModelType();
            // Registered from the constructor so MainWindow_Loaded runs once the window is loaded;
            // ContentRendered replaces the cursor after the first render.
            this.SetTopmost();
            this.Loaded += MainWindow_Loaded;
            this.ContentRendered += MainWindow_ContentRendered;
            Service.SingleInstanceApp.OtherInstanceStartedUp += SingleInstanceApp_OtherInstanceStartedUp;
            // Teardown mirrors MainWindow_Loaded: both timers are disposed, the display events
            // removed, touch monitoring stopped and the hotkey unregistered under the same
            // condition under which it was registered.
            this.Unloaded += (s, e) =>
            {
                _shrinkTimer?.Dispose();
                _autoHideWindowTimer?.Dispose();
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                Microsoft.Win32.SystemEvents.DisplaySettingsChanging -= SystemEventsOnDisplaySettingsChanging;
                //未显示折叠按钮时才注册了快捷键
                this.StopMonitorScreenInput();
                if (!IsShrinkBtnVisible)
                {
                    this.UnRegisterHotKey(_windowHandle);
                }
            };
        }

        /// <summary>
        /// Loads the cursor shipped as a resource; if the resource is missing or loading throws,
        /// the touch-cursor attached property is set to Hidden instead.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                var cursorPath = new Uri("Resource/None.cur", UriKind.Relative);
                var cursorStreamResource = Application.GetResourceStream(cursorPath);
                if (cursorStreamResource != null)
                {
                    this.Cursor = new Cursor(cursorStreamResource.Stream);
                    // ForceCursor makes the window's cursor override any cursor set on child
                    // elements.
                    this.ForceCursor = true;
                }
                else
                {
                    SetValue(TouchCursor.IsTouchCursorVisibleProperty, TouchCursor.CursorMode.Hidden);
                }
            }
            catch (Exception)
            {
                SetValue(TouchCursor.IsTouchCursorVisibleProperty, TouchCursor.CursorMode.Hidden);
            }
        }

        //定义侧边栏的大小
        public static readonly DependencyProperty IsShrinkBtnVisibleProperty =
           DependencyProperty.Register("IsShrinkBtnVisible", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
        /// <summary>
        /// Default 0 is replaced in LoadResources (12x60) and, for one model, in
        /// ChangeShrinkBtnSize (32x128).
        /// </summary>
        public static readonly DependencyProperty ShrinkBtnWidthProperty =
            DependencyProperty.Register("ShrinkBtnWidth", typeof(double), typeof(MainWindow), new PropertyMetadata(0d));
        public static readonly DependencyProperty ShrinkBtnHeightProperty =
            DependencyProperty.Register("ShrinkBtnHeight", typeof(double), typeof(MainWindow), new PropertyMetadata(0d));

        /// <summary>
        /// When false, the hotkey path replaces the shrink buttons; MainWindow_Loaded and the
        /// Unloaded handler both read it to decide on hotkey registration.
        /// </summary>
        public bool IsShrinkBtnVisible
        {
            get => (bool)GetValue(IsShrinkBtnVisibleProperty);
            set => SetValue(IsShrinkBtnVisibleProperty, value);
        }
        public double ShrinkBtnWidth
        {
            get => (double)GetValue(ShrinkBtnWidthProperty);
            set => SetValue(ShrinkBtnWidthProperty, value);
        }
        public double ShrinkBtnHeight
        {
            get => (double)GetValue(ShrinkBtnHeightProperty);
            set => SetValue(ShrinkBtnHeightProperty, value);
        }
        #region 成员

        #region 边栏跟随移动
        // 定义按钮 Group Name
        private string _leftExpandBtnName;
        /// <summary>
        /// Names of the two expand buttons, used to tell which button started a press.
        /// </summary>
        private string _rightExpandBtnName;
        /// <summary>
        /// Both expand-button names, checked by MoveCanvas_OnMouseDown to decide whether a press
        /// starts a button drag.
        /// </summary>
        private string[] _btnNames;
        /// <summary>
        /// Name of the button pressed last; MoveCanvas_OnMouseUp uses it to choose left or right
        /// expansion.
        /// </summary>
        private string _btnName;

        // 比例
        /// <summary>
        /// 参考的高度，后续计算
        /// </summary>
        private double _referenceHeight = 1080;
        /// <summary>
        /// Multiplier from window DIPs to canvas units, recomputed in the constructor and
        /// RefreshPosition.
        /// </summary>
        private double _ratio = 1;

        // 监听鼠标左键按下时间/位置
        private readonly Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// A press released within this many milliseconds counts as a tap if it also moved less
        /// than ShortestDistance.
        /// </summary>
        private const int BestTime = 300;
        /// <summary>
        /// Maximum vertical movement, in canvas units, for a tap; it also serves as the gap added
        /// for special buttons in GetExpandBtnListHeight.
        /// </summary>
        private const int ShortestDistance = 10;
        /// <summary>
        /// Pointer position at press time, in window coordinates.
        /// </summary>
        private Point _pointerBefore;
        /// <summary>
        /// Position of the dragged element at press time, in canvas units; drags add the scaled
        /// pointer delta to its Y.
        /// </summary>
        private Point _elementBefore;

        // 控件按下
        private bool _inDrag;
        /// <summary>
        /// Set on press and cleared on release; MoveCanvas_OnMouseMove only moves elements while
        /// one of these is set.
        /// </summary>
        private bool _inSideSlipBarDrag;

        // 上一次分辨率，用于比较侧边栏是否需要随着分辨率变化修改位置
        private double _lastPrimaryScreenWidth;
        /// <summary>
        /// Screen size captured at load; a display change with a different size ends the process
        /// instead of relayouting.
        /// </summary>
        private double _lastPrimaryScreenHeight;

        //开屏隐藏或者拉回中间
        private double _screenCenter;
        /// <summary>
        /// Top and bottom limits for dragged and opened elements: 108 and 972 on the 1080-unit
        /// canvas.
        /// </summary>
        private double _miniScreenHeight;
        private double _maxScreenHeight;

        // 缩放参数
        private const double ScreenRatio = 0.57423;

        // 侧边栏收缩计时器
        private Timer _shrinkTimer;
        private const int ShrinkSeconds = 30;

        // 侧边栏主页/筛选/设置侧滑内容
        private SideSlipBarControl _sideSlipBar;
        /// <summary>
        /// Both panels are created collapsed in MainWindow_Loaded and stay null before that, which
        /// is why the hide and placement code checks for null.
        /// </summary>
        private DisplayControl _displayControl;

        // 特殊按钮功能
        private IntPtr _windowHandle;

        // 全集边栏 F20 热键消息和 Id
        private const int _idOfF20 = 170028;
        #endregion

        #region 特殊需求
        // 需要支持侧边栏折叠的机型唯一标识
        private readonly List<string> _pidVidListForCollapse = new List<string> { "VID_1FF7&PID_0F28" };

        // 瓷白需要支持侧边栏折叠的机型唯一标识
        private readonly string _lecturePidVid = "VID_1FF7&PID_0F13";

        //自动收起边栏和按钮的时间
        private Timer _autoHideWindowTimer;
        /// <summary>
        /// Holds one entry per touch that is currently down; an empty queue means no finger remains
        /// on the screen.
        /// </summary>
        private ConcurrentQueue<bool> _inputRecords;
        /// <summary>
        /// Timeout from auto_hide_time, kept between 1 and int.MaxValue / 1000 so the millisecond
        /// product cannot overflow.
        /// </summary>
        private int _autoHideSeconds;
        private const int DefaultAutoHideSeconds = 5;
        /// <summary>
        /// Set when the hide timer fired while a panel button was checked, so unchecking a button
        /// can restart the countdown.
        /// </summary>
        private bool _isAutoHideStopped = false;
        /// <summary>
        /// Whether auto-hide was enabled when monitoring started; StopMonitorScreenInput uses it to
        /// skip the unsubscribe.
        /// </summary>
        private bool _isAutoHide;
        #endregion

        #endregion

        /// <summary>
        /// Sets default sizes and the vertical layout limits that the drag and panel-placement code
        /// clamp against.
        /// </summary>
        private void LoadResources()
        {
            ShrinkBtnWidth = 12;
            ShrinkBtnHeight = 60;
            SetShowArea();
            _leftExpandBtnName = LeftExpandBtn.Name;
            _rightExpandBtnName = RightExpandBtn.Name;
            _btnNames = new string[] { _leftExpandBtnName, _rightExpandBtnName };
            // 默认放在屏幕垂直居中的位置
            _screenCenter = _referenceHeight / 2 - LeftGrid.ActualHeight / 2;
            Canvas.SetTop(LeftGrid, _screenCenter);
            Canvas.SetTop(RightGrid, _screenCenter);
            // 上下各留出 10% 的边界
            _miniScreenHeight = _referenceHeight * 0.1;
            // Both limits are 10% in from each edge: 108 and 972 units.
            _maxScreenHeight = _referenceHeight - _referenceHeight * 0.1;
            SideBarOpacity = AppConfig.GetSettingValue<double>("sidebar_opacity", 1d, "sidebarsetting");
        }

        /// <summary>
        /// Reads toolbar_show_area and deserializes it as a string array, logging and continuing if
        /// the JSON cannot be parsed; an empty setting skips parsing.
        /// </summary>
        private void SetShowArea()
        {
            List<string> list = new List<string>();

            list.Add("SYSTEM_AREA");
            list.Add("APPLICATION_AREA");
            list.Add("GLOBAL_AREA");
            string appShowArea = AppConfig.GetSettingValue("toolbar_show_area", "");
            if (!string.IsNullOrEmpty(appShowArea))
            {
                try
                {
                    var showAreas = Serializer.ToObject<string[]>(appShowArea);
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"反序列化showAreaList失败:{ex}");
                }

            }
        }

        #region 加载 + 第一次缩收侧边栏
        /// <summary>
        /// Unsubscribes at once so the setup runs only for the first Loaded event.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= MainWindow_Loaded;

            #region 加载前置
            // DataContext -> ViewModel
            DataContext = SideBarViewModel.SideBarViewModelInstance;
            //侧边栏注册全局快捷键监听

            _windowHandle = new WindowInteropHelper(this).EnsureHandle();
            // EnsureHandle creates the native handle if needed, so the message hooks and the
            // hotkey registration have a real window.
            HwndSource hwndSource = HwndSource.FromHwnd(_windowHandle);

            if (hwndSource != null)
            {
                // WndProc is added first and leaves handled unset, so the keyboard hook added next
                // still receives every message.
                hwndSource.AddHook(this.WndProc);
                // The hotkey replaces the shrink buttons, so it is registered only when they are
                // hidden.
                if (!IsShrinkBtnVisible)
                {
                    RegisterHotKey(_windowHandle);
                    hwndSource.AddHook(this.KeyBoardWndProc);
                }

                if (hwndSource.CompositionTarget != null)
                {
                    // Sets software rendering for this window's composition target.
                    hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }

            }

            this.PreviewKeyDown += MainWindow_PreviewKeyDown;
            SideBarViewModel.SideBarViewModelInstance.DeactiveEvent
                += SideBarViewModelInstance_DeactiveEvent;
            SideBarViewModel.SideBarViewModelInstance.SideSlipBarOpened
                += SideBarViewModelInstance_SideSlipBarOpened;
            SideBarViewModel.SideBarViewModelInstance.SettingDisplayOpened
                += SideBarViewModelInstance_SettingDisplayOpened;
            // The view model's shrink request may come from another thread, so it is sent to the
            // UI thread before collapsing.
            SideBarViewModel.SideBarViewModelInstance.ShrinkEvent
                += (sender, e) => Dispatcher.Invoke(ShrinkSideBar);
            // Created disabled; expand paths arm it for ShrinkSeconds and opening a panel disables
            // it again.
            _shrinkTimer =
                new Timer(ShrinkSideBarCallback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            // 启动屏幕输入监听
            _lastPrimaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            // Baseline size for SystemEvents_DisplaySettingsChanged to compare against.
            _lastPrimaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            LogHelper.Info($"屏幕宽高：{_lastPrimaryScreenWidth}--{_lastPrimaryScreenHeight}");
            Microsoft.Win32.SystemEvents.DisplaySettingsChanging += SystemEventsOnDisplaySettingsChanging;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            this.StartMonitorScreenInput();

            // Panels are added to ContentGrid collapsed and shown later by the view-model open
            // handlers.
            this._sideSlipBar = new SideSlipBar.SideSlipBarControl();
            this._sideSlipBar.Visibility = Visibility.Collapsed;
            ContentGrid.Children.Add(_sideSlipBar);
            // The slip bar's open-process event resets the window the same way losing focus does.
            _sideSlipBar.OpenProcessEvent += MainWindow_Deactivated;

            this._displayControl = new DisplayControl();
            this._displayControl.Visibility = Visibility.Collapsed;
            ContentGrid.Children.Add(_displayControl);

            // Applies any --operate command given on this process's own command line after setup
            // is done.
            this.ExecuteCommand(Environment.GetCommandLineArgs().ToList());

            #endregion

        }


        /// <summary>
        /// 监听用户输入，如果在一定时间内无输入则自动收起窗口。
        /// </summary>
        private void StartMonitorScreenInput()
        {
            // Does nothing unless enable_auto_hide is true; otherwise arms a one-shot hide timer
            // and watches raw touch input and the two panel buttons.
            _isAutoHide = AppConfig.GetSettingValue("enable_auto_hide", false);
            LogHelper.Info($"是否自动隐藏窗口： {_isAutoHide}");
            if (!_isAutoHide)
            {
                return;
            }
            _autoHideSeconds = AppConfig.GetSettingValue("auto_hide_time", DefaultAutoHideSeconds);
            // An out-of-range value falls back to 5 seconds, e.g. a configured 0 becomes 5, giving
            // 5000 ms.
            if (_autoHideSeconds <= 0 || _autoHideSeconds > int.MaxValue / 1000)
            {
                LogHelper.Info($"读取自动隐藏的配置值为 {_autoHideSeconds} 秒，已超出范围，默认 {DefaultAutoHideSeconds} 秒无触摸自动隐藏");
                _autoHideSeconds = DefaultAutoHideSeconds;
            }

            // One-shot timer: a period of -1 disables repeats, so each touch up or button uncheck
            // re-arms it.
            _autoHideWindowTimer = new Timer(this.HideWindow, null, _autoHideSeconds * 1000, -1);
            _inputRecords = new ConcurrentQueue<bool>();
            RawInputWrapper.StartRawInputMonitor();
            RawInputWrapper.TouchDown += RawInputWrapper_TouchDown;
            RawInputWrapper.TouchUp += RawInputWrapper_TouchUp;
            SideBarViewModel.SideBarViewModelInstance.SidebarButton.CheckedStateChanged += this.Button_OnCheckedStateChanged;
            SideBarViewModel.SideBarViewModelInstance.DisplayButton.CheckedStateChanged += this.Button_OnCheckedStateChanged;
        }

        /// <summary>
        /// Restarts the countdown when a panel button is unchecked after the timer found one
        /// checked and gave up.
        /// </summary>
        private void Button_OnCheckedStateChanged(object sender, bool state)
        {
            if (_isAutoHideStopped && state == false)
            {
                _autoHideWindowTimer.Change(this._autoHideSeconds * 1000, -1);
            }
        }

        /// <summary>
        /// Undoes what StartMonitorScreenInput subscribed, and skips it when auto-hide was not
        /// enabled.
        /// </summary>
        private void StopMonitorScreenInput()
        {
            if (!this._isAutoHide)
            {
                return;
            }
            RawInputWrapper.StopRawInputMonitor();
            RawInputWrapper.TouchDown -= RawInputWrapper_TouchDown;
            RawInputWrapper.TouchUp -= RawInputWrapper_TouchUp;
            SideBarViewModel.SideBarViewModelInstance.SidebarButton.CheckedStateChanged -= this.Button_OnCheckedStateChanged;
            SideBarViewModel.SideBarViewModelInstance.DisplayButton.CheckedStateChanged -= this.Button_OnCheckedStateChanged;
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; it hides the window only when neither panel
        /// button is checked, and otherwise records that the countdown stopped.
        /// </summary>
        private void HideWindow(object state)
        {
            // 侧边栏打开或是设置界面打开都不能隐藏界面
            if (SideBarViewModel.SideBarViewModelInstance.SidebarButton.IsChecked ||
                SideBarViewModel.SideBarViewModelInstance.DisplayButton.IsChecked)
            {
                LogHelper.Info("当前有控件正在展开，不隐藏窗口");
                _isAutoHideStopped = true;
                return;
            }

            SideBarViewModel.SideBarViewModelInstance.IsShowWindow = false;
        }

        /// <summary>
        /// Each release removes one recorded touch; only when the last finger lifts does the
        /// countdown restart and the stopped flag clear.
        /// </summary>
        private void RawInputWrapper_TouchUp(object sender, RawInputTouchEventArgs e)
        {

            _inputRecords.TryDequeue(out _);
            if (_inputRecords.IsEmpty)
            {
                _isAutoHideStopped = false;
                _autoHideWindowTimer.Change(_autoHideSeconds * 1000, -1);
            }
        }

        private void RawInputWrapper_TouchDown(object sender, RawInputTouchEventArgs e)
        {

            // A new touch shows the window and disables the timer until all touches are released.
            _inputRecords.Enqueue(true);
            SideBarViewModel.SideBarViewModelInstance.IsShowWindow = true;
            _autoHideWindowTimer.Change(-1, -1);
        }

        /// <summary>
        /// Runs a sidebar button when the message id is one of the view model's registered message
        /// ids; other messages pass through untouched.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //根据消息找到对应的侧边栏按钮并执行
            if (!SideBarViewModel.SideBarViewModelInstance.SideBarButtonDictionary.TryGetValue(msg, out SideBarButtonBase value))
                return IntPtr.Zero;
            LogHelper.Info("执行" + value.ButtonId + "按钮的操作");
            // The executor receives this window; the message is not marked handled, so default
            // processing continues.
            value.Executor.Execute(this);
            return IntPtr.Zero;
        }

        /// <summary>
        /// 快捷键处理
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr KeyBoardWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //监听快捷键消息 (WM_HOTKEY)
            if (msg == 0x0312)
            {
                // 高16位为虚拟键码
                int extraInfo = ((int)lParam >> 16) & 0xFFFF;
                // 是否按下左/右 Ctrl 键
                bool leftControl = (Win32Api.GetKeyState(Forms.Keys.LControlKey) & 32768) != 0;
                // A set high-order bit (32768) in GetKeyState means the key is currently down.
                bool rightControl = (Win32Api.GetKeyState(Forms.Keys.RControlKey) & 32768) != 0;

                // While collapsed, the button lists are rebuilt before toggling so that an
                // expansion uses the current buttons for its height.
                if (SideBarState == SideState.Shrink)
                {
                    this.SetShowArea();
                    SideBarViewModel.SideBarViewModelInstance.RefreshBtnList();
                    SideBarViewModel.SideBarViewModelInstance.ChangeSpecialSideBarButtonList();

                }


                // Only this key code toggles the bar; Left Ctrl wins when both Ctrl keys are down,
                // and neither being down does nothing.
                if (extraInfo == 0x83)
                {
                    if (leftControl)
                    {
                        HandleSideBar(false);
                    }
                    else if (rightControl)
                    {
                        HandleSideBar(true);
                    }


                }
            }
            return IntPtr.Zero;
        }

        #endregion

        #region 侧边栏显隐

        /// <summary>
        /// 侧边栏设置看打开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SideBarViewModelInstance_SettingDisplayOpened(object sender, ButtonLocation e)
        {
            // Centres the display panel on the clicked point and keeps it within the 10% margins,
            // pausing the shrink timer while it is open.
            LogHelper.Info("打开双86弹窗");
            _shrinkTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            Grid.SetColumn(_displayControl, 1);
            _displayControl.HorizontalAlignment = e.HorizontalAlignment;
            _displayControl.VerticalAlignment = VerticalAlignment.Top;
            _displayControl.Visibility = Visibility.Visible;
            _displayControl.UpdateLayout();
            // Point.Y is divided by _scale to turn screen pixels into canvas units; e.g. Y 1200 at
            // scale 2 with a 300-high panel gives 600 - 150 = 450.
            var marginTop = e.Point.Y / this._scale - _displayControl.ActualHeight / 2;
            // Clamped to [108, 972 - height], so the 300-high example stays at 450 and a point
            // near the bottom stops at 672.
            marginTop = Math.Min(marginTop, _maxScreenHeight - _displayControl.ActualHeight);
            marginTop = Math.Max(marginTop, _miniScreenHeight);
            _displayControl.Margin = new Thickness(0, marginTop, 0, 0);
        }

        private void SideBarViewModelInstance_SideSlipBarOpened(object sender, ButtonLocation location)
        {
            // While the slip bar is open, the shrink timer is paused; closing it through
            // HideSideSlipBar re-arms it.
            _shrinkTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            Grid.SetColumn(_sideSlipBar, 1);
            _sideSlipBar.HorizontalAlignment = location.HorizontalAlignment;
            _sideSlipBar.VerticalAlignment = VerticalAlignment.Top;

            _sideSlipBar.Visibility = Visibility.Visible;
            _sideSlipBar.UpdateLayout();

            // Centres the bar on LeftGrid: top 500, grid height 200 and bar height 400 give 500 +
            // 100 - 200 = 400, then clamped to [108, 572].
            double marginTop = Canvas.GetTop(LeftGrid) + LeftGrid.ActualHeight / 2 - _sideSlipBar.ActualHeight / 2;
            marginTop = Math.Min(marginTop, _maxScreenHeight - _sideSlipBar.ActualHeight);
            marginTop = Math.Max(marginTop, _miniScreenHeight);
            _sideSlipBar.Margin = new Thickness(0, marginTop, 0, 0);


            //增加去箭头的位置计算
            var leftGridTop = Canvas.GetTop(LeftGrid);
            Point arrowPoint = location.Point;
            // Arrow offset is the distance from the bar's top to LeftGrid's top (100 in the
            // example above), so the arrow lines up with the buttons after any clamping.
            arrowPoint.Y = Math.Abs(leftGridTop - marginTop);
            _sideSlipBar.SetElementPosition(new ButtonLocation() { HorizontalAlignment = location.HorizontalAlignment, Point = arrowPoint });
        }

        /// <summary>
        /// Runs on a thread-pool thread when the 30-second shrink timer fires, so the UI change is
        /// dispatched to the window's thread.
        /// </summary>
        private void ShrinkSideBarCallback(object state)
        {
            this.Dispatcher?.Invoke(() =>
            {
                _sideSlipBar.Visibility = Visibility.Collapsed;
                SideBarState = SideState.Shrink;
            });
        }

        private void SideBarViewModelInstance_DeactiveEvent(object sender, EventArgs e)
        {

            SetWindow.HideInTaskView(this);
        }
        #endregion

        #region 分辨率发生改变

        /// <summary>
        /// Hides the window and leaves the maximized state while the display changes;
        /// RefreshPosition or process exit follows.
        /// </summary>
        private void SystemEventsOnDisplaySettingsChanging(object sender, EventArgs e)
        {
            Visibility = Visibility.Hidden;
            this.WindowState = WindowState.Normal;
        }

        #region refresh
        /// <summary>
        /// Recomputes the canvas size and scale factors for the current screen, re-centres both
        /// grids, then maximizes and shows the window hidden during the change.
        /// </summary>
        private void RefreshPosition()
        {
            MoveCanvas.Height = _referenceHeight;
            MoveCanvas.Width = _referenceHeight * Forms.Screen.PrimaryScreen.Bounds.Width / Forms.Screen.PrimaryScreen.Bounds.Height;
            _ratio = _referenceHeight / SystemParameters.PrimaryScreenHeight;
            _scale = Forms.Screen.PrimaryScreen.Bounds.Height / _referenceHeight;
            Canvas.SetTop(LeftGrid, _screenCenter);
            Canvas.SetTop(RightGrid, _screenCenter);
            this.WindowState = WindowState.Maximized;

            Visibility = Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Relayouts when the primary size is unchanged (within 1e-6) and ends the process with
        /// exit code 0 when it differs.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            var currentScreenWidth = SystemParameters.PrimaryScreenWidth;
            var currentScreenHeight = SystemParameters.PrimaryScreenHeight;

            LogHelper.Info($"分辨率改变后屏幕宽高--{currentScreenWidth}--{currentScreenHeight}");
            // DEBT: 当变化显示屏是非主屏幕的时候，不会退出
            if (Math.Abs(currentScreenHeight - _lastPrimaryScreenHeight) < 0.000001
                && Math.Abs(currentScreenWidth - _lastPrimaryScreenWidth) < 0.000001)
            {
                LogHelper.Info("实际分辨率是没有变化的，进程不会退出, 但会重新计算位置");
                RefreshPosition();
                return;
            }
            LogHelper.Info($"分辨率确实不等，直接退出重启");
            Environment.Exit(0);
        }

        #endregion

        #region 处理快捷键显示

        /// <summary>
        /// 禁用快捷键等消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 禁用快捷键等消息
            e.Handled = true;
        }
        #endregion

        #region 收缩拓展滑动
        /// <summary>
        /// A press on an expand button prepares a button drag or tap; a press on a movable part of
        /// the slip bar prepares a bar drag; both capture the mouse.
        /// </summary>
        private void MoveCanvas_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press pauses the auto-collapse; MoveCanvas_OnMouseUp re-arms it when the bar
            // remains expanded.
            _shrinkTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // 展开按钮
            if (e.Source is Button button && _btnNames.Contains(button.Name))
            {
                // Open panels are closed before the buttons move, so they do not stay at a stale
                // position.
                HideSideSlipBar();
                _btnName = button.Name;
                // Timing starts here so MoveCanvas_OnMouseUp can tell a tap from a drag.
                _sw.Restart();
                _pointerBefore = e.GetPosition(null);
                _elementBefore = new Point(Canvas.GetLeft(LeftGrid), Canvas.GetTop(LeftGrid));
                _inDrag = true;
                // Capturing the mouse keeps move and release events coming to the canvas when the
                // pointer leaves the buttons.
                MoveCanvas.CaptureMouse();
            }

            // 侧滑栏
            if (e.Source is ISideSlipBar slipBar && slipBar.CanMove(e.OriginalSource))
            {
                _pointerBefore = e.GetPosition(null);
                // Slip bar start position in canvas coordinates, whose Y becomes its top margin
                // during the drag.
                _elementBefore = _sideSlipBar.TranslatePoint(new Point(0, 0), MoveCanvas);
                _inSideSlipBarDrag = true;
                MoveCanvas.CaptureMouse();
            }
        }

        /// <summary>
        /// Moves elements by the pointer's vertical travel scaled by _ratio, clamped to the 10%
        /// margins; horizontal movement is ignored.
        /// </summary>
        private void MoveCanvas_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_inDrag)
            {
                Point pointerAfter = e.GetPosition(null);

                // Example: start top 400, pointer down 100 DIPs at ratio 0.75 gives 475.
                double marginTop = _elementBefore.Y + (pointerAfter.Y - _pointerBefore.Y) * _ratio;

                if (marginTop < _miniScreenHeight)
                {
                    marginTop = _miniScreenHeight;
                }
                else if (marginTop > (_maxScreenHeight - Math.Max(LeftExpandBtn.ActualHeight, RightExpandBtn.ActualHeight)))
                {
                    // The lower limit subtracts the taller of the two expand buttons so that
                    // neither is pushed past 972.
                    marginTop = _maxScreenHeight - Math.Max(LeftExpandBtn.ActualHeight, RightExpandBtn.ActualHeight);
                }

                Canvas.SetTop(LeftGrid, marginTop);
                Canvas.SetTop(RightGrid, marginTop);
            }


            if (_inSideSlipBarDrag)
            {
                Point pointerAfter = e.GetPosition(null);
                // Same scaling as the button drag, but the clamp uses the slip bar's height.
                double marginTop = _elementBefore.Y + (pointerAfter.Y - _pointerBefore.Y) * _ratio;
                // 侧滑栏存在并打开
                if (_sideSlipBar.IsVisible)
                {
                    if (marginTop < _miniScreenHeight)
                    {
                        marginTop = _miniScreenHeight;
                    }
                    else if (marginTop > (_maxScreenHeight - _sideSlipBar.ActualHeight))
                    {
                        marginTop = _maxScreenHeight - _sideSlipBar.ActualHeight;
                    }

                    // The previous margin lets the grids move by the same amount, keeping the
                    // expand buttons lined up with the bar.
                    double lastMarginTop = _sideSlipBar.Margin.Top;
                    _sideSlipBar.Margin = new Thickness(0, marginTop, 0, 0);


                    double expandLeftMarginTop = Canvas.GetTop(LeftGrid) + (marginTop - lastMarginTop);
                    Canvas.SetTop(LeftGrid, expandLeftMarginTop);
                    Canvas.SetTop(RightGrid, expandLeftMarginTop);
                }

            }

        }

        /// <summary>
        /// Ends either kind of drag; a short, nearly stationary press on an expand button opens the
        /// slip bar and expands to that side.
        /// </summary>
        private void MoveCanvas_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_inSideSlipBarDrag)
            {
                _inSideSlipBarDrag = false;
                MoveCanvas.ReleaseMouseCapture();
            }

            if (_inDrag)
            {
                _sw.Stop();
                _inDrag = false;
                MoveCanvas.ReleaseMouseCapture();
                // Tap test: at most 300 ms and less than 10 canvas units of vertical travel after
                // scaling.
                Point pointerAfter = e.GetPosition(null);
                // 去抖
                if (_sw.ElapsedMilliseconds <= BestTime && Math.Abs((pointerAfter.Y - _pointerBefore.Y) * _ratio) < ShortestDistance)
                {
                    // Pointer X left of half the canvas width opens the bar on the left, otherwise
                    // on the right.
                    HorizontalAlignment horizontalAlignment = pointerAfter.X < MoveCanvas.Width / 2 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                    ButtonLocation buttonLocation = new ButtonLocation() { Point = pointerAfter, HorizontalAlignment = horizontalAlignment };
                    // Raises the view model's slip-bar-opened event, to which MainWindow_Loaded
                    // subscribed.
                    SideBarViewModel.SideBarViewModelInstance.InvokeSideSlipBarOpenedEvent(sender, buttonLocation);
                    //用活动窗口激活主窗口，让它获取焦点
                    SetWindow.SetForegroundWindow(SetWindow.GetHandle(this));
                    // Subscribing here makes a click outside the window collapse everything
                    // through MainWindow_Deactivated.
                    Deactivated += MainWindow_Deactivated;

                    // Expansion side follows the pressed button, and the collapse timer is armed
                    // for 30 seconds.
                    if (_btnName.Equals(_leftExpandBtnName))
                    {
                        _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);
                        SideBarState = SideState.LeftExpand;
                    }
                    else if (_btnName.Equals(_rightExpandBtnName))
                    {
                        _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);
                        SideBarState = SideState.RightExpand;
                    }

                }
                else if (SideBarState != SideState.Shrink)
                {
                    // After a real drag, an expanded bar gets a fresh 30-second countdown to
                    // replace the one paused on press.
                    _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Resets to the collapsed state when focus leaves: unchecks both buttons, hides the panels
        /// and unsubscribes itself, so it runs once per expansion.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (SideBarViewModel.SideBarViewModelInstance.SidebarButton != null)
            {
                SideBarViewModel.SideBarViewModelInstance.SidebarButton.IsChecked = false;
            }
            if (SideBarViewModel.SideBarViewModelInstance.DisplayButton != null)
            {
                SideBarViewModel.SideBarViewModelInstance.DisplayButton.IsChecked = false;
            }
            this.HideSideSlipBar();
            SetWindow.HideInTaskView(this); //隐藏任务视图
            Deactivated -= MainWindow_Deactivated;
            SideBarState = SideState.Shrink;
        }

        /// <summary>
        /// 隐藏侧边滑动栏
        /// </summary>
        private void HideSideSlipBar()
        {
            // 折叠首页
            if (_sideSlipBar != null && _sideSlipBar.Visibility == Visibility.Visible)
            {
                // Closing a visible panel re-arms the 30-second collapse; when neither panel is
                // visible, the timer is left as it was.
                _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);
                _sideSlipBar.Visibility = Visibility.Collapsed;
            }

            if (_displayControl != null && _displayControl.Visibility == Visibility.Visible)
            {
                _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);
                _displayControl.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 其他
        private void MainWindow_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks right-button presses handled so no element in the window receives them.
            e.Handled = true;
        }

        /// <summary>
        /// 收起侧边栏
        /// </summary>
        private void ShrinkSideBar()
        {
            // Disabling the timer first stops a pending callback from collapsing again after this
            // call.
            _shrinkTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            SetWindow.HideInTaskView(this);
            SideBarState = SideState.Shrink;
        }

        /// <summary>
        /// 处理侧边栏收起/展开
        /// </summary>
        /// <param name="isRightKey">是否右键，影响侧边栏显示的位置</param>
        private void HandleSideBar(bool isRightKey)
        {
            // Toggles: asking for the side that is already expanded collapses the bar; any other
            // state expands to that side.
            SideState expectState = isRightKey ? SideState.RightExpand : SideState.LeftExpand;

            //关闭筛选界面或者设置界面
            HideSideSlipBar();
            //取消选中状态
            UnCheckSideBarBtn();
            //在侧边栏的情况下再次请求同一个侧边栏，则将侧边栏缩，其他情况则显示
            if (this.SideBarState == expectState)
            {
                ShrinkSideBar();
                return;
            }

            // Repositions the grids for the current button count and takes focus before the state
            // changes.
            UpdateHeightAndActive();
            _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);

            SideBarState = expectState;
        }

        //取消侧边栏按钮的选中状态
        private void UnCheckSideBarBtn()
        {
            // Unchecks both panel buttons if the view model has created them.
            if (SideBarViewModel.SideBarViewModelInstance.SidebarButton != null)
            {
                SideBarViewModel.SideBarViewModelInstance.SidebarButton.IsChecked = false;
            }
            if (SideBarViewModel.SideBarViewModelInstance.DisplayButton != null)
            {
                SideBarViewModel.SideBarViewModelInstance.DisplayButton.IsChecked = false;
            }
        }

        private double GetExpandBtnListHeight()
        {
            // 初始值取 1，因为有自定义设置按钮
            int count = 1;
            // Counts buttons from each list that exists, starting at 1 for the settings button.
            if (SideBarViewModel.SideBarViewModelInstance.SystemSideBarButtons != null)
            {
                count += SideBarViewModel.SideBarViewModelInstance.SystemSideBarButtons.Count;
            }

            if (SideBarViewModel.SideBarViewModelInstance.CurrentSceneBar.FunctionSideBarButtons != null)
            {
                count += SideBarViewModel.SideBarViewModelInstance.CurrentSceneBar.FunctionSideBarButtons.Count;
            }

            if (SideBarViewModel.SideBarViewModelInstance.GlobalSideBarButtons != null)
            {
                count += SideBarViewModel.SideBarViewModelInstance.GlobalSideBarButtons.Count;
            }

            int specialCount = 0;
            if (SideBarViewModel.SideBarViewModelInstance.SpecialSideBarButtons != null)
            {
                specialCount = SideBarViewModel.SideBarViewModelInstance.SpecialSideBarButtons.Count;
            }
            // Example: 3 system, 2 function, 1 global and 2 special give 9 buttons, 9 x 44 + 10 =
            // 406, plus 54 for the drag button = 460.
            count += specialCount;
            // 每个按钮高 44，有特殊按钮时再加上分隔的间距
            double btnHeight = 44 * count + (specialCount > 0 ? ShortestDistance : 0);
            // 54 是拖拽按钮的高度
            return 54 + btnHeight;
        }

        /// <summary>
        /// 拓展侧边栏按钮数量改变了，需要更新一下 Canvas Top
        /// </summary>
        private void UpdateHeightAndActive()
        {
            // Centres the button list on a fixed fraction of the canvas: 1080 x 0.57423 = 620.17,
            // minus half of 460 gives a top of 390.17.
            double halfHeight = GetExpandBtnListHeight() / 2.0;
            Canvas.SetTop(LeftGrid, _referenceHeight * ScreenRatio - halfHeight);
            Canvas.SetTop(RightGrid, _referenceHeight * ScreenRatio - halfHeight);
            //用活动窗口激活主窗口，让它获取焦点
            SetWindow.SetForegroundWindow(SetWindow.GetHandle(this));
            // Removing before adding keeps at most one Deactivated subscription when the bar is
            // expanded repeatedly.
            Deactivated -= MainWindow_Deactivated;
            Deactivated += MainWindow_Deactivated;
        }

        /// <summary>
        /// 注册侧边栏按钮快捷键
        /// </summary>
        /// <param name="hWnd"></param>
        private void RegisterHotKey(IntPtr hWnd)
        {
            // Registers Ctrl plus the key under _idOfF20; the Unloaded handler unregisters the
            // same id.
            Win32Api.RegisterHotKey(hWnd, _idOfF20, Win32Api.ModifierKeys.Control, Forms.Keys.F20); // (CTRL + F20)
        }

        private void UnRegisterHotKey(IntPtr hWnd)
        {
            Win32Api.UnregisterHotKey(hWnd, _idOfF20);
        }
        /// <summary>
        /// 其他实例启动时，执行其传入的指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SingleInstanceApp_OtherInstanceStartedUp(object sender, OtherInstanceStartedUpEventArgs e)
        {
            // Commands passed to a second launch are run in this instance.
            this.ExecuteCommand(e.CommandLineArgs.ToList());
        }

        #endregion
        /// <summary>
        /// 指令
        /// </summary>
        /// <param name="argsList"></param>
        private void ExecuteCommand(List<string> argsList)
        {
            // 第一个是当前进程，把它移除
            argsList.RemoveAt(0);
            // The first entry is removed before parsing, and nothing runs unless the list contains
            // --operate.
            if (!argsList.Contains("--operate"))
            {
                return;
            }

            CommandLineArgs commandLineArgs = new CommandLineArgs(argsList, true, "ResidentSideBar 5.1");
            if (commandLineArgs.IsOperate)
            {
                // Action names are compared case-insensitively with the Command constants; other
                // actions are ignored.
                bool isExpand = Command.ExpandSideBar.Equals(commandLineArgs.ActionType, StringComparison.InvariantCultureIgnoreCase);
                bool isCollapse = Command.CollapseSideBar.Equals(commandLineArgs.ActionType, StringComparison.InvariantCultureIgnoreCase);

                if (isExpand || isCollapse)
                {
                    // A position of "right", in any case, selects the right side; any other value
                    // or none selects the left.
                    SideState expectState = "right".Equals(commandLineArgs.Position, StringComparison.InvariantCultureIgnoreCase)
                                                ? SideState.RightExpand
                                                : SideState.LeftExpand;

                    // 关闭筛选界面或者设置界面
                    this.HideSideSlipBar();
                    // 取消选中状态
                    this.UnCheckSideBarBtn();

                    // Collapse ignores the position; expansion sets the requested side and arms
                    // the 30-second collapse, without the toggle used by HandleSideBar.
                    if (isCollapse)
                    {
                        ShrinkSideBar();
                        return;
                    }

                    _shrinkTimer?.Change(TimeSpan.FromSeconds(ShrinkSeconds), Timeout.InfiniteTimeSpan);
                    SideBarState = expectState;
                }
            }
        }
    }
}
