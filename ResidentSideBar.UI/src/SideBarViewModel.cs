/*
 * Holds the single view model behind a resident side bar and builds three button collections:
 * system, special and global. Each system and special button is also keyed in a dictionary by a
 * window message id registered from a fixed string. The constructor must run in order: it reads
 * the configured button ids, builds the buttons filtered by them, wires handlers from the global
 * manager, scene manager and event aggregator, then starts watching a registry key. Registry
 * changes add or remove the side-slip button and the default scene. Each button command first
 * tries launch actions listed in the registry, then a fixed fallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Sytazo.IO;
using Sytazo.Windows.Input;
using Microsoft.Win32;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Api;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;
using ResidentSideBar.Util.DisplayUtil;
using Win.AppConfig;

namespace ResidentSideBar.UI
{
    /// <summary>
    /// The constructor is private and the only instance is the static field. That instance is built
    /// on first use of the type, and its constructor calls Application.Current.FindResource, so the
    /// application and its resources must exist by then.
    /// </summary>
    public class SideBarViewModel : PropertyChangeNotification
    {
        /// <summary>
        /// 系统应用SessionId
        /// </summary>
        private const string SystemSessionId = "_SYSTEM_APP_SESSION_";

        /// <summary>
        /// 系统应用的SceneId
        /// </summary>
        private const string SystemSceneId = "_SYSTEM_APP_SCENE_";

        /// <summary>
        /// 应用，注册表路径
        /// </summary>
        private const string RegistryPath = "SOFTWARE\\SOLLEVO\\AppManager";

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static readonly SideBarViewModel SideBarViewModelInstance = new SideBarViewModel();

        #region 自定义消息

        /// <summary>
        /// 首页消息
        /// com.sytazo.sollevo.sidebar.home.click
        /// </summary>
        private readonly uint _homeInt = Win32Util.RegisterWindowMessage("com.sytazo.sollevo.sidebar.home.click");

        /// <summary>
        /// 返回消息
        /// com.sytazo.sollevo.sidebar.back.click
        /// </summary>
        private readonly uint _backInt = Win32Util.RegisterWindowMessage("com.sytazo.sollevo.sidebar.back.click");

        /// <summary>
        /// 任务消息
        /// com.sytazo.sollevo.sidebar.task.click
        /// </summary>
        private readonly uint _taskInt = Win32Util.RegisterWindowMessage("com.sytazo.sollevo.sidebar.task.click");

        /// <summary>
        /// 批注消息
        /// com.sytazo.sollevo.sidebar.mark.click
        /// </summary>
        private readonly uint _markInt = Win32Util.RegisterWindowMessage("com.sytazo.sollevo.sidebar.mark.click");

        /// <summary>
        /// 侧拉栏消息
        /// com.sytazo.sollevo.sidebar.toolbar.click
        /// </summary>
        private readonly uint _toolbarInt = Win32Util.RegisterWindowMessage("com.sytazo.sollevo.sidebar.toolbar.click");

        /// <summary>
        /// 双86消息
        /// com.sytazo.sollevo.sidebar.display.click
        /// </summary>
        private readonly uint _displayInt = Win32Util.RegisterWindowMessage("com.sytazo.sollevo.sidebar.display.click");

        #endregion 自定义消息

        #region 侧拉栏按钮数据列表

        /// <summary>
        /// 系统侧拉按钮列表
        /// </summary>
        public ObservableCollection<SideBarButtonBase> SystemSideBarButtons { get; set; }

		/// <summary>
		/// 全局区的按钮
		/// </summary>
		public ObservableCollection<SideBarButtonBase> GlobalSideBarButtons { get; set; }

		/// <summary>
		/// 特殊按钮列表
		/// </summary>
		public ObservableCollection<SideBarButtonBase> SpecialSideBarButtons { get; set; }

        /// <summary>
        /// 按钮字典
        /// </summary>
        public Dictionary<int, SideBarButtonBase> SideBarButtonDictionary = new Dictionary<int, SideBarButtonBase>();

        /// <summary>
        /// 收缩侧拉条事件
        /// </summary>
        public event EventHandler ShrinkEvent;

        /// <summary>
        /// 停用事件
        /// </summary>
        public event EventHandler DeactiveEvent;

        /// <summary>
        /// 侧拉栏开关按钮
        /// </summary>
        public DisplaySwitchBtnItem SidebarButton;

        /// <summary>
        /// 双86开关按钮
        /// </summary>
        public DisplaySwitchBtnItem DisplayButton;

		#endregion 侧拉栏按钮数据列表

		#region 场景栏数据

		/// <summary>
		/// Stays null until the first scene arrives through the setter.
		/// </summary>
		private SceneBarMode _currentSceneBar;

		public SceneBarMode CurrentSceneBar
		{
			get => _currentSceneBar;
			set
			{
				// Scenes are compared by SceneId, not by reference. A new SceneBarMode carrying
				// the same id is dropped, and the bound UI keeps the earlier object and its
				// buttons.
				if (_currentSceneBar!=null && _currentSceneBar.SceneId.Equals(value.SceneId))
				{
					return;
				}

				_currentSceneBar = value;
				// Raised only when the scene id actually changes, so bindings rebuild the scene
				// area once per real switch.
				RaisePropertyChanged(nameof(CurrentSceneBar)); //需要通知界面
			}
		}

        /// <summary>
        /// 侧拉栏是否处于隐藏状态
        /// </summary>
        /// <remarks>true 可见  false 隐藏</remarks>
        private bool _isShowWindow = AppInteraction.IsShowWindow();

        /// <summary>
        /// 侧拉栏是否处于隐藏状态
        /// </summary>
        /// <remarks>true 可见  false 隐藏</remarks>
        public bool IsShowWindow
        {
            get => _isShowWindow;
            set
            {
                // The equality guard keeps repeated hide or show requests from raising
                // PropertyChanged again.
                if (_isShowWindow == value) return;
                _isShowWindow = value;
                RaisePropertyChanged();
            }
        }

		#endregion 场景栏数据

		#region 信息变量

		/// <summary>
		/// 系统按钮信息列表
		/// </summary>
		private List<string> _systemBtnList = new List<string>();

        /// <summary>
        /// 默认的按钮列表
        /// </summary>
        readonly List<string> _defaultBtnList = new List<string>();

		#endregion 信息变量

		#region 私有方法

		/// <summary>
		/// The call order matters. GetMciBtnList must fill _systemBtnList before the create methods
		/// filter buttons by it. The system scene is set inside CreateSystemSideBarButtonList
		/// before CurrentSceneBarChanged is subscribed below, so any notification raised by that
		/// call does not reach Instance_CurrentSceneBarChanged.
		/// </summary>
		private SideBarViewModel()
        {
            // 先拿到所有配置的按钮
            GetMciBtnList();

            // 增加消息过滤器
            SetWindowMessageFilter();

            // 先创建系统按钮
            CreateSystemSideBarButtonList();

            // 创建特殊按钮
            CreateSpecialSideBarButtonList();

            // 创建全局区按钮列表
			GlobalSideBarButtons = new ObservableCollection<SideBarButtonBase>();

			// 添加全局区按钮,订阅操作事件
			Service.GlobalManager.AddGlobalButtonEvent += GlobalBtnInstance_GlobalBtnAddEvent;
			// Add and delete are subscribed before AddStaticGlobalButton runs further down. Any
			// add event raised by that call therefore lands in GlobalSideBarButtons.
			Service.GlobalManager.DeleteGlobalButtonEvent += GlobalBtnInstance_GlobalBtnDelEvent;
            // Clicks from the global area and the scene area share one handler that clears both
            // toggle buttons.
            Service.GlobalManager.GlobalBtnClicked += BtnClicked;
            Service.GlobalManager.ChangeWindowVisibility += GlobalManager_ChangeWindowVisibility;
            // --operate HideSideBar/ShowSideBar; when the asking processes are gone, the window
            // goes back to the setting it starts with.
            Service.EventAggregator.Subscribe(Command.HideSideBar, (sender, args) =>
            {
                // Dispatcher.Invoke moves the property change onto the UI thread and blocks the
                // aggregator callback until the change is done.
                Application.Current.Dispatcher.Invoke(() => IsShowWindow = false);
            });
            Service.EventAggregator.Subscribe(Command.ShowSideBar, (sender, args) =>
            {
                Application.Current.Dispatcher.Invoke(() => IsShowWindow = true);
            });
            // Only recover requests for the hide or show commands are handled. Other action types
            // carried by RecoverOperationArgs are ignored.
            Service.EventAggregator.Subscribe<RecoverOperationArgs>((sender, args) =>
            {
                if (Command.HideSideBar.Equals(args.ActionType) || Command.ShowSideBar.Equals(args.ActionType))
                {
                    Application.Current.Dispatcher.Invoke(() => IsShowWindow = AppInteraction.IsShowWindow());
                }
            });
			// 向全局区添加APPS列表按钮
			Service.GlobalManager.AddStaticGlobalButton();
            
            // Subscribed only after the system scene was set in CreateSystemSideBarButtonList.
            // Later scene changes, including the default scene created below, come through this
            // handler.
            Service.SceneManager.CurrentSceneBarChanged += Instance_CurrentSceneBarChanged; //订阅优先级改变的事件
            Service.SceneManager.FunctionBtnClicked += BtnClicked; //订阅场景区的点击事件

            // 初始化场景区 批注
            Service.SceneManager.CreateDefaultScene();

            // 写注册表
            RegisterControl();
        }

        /// <summary>
        /// Lets other code raise SideSlipBarOpened with a location it computed itself, as the
        /// side-slip button's command does.
        /// </summary>
        public void InvokeSideSlipBarOpenedEvent(object sender, ButtonLocation location)
        {
            SideSlipBarOpened?.Invoke(sender, location);
        }

        /// <summary>
        /// The global manager can force the window visible or hidden. The value goes through
        /// IsShowWindow, so an unchanged value raises nothing.
        /// </summary>
        private void GlobalManager_ChangeWindowVisibility(object sender, bool isShowWindow)
        {
            IsShowWindow = isShowWindow;
        }

        /// <summary>
        /// 获得系统按钮列表配置
        /// </summary>
        private void GetMciBtnList()
        {
            // 获取菜单数据
            _defaultBtnList.Add("__TOOLBAR_BACK_ID__");
            _defaultBtnList.Add("__TOOLBAR_HOME_ID__");
            _defaultBtnList.Add("__TOOLBAR_MENU_ID__");
            _defaultBtnList.Add("__TOOLBAR_SIDE_SLIP_ID__");
            // The defaults are filled before GetSystemBtnList runs, because it falls back to this
            // list when the setting is empty or cannot be read.
            GetSystemBtnList();

            // Logs the effective list, whether it came from the setting or from the defaults.
            foreach (var id in _systemBtnList)
            {
                Log.Poll("得到的配置按钮：" + id);
            }
        }

        /// <summary>
        /// Reads the toolbar_show_list setting as a serialized string array of button ids. For
        /// example, an array holding only "__TOOLBAR_HOME_ID__" makes home the only system button
        /// that is shown. An empty setting or a parse failure leaves the four default ids in place.
        /// </summary>
        private void GetSystemBtnList()
        {
            var toolbarShowList = AppConfig.GetSettingValue("toolbar_show_list", "");

            var initSucceeded = false;

            if (!string.IsNullOrEmpty(toolbarShowList))
            {
                try
                {
                    // A null result from ToObject makes ToList throw ArgumentNullException. The
                    // catch below handles it like any other parse failure.
                    _systemBtnList = Serializer
                        .ToObject<string[]>(toolbarShowList)
                        .ToList();
                    initSucceeded = true;
                }
                catch (Exception e)
                {
                    Log.Error($"反序列化systemBtnList失败:{e}");
                }
            }

            if (!initSucceeded)
            {
                // Assigns the default list instance itself rather than a copy, so both fields
                // refer to the same list afterwards.
                _systemBtnList = _defaultBtnList;
            }
        }

        /// <summary>
        /// Rereads the setting and rebuilds SystemSideBarButtons in a fixed order: back, home,
        /// menu, side slip. The order in the setting is ignored. For example, a setting of side
        /// slip then back still shows back first.
        /// </summary>
        public void RefreshBtnList()
        {
            GetSystemBtnList();

            SystemSideBarButtons.Clear();

            AddButton("__TOOLBAR_BACK_ID__", (int) _backInt);

            AddButton("__TOOLBAR_HOME_ID__", (int) _homeInt);

            AddButton("__TOOLBAR_MENU_ID__", (int) _taskInt);

            AddButton("__TOOLBAR_SIDE_SLIP_ID__", (int) _toolbarInt);
        }

        /// <summary>
        /// A button is added only when its id is configured and its message id has an entry in the
        /// dictionary. The side-slip button has no entry while its app is not registered, so it
        /// stays out even when configured.
        /// </summary>
        private void AddButton(string buttonId, int buttonInt)
        {
            if (_systemBtnList.Contains(buttonId) &&
                SideBarButtonDictionary.TryGetValue(buttonInt, out var button))
            {
                SystemSideBarButtons.Add(button);
                Log.Poll(buttonId + "按钮被配置加入");
            }
            else
            {
                Log.Poll("配置项不包括" + buttonId + "按钮");
            }
        }

        /// <summary>
        /// 增加消息过滤器
        /// </summary>
        private void SetWindowMessageFilter()
        {
            // The window is looked up by its title, and the filter changes below apply to that
            // handle.
            var hwnd = Win32Util.FindWindow(null, "ResidentSideBar");
            var filterStruct = new Win32Util.ChangeFilterStruct
            {
                CbSize = (uint) Marshal.SizeOf(typeof(Win32Util.ChangeFilterStruct))
            };
            // ChangeWindowMessageFilterEx with the allow action lets these registered messages
            // reach the window from processes that UIPI would otherwise block.
            Win32Util.ChangeWindowMessageFilterEx(hwnd, _homeInt, Win32Util.ChangeFilterAction.MsgfltAllow, ref filterStruct);
            Win32Util.ChangeWindowMessageFilterEx(hwnd, _backInt, Win32Util.ChangeFilterAction.MsgfltAllow, ref filterStruct);
            Win32Util.ChangeWindowMessageFilterEx(hwnd, _taskInt, Win32Util.ChangeFilterAction.MsgfltAllow, ref filterStruct);
            Win32Util.ChangeWindowMessageFilterEx(hwnd, _markInt, Win32Util.ChangeFilterAction.MsgfltAllow, ref filterStruct);
            Win32Util.ChangeWindowMessageFilterEx(hwnd, _toolbarInt, Win32Util.ChangeFilterAction.MsgfltAllow, ref filterStruct);
            Win32Util.ChangeWindowMessageFilterEx(hwnd, _displayInt, Win32Util.ChangeFilterAction.MsgfltAllow, ref filterStruct);
            // GetLastWin32Error reports only the most recent call, the one for the display
            // message.
            Log.Info($"ChangeWindowMessageFilterEx返回值：{Marshal.GetLastWin32Error()}");
        }

        //-------------------------------------------监听卸载安装时操作和应用相关--------------------------------------

        private async Task RegisterControl()
        {
            // StartMonitorRegistry returns a success flag and the monitor. The change handler is
            // attached only when the flag is true. Without that, no install or uninstall is
            // tracked.
            _appMonitorResult =
                await RegistryMonitorStarter.StartMonitorRegistry(RegistryPath, RegistryHive.LocalMachine, true);
            if (_appMonitorResult.Item1)
            {
                _appMonitorResult.Item2.RegChanged += RegistryMonitor_RegChanged;
            }
        }

        /// <summary>
        /// Runs on each registry change. If the watched key is gone, the handler is detached and
        /// monitoring is started again, and the checks below still run for this change. The two app
        /// registry names are read here. The collections are then updated on the UI thread because
        /// they are bound to the view.
        /// </summary>
        private async void RegistryMonitor_RegChanged(object sender, EventArgs e)
        {
            using (var appManagerKey = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                if (appManagerKey == null)
                {
                    _appMonitorResult.Item2.RegChanged -= RegistryMonitor_RegChanged;
                    await RegisterControl();
                }
            }

            var sideslipbarRegName =
                RegistryHelper.GetRegistryNameFromAppManager("com.sytazo.sollevo.sideslipbar");

            var markRegName = RegistryHelper.GetRegistryNameFromAppManager("com.sytazo.sollevo.writing.mark");

            Application.Current.Dispatcher.Invoke(() =>
            {
                // An empty registry name for the side-slip app removes its button. It also drops
                // the dictionary entry, so a later RefreshBtnList cannot re-add it.
                if (SystemSideBarButtons.Contains(SidebarButton) && string.IsNullOrEmpty(sideslipbarRegName))
                {
                    SystemSideBarButtons.Remove(SidebarButton);
                    SideBarButtonDictionary.Remove((int) _toolbarInt);
                    Log.Info("侧拉栏被卸载");
                }

                if (!SystemSideBarButtons.Contains(SidebarButton) && !string.IsNullOrEmpty(sideslipbarRegName))
                {
                    // On reinstall, the button and its dictionary entry come back only when the
                    // side-slip id is configured. The install is logged either way.
                    if (_systemBtnList.Contains(SidebarButton.ButtonId))
                    {
                        SystemSideBarButtons.Add(SidebarButton);
                        SideBarButtonDictionary.Add((int) _toolbarInt, SidebarButton);
                    }

                    Log.Info("侧拉栏被安装");
                }

                // 当批注应用被安装
                if (!string.IsNullOrEmpty(markRegName))
                {
                    Service.SceneManager.CreateDefaultScene();
                    Log.Info("批注被安装");
                }
                else
                {
                    Service.SceneManager.DeleteDefaultScene();
                    Log.Info("批注被卸载");
                }
            });
        }

		#endregion 私有方法

		#region 按钮事件

		/// <summary>
		/// Any click from the global or scene area clears both toggle buttons, so neither keeps
		/// showing as checked.
		/// </summary>
		private void BtnClicked(object sender, EventArgs e)
        {
            UnCheckedSidebar();
            UnCheckedDisplayBtn();
        }

        private void UnCheckedSidebar()
        {
            if (SidebarButton != null) SidebarButton.IsChecked = false;
        }

        private void UnCheckedDisplayBtn()
        {
            if (DisplayButton != null) DisplayButton.IsChecked = false;
        }

		#endregion 按钮事件

		#region 场景区

		/// <summary>
		/// Only SceneBarMode instances are taken; other ISceneBarMode types are ignored. When the
		/// scene has exactly one function button, that button is registered under the mark message
		/// id. Once the entry exists it is never replaced, so a later single-button scene does not
		/// overwrite the first one.
		/// </summary>
		private void Instance_CurrentSceneBarChanged(object sender, ISceneBarMode e)
		{
            if (e is SceneBarMode sceneBarMode)
            {
	            CurrentSceneBar = sceneBarMode;
	            // The count is read from CurrentSceneBar, which keeps the earlier object when the
	            // SceneId matches. The button added below comes from the incoming sceneBarMode.
	            if (CurrentSceneBar.FunctionSideBarButtons != null &&
	                CurrentSceneBar.FunctionSideBarButtons.Count == 1 &&
	                !SideBarButtonDictionary.TryGetValue((int)_markInt, out _))
	            {
		            SideBarButtonDictionary.Add((int)_markInt, sceneBarMode.FunctionSideBarButtons.FirstOrDefault());
	            }
            }
        }

        #endregion 场景区

        #region 全局区

        /// <summary>
        /// 全局区添加按钮事件
        /// </summary>
        private void GlobalBtnInstance_GlobalBtnAddEvent(object sender, ISideBarButtonBase e)
        {
            if (e is SideBarButtonBase button)
            {
                Log.Info("向全局区添加id为" + button.ButtonId + "的按钮");
                // Freezing makes both images read-only, so the button built on the raising thread
                // can be used on the UI thread.
                button.NormalImage.Freeze();
                button.PressImage.Freeze();

                // When there is no dispatcher, the button is dropped without any UI update.
                if (Application.Current.Dispatcher != null)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Log.Info("向全局区UI添加按钮");
                        GlobalSideBarButtons.Add(button);
                        Log.Info("向全局区添加按钮成功");
                    });
            }
        }

        /// <summary>
        /// 全局区删除按钮事件
        /// </summary>
        private void GlobalBtnInstance_GlobalBtnDelEvent(object sender, string e)
        {
            Log.Info("删除全局区中id为" + e + "的按钮");

            // Only the first button with a matching id is removed. When none matches,
            // FirstOrDefault gives null and Remove(null) returns false, so nothing changes.
            Application.Current.Dispatcher?.Invoke(() =>
                GlobalSideBarButtons.Remove(GlobalSideBarButtons.FirstOrDefault(x => x.ButtonId.Equals(e))));
        }

		#endregion 全局区

		#region 侧拉栏可显示的按钮

		/// <summary>
		/// 创建所有可显示的按钮列表
		/// </summary>
		private void CreateSystemSideBarButtonList()
		{
		    // Each command below runs every action returned from the registry helper, and one
		    // success is enough to skip the fallback. When an action needs a position, " Left" or
		    // " Right" is appended to its parameters according to the clicked element's side. For
		    // example, parameters "-b" on a left-edge element become "-b Left".
		    SystemSideBarButtons = new ObservableCollection<SideBarButtonBase>();
		    var backButton = new DisplayTriggerBtnItem
		    {
		        ButtonId = "__TOOLBAR_BACK_ID__",
		        ButtonType = ButtonType.TriggerButton,
		        NormalImage = (ImageSource) Application.Current.FindResource("BackNormal"),
		        PressImage = (ImageSource) Application.Current.FindResource("BackPressed"),
		        Executor = new DelegateCommand<FrameworkElement>(element =>
		        {
		            UnCheckedSidebar();
		            UnCheckedDisplayBtn();
		            // Both toggles are cleared and DeactiveEvent is raised before any process is
		            // launched.
		            DeactiveEvent?.Invoke(this, EventArgs.Empty);

		            var openResult = false;
		            var backInfos = RegistryHelper.GetBackActionInfos();

		            foreach (var info in backInfos)
		            {
		                var param = info.ParamsStr;
		                if (info.IsNeedPosition)
		                {
		                    var horizontalAlignment = ElementHelper.GetElementLocation(element) == Location.Left
		                        ? HorizontalAlignment.Left
		                        : HorizontalAlignment.Right;
		                    param += $" {horizontalAlignment}";
		                }

		                // The loop does not stop after the first success. Every listed action is
		                // attempted and logged.
		                if (CommonSetup.TryOpenProcessByPath(info.ActualExePath, param))
		                {
		                    openResult = true;
		                    Log.Info($"执行{info.AppName}的Back操作成功,路径为:{info.ActualExePath},参数为:{param}");
		                }
		                else
		                {
		                    Log.Error($"执行{info.AppName}的Back操作失败,路径为:{info.ActualExePath},参数为:{param}");
		                }
		            }

		            if (openResult)
		            {
		                return;
		            }

		            // Fallback used only when no registry action launched.
		            CommonSetup.TryToOpenProcess("Dreadnaught LastContainer", "rpc back");
		        })
		    };

		    // Buttons are keyed by the int form of their registered message id.
		    SideBarButtonDictionary.Add((int) _backInt, backButton);


		    var homeButton = new DisplayTriggerBtnItem
		    {
		        ButtonId = "__TOOLBAR_HOME_ID__",
		        ButtonType = ButtonType.TriggerButton,
		        NormalImage = (ImageSource) Application.Current.FindResource("HomeNormal"),
		        PressImage = (ImageSource) Application.Current.FindResource("HomePressed"),
		        Executor = new DelegateCommand<FrameworkElement>(element =>
		        {
		            // Unlike back, home shrinks the bar. It also always starts the reload call
		            // before the registry actions run.
		            ShrinkEvent?.Invoke(this, EventArgs.Empty);
		            UnCheckedSidebar();
		            UnCheckedDisplayBtn();
		            CommonSetup.TryToOpenProcess("WritingBoard", "-reload");

		            var openResult = false;
		            var homeInfos = RegistryHelper.GetHomeActionInfos();

		            foreach (var info in homeInfos)
		            {
		                var param = info.ParamsStr;
		                if (info.IsNeedPosition)
		                {
		                    var horizontalAlignment = ElementHelper.GetElementLocation(element) == Location.Left
		                        ? HorizontalAlignment.Left
		                        : HorizontalAlignment.Right;
		                    param += $" {horizontalAlignment}";
		                }

		                if (CommonSetup.TryOpenProcessByPath(info.ActualExePath, param))
		                {
		                    openResult = true;
		                    Log.Info($"执行{info.AppName}的Home操作成功,路径为:{info.ActualExePath},参数为:{param}");
		                }
		                else
		                {
		                    Log.Error($"执行{info.AppName}的Home操作失败,路径为:{info.ActualExePath},参数为:{param}");
		                }
		            }

		            if (openResult)
		            {
		                return;
		            }

		            // If the home fallback fails, Win+D is sent as key down Win, down D, up Win,
		            // up D. If the fallback succeeds, Win+D is still sent when the sidebarsetting
		            // isWinD_to_home value is true.
		            if (!CommonSetup.TryToOpenProcess("Dreadnaught LastContainer", "rpc home"))
		            {
		                Win32Util.keybd_event(Win32Util.VK_LWIN, 0, 0, 0);
		                Win32Util.keybd_event(Win32Util.VK_D, 0, 0, 0);
		                Win32Util.keybd_event(Win32Util.VK_LWIN, 0, Win32Util.KEYEVENTF_KEYUP, 0);
		                Win32Util.keybd_event(Win32Util.VK_D, 0, Win32Util.KEYEVENTF_KEYUP, 0);
		            }
		            else if (AppConfig.GetSettingValue("isWinD_to_home", false, "sidebarsetting"))
		            {
		                Win32Util.keybd_event(Win32Util.VK_LWIN, 0, 0, 0);
		                Win32Util.keybd_event(Win32Util.VK_D, 0, 0, 0);
		                Win32Util.keybd_event(Win32Util.VK_LWIN, 0, Win32Util.KEYEVENTF_KEYUP, 0);
		                Win32Util.keybd_event(Win32Util.VK_D, 0, Win32Util.KEYEVENTF_KEYUP, 0);
		            }
		        })
		    };

		    SideBarButtonDictionary.Add((int) _homeInt, homeButton);


		    var taskButton = new DisplayTriggerBtnItem
		    {
		        ButtonId = "__TOOLBAR_MENU_ID__",
		        ButtonType = ButtonType.TriggerButton,
		        NormalImage = (ImageSource) Application.Current.FindResource("ProcessNormal"),
		        PressImage = (ImageSource) Application.Current.FindResource("ProcessPressed"),
		        Executor = new DelegateCommand<FrameworkElement>(element =>
		        {
		            ShrinkEvent?.Invoke(this, EventArgs.Empty);
		            UnCheckedSidebar();
		            UnCheckedDisplayBtn();

		            // Task follows the same pattern as home without the reload call. The fallback
		            // is the Win+Tab key sequence.
		            var openResult = false;
		            var taskInfos = RegistryHelper.GetTaskActionInfos();

		            foreach (var info in taskInfos)
		            {
		                var param = info.ParamsStr;
		                if (info.IsNeedPosition)
		                {
		                    var horizontalAlignment = ElementHelper.GetElementLocation(element) == Location.Left
		                        ? HorizontalAlignment.Left
		                        : HorizontalAlignment.Right;
		                    param += $" {horizontalAlignment}";
		                }

		                if (CommonSetup.TryOpenProcessByPath(info.ActualExePath, param))
		                {
		                    openResult = true;
		                    Log.Info($"执行{info.AppName}的Task操作成功,路径为:{info.ActualExePath},参数为:{param}");
		                }
		                else
		                {
		                    Log.Error($"执行{info.AppName}的Task操作失败,路径为:{info.ActualExePath},参数为:{param}");
		                }
		            }

		            if (openResult)
		            {
		                return;
		            }

		            Win32Util.keybd_event(Win32Util.VK_LWIN, 0, 0, 0);
		            Win32Util.keybd_event(Win32Util.VK_TAB, 0, 0, 0);
		            Win32Util.keybd_event(Win32Util.VK_LWIN, 0, Win32Util.KEYEVENTF_KEYUP, 0);
		            Win32Util.keybd_event(Win32Util.VK_TAB, 0, Win32Util.KEYEVENTF_KEYUP, 0);
		        })
		    };

		    SideBarButtonDictionary.Add((int) _taskInt, taskButton);

		    // The order of these adds sets the display order, with side slip added after them.
		    if (_systemBtnList.Contains(backButton.ButtonId)) SystemSideBarButtons.Add(backButton);

		    if (_systemBtnList.Contains(homeButton.ButtonId)) SystemSideBarButtons.Add(homeButton);

		    if (_systemBtnList.Contains(taskButton.ButtonId)) SystemSideBarButtons.Add(taskButton);

		    // -----------侧拉栏---------------

		    SidebarButton = new DisplaySwitchBtnItem
		    {
		        ButtonId = "__TOOLBAR_SIDE_SLIP_ID__",
		        ButtonType = ButtonType.TriggerButton,
		        NormalImage = (ImageSource) Application.Current.FindResource("SidebarNormal"),
		        PressImage = (ImageSource) Application.Current.FindResource("SidebarPressed"),
		        Executor = new DelegateCommand<FrameworkElement>(element =>
		        {
		            // The side-slip and display toggles clear each other, so only one popup is
		            // opened at a time.
		            UnCheckedDisplayBtn();

		            // Unchecking a CheckBox returns early without raising anything. A null
		            // IsChecked or a non-CheckBox element goes on to open the popup.
		            if (element is CheckBox {IsChecked: { }} checkBox)
		                if (!checkBox.IsChecked.Value)
		                    return;

		            // PointToScreen gives the element's top-left corner in screen coordinates. It
		            // requires the element to be in a visual tree that is shown on screen.
		            var pointToScreen = element.PointToScreen(new System.Windows.Point(0, 0));
		            var horizontalAlignment = ElementHelper.GetElementLocation(element) == Location.Left
		                ? HorizontalAlignment.Left
		                : HorizontalAlignment.Right;

		            var location = new ButtonLocation
		            {
		                Point = pointToScreen,
		                HorizontalAlignment = horizontalAlignment
		            };

		            SideSlipBarOpened?.Invoke(element, location);
		        })
		    };

		    // 注意！！！！！该段代码只在第一次读注册表侧拉栏存在的情况下会判断
		    if (!string.IsNullOrEmpty(RegistryHelper.GetRegistryNameFromAppManager("com.sytazo.sollevo.sideslipbar")))
		    {
		        // When the app is not registered at startup, no dictionary entry is made.
		        // RefreshBtnList then skips the button until the registry handler adds it.
		        SideBarButtonDictionary.Add((int) _toolbarInt, SidebarButton);

		        if (_systemBtnList.Contains(SidebarButton.ButtonId)) SystemSideBarButtons.Add(SidebarButton);
		    }

		    // ------------------------------场景栏------------------------------------------

		    // 创建系统场景栏的场景
		    var systemScene = new SceneBarMode
		    {
		        SessionId = SystemSessionId,
		        SceneId = SystemSceneId,
		        FunctionSideBarButtons = null
		    };

		    // The system scene has no function buttons. It is made current and pushed onto the
		    // stack as the base that later scenes build on.
		    Service.SceneManager.SetCurrentScene(systemScene);
		    Service.SceneManager.PushToStack(systemScene);
		}

		/// <summary>
		/// 特殊按钮列表
		/// </summary>
		private void CreateSpecialSideBarButtonList()
		{
			// The display button is created here and only put in the dictionary. Whether it is
			// shown is decided by ChangeSpecialSideBarButtonList.
			SpecialSideBarButtons = new ObservableCollection<SideBarButtonBase>();

		    DisplayButton = new DisplaySwitchBtnItem
			{
				ButtonId = "__TOOLBAR_DISPLAY_ID__",
				ButtonType = ButtonType.TriggerButton,
                NormalImage = (ImageSource)Application.Current.FindResource("ScreenNormal"),
                PressImage = (ImageSource)Application.Current.FindResource("ScreenPressed"),
                Executor = new DelegateCommand<FrameworkElement>(element =>
				{
					// Mirrors the side-slip command, except that it clears the side-slip toggle
					// and raises SettingDisplayOpened instead.
					UnCheckedSidebar();

					if (element is CheckBox {IsChecked: { }} checkBox)
						if (!checkBox.IsChecked.Value)
							return;

					var pointToScreen = element.PointToScreen(new System.Windows.Point(0, 0));
					var horizontalAlignment = ElementHelper.GetElementLocation(element) == Location.Left
						? HorizontalAlignment.Left
						: HorizontalAlignment.Right;

					var location = new ButtonLocation
					{
						Point = pointToScreen,
						HorizontalAlignment = horizontalAlignment
					};

					SettingDisplayOpened?.Invoke(element, location);
				})
			};
			// Keyed under the display message id, like the system buttons.
			SideBarButtonDictionary.Add((int) _displayInt, DisplayButton);
		}

		/// <summary>
		/// 改变特殊侧拉栏按钮：双86按钮
		/// </summary>
		public void ChangeSpecialSideBarButtonList()
		{
			// The display button is hidden when the topology is External or Internal, or when the
			// toolbar_show_displaybutton setting is false. It is shown for any other topology
			// value. The Contains checks make repeated calls leave the list unchanged.
			var displayConfig = AppConfig.GetSettingValue("toolbar_show_displaybutton", true);
			var currentDisplayStatus = DisplayUtil.DisplayStatus;
			Log.Info($"当前屏幕状况：{currentDisplayStatus}");
			if (currentDisplayStatus == DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID.TypeExternal ||
			    currentDisplayStatus == DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID.TypeInternal ||
			    !displayConfig)
			{
				if (SpecialSideBarButtons.Contains(DisplayButton))
				{
					SpecialSideBarButtons.Remove(DisplayButton);
					Log.Info("单屏，删除已有的双86按钮");
				}
			}
			else
			{
				if (!SpecialSideBarButtons.Contains(DisplayButton))
				{
					SpecialSideBarButtons.Add(DisplayButton);
					Log.Info("双屏，添加双86按钮");
				}
			}
		}

		#endregion 侧拉栏可显示的按钮

		#region 私有变量

		/// <summary>
		/// 注册表检测参数
		/// </summary>
		private (bool, RegistryMonitor) _appMonitorResult;

		#endregion 私有变量

        /// <summary>
        /// 侧滑栏打开事件
        /// </summary>
        public event EventHandler<ButtonLocation> SideSlipBarOpened;

        /// <summary>
        /// 全局设置按钮点击事件
        /// </summary>
        public event EventHandler<ButtonLocation> SettingDisplayOpened;
    }
}
