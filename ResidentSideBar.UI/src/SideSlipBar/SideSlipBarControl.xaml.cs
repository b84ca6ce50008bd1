/*
 * Drives a WPF side bar panel that uses the shared SideSlipBarViewModel singleton as its data
 * context and re-raises every "process opened" signal from that view model and its child controls
 * as its own OpenProcessEvent. While the panel is visible, its brightness and volume sliders
 * follow the system and write back to it. A registry monitor on the widget key adds or removes
 * view-model items as subkeys come and go. SetElementPosition arranges the bar and its pack-up
 * grid for the left or right edge, and the scroll canvas handlers let the content be dragged
 * vertically. The sound and light sliders share one _setValueTimer field, created on mouse down
 * and disposed on release.
 */
using Sytazo.IO;
using Microsoft.Win32;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// Interaction logic for SideSlipBarControl.xaml
    /// </summary>
    public partial class SideSlipBarControl : UserControl, ISideSlipBar
    {
        /// <summary>
        /// Registered with a default of true; the CLR wrapper below only reads and writes this
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty IsShowAppTabProperty
            = DependencyProperty.Register("IsShowAppTab", typeof(bool), typeof(SideSlipBarControl), new PropertyMetadata(true));

        public bool IsShowAppTab
        {
            get { return (bool)GetValue(IsShowAppTabProperty); }
            set { SetValue(IsShowAppTabProperty, value); }
        }

        /// <summary>
        /// Set on every render to the y offset that centres the border vertically on the primary
        /// screen; a plain field, so nothing is notified when it changes.
        /// </summary>
        public double Top;

        /// <summary>
        /// Raised before a process is launched, and also when the pack-up button is clicked, so a
        /// listener can react whether or not a launch follows.
        /// </summary>
        public event EventHandler OpenProcessEvent;

        // 小工具注册表路径
        private const string RegistryPath = "SOFTWARE\\SOLLEVO\\AppWidget";
        // 记录小工具集合
        private string[] _registryIds;

        /// <summary>
        /// 设置值定时器，单位 ms
        /// </summary>
        private Timer _setValueTimer;

        /// <summary>
        /// 是否启用3、4、5/125设置音量
        /// </summary>
        private readonly bool _isEnableSetDoubleStreamVolume;

        /// <summary>
        /// 是否启用侧边栏显示设置应用
        /// </summary>
        private readonly bool _isEnableSettings;

        /// <summary>
        /// Used only to hand the volume beep to Throttle after a slider release.
        /// </summary>
        private readonly DelayAction _delayAction;
        // 参照尺寸比例
        private const double ReferenceHeight = 1080.0d;
        // 比例系数
        private readonly double _ratio;

        /// <summary>
        /// Item1 tells whether monitoring started and Item2 is the monitor; RegisterControl
        /// replaces the whole tuple on each call.
        /// </summary>
        private (bool, RegistryMonitor) _appMonitorResult;

        /// <summary>
        /// InitializeComponent must run first because the named elements (SettingButton,
        /// LightSlider and the child controls) are used by the following steps, including
        /// LoadResources.
        /// </summary>
        public SideSlipBarControl()
        {
            InitializeComponent();
            DataContext = SideSlipBarViewModel.Instance;
            SideSlipBarViewModel.Instance.OpenProcessEvent += Instance_OpenProcessEvent;
            AppControl.ProcessHadOpened += Instance_OpenProcessEvent;
            ToolControl.ProcessHadOpened += Instance_OpenProcessEvent;
            TitleControl.ProcessHadOpened += Instance_OpenProcessEvent;
            Loaded += SideSlipBarControl_Loaded;
            IsVisibleChanged += SideSlipBarControl_IsVisibleChanged;
            _delayAction = new DelayAction();
            LoadResources();
            _isEnableSetDoubleStreamVolume = Win.AppConfig.AppConfig.GetSettingValue("enable_set_doublestream_volume", false, "sidebarsetting");
            _isEnableSettings = Win.AppConfig.AppConfig.GetSettingValue("enable_show_settings", true, "sidebarsetting");
            // The visible settings button and the hidden eight-tap entry in
            // SettingsGrid_OnMouseDown are exclusive: the tap entry works only when this setting
            // is false.
            SettingButton.Visibility = _isEnableSettings ? Visibility.Visible : Visibility.Collapsed;
            // Scales from a 1080-pixel reference, e.g. a 2160-pixel screen gives 0.5 and a
            // 720-pixel screen gives 1.5; layout uses Math.Ceiling of it, so 1 and 2 pixels of
            // overlap.
            _ratio = ReferenceHeight / SystemParameters.PrimaryScreenHeight;
        }

        private void Instance_OpenProcessEvent(object sender, EventArgs e)
        {
            OpenProcessEvent?.Invoke(this, e);
        }

        /// <summary>
        /// async void, so each await hands control back to WPF; the volume handlers are attached
        /// only after brightness has been read, and they are detached again when the panel hides.
        /// </summary>
        private async void SideSlipBarControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ToolControl.SetPosition(HorizontalAlignment == HorizontalAlignment.Right);
                AppControl.SetPosition(HorizontalAlignment == HorizontalAlignment.Right);
                foreach (var item in SideSlipBarViewModel.Instance.ModeToolButtons)
                {
                    // Mode buttons are queried one after another, each awaiting the previous
                    // button's state.
                    item.IsChecked = await item.UpdateState();
                }

                SideSlipBarViewModel.Instance.RefreshList(HorizontalAlignment);

                Log.Info("开始获取系统亮度");
                // ConfigureAwait(true) resumes on the UI thread, which the slider assignment below
                // requires.
                var brightness = await UdiHelper.GetBrightnessAsync().ConfigureAwait(true);
                Log.Info($"获取系统亮度为{brightness}");
                LightSlider.Value = brightness;
                
                if (VolumeUtil.GetMasterVolumeMute())
                {
                    SoundImage.Source = TryFindResource("IconVolumeMute") as ImageSource;
                }
                else
                {
                    SoundImage.Source = TryFindResource("IconVolume") as ImageSource;
                }

                SoundSlider.Value = VolumeUtil.GetMasterVolume();
                Log.Info($"获取声音为{SoundSlider.Value}");
                VolumeUtil.VolumeChanged += VolumeUtil_VolumeChanged;
                VolumeUtil.VolumeMuteChanged += VolumeUtil_VolumeMuteChanged;
            }
            else
            {
                VolumeUtil.VolumeChanged -= VolumeUtil_VolumeChanged;
                VolumeUtil.VolumeMuteChanged -= VolumeUtil_VolumeMuteChanged;
                AppControl.ResetState();
                ToolControl.ResetState();
            }
        }

        /// <summary>
        /// On the left edge the border sits at x = 0 and the pack-up grid overlaps its right side
        /// by ceil(_ratio). On the right edge the grid sits at 0 and the border starts just inside
        /// the grid. For example, with a border 80 wide, a grid 20 wide and a ratio of 1, the left
        /// grid is placed at 79.
        /// </summary>
        public void SetElementPosition(ButtonLocation location)
        {
            if (location.HorizontalAlignment == HorizontalAlignment.Left)
            {
                RightPackUpGrid.Visibility = Visibility.Collapsed;
                LeftPackUpGrid.Visibility = Visibility.Visible;
                Canvas.SetLeft(SideSlipBarBorder, 0);
                Canvas.SetLeft(LeftPackUpGrid, SideSlipBarBorder.ActualWidth - Math.Ceiling(_ratio));
                Canvas.SetTop(LeftPackUpGrid, location.Point.Y);
            }
            else
            {
                RightPackUpGrid.Visibility = Visibility.Visible;
                LeftPackUpGrid.Visibility = Visibility.Collapsed;
                Canvas.SetLeft(RightPackUpGrid, 0);
                Canvas.SetLeft(SideSlipBarBorder, RightPackUpGrid.ActualWidth - Math.Ceiling(_ratio));
                Canvas.SetTop(RightPackUpGrid, location.Point.Y);
            }
            // The canvas is as wide as the border and the visible pack-up grid, less their overlap,
            // so that the window can align the panel to the screen's edge.
            var packUpGrid = location.HorizontalAlignment == HorizontalAlignment.Left ? LeftPackUpGrid : RightPackUpGrid;
            // A grid that was just collapsed has an ActualWidth of 0, so layout is forced before
            // its width is read.
            packUpGrid.UpdateLayout();
            SideSlipBarCanvas.Width = SideSlipBarBorder.ActualWidth + packUpGrid.ActualWidth - Math.Ceiling(_ratio);
        }

        /// <summary>
        /// Raised from VolumeUtil, possibly off the UI thread, so the update runs synchronously
        /// through the dispatcher; the mute state is read again rather than taken from the event.
        /// </summary>
        private void VolumeUtil_VolumeChanged(object sender, float e)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                var muteState = VolumeUtil.GetMasterVolumeMute();
                SoundImage.Source = muteState ? TryFindResource("IconVolumeMute") as ImageSource : TryFindResource("IconVolume") as ImageSource;
                SoundSlider.Value = e;
            }));
        }

        private void VolumeUtil_VolumeMuteChanged(object sender, bool e)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                var muteState = VolumeUtil.GetMasterVolumeMute();
                SoundImage.Source = muteState ? TryFindResource("IconVolumeMute") as ImageSource : TryFindResource("IconVolume") as ImageSource;
            }));
        }

        /// <summary>
        /// Registry monitoring is awaited before the backlight subscription is added.
        /// </summary>
        private async void SideSlipBarControl_Loaded(object sender, RoutedEventArgs e)
        {
            await RegisterControl();
            UdiHelper.BackLightChanged += UdiHelper_BackLightChanged;
        }

        /// <summary>
        /// 对注册表进行监听
        /// </summary>
        /// <returns></returns>
        private async Task RegisterControl()
        {
            // If the monitor fails to start, no handler is attached and _registryIds keeps its
            // previous value, which is null on the first call.
            _appMonitorResult = await RegistryMonitorStarter.StartMonitorRegistry(RegistryPath, RegistryHive.LocalMachine, true);
            if (_appMonitorResult.Item1)
            {
                // This snapshot is the baseline that RegistryMonitor_RegChanged compares against.
                _registryIds = RegistryHelper.GetAllAppWidget();
                _appMonitorResult.Item2.RegChanged += RegistryMonitor_RegChanged;
            }
        }

        /// <summary>
        /// 监听亮度变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UdiHelper_BackLightChanged(object sender, double e)
        {
            Dispatcher.Invoke(new System.Action(() => { LightSlider.Value = e; }));
        }

        /// <summary>
        /// 注册表变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RegistryMonitor_RegChanged(object sender, EventArgs e)
        {
            // This only checks whether the key exists. If it has been deleted, the old handler is
            // detached and monitoring is started again, which also takes a fresh baseline.
            var regKey = Registry.LocalMachine.OpenSubKey(RegistryPath);
            regKey?.Dispose();
            if (regKey == null)
            {
                _appMonitorResult.Item2.RegChanged -= RegistryMonitor_RegChanged;
                await RegisterControl();
            }
            // If the key is still missing, nothing below runs and the baseline stays as it was.
            using (var registryKey = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                try
                {
                    if (registryKey != null)
                    {
                        var registryIds = registryKey.GetSubKeyNames();
                        // 先检查注册表中小工具数量是否越多，如果增多，那么新加入的小工具刷新到侧边栏
                        if (registryIds.Length > _registryIds.Length)
                        {
                            // The comparison uses only counts: baseline {A,B} against registry
                            // {A,B,C} adds C. When the count is unchanged but the names differ,
                            // neither branch runs, and the baseline is still replaced below.
                            foreach (var id in registryIds.Except(_registryIds).ToList())
                            {
                                if (!string.IsNullOrEmpty(id))
                                {
                                    Log.Info("注册表发生了变化，添加了" + id + "的小工具");
                                    SideSlipBarViewModel.Instance.AddItem(id);
                                }
                            }
                        }
                        else if (registryIds.Length < _registryIds.Length)
                        {   
                            // 注册表中小工具数量越少，删除注册表中没有的小工具
                            foreach (var id in _registryIds.Except(registryIds).ToList())
                            {
                                SideSlipBarViewModel.Instance.DeleteItem(id);
                                Log.Info("注册表发生了变化，删除了" + id + "的小工具");
                            }
                        }

                        // Skipped when an exception is thrown earlier, so the old baseline is kept
                        // in that case.
                        _registryIds = registryIds;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"小工具更新失败,错误为:{ex}");
                }
            }

        }

        /// <summary>
        /// Invoke with an async lambda returns at the lambda's first await, so the log line below
        /// may record the slider value from before the brightness arrives.
        /// </summary>
        private void LoadResources()
        {
            Log.Info("开始获取系统亮度");
            this.Dispatcher?.Invoke(async () => { LightSlider.Value = await UdiHelper.GetBrightnessAsync(); });

            Log.Info($"获得系统亮度{LightSlider.Value}");
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // For example, a 1080 screen and a 600-high border give Top = 540 - 300 = 240.
            double borderCenter = SideSlipBarBorder.ActualHeight / 2;
            double screenCenter = SystemParameters.PrimaryScreenHeight / 2;
            Top = screenCenter - borderCenter;
        }

        #region sound

        /// <summary>
        /// External volume notifications are detached while the slider is held, and the timer
        /// pushes the slider value to the system every 100 ms.
        /// </summary>
        private void SoundSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            VolumeUtil.VolumeChanged -= VolumeUtil_VolumeChanged;
            _setValueTimer = new Timer(state =>
            {
                // Timer callbacks run on a thread-pool thread, so reading the slider and setting
                // the volume are marshalled to the UI thread.
                Application.Current?.Dispatcher?.Invoke(SetSoundValue);
            }, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100));
        }

        private void SoundSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            LooseSoundSlider();
        }

        private void SoundSlider_OnMouseLeave(object sender, MouseEventArgs e)
        {
            LooseSoundSlider();
        }

        /// <summary>
        /// Runs on both mouse up and mouse leave, so it can run twice for one drag. Pairing -= with
        /// += leaves a single VolumeChanged handler attached either way.
        /// </summary>
        private void LooseSoundSlider()
        {
            _setValueTimer?.Dispose();
            _setValueTimer = null;
            // 暂停音量变化通知，重放声音后再进行注册 避免响
            VolumeUtil.VolumeChanged -= VolumeUtil_VolumeChanged;
            // Any difference at all counts. For example, system 0.50 and slider 0.50 skip the
            // write, beep and report.
            if (Math.Abs(VolumeUtil.GetMasterVolume() - SoundSlider.Value) > 0)
            {
                SetSoundValue();
                _delayAction.Throttle(1160, null, () => { SystemSounds.Beep.Play(); });

                Sytazo.IO.Log.Info($"设置系统音量为{SoundSlider.Value}");
                InfoCollection.ReportEvent(MYouId.AdjustVolume, BuriedAddressId.VelsaTecId);
            }

            VolumeUtil.VolumeChanged += VolumeUtil_VolumeChanged;
        }

        private void SetSoundValue()
        {
            // Values under 0.000001 count as zero, so only a slider at its minimum mutes. Mute is
            // set before the level.
            var isMute = Math.Abs(SoundSlider.Value - 0) < 0.000001;
            SoundImage.Source = isMute ? TryFindResource("IconVolumeMute") as ImageSource : TryFindResource("IconVolume") as ImageSource;
            VolumeUtil.SetMasterVolumeMute(isMute);
            VolumeUtil.SetMasterVolume((float)SoundSlider.Value);
        }

        #endregion sound

        #region light

        /// <summary>
        /// A one-shot timer fires after 100 ms. After each brightness write completes, Change(0,
        /// infinite) schedules the next one at once, so writes run back to back and only one is in
        /// flight. The chain ends when LooseLightSlider sets the field to null.
        /// </summary>
        private void LightSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UdiHelper.BackLightChanged -= UdiHelper_BackLightChanged;
            _setValueTimer = new Timer(state =>
            {
                Application.Current?.Dispatcher?.Invoke(async () =>
                {
                    await UdiHelper.SetBrightnessAsync(LightSlider.Value);
                    _setValueTimer?.Change(TimeSpan.FromMilliseconds(0), Timeout.InfiniteTimeSpan);
                });
            }, null, TimeSpan.FromMilliseconds(100), Timeout.InfiniteTimeSpan);
        }

        private async void LightSlider_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            await LooseLightSlider();
        }

        private async void LightSlider_OnMouseLeave(object sender, MouseEventArgs e)
        {
            await LooseLightSlider();
        }

        /// <summary>
        /// The backlight handler stays detached while the final value is written and is attached
        /// again afterwards. The extra -= is harmless when mouse down already removed it.
        /// </summary>
        private async Task LooseLightSlider()
        {
            _setValueTimer?.Dispose();
            _setValueTimer = null;
            UdiHelper.BackLightChanged -= UdiHelper_BackLightChanged;
            await UdiHelper.SetBrightnessAsync(LightSlider.Value);
            UdiHelper.BackLightChanged += UdiHelper_BackLightChanged;
            Log.Info($"设置系统亮度为{LightSlider.Value}");
            InfoCollection.ReportEvent(MYouId.AdjustBrightness, BuriedAddressId.VelsaTecId);
        }

        #endregion light

        #region settings

        private void SettingBtn_OnClick(object sender, RoutedEventArgs e)
        {
            OpenProcessEvent?.Invoke(this, e);

            // The executable path and arguments come from HKLM values. Nothing is launched unless
            // the path value exists and the file exists; the params result is not checked.
            var hasKey = RegistryHelper.TryRead("exePath", @"SOFTWARE\ResidentSideBar\Setting", out string path, RegistryHive.LocalMachine);
            if (hasKey && File.Exists(path))
            {
                RegistryHelper.TryRead("params", @"SOFTWARE\ResidentSideBar\Setting", out string param, RegistryHive.LocalMachine);
                CommonSetup.TryOpenProcessByPath(path, param);
            }
        }

        /// <summary>
        /// 点解设置按钮的Border打开设置界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This hidden entry works only when the settings button is hidden.
            if (_isEnableSettings)
            {
                return;
            }

            lock (_locker)
            {
                // The top of the stack is the latest press, so eight presses each less than one
                // second after the previous one open Settings. A gap of one second or more starts
                // the count again from this press.
                if (_timeRecordStack.Any())
                {
                    var time = _timeRecordStack.Peek();
                    if (DateTime.Now - time >= TimeSpan.FromSeconds(1.0d))
                    {
                        _timeRecordStack.Clear();
                    }
                }

                _timeRecordStack.Push(DateTime.Now);
                if (_timeRecordStack.Count >= 8)
                {
                    OpenProcessEvent?.Invoke(this, e);
                    CommonSetup.TryToOpenProcess("Settings", string.Empty);
                    _timeRecordStack.Clear();
                }
            }
        }
        #endregion settings

        private void ScrollViewer_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops WPF from shifting the window when a touch scroll
            // overshoots.
            e.Handled = true;
        }

        #region Iot

        /// <summary>
        /// Press times for the hidden eight-tap settings gesture.
        /// </summary>
        private readonly Stack<DateTime> _timeRecordStack = new Stack<DateTime>();
        private readonly object _locker = new object();

        private void ItemsControl_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel input is re-raised on ModeItemsControl as a MouseWheel event; the preview
            // event is left unhandled.
            var arg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender
            };
            ModeItemsControl.RaiseEvent(arg);
        }

        private void MoreButton_OnClicked(object sender, RoutedEventArgs e)
        {
            OpenTerminalIot();
        }

        #endregion Iot

        private void PackUpButton_OnClick(object sender, RoutedEventArgs e)
        {
            OpenProcessEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 是否可用鼠标拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public bool CanMove(object sender)
        {
            // Only a Border named DragBorder allows dragging; any other sender, including null,
            // returns false.
            if ((sender as Border)?.Name == "DragBorder")
            {
                return true;
            }

            return false;
        }

        #region 唯视

        /// <summary>
        /// 唯视高级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            OpenTerminalIot();
        }

        /// <summary>
        /// 打开唯视界面
        /// </summary>
        private void OpenTerminalIot()
        {
            // The event is raised even when no registry entry is found and nothing is launched.
            OpenProcessEvent?.Invoke(this, EventArgs.Empty);
            var iotInfo = ViewModelHelper.GetLooseItemInfo(RegConfig.IotMoreRegPath);
            if (iotInfo != null)
            {
                CommonSetup.TryOpenProcessByPath(iotInfo.ExePath, iotInfo.Params);

                if (!string.IsNullOrEmpty(iotInfo.EventId))
                {
                    // A usage event is reported only when the registry entry names one.
                    InfoCollection.ReportEvent(iotInfo.EventId, BuriedAddressId.VelsaTecId);
                }
            }
        }
        #endregion 唯视

        private void ScrollCanvas_OnLoaded(object sender, RoutedEventArgs e)
        {
            ScrollCanvas.Focus();
        }

        private void ScrollCanvas_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the content is taller than the canvas, and not from a
            // slider, so sliders keep their own drag.
            if (ScrollGrid.ActualHeight <= ScrollCanvas.MaxHeight)
            {
                return;
            }
            if (e.Source is Slider)
            {
                return;
            }
            _initDrag = true;
            _downY = e.GetPosition(ScrollGrid).Y;
            // The lowest allowed top is negative, e.g. MaxHeight 500 with content 800 gives -300.
            _minY = ScrollCanvas.MaxHeight - ScrollGrid.ActualHeight;
        }

        private double _downY;
        private const double MaxY = 0.0d;
        private double _minY;
        private bool _initDrag;

        private void ScrollCanvas_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_initDrag)
            {
                var currY = e.GetPosition(ScrollGrid).Y;
                // The mouse is captured only after a move of more than 10 pixels, but smaller
                // moves already shift the grid.
                if (Math.Abs(currY - _downY) > 10)
                {
                    ScrollCanvas.CaptureMouse();
                }

                // The position is measured relative to the moving grid, so the grid follows the
                // pointer and the pressed point stays under it. For example, press at 100 with top
                // 0, then move down 30: currY is 130, newY is 30, and the pointer is back at 100
                // in the grid. The result is clamped to [_minY, 0].
                var newY = Canvas.GetTop(ScrollGrid) + (currY - _downY);
                newY = Math.Min(newY, MaxY);
                newY = Math.Max(newY, _minY);
                Canvas.SetTop(ScrollGrid, newY);
            }
        }

        private void ScrollCanvas_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_initDrag)
            {
                _initDrag = false;
                // Capture is taken only after the 10-pixel threshold, so it may not be held here.
                if (ScrollCanvas.IsMouseCaptured)
                {
                    ScrollCanvas.ReleaseMouseCapture();
                }
            }
        }

        private void ScrollGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // When the content shrinks to fit the canvas, any scroll offset is removed and a
                // drag in progress is ended.
                if (e.NewSize.Height <= ScrollCanvas.MaxHeight)
                {
                    Canvas.SetTop(ScrollGrid, 0);
                    _initDrag = false;
                }
            }
        }
    }
}
