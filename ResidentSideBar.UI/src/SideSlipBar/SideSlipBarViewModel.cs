/*
 * Builds and maintains the side bar's button lists: main action buttons, "more" panel tool
 * buttons, mode toggle buttons and the IoT tool lists. At construction it reads the QuickApp and
 * QuickTool registry entries into ItemInfo objects, turns each into a button keyed by AppId in a
 * private dictionary, and then adds installed app widgets whose keys match the prefix pattern. The
 * three dictionaries hold every known button; ShowMainToolBtn and ShowToolButton rebuild the bound
 * ObservableCollections from them, sorted, on the UI dispatcher, so a new entry only appears after
 * one of those runs. Icons are copied from the registered folder into a GUID-named temp file
 * before being rendered. Each launch command raises OpenProcessEvent and then starts a process,
 * appending the current side alignment when the entry asks for position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Win.AppConfig;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using Sytazo.IO;
using Sytazo.Windows.Input;
using Sytazo.Windows.Localization;
using Microsoft.Win32;
using Newtonsoft.Json;
using ResidentSideBar.Api;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;
using Path = System.IO.Path;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 侧边栏面板ViewModel
    /// </summary>
    internal class SideSlipBarViewModel : IRegister
    {
        /// <summary>
        ///  硬件控制接口
        /// </summary>
        private readonly IControlHardware _controlHardware;

        /// <summary>
        /// 侧边栏所在位置
        /// </summary>
        private HorizontalAlignment _horizontalAlignment;

        #region 小工具 Key

        /// <summary>
        /// 小工具 Key 前缀匹配规则
        /// </summary>
        private const string RegexString = @"^com.sytazo.sollevo.appwidget.";

        /// <summary>
        /// 无线投屏小工具 Key
        /// </summary>
        private const string Airshell = "com.sytazo.sollevo.appwidget.airshell";

        /// <summary>
        /// 白板擦除小工具 Key
        /// </summary>
        private const string Quicktrx = "com.sytazo.sollevo.appwidget.quicktrx";

        /// <summary>
        /// SVG文件读取器
        /// </summary>
        private readonly FileSvgReader _fileSvgReader;

        /// <summary>
        /// 侧边栏快捷面板快速启动更多设置
        /// </summary>
        private const string AppInfoRegPath = @"SOFTWARE\WOW6432Node\ResidentSideBar\QuickApp";

        /// <summary>
        /// 系统默认小工具
        /// </summary>
        private const string ToolInfoRegPath = @"SOFTWARE\WOW6432Node\ResidentSideBar\QuickTool";

        #endregion

        /// <summary>
        /// 注册的事件（通知ViewModel事件）
        /// </summary>
        public event EventHandler OpenProcessEvent;

        /// <summary>
        /// 小工具AppManager下的Key
        /// </summary>
        public string[] AppManagerKeys => RegistryHelper.GetAllAppWidget();

        /// <summary>
        /// 主面板按钮集合
        /// </summary>
        public ObservableCollection<MainToolButton> MainToolButtons { get; set; } = new ObservableCollection<MainToolButton>();

        /// <summary>
        /// 更多面板的按钮集合
        /// </summary>
        public ObservableCollection<ToolButton> ToolButtons { get; set; } = new ObservableCollection<ToolButton>();

        /// <summary>
        /// 更多面板的模式按钮
        /// </summary>
        public ObservableCollection<ModeToolButton> ModeToolButtons { get; set; } = new ObservableCollection<ModeToolButton>();

        /// <summary>
        /// 三方按钮的集合
        /// </summary>
        private readonly Dictionary<string, ToolButton> _thirdButtonDictionary = new Dictionary<string, ToolButton>();

        /// <summary>
        /// 小工具按钮的集合
        /// </summary>
        private readonly Dictionary<string, ToolButton> _toolButtonDictionary = new Dictionary<string, ToolButton>();

        /// <summary>
        /// 重要操作按钮按钮的集合
        /// </summary>
        private readonly Dictionary<string, MainToolButton> _mainButtonDictionary = new Dictionary<string, MainToolButton>();

        /// <summary>
        /// These three properties are set in ShowIotToolButton to the collection instances held by
        /// IotViewModel.Instance, so changes made there are visible through them.
        /// </summary>
        public ObservableCollection<IotToolInfo> DisplayIotToolInfos { get; set; }
        public ObservableCollection<IotToolInfo> AllIotToolInfos { get; set; }
        public ObservableCollection<IotToolInfo> AllUsingIotToolInfos { get; set; }
        /// <summary>
        /// InitToolList replaces this list with a new instance after a successful parse, so read
        /// the property each time instead of keeping an earlier reference.
        /// </summary>
        public static List<string> HideToolList { get; set; }
        public static List<string> ToolShowOrderList { get; set; }

        // 单例模式
        public static SideSlipBarViewModel Instance = new SideSlipBarViewModel();

        /// <summary>
        /// 侧边栏快捷面板ViewModel
        /// </summary>
        private SideSlipBarViewModel()
        {
            // Drawing settings use the neutral culture, so SVG parsing does not depend on the
            // current UI culture.
            var drawingSettings = new WpfDrawingSettings();
            drawingSettings.CultureInfo = drawingSettings.NeutralCultureInfo;
            _fileSvgReader = new FileSvgReader(drawingSettings);
            _controlHardware = UdiControlHardware.GetInstance();
            HideToolList = new List<string>();
            ToolShowOrderList = new List<string>();
            // Launches from the IoT view model are forwarded through OpenProcessEvent, so
            // subscribers here also hear about IoT tool starts.
            IotViewModel.Instance.ProcessOpened += (sender, args) => { OpenProcessEvent?.Invoke(sender, args); };
            // Registry QuickApp and QuickTool entries are created first; CreateItem then skips any
            // widget key already present in the main or tool dictionary.
            InitToolButtonList();
            // 启动时已安装的小工具（之后的安装和卸载由注册表监听添加或删除）
            foreach (var appWidgetKey in RegistryHelper.GetAllAppWidget())
            {
                CreateItem(appWidgetKey);
            }
            // Settings load before the dictionaries are published; ShowModeButton and
            // ShowIotToolButton run only here, so the mode buttons and the Notify handler are
            // added once.
            InitToolList();
            ShowToolButton();
            ShowMainToolBtn();
            ShowModeButton();
            ShowIotToolButton();
        }

        /// <summary>
        /// 重新刷新列表
        /// </summary>
        public void RefreshList(HorizontalAlignment horizontalAlignment)
        {
            // The stored alignment is read when a button command runs, not when the button is
            // created, so launches use the side set by the latest call.
            _horizontalAlignment = horizontalAlignment;
            InitToolList();
            ShowToolButton();
            ShowMainToolBtn();
        }

        /// <summary>
        /// 初始化按钮
        /// </summary>
        private void InitToolList()
        {
            // Clearing first means a missing or empty setting leaves an empty list; a parse
            // failure is logged and the cleared list stays empty.
            HideToolList.Clear();
            // The setting holds a JSON string array, e.g. ["a","b"] becomes a list of two ids.
            string hideToolListJson = AppConfig.GetSettingValue("widget_hide_list", "");
            if (!string.IsNullOrEmpty(hideToolListJson))
            {
                try
                {
                    HideToolList = Serializer.ToObject<string[]>(hideToolListJson).ToList();
                }
                catch (Exception e)
                {
                    Log.Error($"反序列化HideToolList失败:{e}");
                }
            }

            // Same handling as the hide list: cleared, then replaced only when the stored JSON
            // parses.
            ToolShowOrderList.Clear();
            string showOrderListJson = AppConfig.GetSettingValue("widget_show_order", "");
            if (!string.IsNullOrEmpty(showOrderListJson))
            {
                try
                {
                    ToolShowOrderList = Serializer.ToObject<string[]>(showOrderListJson).ToList();
                }
                catch (Exception e)
                {
                    Log.Error($"反序列化ToolShowOrderList失败:{e}");
                }
            }
        }

        /// <summary>
        /// 初始化工具按钮列表，检测小工具的注册表
        /// </summary>
        private void InitToolButtonList()
        {
            // QuickApp entries become main buttons and QuickTool entries become "more" panel tool
            // buttons.
            foreach (var itemInfo in GetItemInfos(AppInfoRegPath))
            {
                CreateAppItem(itemInfo);
            }

            foreach (var itemInfo in GetItemInfos(ToolInfoRegPath))
            {
                CreateToolItem(itemInfo);
            }
        }

        /// <summary>
        /// 获取注册表对应路劲下的项
        /// </summary>
        /// <param name="regPath">注册表路径</param>
        /// <returns>项集合</returns>
        private List<ItemInfo> GetItemInfos(string regPath)
        {
            // A null result means the registry key is absent, and an empty list is returned.
            var widgetNames = RegistryHelper.GetSubKeyNames(regPath, RegistryHive.LocalMachine);
            var itemInfos = new List<ItemInfo>();
            if (widgetNames == null)
            {
                return itemInfos;
            }

            foreach (var widgetName in widgetNames)
            {
                string widgetPath = regPath + @"\" + widgetName;
                string appId = RegistryHelper.Read("appid", widgetPath, RegistryHive.LocalMachine);

                // An entry is skipped, with a log line, when appid or appName is empty or exePath
                // is empty or not an existing file.
                if (string.IsNullOrEmpty(appId))
                {
                    Log.Info($@"{widgetName}协议要求的 appId 不合法");
                    continue;
                }

                string appName = RegistryHelper.Read("appName", widgetPath, RegistryHive.LocalMachine);

                if (string.IsNullOrEmpty(appName))
                {
                    Log.Info($@"{widgetName}协议要求的 appName 不合法");
                    continue;
                }

                string exePath = RegistryHelper.Read("exePath", widgetPath, RegistryHive.LocalMachine);

                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
                {
                    Log.Info($@"{widgetName}协议要求的 exePath 不合法");
                    continue;
                }

                // The display name is read from a registry value named after the parent UI
                // culture, e.g. en-US looks up "en"; when the parent is zh-CHT, the full UI
                // culture name is used instead.
                string currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
                //获取语言配置，解决使用繁体中文对应注册表问题
                if (currentLanguage.Equals("zh-CHT"))
                {
                    currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
                }

                // Falls back to the default_lan value when no language-specific name exists; the
                // result can still be null or empty.
                string displayName = RegistryHelper.Read(currentLanguage, widgetPath, RegistryHive.LocalMachine);
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = RegistryHelper.Read("default_lan", widgetPath, RegistryHive.LocalMachine);
                }

                // Priority parses as a byte; a missing, non-numeric or out-of-range value such as
                // "300" becomes 0. IsNew and IsNeedPosition are not read from the registry here.
                var itemInfo = new ItemInfo
                {
                    AppId = appId,
                    AppName = appName,
                    ExePath = exePath,
                    IconPath = RegistryHelper.Read("iconPath", widgetPath, RegistryHive.LocalMachine),
                    Params = RegistryHelper.Read("params", widgetPath, RegistryHive.LocalMachine),
                    Priority = byte.TryParse(RegistryHelper.Read("priority", widgetPath, RegistryHive.LocalMachine), out byte priority) ? priority : (byte)0,
                    DisplayName = displayName
                };
                itemInfos.Add(itemInfo);
            }

            return itemInfos;
        }

        /// <summary>
        /// 创建重要操作的按钮
        /// </summary>
        /// <param name="itemInfo">item信息</param>
        private void CreateAppItem(ItemInfo itemInfo)
        {
            // The first entry with a given AppId wins; later duplicates are ignored.
            if (_mainButtonDictionary.ContainsKey(itemInfo.AppId))
            {
                return;
            }

            var mainToolButton = new MainToolButton
            {
                Id = itemInfo.AppId,
                Text = itemInfo.DisplayName,
                Image = SvgToImageSource(GetSvgPath(itemInfo)),
                IsNew = itemInfo.IsNew,
                Priority = itemInfo.Priority,
                Executor = new DelegateCommand(() =>
                {
                    // Listeners are notified before the start is attempted, even if the start then
                    // fails.
                    OpenProcessEvent?.Invoke(this, EventArgs.Empty);
                    string param = itemInfo.Params;
                    if (itemInfo.IsNeedPosition)
                    {
                        // e.g. Params "-x" with alignment Right gives "-x Right"; with null Params
                        // the result is " Right".
                        param += $" {_horizontalAlignment}";
                    }

                    CommonSetup.TryOpenProcessByPath(itemInfo.ExePath, param);
                })
            };
            // Freezing makes the image read-only so it can be shared when the Show methods add
            // buttons through the dispatcher.
            mainToolButton.Image.Freeze();
            _mainButtonDictionary.Add(itemInfo.AppId, mainToolButton);
        }

        /// <summary>
        /// 创建小工具的按钮
        /// </summary>
        /// <param name="itemInfo">item信息</param>
        private void CreateToolItem(ItemInfo itemInfo)
        {
            // Same duplicate rule as the main buttons: the first AppId stays and later ones are
            // ignored.
            if (_toolButtonDictionary.ContainsKey(itemInfo.AppId))
            {
                return;
            }

            var toolButton = new ToolButton
            {
                Id = itemInfo.AppId,
                Text = itemInfo.DisplayName,
                Image = SvgToImageSource(GetSvgPath(itemInfo)),
                IsNew = itemInfo.IsNew,
                Priority = itemInfo.Priority,
                Executor = new DelegateCommand(() =>
                {
                    OpenProcessEvent?.Invoke(this, EventArgs.Empty);
                    string param = itemInfo.Params;
                    if (itemInfo.IsNeedPosition)
                    {
                        param += $" {_horizontalAlignment}";
                    }

                    CommonSetup.TryOpenProcessByPath(itemInfo.ExePath, param);
                })
            };
            toolButton.Image.Freeze();
            _toolButtonDictionary.Add(itemInfo.AppId, toolButton);
        }

        /// <summary>
        /// 创建小工具
        /// </summary>
        /// <param name="appWidgetKey"></param>
        private void CreateItem(string appWidgetKey)
        {
            Log.Poll("获取到的小工具：" + appWidgetKey);
            // Keys already used by a main or tool button are ignored, so re-adding an installed
            // widget does not create a second button.
            if (_mainButtonDictionary.ContainsKey(appWidgetKey) || _toolButtonDictionary.ContainsKey(appWidgetKey))
            {
                return;
            }

            // Keys not matching the prefix pattern get no button at all.
            if (Regex.IsMatch(appWidgetKey, RegexString))
            {
                string appName = RegistryHelper.GetRegistryNameFromAppManager(appWidgetKey);
                string param = RegistryHelper.GetAppWidgetInfo("params", appWidgetKey);
                Log.Poll("小工具名称：" + appName + ";小工具启动参数：" + param);
                // The screen-share toggle comes from the sidebarsetting section and defaults to
                // true.
                bool isShow = AppConfig.GetSettingValue("enable_show_screenshare", true, "sidebarsetting");
                // Because && binds tighter than ||, this reads (Airshell and isShow) or Quicktrx:
                // the screen-share widget goes to the main panel only when enabled, otherwise it
                // falls through to a tool button.
                if (appWidgetKey.Equals(Airshell) && isShow || appWidgetKey.Equals(Quicktrx))
                {
                    var mainToolButton = new MainToolButton
                    {
                        Id = appWidgetKey,
                        Text = GetToolName(appWidgetKey),
                        Image = GetToolImage(appWidgetKey, appName),
                        Executor = new DelegateCommand(() =>
                        {
                            OpenProcessEvent?.Invoke(this, EventArgs.Empty);
                            // isNeedPosition is read at click time, so a registry change takes
                            // effect without recreating the button; the ToUpper comparison makes
                            // "True" match.
                            string isNeedPosition = RegistryHelper.GetAppWidgetInfo("isNeedPosition", appWidgetKey);
                            string start = param;

                            if (!string.IsNullOrEmpty(isNeedPosition) && isNeedPosition.ToUpper().Equals("true".ToUpper()))
                            {
                                start += $" {_horizontalAlignment}";
                            }

                            // Widgets are launched by app name through CommonSetup, unlike
                            // registry items, which use their exe path.
                            CommonSetup.TryToOpenProcess(appName, start);
                        })
                    };
                    mainToolButton.Image.Freeze();
                    _mainButtonDictionary.Add(appWidgetKey, mainToolButton);
                    return;
                }

                var toolButton = new ToolButton
                {
                    Id = appWidgetKey,
                    Text = GetToolName(appWidgetKey),
                    Image = GetToolImage(appWidgetKey, appName),
                    IsNew = RegistryHelper.GetAppWidgetInfo("isNew", appWidgetKey).ToUpper().Equals("true".ToUpper()),
                    Executor = new DelegateCommand(() =>
                    {
                        OpenProcessEvent?.Invoke(this, EventArgs.Empty);
                        string isNeedPosition = RegistryHelper.GetAppWidgetInfo("isNeedPosition", appWidgetKey);
                        string start = param;

                        if (!string.IsNullOrEmpty(isNeedPosition) && isNeedPosition.ToUpper().Equals("true".ToUpper()))
                        {
                            start += $" {_horizontalAlignment}";
                        }

                        CommonSetup.TryToOpenProcess(appName, start);
                    })
                };
                toolButton.Image.Freeze();
                _toolButtonDictionary.Add(appWidgetKey, toolButton);
            }
        }

        /// <summary>
        /// 获取工具文本
        /// </summary>
        /// <param name="key">小工具Key</param>
        private string GetToolName(string key)
        {
            // Name fallback chain: the value for the current language name, then default_lan, then
            // the localized "widget" string.
            string toolName = RegistryHelper.GetAppWidgetInfo(Lang.Current.Name, key);
            if (string.IsNullOrEmpty(toolName))
            {
                toolName = RegistryHelper.GetAppWidgetInfo("default_lan", key);
                if (string.IsNullOrEmpty(toolName))
                {
                    Lang.TryGet("widget", out toolName);
                }
            }

            return toolName;
        }

        /// <summary>
        /// 获取工具图片
        /// </summary>
        /// <param name="appManagerKey">Key值</param>
        /// <param name="appName">小工具名字</param>
        private ImageSource GetToolImage(string appManagerKey, string appName)
        {
            return SvgToImageSource(GetSvgPath(appManagerKey, appName));
        }

        /// <summary>
        /// Svg路径转换为图片文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        private ImageSource SvgToImageSource(string filePath)
        {
            // An empty path returns IconDefault here; a non-empty path that does not exist reaches
            // SvgToDrawingImage, which returns null, and so also ends with IconDefault.
            if (string.IsNullOrEmpty(filePath) && !File.Exists(filePath))
            {
                Log.Info("该路径 " + filePath + " 不存在， 返回默认图标");
                return Application.Current.TryFindResource("IconDefault") as ImageSource;
            }

            ImageSource imageSource = SvgToDrawingImage(filePath);
            if (imageSource == null)
            {
                Log.Info("获取该路径 " + filePath + " 图片为空， 返回默认图标");
                imageSource = Application.Current.TryFindResource("IconDefault") as ImageSource;
            }

            return imageSource;
        }

        /// <summary>
        /// 获取Svg文件路径
        /// </summary>
        /// <param name="appManagerKey">注册表对应Key</param>
        /// <param name="appName">小工具名字</param>
        private string GetSvgPath(string appManagerKey, string appName)
        {
            // IconPath names a folder; the file is derived from appName, e.g. appName "foo" gives
            // foo_sideslipbar_normal.svg in that folder.
            string sourcePath = RegistryHelper.GetAppWidgetInfo("IconPath", appManagerKey);
            if (Directory.Exists(sourcePath))
            {
                string fileName = appName + "_sideslipbar_normal.svg";
                string sourceFileName = Path.Combine(sourcePath, fileName);
                if (File.Exists(sourceFileName))
                {
                    // Each call copies to a new GUID-named file in the temp folder, so the source
                    // file is only read, and repeated calls produce distinct files.
                    string destFileName = Path.Combine(Service.Path.TempFolder, string.Format(@"{0:d}.svg", Guid.NewGuid()));
                    try
                    {
                        File.Copy(sourceFileName, destFileName);
                        return destFileName;
                    }
                    catch (Exception exception)
                    {
                        // A copy failure returns an empty path, which SvgToImageSource turns into
                        // the default icon.
                        Log.Error($"添加小工具复制资源文件时出现异常:{exception}");
                        return string.Empty;
                    }
                }
            }

            Log.Info(appManagerKey + "小工具资源文件不存在");
            return string.Empty;
        }

        /// <summary>
        /// 获取Svg文件路径
        /// </summary>
        /// <param name="itemInfo">item信息</param>
        private string GetSvgPath(ItemInfo itemInfo)
        {
            // Same lookup as the registry-key overload, but the folder and app name come from the
            // ItemInfo read by GetItemInfos.
            var sourcePath = itemInfo.IconPath;
            if (Directory.Exists(sourcePath))
            {
                string fileName = itemInfo.AppName + "_sideslipbar_normal.svg";
                string sourceFileName = Path.Combine(sourcePath, fileName);
                if (File.Exists(sourceFileName))
                {
                    string destFileName = Path.Combine(Service.Path.TempFolder, string.Format(@"{0:d}.svg", Guid.NewGuid()));
                    try
                    {
                        File.Copy(sourceFileName, destFileName);
                        return destFileName;
                    }
                    catch (Exception exception)
                    {
                        Log.Error($"添加小工具复制资源文件时出现异常:{exception}");
                        return string.Empty;
                    }
                }
            }

            Log.Info($"小工具资源文件不存在");
            return string.Empty;
        }

        /// <summary>
        /// Svg图片资源格式转换
        /// </summary>
        /// <param name="filePath">资源路径</param> 
        private DrawingImage SvgToDrawingImage(string filePath)
        {
            // Only an existing file with some extension is rendered; otherwise null is returned
            // and callers fall back to the default icon.
            if (File.Exists(filePath) && !string.IsNullOrEmpty(Path.GetExtension(filePath)))
            {
                var drawingGroup = _fileSvgReader.GetDrawingGroup(filePath);

                // Unwraps single-child group nesting, e.g. group→group→(three drawings) yields the
                // inner group holding the three drawings; the loop stops when the sole child is
                // not a group.
                while (drawingGroup.Children.Count == 1)
                {
                    if (!(drawingGroup.Children[0] is DrawingGroup innerDrawingGroup))
                    {
                        break;
                    }

                    drawingGroup = innerDrawingGroup;
                }

                return new DrawingImage(drawingGroup);
            }

            Log.Info(filePath + "图标资源不存在");
            return null;
        }

        /// <summary>
        /// 重要操作对应的按钮集合
        /// </summary>
        private void ShowMainToolBtn()
        {
            // Copies the dictionary values, then sorts by Priority descending and Id descending,
            // e.g. priority 5 comes before 0, and with equal priority "b" comes before "a".
            List<MainToolButton> mainToolButtonList = new List<MainToolButton>();
            foreach (KeyValuePair<string, MainToolButton> button in _mainButtonDictionary)
            {
                mainToolButtonList.Add(button.Value);
            }

            var sortMainToolButtons = mainToolButtonList.OrderByDescending(x => x.Priority).ThenByDescending(x => x.Id);
            // Dispatcher.Invoke runs synchronously on the UI thread, because the bound collection
            // must only change there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainToolButtons.Clear();
                foreach (var btn in sortMainToolButtons)
                {
                    MainToolButtons.Add(btn);
                }
            });
        }

        /// <summary>
        /// 小工具对应的按钮集合
        /// </summary>
        private void ShowToolButton()
        {
            List<ToolButton> toolButtonList = new List<ToolButton>();
            foreach (KeyValuePair<string, ToolButton> button in _toolButtonDictionary)
            {
                toolButtonList.Add(button.Value);
            }
            // Third-party registered buttons are merged and sorted together with the registry and
            // widget tool buttons; CreateRegisterItem sets no Priority on them.
            toolButtonList.AddRange(_thirdButtonDictionary.Values);

            var sortToolButtons = toolButtonList.OrderByDescending(x => x.Priority).ThenByDescending(x => x.Id);
            Application.Current.Dispatcher.Invoke(() =>
            {
                ToolButtons.Clear();
                foreach (var button in sortToolButtons)
                {
                    ToolButtons.Add(button);
                }
            });
        }

        /// <summary>
        /// 更多面板里面的按钮集合
        /// </summary>
        private void ShowModeButton()
        {
            // Each mode button's command sends its current IsChecked value to the hardware
            // interface and then reports a usage event.
            var eyeMode = new ModeToolButton
            {
                Id = UdiCommand.EyeCareEnableEvent,
                Text = Lang.Get("eye_protection_mode"),
                Image = Application.Current.TryFindResource("IconEyeProtectionMode") as ImageSource
            };
            eyeMode.Executor = new DelegateCommand(async () =>
            {
                await _controlHardware.SetEyeCareState(eyeMode.IsChecked);
                InfoCollection.ReportEvent(MYouId.EyeCareMode, BuriedAddressId.VelsaTecId);
            });
            // InitState receives an async getter for the button's starting state from the
            // hardware.
            eyeMode.InitState(async () => { return await _controlHardware.GetEyeCareState(); });

            var energyMode = new ModeToolButton
            {
                Id = UdiCommand.EnergySaveEnableEvent,
                Text = Lang.Get("energy_mode"),
                Image = Application.Current.TryFindResource("IconEnergySaveMode") as ImageSource
            };
            energyMode.Executor = new DelegateCommand(async () =>
            {
                await _controlHardware.SetEnergySaveState(energyMode.IsChecked);
                InfoCollection.ReportEvent(MYouId.EnergyMode, BuriedAddressId.VelsaTecId);
            });
            energyMode.InitState(async () => { return await _controlHardware.GetEnergySaveState(); });

            var readMode = new ModeToolButton
            {
                Id = UdiCommand.ReadModeEnableEvent,
                Text = Lang.Get("read_mode"),
                Image = Application.Current.TryFindResource("IconReadMode") as ImageSource
            };
            readMode.Executor = new DelegateCommand(async () =>
            {
                await _controlHardware.SetReadingState(readMode.IsChecked);
                InfoCollection.ReportEvent(MYouId.ReadingMode, BuriedAddressId.VelsaTecId);
            });
            readMode.InitState(async () => { return await _controlHardware.GetReadingState(); });

            var autoLight = new ModeToolButton
            {
                Id = UdiCommand.AutoLightEnableEvent,
                Text = Lang.Get("auto_light_mode"),
                Image = Application.Current.TryFindResource("IconAutoLight") as ImageSource
            };
            autoLight.Executor = new DelegateCommand(async () =>
            {
                await _controlHardware.SetAutoLightState(autoLight.IsChecked);
                InfoCollection.ReportEvent(MYouId.AutoLightMode, BuriedAddressId.VelsaTecId);
            });
            autoLight.InitState(async () => { return await _controlHardware.GetAutoLightState(); });

            // The panel order comes from these Add calls: energy, read, eye care, auto light.
            ModeToolButtons.Add(energyMode);
            ModeToolButtons.Add(readMode);
            ModeToolButtons.Add(eyeMode);
            ModeToolButtons.Add(autoLight);
            // Hardware notifications update the matching mode button: its Id is compared with the
            // event name and the JSON content gives the new state.
            _controlHardware.Notify += (sender, info) =>
            {
                // A null notification is ignored.
                if (info == null)
                {
                    return;
                }

                Log.Info($@"收到 UDI 通知, eventName : {info.EventName}, content : {info.Content}");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (var mode in ModeToolButtons)
                    {
                        // Content that fails to parse leaves the button's state unchanged.
                        if (mode.Id == info.EventName && TryGetNotifyContentState(info.Content, out bool content))
                        {
                            mode.IsChecked = content;
                        }
                    }
                });
            };
        }

        /// <summary>
        /// 获取udi通知具体内容
        /// </summary>
        private bool TryGetNotifyContentState(string content, out bool value)
        {
            try
            {
                // e.g. content {"Enable":true} yields true; a parse exception, or a null result
                // whose Enable access throws, is caught and returns false.
                var info = JsonConvert.DeserializeObject<StateInfo>(content);
                value = info.Enable;
                return true;
            }
            catch (Exception e)
            {
                Log.Info($@"反序列化通知内容 {content} 失败，原因: {e.Message}");
                value = false;
                return false;
            }
        }

        /// <summary>
        /// iot工具集合
        /// </summary>
        private void ShowIotToolButton()
        {
            // The references are copied, not the items, so these properties stay in step with
            // IotViewModel.
            DisplayIotToolInfos = IotViewModel.Instance.DisplayIotToolInfos;
            AllIotToolInfos = IotViewModel.Instance.AllIotToolInfos;
            AllUsingIotToolInfos = IotViewModel.Instance.AllUsingIotToolInfos;
        }

        #region 实现接口（供第三方调用）

        /// <summary>
        /// 添加小工具
        /// </summary>
        /// <param name="appWidgetKey">id</param>
        public void AddItem(string appWidgetKey)
        {
            // Settings are reloaded and the key is created, then both panels are republished; keys
            // that are duplicates or do not match the prefix add nothing.
            InitToolList();
            CreateItem(appWidgetKey);
            ShowMainToolBtn();
            ShowToolButton();
        }

        /// <summary>
        /// 删除工具
        /// </summary>
        /// <param name="appWidgetKey">id</param>
        public void DeleteItem(string appWidgetKey)
        {
            // Removal runs entirely on the UI thread. Tool buttons are searched first, and main
            // buttons only when no tool button matches; only the first match is removed.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var findToolButton = ToolButtons.FirstOrDefault(x => x.Id.Equals(appWidgetKey));
                if (findToolButton != null)
                {
                    ToolButtons.Remove(findToolButton);
                    if (_toolButtonDictionary.ContainsValue(findToolButton))
                    {
                        // The dictionary entry is located by button Id, which equals the key used
                        // when the button was added.
                        KeyValuePair<string, ToolButton> key = _toolButtonDictionary.FirstOrDefault(x => x.Value.Id.Equals(appWidgetKey));
                        _toolButtonDictionary.Remove(key.Key);
                    }
                }
                else
                {
                    var findMainToolButton = MainToolButtons.FirstOrDefault(x => x.Id.Equals(appWidgetKey));
                    if (findMainToolButton != null)
                    {
                        MainToolButtons.Remove(findMainToolButton);
                        if (_mainButtonDictionary.ContainsValue(findMainToolButton))
                        {
                            KeyValuePair<string, MainToolButton> key = _mainButtonDictionary.FirstOrDefault(x => x.Value.Id.Equals(appWidgetKey));
                            _mainButtonDictionary.Remove(key.Key);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 注册IGIF
        /// </summary>
        /// <param name="createRegisterMode">参数</param>
        public void CreateRegisterItem(CreateRegisterMode createRegisterMode)
        {
            // Checks run in order: empty id or exe path, already registered id, missing exe file;
            // each one logs and returns without changing anything.
            if (string.IsNullOrEmpty(createRegisterMode.Id) || string.IsNullOrEmpty(createRegisterMode.Exepath))
            {
                Log.Info($@"[Temporary]注册id或者文件执行路径为空");
                return;
            }

            if (_thirdButtonDictionary.ContainsKey(createRegisterMode.Id))
            {
                Log.Info($@"[Temporary]{createRegisterMode.Id}已经注册过");
                return;
            }

            if (!File.Exists(createRegisterMode.Exepath))
            {
                Log.Info($@"[Temporary]执行文件不存在");
                return;
            }

            ImageSource image;
            // The extension is kept on the temp copy, e.g. ".png" gives "<guid>.png", so the
            // bitmap decoder sees the right file type.
            string iconExtension = Path.GetExtension(createRegisterMode.Iconpath);
            if (File.Exists(createRegisterMode.Iconpath) && !string.IsNullOrEmpty(iconExtension))
            {
                string destFileName = Path.Combine(Service.Path.TempFolder, string.Format(@"{0:d}{1}", Guid.NewGuid(), iconExtension));
                try
                {
                    File.Copy(createRegisterMode.Iconpath, destFileName);
                    // The comparison is case-sensitive, so ".SVG" goes to the BitmapImage branch.
                    if (iconExtension.Equals(@".svg"))
                    {
                        image = SvgToDrawingImage(destFileName);
                    }
                    else
                    {
                        image = new BitmapImage(new Uri(destFileName, UriKind.RelativeOrAbsolute));
                    }
                }
                catch (Exception exception)
                {
                    // A copy or decode exception falls back to the IconDefault resource.
                    image = Application.Current.TryFindResource("IconDefault") as ImageSource;
                    Log.Info($@"拷贝注册小工具{createRegisterMode.Id}图标异常{exception}，采用默认图标");
                }
            }
            else
            {
                Log.Info($@"注册小工具{createRegisterMode.Id}图标路径异常，采用默认图标");
                image = Application.Current.TryFindResource("IconDefault") as ImageSource;
            }

            string title = createRegisterMode.Title;
            // An empty Title falls back to the localized "widget" string; if that lookup fails
            // too, only an error is logged.
            if (string.IsNullOrEmpty(title) && !Lang.TryGet("widget", out title))
            {
                Log.Error($@"[Temporary]默认小工具名称未找到");
            }

            var toolBtn = new ToolButton
            {
                Id = createRegisterMode.Id,
                Text = title,
                Image = image,
                IsNew = createRegisterMode.IsNew,
                Executor = new DelegateCommand(() =>
                {
                    OpenProcessEvent?.Invoke(this, EventArgs.Empty);
                    string param;
                    if (createRegisterMode.IsNeedPosition)
                    {
                        // e.g. Params "-m 1" with alignment Left gives "-m 1 -p Left"; empty
                        // Params gives "-p Left". Unlike the other launch commands, this one adds
                        // a -p flag.
                        param = string.IsNullOrEmpty(createRegisterMode.Params) ? $@"-p {_horizontalAlignment}" : createRegisterMode.Params + $@" -p {_horizontalAlignment}";
                    }
                    else
                    {
                        param = createRegisterMode.Params;
                    }

                    try
                    {
                        var info = new ProcessStartInfo { FileName = createRegisterMode.Exepath, Arguments = param };

                        // The working directory is the exe's folder; a null directory name becomes
                        // an empty string.
                        info.WorkingDirectory = Path.GetDirectoryName(createRegisterMode.Exepath) ?? string.Empty;
                        Log.Info("[Temporary]启动临时注册小工具参数为：" + param);
                        Process.Start(info);
                    }
                    catch (Exception e)
                    {
                        Log.Error($@"打开第三方小工具失败：{e}");
                    }
                })
            };

            // Image can be null when SVG rendering returned null, hence the null-conditional call.
            toolBtn.Image?.Freeze();
            _thirdButtonDictionary.Add(createRegisterMode.Id, toolBtn);
            // The panel is republished immediately, so the new button appears without a separate
            // refresh.
            ShowToolButton();
            Log.Info($@"id:{createRegisterMode.Id}的小工具注册成功");
        }

        /// <summary>
        /// 取消注册IGIF
        /// </summary>
        /// <param name="id">Id</param>
        public void DestroyRegisterItem(string id)
        {
            // The button is removed from the visible collection on the dispatcher and from the
            // dictionary; an unknown id is only logged.
            if (_thirdButtonDictionary.ContainsKey(id))
            {
                var removeButton = ToolButtons.FirstOrDefault(x => x.Id.Equals(id));
                if (removeButton != null)
                {
                    Application.Current.Dispatcher?.Invoke(() =>
                    {
                        ToolButtons.Remove(removeButton);
                    });
                }

                _thirdButtonDictionary.Remove(id);
                Log.Info($@"id:{id}的小工具取消注册成功");
            }
            else
            {
                Log.Info($@"未找到id:{id}的小工具");
            }
        }

        #endregion
    }
}
