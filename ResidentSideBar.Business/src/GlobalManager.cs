/*
 * Runs the sidebar's global button area, which has two kinds of button. Buttons defined under the
 * LocalMachine app-tools registry key are built by AddStaticGlobalButton, and all of them are
 * rebuilt whenever that key changes. Sessions add and remove their own buttons through
 * AddGlobalButton and the two delete methods. The manager never holds any UI itself; it raises
 * AddGlobalButtonEvent with a button object, or DeleteGlobalButtonEvent with an id, and a listener
 * shows or drops the button. A click on a registry button starts that tool's executable with the
 * click data as JSON, and a click on a session button sends the JSON back to the owning session.
 * Window visibility comes from a second registry key and from per-session hide and show requests,
 * joined through _hideWindowSessionId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Sytazo.IO;
using Sytazo.Windows.Input;
using Microsoft.Win32;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Api;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;
using Path = System.IO.Path;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 全局按钮管理类
    /// </summary>
    public class GlobalManager : IGlobalManager
    {
        /// <summary>
        /// Returned as the id whenever AddGlobalButton fails, and rejected by DeleteByButtonId.
        /// Stored ids are GUID strings, so it never names a stored button.
        /// </summary>
        private const string InvalidButtonId = "_INVALID_BUTTON_";
        //监测应用工具的注册表路径
        private const string RegistryPath = "SOFTWARE\\SOLLEVO\\AppTools";
        /// <summary>
        /// The second watched key; any change under it makes ShowSidebar_RegChanged read the show
        /// setting again.
        /// </summary>
        private const string SettingsRegistryPath = "Software\\Common\\Settings\\Configs";

        public ISessionManager SessionManager
        {
            get => _sessionManager;
            // Assigning the same non-null instance returns early; any other value, null included,
            // replaces the stored manager.
            set
            {
                if (SessionManager != null && (SessionManager == value))
                {
                    return;
                }
                _sessionManager = value;
            }
        }
        /// <summary>
        /// 永久注册的按钮（带UI展示）集合
        /// </summary>
        private readonly List<string> _staticButtonIdList = new List<string>();

        /// <summary>
        /// 添加全局按钮事件
        /// </summary>
        public event EventHandler<ISideBarButtonBase> AddGlobalButtonEvent;

        /// <summary>
        /// 删除全局按钮事件
        /// </summary>
        public event EventHandler<string> DeleteGlobalButtonEvent;

        public event EventHandler GlobalBtnClicked;
        public event EventHandler<bool> ChangeWindowVisibility;

        /// <summary>
        /// Item1 tells whether the monitor started and Item2 is the monitor; RegisterControl
        /// replaces both pairs.
        /// </summary>
        private (bool, RegistryMonitor) _appToolsMonitorResult;

        private (bool, RegistryMonitor) _showSettingsMonitorResult;

        private ISessionManager _sessionManager;

        /// <summary>
        /// 存放已经添加的全局按钮 key：buttonId value：sessionId
        /// </summary>
        private readonly Dictionary<string, string> _globalDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Gets one entry per HideSideBarWindow call, so a session that hides twice appears twice.
        /// While any entry remains, a registry change asking to show the window is ignored.
        /// </summary>
        private List<string> _hideWindowSessionId = new List<string>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sessionManager"></param>
        public GlobalManager(ISessionManager sessionManager)
        {
            SessionManager = sessionManager;
            // RegisterControl is not awaited, so the registry monitors start in the background and
            // the constructor returns before their handlers are attached.
            RegisterControl();
        }

        /// <summary>
        /// 监测注册表
        /// </summary>
        /// <returns></returns>
        private async Task RegisterControl()
        {
            // Both keys are watched in the LocalMachine hive with the same options; a monitor's
            // handler is attached only when it started. Monitors of an earlier call are stopped.
            _appToolsMonitorResult.Item2?.Dispose();
            _showSettingsMonitorResult.Item2?.Dispose();
            _appToolsMonitorResult = await RegistryMonitorStarter.StartMonitorRegistry(RegistryPath, RegistryHive.LocalMachine, true);
            if (_appToolsMonitorResult.Item1)
            {
                _appToolsMonitorResult.Item2.RegChanged += RegistryMonitor_RegChanged;
            }
            _showSettingsMonitorResult = await RegistryMonitorStarter.StartMonitorRegistry(SettingsRegistryPath, RegistryHive.LocalMachine, true);
            if (_showSettingsMonitorResult.Item1)
            {
                _showSettingsMonitorResult.Item2.RegChanged += ShowSidebar_RegChanged;
            }
        }

        private void ShowSidebar_RegChanged(object sender, EventArgs e)
        {
            var isShowWindow = AppInteraction.IsShowWindow();
            // A show request is dropped while some session still holds the window hidden, but a
            // hide request always passes through. Example: session A hid the window and the key
            // then changes to show; nothing is raised until A calls ShowSlideBarWindow.
            if (isShowWindow && _hideWindowSessionId.Any())
            {
                return;
            }
            ChangeWindowVisibility?.Invoke(this, isShowWindow);
        }
        /// <summary>
        /// Reads the registry again on every access, so two uses in one method can see different
        /// lists.
        /// </summary>
        public string[] AppTools => RegistryHelper.GetAllAppTools();

        private async void RegistryMonitor_RegChanged(object sender, EventArgs e)
        {
            // If the watched key itself is gone, the old handler is detached and RegisterControl
            // disposes both monitors and starts them again before the buttons are rebuilt.
            if (Registry.LocalMachine.OpenSubKey(RegistryPath) == null)
            {
                _appToolsMonitorResult.Item2.RegChanged -= RegistryMonitor_RegChanged;
                await RegisterControl();
            }

            // Every change rebuilds the whole registry button set: each old id is announced for
            // deletion, the id list is emptied, and AddStaticGlobalButton creates new buttons with
            // new GUID ids.
            foreach (string sideBarButton in _staticButtonIdList)
            {
                DeleteGlobalButtonEvent?.Invoke(this, sideBarButton);
            }
            _staticButtonIdList.Clear();
            AddStaticGlobalButton();
        }

        /// <summary>
        /// 添加永久注册的全局按钮
        /// </summary>
        public void AddStaticGlobalButton()
        {
            // Returns without raising anything when the registry yields no tool list.
            if (AppTools == null)
            {
                return;
            }

            // dictionary holds the tools with a numeric index, keyed by their final position. list
            // keeps the tools without a usable index, in registry order, and they are raised after
            // all indexed ones.
            Dictionary<int, SideBarButtonBase> dictionary = new Dictionary<int, SideBarButtonBase>();
            List<SideBarButtonBase> list = new List<SideBarButtonBase>();
            foreach (string appTool in AppTools)
            {
                // This plain instance remains the button only when buttonType is not numeric,
                // because the switch below is then skipped.
                SideBarButtonBase btn = new SideBarButtonBase();
                string buttonType = RegistryHelper.GetAppToolsInfo("buttonType", appTool);
                if (string.IsNullOrEmpty(buttonType))
                {
                    Log.Info($"{appTool}按钮类型为空，注册失败");
                    continue;
                }

                // 0 makes a trigger button and 1 a switch button; any other number drops the tool.
                if (int.TryParse(buttonType, out int type))
                {
                    switch (type)
                    {
                        case 0:
                            btn = new DisplayTriggerBtnItem();
                            break;
                        case 1:
                            btn = new DisplaySwitchBtnItem();
                            break;
                        default:
                            Log.Info($"{appTool}按钮类型未知，注册失败");
                            continue;
                    }
                }


                string resourcesFilePath = RegistryHelper.GetAppToolsInfo("resources", appTool);
                if (!Directory.Exists(resourcesFilePath))
                {
                    Log.Info($"{appTool}资源文件夹不存在，注册失败");
                    continue;
                }

                string appName = RegistryHelper.GetAppToolsInfo("appName", appTool);
                //通过xx_sideslipbar_normal.png和xx_sideslipbar_press.png拼出按钮的正常态和按下态图片
                string normalImagePath = Path.Combine(resourcesFilePath, $"{appName}_sideslipbar_normal.png");
                string pressImagePath = Path.Combine(resourcesFilePath, $"{appName}_sideslipbar_press.png");
                if (!File.Exists(normalImagePath) || !File.Exists(pressImagePath))
                {
                    Log.Info($"{appTool}按钮图片资源不存在，注册失败");
                    continue;
                }

                // The button loads copies placed in the temp folder under fresh GUID names, not
                // the files in the tool's resource folder. If either copy fails, the tool is
                // skipped.
                string copiedNormalImagePath = Path.Combine(Service.Path.TempFolder,
                    $"{Guid.NewGuid():d}{Path.GetExtension(normalImagePath)}");
                string copiedPressImagePath = Path.Combine(Service.Path.TempFolder,
                    $"{Guid.NewGuid():d}{Path.GetExtension(pressImagePath)}");
                try
                {
                    File.Copy(normalImagePath, copiedNormalImagePath);
                    File.Copy(pressImagePath, copiedPressImagePath);
                }
                catch (Exception e)
                {
                    Log.Error($"增加永久注册的全局按钮复制文件时出现异常:{e}");
                    continue;
                }

                string actualExePath = RegistryHelper.GetAppToolsInfo("actualExePath", appTool);
                string param = RegistryHelper.GetAppToolsInfo("params", appTool);

                btn.ButtonId = Guid.NewGuid().ToString();
                btn.NormalImage = new BitmapImage(new Uri(copiedNormalImagePath, UriKind.RelativeOrAbsolute));
                btn.PressImage = new BitmapImage(new Uri(copiedPressImagePath, UriKind.RelativeOrAbsolute));
                // On click, the handler raises GlobalBtnClicked, reads the click data from the
                // element, and starts the tool's exe. The start argument is the registry params, a
                // space, then the JSON: params "-a" gives "-a " followed by the JSON, and a null
                // params leaves only the leading space.
                btn.Executor = new DelegateCommand<FrameworkElement>(element =>
                {
                    GlobalBtnClicked?.Invoke(this, EventArgs.Empty);

                    var data = new CallbackData
                    {
                        DataModel = ElementHelper.GetCallbackData(element)
                    };

                    string startArg = param + " " + Serializer.ToJson(data);

                    CommonSetup.TryOpenProcessByPath(actualExePath, startArg);
                });

                // The id is recorded before the index check, so the next rebuild removes buttons
                // both with and without an index.
                _staticButtonIdList.Add(btn.ButtonId);
                string sortStr = RegistryHelper.GetAppToolsInfo("index", appTool);
                if (string.IsNullOrEmpty(sortStr) || !int.TryParse(sortStr, out int sort))
                {
                    list.Add(btn);
                    continue;
                }

                // A taken index moves up until it is free, so registry indices 2, 2, 3 become
                // positions 2, 3, 4 in the order they are read.
                while (dictionary.TryGetValue(sort, out var _))
                {
                    sort++;
                }

                dictionary.Add(sort, btn);
            }

            // Indexed buttons are raised in ascending position, then the unindexed ones in the
            // order they were read.
            List<KeyValuePair<int, SideBarButtonBase>> sortList = dictionary.ToList();
            sortList.Sort((x, y) => x.Key.CompareTo(y.Key));
            foreach (KeyValuePair<int, SideBarButtonBase> keyValuePair in sortList)
            {
                AddGlobalButtonEvent?.Invoke(this, keyValuePair.Value);
            }

            foreach (var sideBarButtonBase in list)
            {
                AddGlobalButtonEvent?.Invoke(this, sideBarButtonBase);
            }
        }

        /// <summary>
        /// 增加全局按钮的方法
        /// </summary>
        /// <param name="sessionId">应用会话id</param>
        /// <param name="content">
        /// 增加按钮内容
        /// </param>
        /// <returns>(全局区按钮id，返回信息)</returns>
        public (string, string) AddGlobalButton(string sessionId, string content)
        {
            // Checks the type and both image paths and copies the images. Only then does it assign
            // a GUID id, record it for the calling session and raise AddGlobalButtonEvent. Every
            // failure returns InvalidButtonId with a reason and records nothing.
            var globalButton = Serializer.ToObject<AddButton>(content);

            SideBarButtonBase globalBtn;
            //判断按钮类型，创建对应的按钮
            if (globalButton.Button.ButtonType == ButtonType.TriggerButton)
                globalBtn = new DisplayTriggerBtnItem();
            else if (globalButton.Button.ButtonType == ButtonType.SwitchButton)
                globalBtn = new DisplaySwitchBtnItem();
            else
            {
                return (InvalidButtonId, "ButtonType is error");
            }

            if (globalButton.Button.Resources == null)
            {
                return (InvalidButtonId, "button resources not found");
            }

            // A missing Normal or Highlight entry leaves its path null; File.Exists returns false
            // for null, so this ends in the same not-found reply.
            globalButton.Button.Resources.TryGetValue(ButtonState.Normal, out var normalPath);
            globalButton.Button.Resources.TryGetValue(ButtonState.Highlight, out var pressPath);
            if (!File.Exists(normalPath) || !File.Exists(pressPath))
            {
                return (InvalidButtonId, "button resources not found");
            }

            string copiedNormalImagePath = Path.Combine(Service.Path.TempFolder, $"{Guid.NewGuid():d}{Path.GetExtension(normalPath)}");
            string copiedPressImagePath = Path.Combine(Service.Path.TempFolder, $"{Guid.NewGuid():d}{Path.GetExtension(pressPath)}");
            try
            {
                File.Copy(normalPath, copiedNormalImagePath);
                File.Copy(pressPath, copiedPressImagePath);
            }
            catch (Exception e)
            {
                Log.Error($"增加全局按钮复制文件时出现异常:{e}");
                return (InvalidButtonId, "copy button resources file error");
            }

            string buttonId = Guid.NewGuid().ToString();

            globalBtn.ButtonId = buttonId;
            globalBtn.NormalImage = new BitmapImage(new Uri(copiedNormalImagePath, UriKind.RelativeOrAbsolute));
            globalBtn.PressImage = new BitmapImage(new Uri(copiedPressImagePath, UriKind.RelativeOrAbsolute));

            // Clicks go back only to the session that added the button, as a JSON callback through
            // SessionManager.
            globalBtn.Executor = new DelegateCommand<FrameworkElement>(element =>
            {
                GlobalBtnClicked?.Invoke(this, EventArgs.Empty);

                var data = new CallbackData
                {
                    DataModel = ElementHelper.GetCallbackData(element)
                };

                SessionManager.SendCallback(Serializer.ToJson(data), sessionId);
            });
            // This ownership record is what DeleteByButtonId and DeleteBySessionId check.
            _globalDictionary.Add(buttonId, sessionId);
            AddGlobalButtonEvent?.Invoke(this, globalBtn);
            Log.Info("添加全局区按钮结束，准备返回");
            return (buttonId, string.Empty);
        }

        /// <summary>
        /// 通过buttonID删除按钮
        /// </summary>
        /// <param name="sessionId">应用id</param>
        /// <param name="content">buttonid</param>
        /// <param name="message">清除按钮结果</param>
        /// <returns></returns>
        public bool DeleteByButtonId(string sessionId, string content, out string message)
        {
            // Only the session recorded for the id may delete the button. An unknown id and an id
            // owned by another session get the same not-found reply.
            var removeButton = Serializer.ToObject<RemoveButton>(content);
            if (string.IsNullOrEmpty(removeButton.ButtonId) || removeButton.ButtonId.Equals(InvalidButtonId))
            {
                message = "buttonId is NullOrEmpty or invalid";
                return false;
            }
            //从存放已经添加的全局按钮的字典里面根据buttontid获取sessionId
            _globalDictionary.TryGetValue(removeButton.ButtonId, out var id);
            //判断根据buttonid获取到的SessionId与传入的SessionId是否匹配
            if (string.IsNullOrEmpty(id) || !id.Equals(sessionId))
            {
                message = "buttonId not found";
                return false;
            }
            Log.Info($"删除Id为{removeButton.ButtonId},会话为id为{sessionId}的全局按钮");
            // The deletion is announced before the record is removed; on success the message is
            // empty.
            DeleteGlobalButtonEvent?.Invoke(this, removeButton.ButtonId);
            _globalDictionary.Remove(removeButton.ButtonId);
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// 通过会话ID删除按钮
        /// </summary>
        /// <param name="sessionId"></param>
        public void DeleteBySessionId(string sessionId)
        {
            //删除某个会话Id创建的全局按钮
            Log.Info($"删除会话Id为{sessionId}的全局按钮");
            // A null or empty session id removes nothing.
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }
            // The matches are copied with ToList first, because removing from a Dictionary while
            // enumerating it throws.
            List<KeyValuePair<string, string>> temp = _globalDictionary.Where((x => x.Value.Equals(sessionId))).ToList();
            foreach (KeyValuePair<string, string> pair in temp)
            {
                DeleteGlobalButtonEvent?.Invoke(this, pair.Key);
                _globalDictionary.Remove(pair.Key);
                Log.Info($"删除id为{pair.Value}的按钮");
            }
        }

        public (string, string) HideSideBarWindow(string sessionId)
        {
            // Always succeeds and always raises a hide, even when this session has already hidden
            // the window.
            _hideWindowSessionId.Add(sessionId);
            Log.Info($"[Scene][lock]窗口被隐藏：hide;所属会话：{sessionId}");
            ChangeWindowVisibility?.Invoke(this, false);

            return ("success", string.Empty);
        }

        public (string, string) ShowSlideBarWindow(string sessionId)
        {
            // Only a session that hid the window can show it. Each call removes one of its
            // entries, so it must call once per earlier hide. The show is raised even while other
            // sessions still hold entries.
            if (_hideWindowSessionId.Contains(sessionId))
            {
                Log.Info($"[Scene][unlock]窗口被显示：show;所属会话：{sessionId}");
                ChangeWindowVisibility?.Invoke(this, true);
                _hideWindowSessionId.Remove(sessionId);

                return ("success", string.Empty);
            }

            return ("faild", $"{sessionId} not hide window");
        }
    }
}
