/*
 * Gathers device properties, such as version, CPU, screen resolution, OS name, MAC address, board
 * model and RAM, which InfoCollection attaches to events. Each key maps to a getter in one
 * dictionary and caches its result in another. Both filling methods call only the getters whose
 * cached value is still null or empty, so a failed lookup is tried again on the next call while a
 * found value is read once.
 */
using Sytazo.Mcu;
using ResidentSideBar.Util;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Sytazo.IO;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using Environment = System.Environment;

namespace ResidentSideBar.Business
{
    public class SpecialCollection
    {
        // 重新组织获取方法
        private static readonly Dictionary<string, Func<string>> InfoFuncDictionary = new Dictionary<string, Func<string>>
        {
            { "device_version", GetDeviceVersion },
            { "device_arch", GetCpuArchitecture },
            { "device_res", GetScreenResolution },
            { "device_system", GetOsName },
            { "device_mac_id", GetDeviceMac },
            { "device_model", GetModelName },
            { "device_ram", GetRamSize },
            { "device_cpu", GetCpuInfo },
        };

        /// <summary>
        /// 存储获取到的信息
        /// </summary>
        private static readonly Dictionary<string, string> DeviceInfoDictionary = new Dictionary<string, string>
        {
            { "device_version", string.Empty },
            { "device_arch", string.Empty},
            { "device_res", string.Empty},
            { "device_system", string.Empty},
            { "device_mac_id", string.Empty},
            { "device_model", string.Empty},
            { "device_ram", string.Empty},
            { "device_cpu", string.Empty},
        };

        /// <summary>
        /// Can be called ahead of reporting, so the lookups, including the WMI queries, run before
        /// the first event instead of during it.
        /// </summary>
        public static void InitCommonProperty()
        {
            foreach (var item in InfoFuncDictionary)
            {
                // Only keys present in both dictionaries are filled, so a getter without a cache
                // entry is never run.
                if (DeviceInfoDictionary.ContainsKey(item.Key) && string.IsNullOrEmpty(DeviceInfoDictionary[item.Key]))
                {
                    DeviceInfoDictionary[item.Key] = InfoFuncDictionary[item.Key].Invoke();
                }
            }
        }

        /// <summary>
        /// 获取额外的公共参数
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetCommonProperty()
        {
            foreach (var item in InfoFuncDictionary)
            {
                if (DeviceInfoDictionary.ContainsKey(item.Key) && string.IsNullOrEmpty(DeviceInfoDictionary[item.Key]))
                {
                    DeviceInfoDictionary[item.Key] = InfoFuncDictionary[item.Key].Invoke();
                }
            }

            // The cached dictionary itself is returned, not a copy.
            return DeviceInfoDictionary;
        }

        private static string GetDeviceVersion()
        {
            // If the machine-level variable parses as an integer, 6 gives "six" and any other
            // number gives "five"; only when it is absent or not a number is the hardware probed.
            var hasMainVersion = int.TryParse(Environment.GetEnvironmentVariable("MAUMainVersion", EnvironmentVariableTarget.Machine), out var envVersion);

            if (hasMainVersion)
            {
                return envVersion == 6 ? "six" : "five";
            }

            McuHunter.FindMcu();
            // When no device is detected, the null-conditional makes the comparison false and
            // "five" is returned.
            if (McuHunter.DetectedMcu?.Pid == 0x0F33)
            {
                return "six";
            }

            return "five";
        }

        private static string GetScreenResolution()
        {
            var height = Screen.PrimaryScreen.Bounds.Height;
            var width = Screen.PrimaryScreen.Bounds.Width;
            // Width comes first, as in "1920*1080", taken from the primary screen's full bounds.
            return $"{width}*{height}";
        }

        /// <summary>
        /// 获取设备的MAC
        /// </summary>
        /// <returns>MAC地址</returns>
        private static string GetDeviceMac()
        {
            var netCardMac = string.Empty;
            // Only the first interface that is up, in the order the system lists them, supplies
            // the address.
            foreach (var netWork in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netWork.OperationalStatus == OperationalStatus.Up)
                {
                    netCardMac += netWork.GetPhysicalAddress().ToString();
                    break;
                }
            }

            var mac = string.Empty;
            // With no interface up or an empty address the result is an empty string, which leaves
            // the entry to be retried.
            if (!string.IsNullOrEmpty(netCardMac))
            {
                // 小写
                netCardMac = netCardMac.ToLower();
                // 判断是否是带冒号的
                if (netCardMac.Contains(":"))
                {
                    return netCardMac;
                }

                // A colon goes before every even index past zero: "001a2b3c4d5e" becomes
                // "00:1a:2b:3c:4d:5e".
                for (var i = 0; i < netCardMac.Length; i++)
                {
                    // 每两个字符之间加入冒号
                    if (i != 0 && i % 2 == 0)
                    {
                        mac += ":";
                    }

                    mac += $"{netCardMac[i]}";
                }
            }

            return mac;
        }

        /// <summary>
        /// 获取总物理内存大小
        /// </summary>
        /// <returns></returns>
        private static string GetRamSize()
        {
            try
            {
                double totalMemory = 0;
                var mc = new ManagementClass("Win32_PhysicalMemory");
                using (var mos = mc.GetInstances())
                {
                    foreach (ManagementObject o in mos)
                    {
                        // Capacity is in bytes; the first two divisions are integer ones, and each
                        // module is then rounded to one decimal: 8589934592 bytes gives 8192, then
                        // 8.0, so two such modules report "16GB".
                        totalMemory += Math.Round(long.Parse(o.Properties["Capacity"].Value.ToString()) / 1024 / 1024 /
                                                  1024.0, 1);
                    }
                }

                mc.Dispose();

                return $"{totalMemory}GB";
            }
            catch (Exception e)
            {
                Log.Info("获取总物理内存大小失败 : " + e.Message);
            }

            // Any failure, such as a missing Capacity value, is logged and yields an empty string.
            return "";
        }

        private static string GetOsName()
        {
            try
            {
                // The registry ProductName is used when it reads as non-blank text; otherwise the
                // full name from ComputerInfo is used.
                if (RegistryHelper.TryReadFromRegistryView64<string>("ProductName",
                        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", out var os,
                        RegistryHive.LocalMachine) && !string.IsNullOrWhiteSpace(os))
                {
                    return os;
                }

                var info = new ComputerInfo();
                return info.OSFullName;
            }
            catch (Exception ex)
            {
                Log.Info("获取操作系统名称失败 : " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取CPU型号
        /// </summary>
        /// <returns></returns>
        private static string GetCpuInfo()
        {
            // Returns the Name of the first processor whose Name reads without throwing; items
            // that fail are skipped, and with no processors the result is an empty string.
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor"))
            using (var processors = searcher.Get())
            {
                foreach (var item in processors)
                {
                    try
                    {
                        return item.GetPropertyValue("Name").ToString();
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            return string.Empty;
        }

        private static string GetCpuArchitecture()
        {
            try
            {
                // An unset variable returns null, which the cache treats as empty and fetches
                // again.
                return Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
            }
            catch (Exception e)
            {
                Log.Info("获取系统架构失败: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取产商名
        /// </summary>
        /// <returns></returns>
        private static string GetModelName()
        {
            // 获取BIOS 中的产商名BaseBoardProduct
            return SOLLEVO.InfoCollection.Utils.RegistryUtility.Read<string>(
                @"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", string.Empty);
        }
    }
}
