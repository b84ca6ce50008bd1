using Sytazo.IO;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SOLLEVO.InfoCollection.Utils
{
    /// <summary>
    /// Static helpers for connectivity checks, adapter listing and telling physical NICs from
    /// internal or virtual ones.
    /// </summary>
    public static class InternetConnectedStateUtil
    {
        #region Pravite Properties

        /// <summary>
        /// Parent PnP id prefixes that mark an adapter as internal; filled once in the static
        /// constructor and only read afterwards.
        /// </summary>
        private static List<string> _internalNetworkAdapterParentIdHeader;
        #endregion
        #region Ctor
        static InternetConnectedStateUtil()
        {
            _internalNetworkAdapterParentIdHeader = new List<string>();
            // Read uses the 32-bit registry view; a missing key or value yields the empty string.
            var regValue = RegistryUtility.Read("HARDWARE\\SYTAZO\\NetworkAdapters\\WANAdapter", "InnerNetworkAdapterParentId", string.Empty);
            if (!string.IsNullOrEmpty(regValue))
            {
                // Semicolon-separated list. A trailing ';' adds an empty entry, and Contains on an
                // empty string is always true, so that entry would match every parent id.
                var parentIdArr = regValue.Split(';');
                foreach (var parentId in parentIdArr)
                {
                    _internalNetworkAdapterParentIdHeader.Add(parentId);
                }
              
                // A registry list replaces the built-in prefix rather than adding to it.
                return;
            }
            // Used only when the registry value is absent or empty.
            _internalNetworkAdapterParentIdHeader.Add("PCI\\VEN_8086&DEV_A33F");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the device whose name equals the adapter description, ignoring case. A parent PnP
        /// id containing any configured prefix means true; no such device means false.
        /// </summary>
        private static bool IsInternalNetworkAdapter(NetworkAdapter adapter)
        {
            var deviceParentInfo = DeviceParentInfo.GetDeviceParentInfoList().FirstOrDefault(x => x.DeviceName != null && x.DeviceName.ToUpper().Equals(adapter.Description.ToUpper()));
            if (deviceParentInfo != null)
            {
                foreach (var adapterId in _internalNetworkAdapterParentIdHeader)
                {
                    // Case-sensitive substring match, so a prefix also matches longer ids that
                    // carry extra suffixes.
                    if (deviceParentInfo.ParentPnpDeviceId.Contains(adapterId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// 仅通过注册表判断网卡是否为物理网卡
        /// 如果存在 Characteristics 且包含物理网卡标志，那么说明是物理网卡
        /// 如果不存在，则读取连接方式，如果是PCI或USB连接方式，说明是物理网卡
        /// </summary>
        public static bool? IsPhysicalNicByRegistry(string nicKey)
        {
            // Returns null only when no class entry gives a parseable Characteristics for this NIC
            // and the Connection key is missing or has a blank PnpInstanceID.
            string regPath = $"SYSTEM\\CurrentControlSet\\Control\\Network\\{{4D36E972-E325-11CE-BFC1-08002BE10318}}\\{nicKey}";
            try
            {
                // If the class key cannot be opened this is null, the loop throws, and the catch
                // below returns false rather than null.
                var categories = RegistryUtility.GetSubKeyNames(@"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}", null);
                foreach (string categorykey in categories)
                {
                    // Opened on the process's default registry view, while GetSubKeyNames above
                    // uses the 32-bit view.
                    using var categoryRoot = Microsoft.Win32.Registry.LocalMachine.OpenSubKey($"SYSTEM\\CurrentControlSet\\Control\\Class\\{{4D36E972-E325-11CE-BFC1-08002BE10318}}\\{categorykey}", false);
                    object value = categoryRoot?.GetValue("NetCfgInstanceId");
                    if (value != null && value.ToString().Equals(nicKey))
                    {
                        object characteristicsValue = categoryRoot.GetValue("Characteristics");
                        // A value that does not parse as int does not end the search; the loop
                        // moves on to the next entry.
                        if (characteristicsValue != null && int.TryParse(characteristicsValue.ToString(), out var characteristics))
                        {
                            // Only the 4 bit decides. Example: 0x84 gives true, 0x81 gives false.
                            if ((characteristics & 4) == 4)
                            { return true; }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                // Any registry error returns false here, so the Connection check below is not
                // tried.
                return false;
            }

            try
            {
                string connectionPath = regPath + @"\Connection";
                using RegistryKey connectionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(connectionPath, false);
                if (connectionKey != null)
                {
                    // A missing value reads as "", which gives bus "" and falls through to null.
                    string pnpInstanceId = connectionKey.GetValue("PnpInstanceID", "").ToString();
                    int separatorIndex = pnpInstanceId.IndexOf('\\');
                    // Keeps the bus name before the first backslash, so an id starting "PCI\"
                    // gives "PCI". An id without a backslash is compared whole.
                    string bus = separatorIndex >= 0 ? pnpInstanceId.Remove(separatorIndex).ToUpper() : pnpInstanceId.ToUpper();
                    if (bus == "PCI" || bus == "USB")
                    {
                        return true;
                    }
                    // A non-blank id on any other bus counts as not physical.
                    if (!String.IsNullOrWhiteSpace(pnpInstanceId))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                return false;
            }

            return null;
        }
        /// <summary>
        /// 获取当前是否连接到互联网
        /// </summary>
        public static bool IsNetworkConnect()
        {
            bool isConnected = false;
            // Returns true as soon as any connection reports internet access; no connections gives
            // false.
            var connections = NetworkListManager.GetNetworkConnections();
            foreach (var item in connections)
            {
                if (item.IsConnectedToInternet)
                {
                    isConnected = true;
                    break;
                }
            }
            return isConnected;
        }

        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);
        /// <summary>
        /// An adapter that throws is logged and skipped so the rest are still returned.
        /// </summary>
        private static List<NetworkAdapter> GetAllNetworkAdapters()
        {
            List<NetworkAdapter> vals = new List<NetworkAdapter>();
            //遍历所有的硬件设备 
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    NetworkAdapter adapterInfo = NetworkAdapterHelper.GenerateNetworkAdapter(adapter);
                    if (adapterInfo != null)
                    {
                        vals.Add(adapterInfo);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"[GetAllNetworkAdapters]Exception: {ex}");
                    continue;
                }
            }
            return vals;
        }

        #endregion

    }
}
