/*
 * Works out whether a touch digitizer sits on the primary display by joining Win32 display
 * enumeration with registry data. GetPrimaryMonitorDeviceId lists the monitors attached to the
 * primary adapter that is not a mirroring driver, and GetMonitorInstanceIdByHid maps a HID device
 * path to a monitor instance ID. IsPrimaryMonitor turns that instance ID into a driver ID and
 * looks for it at the end of any primary monitor ID. Results are cached in static fields, and the
 * primary-display caches are dropped whenever display settings change.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SideSlipService
{
    public class Screen
    {
        private const string DisplayPath = @"SYSTEM\CurrentControlSet\Enum\DISPLAY";

        /// <summary>
        /// This cache is returned to callers as the same list instance, so a change made by a
        /// caller alters the cache.
        /// </summary>
        private static readonly List<string> PrimaryMonitorDeviceId = new();
        private static string _primaryDisplayerAdapterName = string.Empty;
        /// <summary>
        /// Maps a HID path to a monitor instance ID; it is not cleared when display settings
        /// change.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> TouchMonitorMaps = new();

        static Screen()
        {
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private static void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
        {
            // Emptying both caches makes the next lookup enumerate devices again.
            _primaryDisplayerAdapterName = string.Empty;
            PrimaryMonitorDeviceId.Clear();
        }

        /// <summary>
        /// 获取主屏所属的monitor设备ID，支持复制与克隆模式
        /// </summary>
        /// <returns>设备ID</returns>
        public static List<string> GetPrimaryMonitorDeviceId()
        {
            // An empty result is never cached, so a failed enumeration is retried on the next
            // call.
            if (PrimaryMonitorDeviceId.Count > 0)
            {
                return PrimaryMonitorDeviceId;
            }
            NativeMethods.DISPLAY_DEVICE outer = new();
            outer.cb = Marshal.SizeOf(outer);
            // Passing null enumerates adapters, and the loop ends when EnumDisplayDevices returns
            // false past the last index.
            for (uint outerDeviceNumber = 0; NativeMethods.EnumDisplayDevices(null, outerDeviceNumber, ref outer, 0); outerDeviceNumber++)
            {
                if (!outer.StateFlags.HasFlag(NativeMethods.DisplayDeviceStateFlags.MirroringDriver) && outer.StateFlags.HasFlag(NativeMethods.DisplayDeviceStateFlags.PrimaryDevice))
                {
                    NativeMethods.DISPLAY_DEVICE inner = new();
                    inner.cb = Marshal.SizeOf(inner);
                    // Passing the adapter name enumerates its monitors, and each one adds its
                    // DeviceID to the list.
                    for (uint innerDeviceNumber = 0; NativeMethods.EnumDisplayDevices(outer.DeviceName, innerDeviceNumber, ref inner, 0); innerDeviceNumber++)
                    {
                        PrimaryMonitorDeviceId.Add(inner.DeviceID);
                    }
                }

            }
            return PrimaryMonitorDeviceId;
        }

        /// <summary>
        /// 获取主屏上的显示适配器
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryDisplayerAdapterName()
        {
            // The name stays cached until display settings change, and an empty name is looked up
            // again.
            if (!string.IsNullOrEmpty(_primaryDisplayerAdapterName))
            {
                return _primaryDisplayerAdapterName;
            }
            NativeMethods.DISPLAY_DEVICE outer = new();
            outer.cb = Marshal.SizeOf(outer);
            for (uint outerDeviceNumber = 0; NativeMethods.EnumDisplayDevices(null, outerDeviceNumber, ref outer, 0); outerDeviceNumber++)
            {
                if (!outer.StateFlags.HasFlag(NativeMethods.DisplayDeviceStateFlags.MirroringDriver) && outer.StateFlags.HasFlag(NativeMethods.DisplayDeviceStateFlags.PrimaryDevice))
                {
                    _primaryDisplayerAdapterName = outer.DeviceName;
                    return outer.DeviceName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 通过HID设备获取线定的屏幕
        /// </summary>
        /// <param name="hidDevice"></param>
        /// <returns></returns>
        public static string GetMonitorInstanceIdByHid(string hidDevice)
        {
            // A cached empty instance ID counts as a miss and falls through to the registry.
            if (TouchMonitorMaps.TryGetValue(hidDevice, out var monitorInstanceId) &&!string.IsNullOrEmpty(monitorInstanceId))
            {
                return monitorInstanceId;
            }

            // The value names under this key are searched for the HID path, and the first name
            // that contains it decides the result.
            var result = RegistryHelper.ReadKeyValuePairs(@"SOFTWARE\Microsoft\Wisp\Pen\Digimon", null);
            if (result == null || result.Count < 1)
            {
                return string.Empty;
            }

            foreach (string key in result.Keys)
            {
                if (key.Contains(hidDevice))
                {
                    var value = result[key].ToString()!;
                    try
                    {
                        {
                            Sytazo.IO.Log.Poll("[GetMonitorInstanceIdByHid]HID is [" + hidDevice + "], InstanceId is [" + value + "]");
                            TouchMonitorMaps.AddOrUpdate(hidDevice, value, (string s, string e) =>
                            {
                                return value;
                            });
                        }
                    }
                    catch(OverflowException e)
                    {
                        Sytazo.IO.Log.Error($"[GetMonitorInstanceIdByHid]AddOrUpdate exception:{e}");
                    }
                    // The value is returned even if caching it failed.
                    return value;
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// 判断当前instanceId是否在主屏上
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public static bool IsPrimaryMonitor(string instanceId)
        {
            // Every monitor on the primary adapter is compared: in duplicate mode more than one
            // shows the primary desktop.
            var primaryInstanceIds = GetPrimaryMonitorDeviceId();
            // If there are no primary monitor IDs, or the first one is empty, there is no match.
            if (string.IsNullOrEmpty(primaryInstanceIds.FirstOrDefault()))
            {
                return false;
            }

            var driverId = GetDriverIdByInstanceId(instanceId);
            if (string.IsNullOrEmpty(driverId))
            {
                return false;
            }
            // This is a suffix match: a monitor DeviceID that ends with the driver ID counts as
            // primary.
            return primaryInstanceIds.Any(primaryInstanceId => primaryInstanceId.EndsWith(driverId));
        }

        /// <summary>
        /// 通过instanceId获取DriverId
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        private static string GetDriverIdByInstanceId(string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                return string.Empty;
            }
            // For example, an instance ID A#B#C#D yields kind B and id C, and the lookup reads
            // "Driver" under DISPLAY\B\C beneath the display enum key.
            var list = instanceId.Split('#').ToList();
            if (list.Count < 3)
            {
                Sytazo.IO.Log.Poll("获取DriverID时出现异常，InstanceId is " + instanceId);
                return string.Empty;
            }
            var kind = list[1];
            var id = list[2];
            return RegistryHelper.Read("Driver", DisplayPath + "\\" + kind + "\\" + id);
        }
    }
}
