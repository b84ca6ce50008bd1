using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using Sytazo.IO;
using Sytazo.Diagnostics.Annotations;

namespace NetworkService.Business
{
    public class Y3NetworkAdapterGuard : NetworkAdapterGuard
    {
        private static readonly object SingleLock = new object();
        private static Y3NetworkAdapterGuard _y3NetworkAdapterGuard;

        private const int MinCheckSeconds = 5;
        private const int MaxCheckSeconds = 60;

        // 声控蛋蛋MQTT网卡的硬件ID
        public const string VelsatecEggPainMqttNetworkCardHardwareId = @"USB\VID_0BDA&PID_8152";

        /// <summary>
        /// Same double-checked lazy singleton as X5NetworkAdapterGuard.
        /// </summary>
        [NotNull]
        public static Y3NetworkAdapterGuard GetInstance()
        {
            if (_y3NetworkAdapterGuard == null)
            {
                lock (SingleLock)
                {
                    if (_y3NetworkAdapterGuard == null)
                    {
                        _y3NetworkAdapterGuard = new Y3NetworkAdapterGuard();
                    }
                }
            }
            return _y3NetworkAdapterGuard;
        }

        private Y3NetworkAdapterGuard() : base(MinCheckSeconds, MaxCheckSeconds)
        {
        }

        /// <summary>
        /// True only when at least one wired ID is present and the USB card exists.
        /// </summary>
        public override bool IsAdapterExists()
        {
            // Y3 可以搭载 X5 和 R4 的配置
            var x5Ethernet = NetworkUtil.GetNetworkAdapterByHardwareId(X5NetworkAdapterGuard.EthHardwareId);
            var r4Ethernet = NetworkUtil.GetNetworkAdapterByHardwareId(X5NetworkAdapterGuard.EthHardwareId2);
            if (!x5Ethernet.Any() && !r4Ethernet.Any())
            {
                return false;
            }
            return NetworkUtil.GetNetworkAdapterByHardwareId(VelsatecEggPainMqttNetworkCardHardwareId).Any();
        }

        /// <summary>
        /// Uses the X5 singleton's cached lookup, which may create that singleton and run its
        /// SMBIOS/UEFI probes on first use. Returns true when no such card exists or it is already
        /// disabled, and false only after disabling it, so the USB checks wait for the next call.
        /// </summary>
        private static bool CheckAndFixX5NetworkAdapter()
        {
            var innerNetworkCard = X5NetworkAdapterGuard.GetInstance().GetInnerNetworkCard();
            if (innerNetworkCard == null)
            {
                Log.Info("没有检测到 Y3 - X5 MQTT 网卡……");
                return true;
            }

            var networkAdapter = NetworkUtil.GetNetworkAdapter(innerNetworkCard);

            if (networkAdapter.IsAdapterEnabled)
            {
                Log.Info("检测到 Y3 - X5 MQTT 网卡被启用……");
                NetworkUtil.DisableAdapter(networkAdapter.NetworkAdapterManagementObject);
                Log.Info("恢复禁用 Y3 - X5 MQTT 网卡……");
                return false;
            }
            return true;
        }

        protected override bool CheckAndFixNetworkAdapter()
        {
            if (!CheckAndFixX5NetworkAdapter())
            {
                return false;
            }

            Log.Info("开始检测 MQTT USB 网卡……");
            var prepareToFixingNetworkAdapter = NetworkUtil.GetNetworkAdapterByHardwareId(VelsatecEggPainMqttNetworkCardHardwareId).FirstOrDefault();

            if (prepareToFixingNetworkAdapter == null)
            {
                Log.Info("没有检测到 MQTT USB 网卡……");
                return false;
            }
            var networkAdapter = NetworkUtil.GetNetworkAdapter(prepareToFixingNetworkAdapter.NetworkAdapterManagementObject);

            if (!networkAdapter.IsAdapterEnabled)
            {
                Log.Info("检测到 MQTT 网卡被禁用……");
                NetworkUtil.EnableAdapter(networkAdapter.NetworkAdapterManagementObject);
                Log.Info("恢复启用 MQTT 网卡……");
                return false;
            }
            if (networkAdapter.IsDhcpEnabled)
            {
                Log.Info("检测到 MQTT 网卡开启了 DHCP……");
                NetworkUtil.SetIpAddress(networkAdapter.NetworkAdapterConfigurationManagementObject,
                    "192.168.153.254", "255.255.255.0");

                Log.Info("恢复 MQTT 网卡的 DHCP 设置为关闭……");
                return false;
            }
            if (networkAdapter.NetworkAddress != "192.168.153.254")
            {
                Log.Info("检测到 MQTT 网卡 IP 地址错误……");
                NetworkUtil.SetIpAddress(networkAdapter.NetworkAdapterConfigurationManagementObject,
                    "192.168.153.254",
                    "255.255.255.0");
                Log.Info("恢复 MQTT 网卡 IP 地址为 192.168.153.254……");
                return false;
            }
            if (!string.IsNullOrWhiteSpace(networkAdapter.DnsAddress))
            {
                Log.Info("检测到 MQTT 网卡被设置了固定的 DNS……");
                NetworkUtil.SetDNS(networkAdapter.NetworkAdapterConfigurationManagementObject, null);
                Log.Info("恢复 MQTT 网卡的 DNS 设置为自动……");
                return false;
            }
            if (!string.IsNullOrWhiteSpace(networkAdapter.GatewayAddress) && networkAdapter.GatewayAddress != "0.0.0.0")
            {
                Log.Info("检测到 MQTT 网卡被设置了网关……");
                NetworkUtil.SetGateway(
                    networkAdapter.NetworkAdapterConfigurationManagementObject,
                    networkAdapter.NetworkAddress);
                Log.Info("恢复 MQTT 网卡的网关为自动……");
                return false;
            }
            if (networkAdapter.IsIPv6Enabled)
            {
                Log.Info("检测到 MQTT 网卡开启了 IPv6 协议……");
                NetworkUtil.DisabledIPv6(networkAdapter);
                Log.Info("恢复 MQTT 网卡的 IPv6 协议为禁用……");
                return false;
            }
            Log.Info("MQTT 网卡正常");
            return true;
        }
    }
}
