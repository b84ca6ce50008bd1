/*
 * Turns the device lists reported by a LightIotService into three UI collections held by one
 * shared instance. Each DeviceChanged report is converted to IotToolInfo items on the reporting
 * thread. The items are then passed to the dispatcher, which rebuilds the collapsed display list
 * first and then the full and in-use lists. Every report clears and refills all three collections,
 * so they hold only the latest report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Sytazo.IO;
using Sytazo.Windows.Input;
using ResidentSideBar.Business;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Business.LightIot;
using ResidentSideBar.Util;

namespace ResidentSideBar.UI.SideSlipBar
{
    internal class IotViewModel
    {
        /// <summary>
        /// Single shared instance created when the type is first used; the constructor is private,
        /// so every caller sees the same collections and the same service subscription.
        /// </summary>
        public static IotViewModel Instance = new IotViewModel();

        private const string DeviceOff = "OFF";

        public ObservableCollection<IotToolInfo> DisplayIotToolInfos { get; set; }

        public event EventHandler ProcessOpened;

        private readonly LightIotService _iotService;

        public ObservableCollection<IotToolInfo> AllUsingIotToolInfos { get; set; }

        public ObservableCollection<IotToolInfo> AllIotToolInfos { get; set; }

        private IotViewModel()
        {
            _iotService = new LightIotService();
            // Subscribing before Init lets a report raised during Init reach the handler, and the
            // collections are created before Init runs, so the handler finds them ready.
            _iotService.DeviceChanged += IotService_OnDeviceChanged;
            DisplayIotToolInfos = new ObservableCollection<IotToolInfo>();
            AllIotToolInfos = new ObservableCollection<IotToolInfo>();
            AllUsingIotToolInfos = new ObservableCollection<IotToolInfo>();
            _iotService.Init();
        }

        /// <summary>
        /// Maps each reported device to an item with IsEnabled false; devices without a Sid are
        /// logged and dropped, so the result can be shorter than the input, or empty.
        /// </summary>
        private List<IotToolInfo> GetIotToolInfos(List<DeviceInfo> deviceInfos)
        {
            List<IotToolInfo> iotToolInfos = new List<IotToolInfo>();
            foreach (DeviceInfo deviceInfo in deviceInfos)
            {
                if (string.IsNullOrEmpty(deviceInfo.Sid))
                {
                    Log.Info("获取到的设备 Sid 为空或空字符串,与协议规定不符合，不进行处理");
                    continue;
                }

                // 如果设备连接状态为 "OFF"，说明是未使用，否则为使用状态
                bool isUsing = !string.IsNullOrEmpty(deviceInfo.ConnectState) &&
                               !deviceInfo.ConnectState.ToUpper().Equals(DeviceOff);
                // ConnectState is compared after ToUpper, so "off" also counts as unused; a null
                // or empty state counts as unused too, and any other value such as "ON" counts as
                // in use.
                IotToolInfo iotToolInfo = new IotToolInfo
                {
                    IsUsing = isUsing,
                    Id = deviceInfo.Sid,
                    GroupName = deviceInfo.Product,
                    Image = GetImageSource(deviceInfo.Product),
                    IsEnabled = false,
                    Priority = GetPriority(deviceInfo.Product)
                };
                iotToolInfos.Add(iotToolInfo);
            }

            return iotToolInfos;
        }

        /// <summary>
        /// 获取优先级
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        private int GetPriority(string product)
        {
            // Known product names rank from 60 down to 10; any other name, null included, falls to
            // the default of 0.
            switch (product)
            {
                case "wisdom_platform":
                    return 60;
                case "visual_presenter":
                    return 50;
                case "smartpen":
                    return 40;
                case "voice_microphone":
                    return 30;
                case "speaker":
                    return 20;
                case "exceed_share":
                    return 10;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 更新设备信息
        /// </summary>
        /// <param name="toolInfos"></param>
        private void UpdateDisplayToolInfos(List<IotToolInfo> toolInfos)
        {
            // Rebuilt from scratch on every report: one representative per GroupName, the first
            // three after sorting, plus a more button when further groups remain.
            DisplayIotToolInfos.Clear();
            // 同一类设备，只保留优先显示的，其它折叠起来
            List<IotToolInfo> displayDevices = new List<IotToolInfo>();
            foreach (var groupDevice in toolInfos.GroupBy(x => x.GroupName))
            {
                // Within a group the first in-use device wins, otherwise the first device in
                // report order; e.g. a group reported as [unused A, using B, using C] shows B.
                IotToolInfo deviceUsingToolInfo = groupDevice.FirstOrDefault(x => x.IsUsing) ?? groupDevice.FirstOrDefault();
                displayDevices.Add(deviceUsingToolInfo);
            }

            // 排序
            displayDevices.Sort();
            // Sorting relies on IotToolInfo's own ordering; at most three entries are copied, so
            // five groups give three items here plus the more button, four in total.
            for (int i = 0; i < displayDevices.Count && i < 3; i++)
            {
                DisplayIotToolInfos.Add(displayDevices[i]);
            }

            // 如果设备数量大于 3，显示 其它设备() 按钮
            if (displayDevices.Count > 3)
            {
                // The more entry has no Id or GroupName and is the only enabled item in the list.
                var moreInfo = new IotToolInfo
                {
                    Image = Application.Current.TryFindResource("IotMore") as System.Windows.Media.ImageSource,
                    IsEnabled = true,
                    IsUsing = false,
                    Executor = new DelegateCommand(() =>
                                {
                                    // The target is read from the registry each time the command
                                    // runs, so a changed entry takes effect without a rebuild;
                                    // when no entry is found the command does nothing.
                                    ItemInfo itemInfo = ViewModelHelper.GetLooseItemInfo(RegConfig.IotMoreRegPath);
                                    if (itemInfo != null)
                                    {
                                        CommonSetup.TryOpenProcessByPath(itemInfo.ExePath, itemInfo.Params);
                                        // Raised after the launch attempt whatever its outcome,
                                        // since the launch result is not checked.
                                        ProcessOpened?.Invoke(this, EventArgs.Empty);
                                        if (!string.IsNullOrEmpty(itemInfo.EventId))
                                        {
                                            InfoCollection.ReportEvent(itemInfo.EventId, BuriedAddressId.VelsaTecId, string.Empty, string.Empty);
                                        }
                                    }
                                })
                };
                DisplayIotToolInfos.Add(moreInfo);
            }
        }

        private void UpdateAllToolInfos(List<IotToolInfo> toolInfos)
        {
            // Both lists are refilled from the same items, so AllUsingIotToolInfos holds the very
            // instances found in AllIotToolInfos, in report order.
            AllIotToolInfos.Clear();
            AllUsingIotToolInfos.Clear();
            foreach (IotToolInfo iotToolInfo in toolInfos)
            {
                AllIotToolInfos.Add(iotToolInfo);
                if (iotToolInfo.IsUsing)
                {
                    AllUsingIotToolInfos.Add(iotToolInfo);
                }
            }
        }

        /// <summary>
        /// Looks up an application resource keyed by the product name; unknown products fall back
        /// to IconDefault, and the result is null if that resource is also missing.
        /// </summary>
        private System.Windows.Media.ImageSource GetImageSource(string productName)
        {
            System.Windows.Media.ImageSource imageSource = Application.Current.TryFindResource(productName) as System.Windows.Media.ImageSource;
            if (imageSource == null)
            {
                return Application.Current.TryFindResource("IconDefault") as System.Windows.Media.ImageSource;
            }

            return imageSource;
        }

        private void IotService_OnDeviceChanged(object sender, List<DeviceInfo> deviceInfos)
        {
            List<IotToolInfo> toolInfos = GetIotToolInfos(deviceInfos);
            // ObservableCollection changes notify bound UI, so both updates run synchronously on
            // the dispatcher thread, the display list before the full lists.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateDisplayToolInfos(toolInfos);
                UpdateAllToolInfos(toolInfos);
            });
        }
    }
}
