/*
 * Checks whether a USB dongle with the vendor id and one of the product ids below is attached,
 * querying WMI USB hubs on each call. The first use of the class runs its static constructor,
 * which records the matching dongles attached at that moment. It then starts WMI watchers for USB
 * controller device creation and deletion and logs each reported insert or removal. The watcher
 * keeps a list of matched VID/PID tokens and raises its change event only when an insert or
 * removal changes that list.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sytazo.IO;

namespace ResidentSideBar.UI.Topmost
{
    /// <summary>
    /// Dongle设备检测
    /// </summary>
    public static class DongleDetect
    {
        private const string DongleSm01Pid = "0200";

        private const string DongleWT02Pid = "0F10";

        /// <summary>
        /// Only three characters: each pattern appends [1-4], so this constant covers four product
        /// ids.
        /// </summary>
        private const string DongleSL01Pid = "0F0";

        private const string DongleVid = "1FF7";


        static DongleDetect()
        {
            // The watcher instance is not kept in a field, and the handler below only logs the
            // state it reports.
            var detect = new USBDetect();
            detect.Init();
            detect.USBChange += Detect_USBChange;
        }

        private static void Detect_USBChange(object sender, USBDetectInfo e)
        {
            // State 1 marks an insert and 0 a removal, as set by the watcher.
            if (e.State == 1)
            {
                Log.Poll("USB设备插入");
            }
            else if (e.State == 0)
            {
                Log.Poll("USB设备拔出");
            }
        }

        /// <summary>
        /// Dongle 设备是否连接
        /// </summary>
        /// <returns></returns>
        public static bool IsContainDongleDevice()
        {
            // Queries WMI afresh on every call; each entry carries the hub's whole DeviceID in
            // Pid, and the unanchored pattern may match anywhere inside it.
            var devices = GetUSBDevices();
            foreach (var device in devices)
            {
                // The vendor and product ids are read from the DeviceID's "VID_…&PID_…" token, with
                // the same product ids as the USB watcher below.
                if (Regex.IsMatch(device.Pid, $"VID_{DongleVid}&PID_({DongleSm01Pid}|0F06|{DongleWT02Pid}|{DongleSL01Pid}[1-4])"))
                    return true;
            }

            return false;
        }

        private static List<USBDetectInfo> GetUSBDevices()
        {
            var usbList = new List<USBDetectInfo>();
            ManagementObjectCollection collection;
            // The searcher is disposed before the results are enumerated, and the returned
            // collection is disposed after its entries are copied.
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_USBHub"))
            {
                collection = searcher.Get();
            }

            foreach (var managementBaseObject in collection)
            {
                var usbInfo = new USBDetectInfo
                {
                    Pid = (string)managementBaseObject.GetPropertyValue("DeviceID")
                };

                usbList.Add(usbInfo);
            }

            collection.Dispose();
            return usbList;
        }


        #region 类

        private class USBDetect
        {
            #region 字段

            /// <summary>
            /// Matched VID_…&amp;PID_… tokens of dongles currently attached. Init fills it without
            /// a lock before the watchers start; afterwards it is guarded by a lock in
            /// WhoUSBControllerDevice.
            /// </summary>
            private readonly List<string> _pidvidList = new();
            private ManagementEventWatcher _insertWatcher;
            private ManagementEventWatcher _removeWatcher;

            #endregion
            
            /// <summary>
            /// USB设备发生插拔变化
            /// </summary>
            public event EventHandler<USBDetectInfo> USBChange;

            /// <summary>
            /// 初始化所有USB device信息
            /// </summary>
            public void Init()
            {
                var query = new ObjectQuery("SELECT * FROM Win32_USBControllerDevice");
                var searcher = new ManagementObjectSearcher(query);
                // The initial snapshot skips tokens already stored, so several controller entries
                // for one dongle are kept once.
                foreach (ManagementObject mo in searcher.Get())
                {
                    // Dependent holds a WMI object path; the segment after its first '=' holds the
                    // device id searched for the dongle token.
                    var strPnpNumber = (mo["Dependent"] as string)?.Split('=')[1];
                    Log.Poll("USB设备信息：" + strPnpNumber);
                    if (strPnpNumber == null || strPnpNumber.Length <= 0) continue;
                    var match =
                        Regex.Match(strPnpNumber, $"VID_{DongleVid}&PID_({DongleSm01Pid}|0F06|{DongleWT02Pid}|{DongleSL01Pid}[1-4])");
                    if (match.Success &&
                        !_pidvidList.Contains(match.Value))
                    {
                        _pidvidList.Add(match.Value);
                    }
                }


                // 监控插拔
                AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 0, 2, 0));
            }

            /// <summary>
            /// 监控Usb 插拔
            /// </summary>
            private void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler,
                EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
            {
                const string scopeRoot = @"root\CIMV2";
                const string insertEventClassName = "__InstanceCreationEvent";
                const string removeEventClassName = "__InstanceDeletionEvent";
                // Both watchers use the same class filter and are polled every withinInterval (2
                // seconds from Init), so an event can arrive up to that late.
                const string wqlCondition = "TargetInstance isa 'Win32_USBControllerDevice'";
                try
                {
                    var scope = new ManagementScope(scopeRoot);
                    scope.Options.EnablePrivileges = true;
                    //插入事件监控
                    if (usbInsertHandler != null)
                    {
                        var insertQuery = new WqlEventQuery
                        {
                            EventClassName = insertEventClassName,
                            WithinInterval = withinInterval,
                            Condition = wqlCondition
                        };
                        _insertWatcher = new ManagementEventWatcher(scope, insertQuery);
                        _insertWatcher.EventArrived += usbInsertHandler;
                        _insertWatcher.Start();
                    }

                    //删除事件监控
                    if (usbRemoveHandler != null)
                    {
                        var removeQuery = new WqlEventQuery
                        {
                            EventClassName = removeEventClassName,
                            WithinInterval = withinInterval,
                            Condition = wqlCondition
                        };
                        _removeWatcher = new ManagementEventWatcher(scope, removeQuery);
                        _removeWatcher.EventArrived += usbRemoveHandler;
                        _removeWatcher.Start();
                    }
                }
                catch (Exception)
                {
                    // Any failure stops and drops whichever watcher had already started, leaving
                    // no monitoring; the exception is not rethrown.
                    RemoveUSBEventWatcher();
                }
            }


            /// <summary>
            /// usb插拔事件
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void USBEventHandler(object sender, EventArrivedEventArgs e)
            {
                const string insertEventClassName = "__InstanceCreationEvent";
                const string removeEventClassName = "__InstanceDeletionEvent";
                var usbDetectInfo = new USBDetectInfo();
                // An event of neither class leaves State at its default 0, which later counts as a
                // removal.
                if (e.NewEvent.ClassPath.ClassName == insertEventClassName)
                {
                    usbDetectInfo.State = 1;
                }
                else if (e.NewEvent.ClassPath.ClassName == removeEventClassName)
                {
                    usbDetectInfo.State = 0;
                }


                if (WhoUSBControllerDevice(ref usbDetectInfo, e))
                {
                    // Subscribers run on a thread-pool task and their exceptions are swallowed, so
                    // they neither block nor break the WMI event thread.
                    Task.Run(() =>
                    {
                        try
                        {
                            USBChange?.Invoke(this, usbDetectInfo);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    });
                }
            }

            /// <summary>
            /// 释放监控
            /// </summary>
            private void RemoveUSBEventWatcher()
            {
                // Stops each started watcher and clears its field, so a repeated call does nothing
                // more.
                if (_insertWatcher != null)
                {
                    _insertWatcher.Stop();
                    _insertWatcher = null;
                }

                if (_removeWatcher != null)
                {
                    _removeWatcher.Stop();
                    _removeWatcher = null;
                }
            }


            /// <summary>
            /// 查找产生事件的设备
            /// </summary>
            /// <param name="usbDetectInfo"></param>
            /// <param name="e"></param>
            /// <returns></returns>
            private bool WhoUSBControllerDevice(ref USBDetectInfo usbDetectInfo, EventArrivedEventArgs e)
            {
                // usbDetectInfo is a struct, so it is passed by ref for the Vid and Pid set here
                // to reach the caller.
                const string usbControllerClassName = "Win32_USBControllerDevice";
                if (!(e.NewEvent["TargetInstance"] is ManagementBaseObject mbo) ||
                    mbo.ClassPath.ClassName != usbControllerClassName) return false;
                var pnpString = (mbo["Dependent"] as string)?.Split('=')[1];
                if (string.IsNullOrEmpty(pnpString))
                {
                    return false;
                }
                var match =
                    Regex.Match(pnpString, $"VID_{DongleVid}&PID_({DongleSm01Pid}|0F06|{DongleWT02Pid}|{DongleSL01Pid}[1-4])"); 
                Log.Poll("USB设备信息：" + pnpString);
                if (match.Success)
                {
                    {
                        // In a token such as VID_1FF7&PID_0F10, the vendor id starts at index 4
                        // and the product id at index 13, each 4 characters long: 1FF7 and 0F10.
                        usbDetectInfo.Vid = match.Value.Substring(4, 4);
                        usbDetectInfo.Pid = match.Value.Substring(13, 4);
                        // Returns true only on a state change: a tracked device removed, or an
                        // untracked one inserted. Insert and remove events come on two threads.
                        lock (_pidvidList)
                        {
                            if (usbDetectInfo.State == 0 && _pidvidList.Contains(match.Value))
                            {
                                _pidvidList.Remove(match.Value);
                                return true;
                            }

                            if (usbDetectInfo.State == 1 && !_pidvidList.Contains(match.Value))
                            {
                                _pidvidList.Add(match.Value);
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Value type filled by two paths: the hub query puts the whole DeviceID in Pid, while the
        /// watcher puts 4-character ids in Vid and Pid and also sets State.
        /// </summary>
        private struct USBDetectInfo
        {
            public int State;
            public string Pid;
            public string Vid;
        }

        #endregion
    }
}
