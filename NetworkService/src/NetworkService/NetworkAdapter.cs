using System;
using System.Management;
using System.Net.NetworkInformation;

namespace NetworkService
{
    /// <summary>
    /// 一张网卡：WMI 的网卡和网卡配置对象，以及从 NetworkInterface 读到的地址信息
    /// </summary>
    public class NetworkAdapter : IDisposable
    {
        public string PnpDeviceId { get; set; }

        public string[] HardwareIDs { get; set; }

        /// <summary>
        /// Win32_NetworkAdapter
        /// </summary>
        public ManagementObject NetworkAdapterManagementObject { get; set; }

        /// <summary>
        /// Win32_NetworkAdapterConfiguration
        /// </summary>
        public ManagementObject NetworkAdapterConfigurationManagementObject { get; set; }

        public NetworkInterface NetworkInterface { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string MacAddress { get; set; }

        /// <summary>
        /// 读取时的启用状态
        /// </summary>
        public bool IsNetEnabled { get; set; }

        /// <summary>
        /// 网卡当前是否启用：每次都从 WMI 重新读取，启用或禁用之后能看到新的状态
        /// </summary>
        public bool IsAdapterEnabled
        {
            get
            {
                // Get refreshes the WMI object, so each read reflects enable or disable calls made
                // since the adapter was read.
                NetworkAdapterManagementObject.Get();
                // NetEnabled comes from Win32_NetworkAdapter and is cast directly to bool.
                return (bool)NetworkAdapterManagementObject["NetEnabled"];
            }
        }

        public string NetworkAddress { get; set; }

        public string MaskAddress { get; set; }

        public string GatewayAddress { get; set; }

        public string DnsAddress { get; set; }

        public bool IsDhcpEnabled { get; set; }

        public bool IsIpEnabled { get; set; }

        public long Speed { get; set; }

        public NetworkInterfaceType NetworkInterfaceType { get; set; }

        public OperationalStatus OperationalStatus { get; set; }

        public bool IsIPv6Enabled { get; set; }

        public void Dispose()
        {
            // Only the two WMI objects are released. The NetworkInterface data is left alone.
            NetworkAdapterManagementObject?.Dispose();
            NetworkAdapterConfigurationManagementObject?.Dispose();
        }
    }
}
