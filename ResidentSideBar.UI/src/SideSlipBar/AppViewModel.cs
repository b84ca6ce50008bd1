/*
 * Keeps the quick-app button lists shown in the side bar in step with the QuickApp registry key
 * and with show or hide commands arriving through the event aggregator. StartMonitorRegistry is
 * the entry point: its first call subscribes to the parent key in both hives, then it replaces the
 * QuickApp monitor for the requested hive. When the parent key changes, that hive's QuickApp
 * monitor is rebuilt. Any change then calls InitInfos on the UI thread, which rebuilds Infos and
 * its first-four copy SmallAmountInfos. Each button either runs a supplied command or sends a
 * shortcut or starts a process.
 */
using Sytazo.IO;
using ResidentSideBar.Api;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 操作应用信息数组的领域模型
    /// </summary>
    internal class AppViewModel : PropertyChangeNotification
    {
        #region 字段
        bool _isShow = true;
        /// <summary>
        /// QuickApp key read by InitInfos and watched with a per-hive monitor; its parent below is
        /// watched for changes in either hive.
        /// </summary>
        const string QuickAppInfoRegPath = @"SOFTWARE\WOW6432Node\ResidentSideBar\QuickApp";
        const string QuickAppInfoRegParentPath = @"SOFTWARE\WOW6432Node\ResidentSideBar";

        /// <summary>
        /// Start result and monitor for the LocalMachine QuickApp key; StartMonitorRegistry
        /// disposes and replaces it on every call for that hive.
        /// </summary>
        private (bool, RegistryMonitor) _startLMRegistryMonitor;

        private (bool, RegistryMonitor) _startCURegistryMonitor;
        /// <summary>
        /// 常驻应用注册表监控的状态（是否已经启动）
        /// </summary>
        bool _residentAppRegMonitorIsReady;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public AppViewModel()
        {
            // Each handler marshals onto the UI dispatcher because setting IsShow raises
            // PropertyChanged for the bound view.
            Service.EventAggregator.Subscribe(Command.ShowQuickAppTab, (sender, args) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return IsShow = true;
                });
            });
            Service.EventAggregator.Subscribe(Command.HideQuickAppTab, (sender, args) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return IsShow = false;
                });
            });
            Service.EventAggregator.Subscribe<RecoverOperationArgs>((sender, args) =>
            {
                Application.Current.Dispatcher?.Invoke(() =>
                {
                    // Only a recover action of the show/hide quick-app type brings the tab back;
                    // other recover actions are ignored.
                    if (MutualKey.ShowHideQuickAppTab.Equals(args.ActionType))
                    {
                        IsShow = true;
                    }
                });
            });
            // GetIsShow returns true and the field already starts true, so this raises no change
            // notification.
            IsShow = GetIsShow();
            Infos = new ObservableCollection<DisplayButtonInfo>();
            SmallAmountInfos = new ObservableCollection<DisplayButtonInfo>();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 应用信息下拉列表视图的数据源。
        /// </summary>
        public ObservableCollection<DisplayButtonInfo> Infos { get; private set; }
        /// <summary>
        /// 快捷应用小于四个的应用信息下拉列表视图的数据源。
        /// </summary>
        public ObservableCollection<DisplayButtonInfo> SmallAmountInfos { get; private set; }
        /// <summary>
        /// 是否需要显示下拉列表
        /// </summary>
        public bool IsShow
        {
            get => _isShow;
            set
            {
                // Skipping equal values avoids a PropertyChanged event when nothing changed.
                if (_isShow == value)
                {
                    return;
                }

                _isShow = value;
                RaisePropertyChanged(nameof(IsShow));
            }
        }
        /// <summary>
        /// 是否在右侧显示
        /// </summary>
        public bool IsRight { get; set; }
        #endregion

        #region 暴露的方法
        /// <summary>
        /// 添加应用信息。
        /// </summary>
        /// <param name="info">要添加的应用信息。</param>
        /// <exception cref="ArgumentNullException">当<paramref name="info"/>对象空引用时抛出。</exception>
        public void AddInfo(DisplayButtonInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            // An info whose Id is already present is ignored, so Infos holds at most one entry per
            // Id.
            if (!Infos.Where(x => x.Id.Equals(info.Id)).Any())
            {
                Infos.Add(info);
            }
        }

        /// <summary>
        /// 删除与指定标识匹配的应用信息。
        /// </summary>
        /// <param name="id">应用的标识。</param>
        public void DeleteInfo(string id)
        {
            // ToList takes a snapshot first, because removing from the collection while the Where
            // query enumerates it would throw.
            foreach (var info in Infos.Where(x => x.Id.Equals(id)).ToList())
            {
                Infos.Remove(info);
            }
        }

        /// <summary>
        /// 获取隐藏的应用标识的有序集合。
        /// </summary>
        /// <returns>隐藏的应用标识的有序集合。</returns>
        public List<string> GetHideIds()
        {
            // Returns a new empty list on each call, so InitInfos passes no hidden ids to the
            // filter.
            return new List<string>();
        }

        public bool GetIsShow()
        {
            return true;
        }

        /// <summary>
        /// 获取可显示的应用标识的有序集合。
        /// </summary>
        /// <returns>可显示的应用标识的有序集合。</returns>
        public List<string> GetOrderIds()
        {
            return new List<string>();
        }

        ///写注册表的应用程序和读注册表的应用程序必须保持同一个编码格式否则将会出现无法读取的现象
        /// <summary>
        ///这里再监控QuickAppInfo下的目录改变情况
        /// </summary>
        private async Task MonitorResidentReg()
        {
            (bool, RegistryMonitor) startMonitorResult = await RegistryMonitorStarter.StartMonitorRegistry(QuickAppInfoRegParentPath, Microsoft.Win32.RegistryHive.CurrentUser, false);
            // Item1 tells whether the monitor started; the handler is attached only then. These
            // parent monitors are not kept in fields, only subscribed.
            if (startMonitorResult.Item1)
            {
                startMonitorResult.Item2.RegChanged += RegistryMonitor_RegChanged_CU;
            }
            startMonitorResult = await RegistryMonitorStarter.StartMonitorRegistry(QuickAppInfoRegParentPath, Microsoft.Win32.RegistryHive.LocalMachine, false);
            if (startMonitorResult.Item1)
            {
                startMonitorResult.Item2.RegChanged += ResidentAppRegMonitor_RegChanged;
            }
        }
        /// <summary>
        /// 当前用户注册表改变事件回调
        /// </summary>
        private async void RegistryMonitor_RegChanged_CU(object sender, EventArgs e)
        {
            Log.Info("CU_QuickAppInfoRegParentPath  这里改变");
            // Rebuilds the CurrentUser QuickApp monitor, then reloads the lists on the UI thread.
            await StartMonitorRegistry(Microsoft.Win32.RegistryHive.CurrentUser);
            Application.Current.Dispatcher.Invoke(InitInfos);
        }
        /// <summary>
        /// 高权限注册表改变事件回调
        /// </summary>
        private async void ResidentAppRegMonitor_RegChanged(object sender, EventArgs e)
        {
            Log.Info("LM_QuickAppInfoRegParentPath  这里改变");
            // Uses the default hive, LocalMachine.
            await StartMonitorRegistry();
            Application.Current.Dispatcher.Invoke(InitInfos);
        }
        public async Task StartMonitorRegistry(Microsoft.Win32.RegistryHive registryHive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // The flag is set before the await, so parent monitors are subscribed at most once
            // even if another call arrives while this one is waiting.
            if (!_residentAppRegMonitorIsReady)
            {
                _residentAppRegMonitorIsReady = true;
                await MonitorResidentReg();
            }
            (bool, RegistryMonitor) monitorResult = registryHive == Microsoft.Win32.RegistryHive.CurrentUser ? _startCURegistryMonitor : _startLMRegistryMonitor;
            if (monitorResult.Item2 != null)
            {
                // Detaching before disposing keeps the old monitor from triggering further
                // reloads.
                monitorResult.Item2.RegChanged -= RegistryMonitor_RegChanged;
            }
            monitorResult.Item2?.Dispose();
            monitorResult = await RegistryMonitorStarter.StartMonitorRegistry(QuickAppInfoRegPath, registryHive, true);
            // A failed start is still stored below; the null checks above then tolerate a slot
            // with no monitor on the next call.
            if (monitorResult.Item1)
            {
                monitorResult.Item2.RegChanged += RegistryMonitor_RegChanged;
            }
            if (registryHive == Microsoft.Win32.RegistryHive.CurrentUser)
            {
                _startCURegistryMonitor = monitorResult;
            }
            else
            {
                _startLMRegistryMonitor = monitorResult;
            }

            // Forces a full collection, waits for pending finalizers, then collects again so
            // objects released by those finalizers are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Raised by a generated button command when clicked, before any shortcut or process launch
        /// is attempted.
        /// </summary>
        public event EventHandler ProcessHadOpened;
        #endregion

        #region 私有方法
        /// <summary>
        /// 快捷应用注册表改变事件回调
        /// </summary>
        private void RegistryMonitor_RegChanged(object sender, EventArgs e)
        {
            Log.Info("QuickAppInfoRegPath  这里改变");
            Application.Current.Dispatcher.Invoke(InitInfos);
        }
        /// <summary>
        /// 对界面显示的数据进行初始化
        /// </summary>
        public void InitInfos()
        {
            Console.WriteLine("开始初始化QuickAppInfo的数据");
            // Both lists are emptied first, so a reload replaces rather than appends.
            Infos.Clear();
            SmallAmountInfos.Clear();

            List<ItemInfo> itemInfos = ViewModelHelper.GetQuickItemInfos(QuickAppInfoRegPath, Microsoft.Win32.RegistryHive.CurrentUser);
            Log.Info($"从CurrentUser读到的内容：{itemInfos.Count}");
            // CurrentUser entries take precedence; LocalMachine is read only when CurrentUser
            // yields none.
            if (!itemInfos.Any())
            {
                itemInfos = ViewModelHelper.GetQuickItemInfos(QuickAppInfoRegPath, Microsoft.Win32.RegistryHive.LocalMachine);
                Log.Info($"从LocalMachine读到的内容：{itemInfos.Count}");
            }

            // Special items are derived from the items already read and appended to the same list.
            itemInfos.AddRange(ViewModelHelper.GetSpecialQuickItemsInfo(itemInfos));
            //筛选要隐藏的
            List<ItemInfo> showItemInfos = ViewModelHelper.GetShowItemInfos(itemInfos, GetHideIds());
            // OrderByDescending is stable, so priorities 1, 5, 5 become 5, 5, 1 with the two 5s in
            // their original order.
            showItemInfos = showItemInfos.OrderByDescending(x => x.Priority).ToList();
            Log.Info($"showItemInfos:{showItemInfos.Count}");
            foreach (var itemInfo in showItemInfos)
            {
                var buttonInfo = new DisplayButtonInfo
                {
                    Id = itemInfo.AppId,
                    Image = itemInfo.Image,
                    IsNew = itemInfo.IsNew,
                    Priority = itemInfo.Priority,
                    Text = itemInfo.DisplayName,
                };
                // A supplied command is used as is; otherwise a command is built that reports,
                // then tries a shortcut, then falls back to launching a process.
                if (itemInfo.Command != null)
                {
                    buttonInfo.Executor = itemInfo.Command;
                }
                else
                {
                    buttonInfo.Executor = new Sytazo.Windows.Input.DelegateCommand(() =>
                    {
                        ProcessHadOpened?.Invoke(this, EventArgs.Empty);
                        // The event is reported only when the item has an EventId.
                        if (!string.IsNullOrEmpty(itemInfo.EventId))
                        {
                            InfoCollection.ReportEvent(itemInfo.EventId, BuriedAddressId.VelsaTecId, "", "");
                        }
                        if (!CommonSetup.TrySendShortCut(itemInfo.Shortcut))
                        {
                            string orgParams = itemInfo.Params;
                            // IsRight is read at click time, not when the list is built; Params
                            // "-a" with IsRight true becomes "-a Right".
                            if (itemInfo.IsNeedPosition)
                            {
                                string position = IsRight ? "Right" : "Left";
                                orgParams += " " + position;
                            }

                            CommonSetup.TryOpenProcessByPath(itemInfo.ExePath, orgParams);
                        }
                    });
                }
                Infos.Add(buttonInfo);
            }
            Log.Info($"总共添加{Infos.Count}个快捷应用");

            // Copies at most the first four buttons, sharing the same objects: six buttons give
            // four, two give two.
            for (int i = 0; i < 4 && i < Infos.Count; i++)
            {
                SmallAmountInfos.Add(Infos[i]);
            }
        }

        /// <summary>
        /// 更新应用信息。
        /// 如果在应用信息列表中不存在标识匹配的应用信息，不做任何修改。
        /// </summary>
        /// <param name="info">最新的应用信息。</param>
        /// <exception cref="ArgumentNullException">当info为空引用时抛出此异常。</exception>
        public void UpdateInfo(DisplayButtonInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            // Every entry with a matching Id is replaced in place, each raising a replace
            // notification; with no match the list is left unchanged.
            for (int i = 0; i < Infos.Count; i++)
            {
                if (Infos[i].Id.Equals(info.Id))
                {
                    Infos[i] = info;
                }
            }
        }
        #endregion
    }
}
