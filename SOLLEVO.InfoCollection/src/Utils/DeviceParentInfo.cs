using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace SOLLEVO.InfoCollection.Utils
{
    /// <summary>
    /// 网卡设备及其父设备的 PnP Id（父设备由 cfgmgr32 查询，与 013 NetworkUtil.TryGetDriverIdParent 相同）
    /// </summary>
    internal class DeviceParentInfo
    {
        public string DeviceName { get; private set; }

        public string ParentPnpDeviceId { get; private set; }

        public static List<DeviceParentInfo> GetDeviceParentInfoList()
        {
            var list = new List<DeviceParentInfo>();
            using (var searcher = new ManagementObjectSearcher("SELECT Name, PNPDeviceID FROM Win32_NetworkAdapter"))
            {
                foreach (var adapter in searcher.Get())
                {
                    // Adapters with no PNPDeviceID, or whose parent lookup fails, are left out of
                    // the list.
                    var deviceId = adapter["PNPDeviceID"] as string;
                    if (deviceId != null && TryGetParentId(deviceId, out var parentId))
                    {
                        list.Add(new DeviceParentInfo { DeviceName = adapter["Name"] as string, ParentPnpDeviceId = parentId });
                    }
                }
            }
            return list;
        }

        private static bool TryGetParentId(string deviceId, out string parentId)
        {
            parentId = string.Empty;
            // Each CM_ call returns 0 on success. Any other result stops the lookup.
            if (CM_Locate_DevNodeA(out var devInst, deviceId, 0) != 0 || CM_Get_Parent(out var parentInst, devInst, 0) != 0
                || CM_Get_Device_ID_Size(out var size, parentInst, 0) != 0)
            {
                return false;
            }
            // The reported size excludes the terminating null, so one more char is allocated: size
            // 20 gives a 21-char buffer and a 20-char string.
            var buffer = new char[size + 1];
            if (CM_Get_Device_ID(parentInst, buffer, size + 1, 0) != 0)
            {
                return false;
            }
            parentId = new string(buffer, 0, (int)size);
            return true;
        }

        /// <summary>
        /// The A variant is named explicitly, so the id is passed as ANSI.
        /// </summary>
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Ansi)]
        private static extern int CM_Locate_DevNodeA(out uint devInst, string deviceId, int flags);

        [DllImport("cfgmgr32.dll")]
        private static extern int CM_Get_Parent(out uint parentInst, uint devInst, int flags);

        [DllImport("cfgmgr32.dll")]
        private static extern int CM_Get_Device_ID_Size(out uint size, uint devInst, int flags);

        /// <summary>
        /// CharSet.Unicode binds the W export, matching the char[] buffer.
        /// </summary>
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_ID(uint devInst, char[] buffer, uint bufferLength, int flags);
    }
}
