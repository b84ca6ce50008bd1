/*
 * Builds the quick-tool button bar from entries stored under one registry path, using the current
 * user's entries and falling back to the machine-wide ones when the user has none. InitInfos turns
 * each entry into a button whose command reports an event, tries a shortcut and otherwise launches
 * a process. It also copies the first four buttons into a compact list. StartMonitorRegistry
 * watches the path in both hives; a change in either rebuilds the buttons on the dispatcher, and a
 * removed key restarts the monitors. AddInfo, DeleteInfo and UpdateInfo adjust single buttons by
 * Id between rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Sytazo.IO;
using Sytazo.Windows.Input;
using Microsoft.Win32;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;

namespace ResidentSideBar.UI.SideSlipBar
{
    internal class ToolViewModel : PropertyChangeNotification
    {
        private const string QuickToolInfoRegPath = "SOFTWARE\\WOW6432Node\\ResidentSideBar\\QuickTool";

        /// <summary>
        /// Result of the last start in each hive; before the first start both fields hold false and
        /// null, so the Dispose calls in StartMonitorRegistry do nothing.
        /// </summary>
        private (bool isSucceed, RegistryMonitor registryMonitor) _startLMRegistryMonitor;

        private (bool isSucceed, RegistryMonitor registryMonitor) _startCURegistryMonitor;

        public ToolViewModel()
        {
            IsShow = GetIsShow();
            Infos = new ObservableCollection<DisplayButtonInfo>();
            SmallAmountInfos = new ObservableCollection<DisplayButtonInfo>();
        }

        /// <summary>
        /// Full button list in descending Priority after InitInfos; SmallAmountInfos is filled from
        /// its first four entries.
        /// </summary>
        public ObservableCollection<DisplayButtonInfo> Infos { get; }

        public ObservableCollection<DisplayButtonInfo> SmallAmountInfos { get; private set; }

        private bool _isShow = true;

        public bool IsShow
        {
            get => _isShow;
            set
            {
                if (_isShow == value)
                {
                    return;
                }
                _isShow = value;
                RaisePropertyChanged();
            }
        }

        public bool IsRight { get; set; }

        public event EventHandler ProcessHadOpened;

        /// <summary>
        /// 添加按钮信息
        /// </summary>
        public void AddInfo(DisplayButtonInfo info)
        {
            // Adds only when no button has the same Id, so repeated calls keep a single copy;
            // neither this method nor DeleteInfo touches SmallAmountInfos.
            if (info == null) throw new ArgumentNullException(nameof(info));
            if (!Infos.Where(x => x.Id.Equals(info.Id)).Any())
            {
                Infos.Add(info);
            }
        }

        /// <summary>
        /// 删除按钮信息
        /// </summary>
        public void DeleteInfo(string id)
        {
            // Matches are copied with ToList first, because removing from the collection while
            // enumerating it would throw; every button with the Id is removed, and none when
            // nothing matches.
            foreach (var displayButtonInfo in Infos.Where(x => x.Id.Equals(id)).ToList())
            {
                Infos.Remove(displayButtonInfo);
            }
        }

        /// <summary>
        /// 获取需要隐藏的按钮的 id
        /// </summary>
        /// <returns></returns>
        public List<string> GetHideIds()
        {
            // Returns an empty list, so InitInfos hides no entries.
            return new List<string>();
        }

        /// <summary>
        /// 控制侧边栏工具条是否显示和隐藏
        /// </summary>
        /// <returns>显示：true / 隐藏 ： false</returns>
        public bool GetIsShow()
        {
            // Returns true, and the constructor reads it once to set IsShow.
            return true;
        }

        /// <summary>
        /// 获取需要置顶置顶的按钮 Id
        /// </summary>
        /// <returns>置顶按钮Ids</returns>
        public List<string> GetOrderIds()
        {
            return new List<string>();
        }

        /// <summary>
        /// CurrentUser is started first, then LocalMachine. A handler is attached only when its
        /// monitor actually started. Monitors of an earlier start are stopped first.
        /// </summary>
        public async Task StartMonitorRegistry()
        {
            // Disposing the previous monitors first keeps a restart from leaving two monitors on
            // the same hive.
            _startCURegistryMonitor.registryMonitor?.Dispose();
            _startLMRegistryMonitor.registryMonitor?.Dispose();
            _startCURegistryMonitor = await RegistryMonitorStarter.StartMonitorRegistry(QuickToolInfoRegPath, RegistryHive.CurrentUser, true);
            // When the start fails no handler is attached, so changes in that hive go unnoticed
            // until the next call.
            if (_startCURegistryMonitor.isSucceed)
            {
                _startCURegistryMonitor.registryMonitor.RegChanged += RegistryMonitor_RegChanged_CU;
            }
            
            _startLMRegistryMonitor = await RegistryMonitorStarter.StartMonitorRegistry(QuickToolInfoRegPath, RegistryHive.LocalMachine, true);
            if (_startLMRegistryMonitor.isSucceed)
            {
                _startLMRegistryMonitor.registryMonitor.RegChanged += RegistryMonitor_RegChanged;
            }
        }

        private async void RegistryMonitor_RegChanged_CU(object sender, EventArgs e)
        {
            using (var quickToolKey = Registry.CurrentUser.OpenSubKey(QuickToolInfoRegPath))
            {
                // A missing key means the watched path was deleted: the handler detaches itself
                // and restarts both monitors, and the buttons are still rebuilt afterwards.
                if (quickToolKey == null)
                {
                    _startCURegistryMonitor.registryMonitor.RegChanged -= RegistryMonitor_RegChanged_CU;
                    await StartMonitorRegistry();
                }
            }
            // After the await this can be on any thread, so the rebuild is sent to the dispatcher
            // because it changes bound collections.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                InitInfos();
            });
        }

        private async void RegistryMonitor_RegChanged(object sender, EventArgs e)
        {
            using (var quickToolKey = Registry.LocalMachine.OpenSubKey(QuickToolInfoRegPath))
            {
                if (quickToolKey == null)
                {
                    // Same recovery as the current-user handler, but for the LocalMachine key.
                    _startLMRegistryMonitor.registryMonitor.RegChanged -= RegistryMonitor_RegChanged;
                    await StartMonitorRegistry();
                }
            }
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                InitInfos();
            });
        }

        /// <summary>
        /// 初始化工具条信息
        /// </summary>
        public void InitInfos()
        {
            Infos.Clear();
            SmallAmountInfos.Clear();
            // Current-user entries take precedence as a whole: the machine-wide list is read only
            // when the user list is empty, and the two are never merged.
            List<ItemInfo> runningInfos = ViewModelHelper.GetQuickItemInfos(QuickToolInfoRegPath, RegistryHive.CurrentUser);
            if (!runningInfos.Any())
            {
                runningInfos = ViewModelHelper.GetQuickItemInfos(QuickToolInfoRegPath, RegistryHive.LocalMachine);
            }
            //按配置项的优先级排序
            IEnumerable<ItemInfo> order = ViewModelHelper.GetShowItemInfos(runningInfos, GetHideIds()).OrderByDescending(x => x.Priority);
            // Sorted by Priority, highest first; each button's command captures its own itemInfo
            // from this iteration.
            foreach (ItemInfo itemInfo in order.ToList())
            {
                DisplayButtonInfo buttonInfo = new DisplayButtonInfo
                {
                    Id = itemInfo.AppId,
                    Image = itemInfo.Image,
                    IsNew = itemInfo.IsNew,
                    Priority = itemInfo.Priority,
                    Text = itemInfo.DisplayName,
                    Executor = new DelegateCommand(() =>
                               {
                                   // The event is raised on every click, and the report is sent
                                   // when an EventId exists, before either the shortcut or the
                                   // launch is tried.
                                   ProcessHadOpened?.Invoke(this, EventArgs.Empty);
                                   if (!string.IsNullOrEmpty(itemInfo.EventId))
                                   {
                                       InfoCollection.ReportEvent(itemInfo.EventId, BuriedAddressId.VelsaTecId, string.Empty, string.Empty);
                                   }
                                   // A shortcut that is sent replaces launching the process
                                   // entirely.
                                   if (CommonSetup.TrySendShortCut(itemInfo.Shortcut))
                                   {
                                       return;
                                   }
                                   var fullParams = itemInfo.Params;
                                   if (itemInfo.IsNeedPosition)
                                   {
                                       var position = IsRight ? "Right" : "Left";
                                       // The side is appended as a final argument, e.g. Params
                                       // "-m" with IsRight true gives "-m Right"; with null Params
                                       // the result starts with a space.
                                       fullParams = fullParams + " " + position;
                                   }
                                   CommonSetup.TryOpenProcessByPath(itemInfo.ExePath, fullParams);
                               })
                };
               
                Infos.Add(buttonInfo);
            }
            
            //取前 4 个按钮作为精简列表
            const int smallCount = 4;
            // Math.Min keeps the copy in range: six buttons give four compact ones, two buttons
            // give two.
            int min = Math.Min(smallCount, Infos.Count);
            for (int i = 0; i < min; i++)
            {
                SmallAmountInfos.Add(Infos[i]);
            }
        }

        /// <summary>
        /// 更新单个按钮信息
        /// </summary>
        /// <param name="info"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void UpdateInfo(DisplayButtonInfo info)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));
            for (int i = 0; i < Infos.Count; i++)
            {
                // Every button with the same Id is replaced, not just the first.
                if (Infos[i].Id.Equals(info.Id))
                {
                    Infos[i] = info;
                    // The compact bar holds the first buttons of Infos, in the same order.
                    if (i < SmallAmountInfos.Count)
                    {
                        SmallAmountInfos[i] = info;
                    }
                }
            }
        }
    }
}
