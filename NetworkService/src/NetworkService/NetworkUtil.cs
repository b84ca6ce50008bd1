/*
 * Static helpers that read and change Windows network adapters through WMI, the connection-sharing
 * COM objects, PowerShell, the configuration-manager API in setupapi.dll, and Ping. Adapter
 * lookups list Win32_NetworkAdapter rows that have a connection ID. GetNetworkAdapter then joins
 * each row to its Win32_NetworkAdapterConfiguration by GUID and to the NetworkInterface with that
 * Id, building a NetworkAdapter snapshot, and GetHardwareId adds the PnP hardware IDs. Setters
 * invoke WMI methods such as EnableStatic, SetGateways and SetDNSServerSearchOrder on
 * configuration objects, while the sharing methods enable or disable sharing per connection. Many
 * methods log and absorb exceptions, returning empty lists, null or false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Sytazo.Diagnostics.Annotations;
using Sytazo.IO;
using Sytazo.Linq;

// ReSharper disable StringLiteralTypo
// ReSharper disable MemberCanBeInternal
// ReSharper disable StyleCop.SA1648

namespace NetworkService
{
    internal class NetworkUtil
    {
        /// <summary>
        /// Public list of host names; PingHost(string[]) accepts such a list and stops at the first
        /// host that replies.
        /// </summary>
        public static string[] CommonAddresses = { "www.taobao.com", "www.baidu.com", "www.qq.com", "www.sina.com", "www.csdn.com" };

        /// <summary>
        /// Imports used by TryGetDriverIdParent; each returns an integer status that the caller
        /// compares with 0 for success.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "CM_Locate_DevNodeA", SetLastError = true)]
        public static extern int CM_Locate_DevNodeA(ref int pdnDevInst, string pDeviceId, int ulFlags);

        [DllImport("setupapi.dll", EntryPoint = "CM_Get_Parent")]
        public static extern int CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, int ulFlags);

        [DllImport("setupapi.dll", EntryPoint = "CM_Get_Device_ID_Size", SetLastError = true)]
        public static extern int CM_Get_Device_ID_Size(out int pulLen, uint dnDevInst, int flags = 0);

        [DllImport("setupapi.dll", EntryPoint = "CM_Get_Device_ID", CharSet = CharSet.Unicode)]
        public static extern int CM_Get_Device_ID(uint dnDevInst, char[] buffer, int bufferLen, int flags);

        /// <summary>
        /// Rows with a null NetConnectionId are excluded, so only adapters that have a named
        /// connection are returned; the result is a Cast over the WMI collection, enumerated by the
        /// caller.
        /// </summary>
        public static IEnumerable<ManagementObject> GetAllNetworkAdapterManagementObject()
        {
            var managementObjectSearcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL"));
            return managementObjectSearcher.Get().Cast<ManagementObject>();
        }

        /// <summary>
        /// Returns every configuration instance, including ones for adapters without a connection;
        /// callers pick one by SettingID equal to the adapter GUID.
        /// </summary>
        public static IEnumerable<ManagementObject> GetAllNetworkAdapterConfigurationManagementObject()
        {
            const string wmiClassName = "Win32_NetworkAdapterConfiguration";
            var configurationWmiClass = new ManagementClass(wmiClassName);
            return configurationWmiClass.GetInstances().Cast<ManagementObject>();
        }

        /// <summary>
        /// The inner try means an adapter that fails, for example because no configuration has its
        /// GUID and First throws, is logged and skipped while the rest are kept; the outer try
        /// covers the query itself.
        /// </summary>
        public static IEnumerable<NetworkAdapter> GetAllNetworkAdapter()
        {
            var networkAdapters = new List<NetworkAdapter>();
            try
            {
                foreach (var networkAdapterManagementObject in GetAllNetworkAdapterManagementObject())
                {
                    try
                    {
                        var networkAdapter = GetNetworkAdapter(networkAdapterManagementObject);
                        networkAdapter.HardwareIDs = GetHardwareId(networkAdapterManagementObject);
                        networkAdapters.Add(networkAdapter);
                    }
                    catch (Exception e)
                    {
                        Log.Error("GetAllNetworkAdapter : " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetAllNetworkAdapter : " + e.Message);
            }

            return networkAdapters;
        }

        /// <summary>
        /// Only the first hardware ID is tested, by prefix, so several adapters can match one
        /// prefix; adapters with no IDs are skipped. A list is returned in every case, empty when
        /// nothing matches or the query fails.
        /// </summary>
        [NotNull]
        public static List<NetworkAdapter> GetNetworkAdapterByHardwareId(string hardwareId)
        {
            var networkAdapters = new List<NetworkAdapter>();
            try
            {
                foreach (var networkAdapterManagementObject in GetAllNetworkAdapterManagementObject())
                {
                    var hardwareIds = GetHardwareId(networkAdapterManagementObject);
                    if (hardwareIds.Any() && hardwareIds[0].StartsWith(hardwareId))
                    {
                        try
                        {
                            var networkAdapter = GetNetworkAdapter(networkAdapterManagementObject);
                            networkAdapter.HardwareIDs = hardwareIds;
                            networkAdapters.Add(networkAdapter);
                        }
                        catch (Exception e)
                        {
                            Log.Error("GetNetworkAdapterByHardwareId : " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetNetworkAdapterByHardwareId : " + e.Message);
            }

            return networkAdapters;
        }

        /// <summary>
        /// Exact, case-sensitive comparison on NetConnectionID; returns the first match, or null
        /// when none matches or WMI fails. HardwareIDs is left unset here, unlike in the list
        /// methods.
        /// </summary>
        public static NetworkAdapter GetNetworkAdapterByName(string name)
        {
            try
            {
                foreach (var networkAdapterManagementObject in GetAllNetworkAdapterManagementObject())
                {
                    if ((string)networkAdapterManagementObject["NetConnectionID"] == name)
                    {
                        return GetNetworkAdapter(networkAdapterManagementObject);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetNetworkAdapterByName : " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Builds one snapshot from three sources: the adapter row, the configuration whose
        /// SettingID equals the adapter GUID (First throws when there is none), and the
        /// NetworkInterface with that Id. Callers in this class catch the exception per adapter.
        /// </summary>
        public static NetworkAdapter GetNetworkAdapter(ManagementObject networkAdapterManagementObject)
        {
            var guid = (string)networkAdapterManagementObject["GUID"];
            var networkAdapterConfigurations = GetAllNetworkAdapterConfigurationManagementObject().ToList();
            var networkAdapterConfigurationManagementObject = networkAdapterConfigurations.First(x => x["SettingID"].ToString() == guid);

            // Every configuration object except the matched one is disposed at once; the matched
            // one stays alive inside the returned adapter.
            networkAdapterConfigurations.Except(new List<ManagementObject>() { networkAdapterConfigurationManagementObject })
                                        .ForEach(x => x.Dispose());

            var pnpDeviceId = (string)networkAdapterManagementObject["PNPDeviceID"];

            var name = (string)networkAdapterManagementObject["NetConnectionID"];
            var description = (string)networkAdapterManagementObject["Description"];
            var macAddress = (string)networkAdapterManagementObject["MACAddress"];
            // Unboxed directly, so a null NetEnabled throws and that adapter is dropped by the
            // calling method's catch.
            var isNetEnabled = (bool)networkAdapterManagementObject["NetEnabled"];
            // Parsed from its string form; a null Speed becomes 0.
            var speed = networkAdapterManagementObject["Speed"] == null ? 0 : long.Parse(networkAdapterManagementObject["Speed"].ToString());

            // 默认值
            var networkAddress = "";
            var maskAddress = "";
            var gatewayAddress = "";
            var dnsAddress = "";
            // These defaults survive when no NetworkInterface is found even after the retry: DHCP
            // and IPv6 then read as enabled and the addresses as empty strings.
            var isDhcpEnabled = true;
            var networkInterfaceType = NetworkInterfaceType.Unknown;
            var operationalStatus = OperationalStatus.Unknown;
            var isIPv6Enabled = true;

            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Id == guid);
            // A missing interface is treated as IPv4 being unbound: the binding is enabled by
            // connection name, then the thread sleeps 10 s before one more lookup, so each such
            // adapter adds at least 10 s to a list call.
            if (networkInterface == null)
            {
                Log.Error("检测到IPv4的信息拿不到，重新打开IPv4,再进行信息的获取");
                EnableIpv4(name);
                System.Threading.Thread.Sleep(10000); // 等待一段时间，让系统自己打开相应的IPv4
                networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Id == guid);
            }

            if (networkInterface != null)
            {
                var ipProperties = networkInterface.GetIPProperties();

                // IPv6 counts as enabled when any unicast address is IPv6; an interface with no
                // unicast addresses at all reads as disabled.
                if (ipProperties.UnicastAddresses.All(x => x.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6))
                {
                    isIPv6Enabled = false;
                }

                // Only the first IPv4 unicast address and its mask are kept; with none, both
                // become null rather than the empty-string defaults.
                var unicastIpAddressInformation = ipProperties.UnicastAddresses.FirstOrDefault(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                networkAddress = unicastIpAddressInformation?.Address.ToString();
                maskAddress = unicastIpAddressInformation?.IPv4Mask.ToString();

                // The first gateway is taken whatever its address family; with none the value
                // becomes null.
                gatewayAddress = ipProperties.GatewayAddresses.FirstOrDefault()?.Address.ToString();

                // DNS is kept only when the first server is IPv4; an IPv6 first entry leaves the
                // empty default even if an IPv4 server follows.
                var ipAddress = ipProperties.DnsAddresses.FirstOrDefault();
                if (ipAddress?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    dnsAddress = ipAddress.ToString();
                }

                // A null IPv4 property set yields false here, replacing the true default.
                isDhcpEnabled = ipProperties.GetIPv4Properties() != null && ipProperties.GetIPv4Properties().IsDhcpEnabled;

                networkInterfaceType = networkInterface.NetworkInterfaceType;

                operationalStatus = networkInterface.OperationalStatus;
            }

            return new NetworkAdapter
            {
                PnpDeviceId = pnpDeviceId,
                NetworkAdapterManagementObject = networkAdapterManagementObject,
                NetworkAdapterConfigurationManagementObject = networkAdapterConfigurationManagementObject,

                NetworkInterface = networkInterface,
                Id = guid,
                Name = name,
                Description = description,
                MacAddress = macAddress,
                IsNetEnabled = isNetEnabled,

                NetworkAddress = networkAddress,
                MaskAddress = maskAddress,
                GatewayAddress = gatewayAddress,
                DnsAddress = dnsAddress,
                IsDhcpEnabled = isDhcpEnabled,
                IsIpEnabled = (bool)networkAdapterConfigurationManagementObject["IPEnabled"],
                Speed = speed,
                NetworkInterfaceType = networkInterfaceType,
                OperationalStatus = operationalStatus,
                IsIPv6Enabled = isIPv6Enabled
            };
        }

        /// <summary>
        /// Looks up Win32_PnPEntity by the adapter's PNPDeviceID, doubling each backslash for the
        /// WQL string literal, so A\B is queried as 'A\\B'. Returns the first non-empty HardwareID
        /// array; otherwise, including on a missing ID or any error, it returns an empty array,
        /// never null.
        /// </summary>
        public static string[] GetHardwareId(ManagementObject networkAdapterManagementObject)
        {
            try
            {
                var pnpDeviceId = (string)networkAdapterManagementObject["PNPDeviceID"];
                if (!string.IsNullOrEmpty(pnpDeviceId))
                {
                    var selectString = @"SELECT * FROM win32_PNPEntity WHERE DeviceID='" + pnpDeviceId.Replace(@"\", @"\\") + "'";
                    var managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", selectString);
                    foreach (var o in managementObjectSearcher.Get())
                    {
                        if (o["HardWareID"] is string[] pHardwareIDs && pHardwareIDs.Length != 0)
                        {
                            return pHardwareIDs;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetHardwareId : " + e.Message);
            }

            return new string[0];
        }

        public static void EnableAdapter(ManagementObject networkAdapterManagementObject)
        {
            try
            {
                // After the Enable call returns, the caller is blocked for 5 s; an exception is
                // logged in full and the method returns without waiting.
                networkAdapterManagementObject.InvokeMethod("Enable", null);
                System.Threading.Thread.Sleep(5000);
            }
            catch (Exception e)
            {
                Log.Error($"EnableAdapterError : {e}");
            }
        }

        public static void DisableAdapter(ManagementObject networkAdapterManagementObject)
        {
            try
            {
                // No wait follows, unlike EnableAdapter, so callers that re-enable the adapter
                // choose their own delay.
                networkAdapterManagementObject.InvokeMethod("Disable", null);
            }
            catch (Exception e)
            {
                Log.Error($"DisableAdapterError : {e}");
            }
        }

        public static void EnableDHCP(ManagementObject managementObject)
        {
            try
            {
                // Expects a Win32_NetworkAdapterConfiguration object; only exceptions are logged,
                // and the value InvokeMethod returns is not read.
                managementObject.InvokeMethod("EnableDHCP", null);
            }
            catch (Exception e)
            {
                Log.Error("EnableDHCP : " + e.Message);
            }
        }

        public static void SetIpAddress(ManagementObject managementObject, string ip, string subnetMask)
        {
            try
            {
                // EnableStatic takes arrays, so the single address and mask are wrapped as
                // one-element arrays.
                var setip = managementObject.GetMethodParameters("EnableStatic");
                setip["IPAddress"] = new[] { ip };
                setip["SubnetMask"] = new[] { subnetMask };
                managementObject.InvokeMethod("EnableStatic", setip, null);
            }
            catch (Exception e)
            {
                Log.Error("EnableStatic : " + e.Message);
            }
        }

        public static void SetGateway(ManagementObject managementObject, string gateway)
        {
            // A blank gateway returns before any WMI call.
            if (string.IsNullOrWhiteSpace(gateway))
            {
                return;
            }

            try
            {
                var setgateways = managementObject.GetMethodParameters("SetGateways");
                setgateways["DefaultIPGateway"] = new[] { gateway };
                managementObject.InvokeMethod("SetGateways", setgateways, null);
            }
            catch (Exception e)
            {
                Log.Error("SetGateways : " + e.Message);
            }
        }

        public static void DeleteZeroGateway([NotNull] string networkAdapterAddress)
        {
            if (networkAdapterAddress == null) throw new ArgumentNullException(nameof(networkAdapterAddress));

            // 很多系统卡机的原因是由于删除系统的route记录所引起的，目前确定的系统卡机状问题进行处理。
            // 目前发现的系统卡机几种情况：
            // 1、route -p add 0.0.0.0 mask 0.0.0.0 指定的是内部网卡4，由于内部网卡4不存在，所以，导致了卡机现象发生。
            CommandUtil.RunCmd("route delete 0.0.0.0 mask 0.0.0.0 0.0.0.0");
            // The generic delete runs in every case; the adapter-specific delete runs only when
            // the text parses as an IP address, so only such a value is appended to the command.
            if (!IPAddress.TryParse(networkAdapterAddress, out _))
            {
                return;
            }

            CommandUtil.RunCmd("route delete 0.0.0.0 mask 0.0.0.0 " + networkAdapterAddress);
        }

        public static void SetDNS(ManagementObject managementObject, string dns)
        {
            try
            {
                // A blank dns invokes SetDNSServerSearchOrder with no parameter object, as
                // EnableDHCPById also does; otherwise the single server is passed as a one-element
                // array.
                if (string.IsNullOrWhiteSpace(dns))
                {
                    managementObject.InvokeMethod("SetDNSServerSearchOrder", null);
                    return;
                }

                var setDns = managementObject.GetMethodParameters("SetDNSServerSearchOrder");
                setDns["DNSServerSearchOrder"] = new[] { dns };
                managementObject.InvokeMethod("SetDNSServerSearchOrder", setDns, null);
            }
            catch (Exception e)
            {
                Log.Error("SetDNSServerSearchOrder : " + e.Message);
            }
        }

        public static void DisabledIPv6(NetworkAdapter networkAdapter)
        {
            // The Id is spliced into a PowerShell script, so it must parse as a GUID first;
            // anything else is logged and nothing runs.
            if (!Guid.TryParse(networkAdapter.Id, out _))
            {
                Log.Error("网卡 ID 无效，无法关闭 IPv6");
                return;
            }

            // using 方法默认加了 try/finally
            using (var powerShell = PowerShell.Create())
            {
                // $name, assigned by the first script from the adapter whose InstanceId equals the
                // Id, is read by the second script, which unbinds ms_tcpip6; script errors surface
                // only through HadErrors.
                powerShell.AddScript("$name = (Get-NetAdapter | Where-Object {$_.InstanceId -eq ‘" + networkAdapter.Id + "’}).Name");
                powerShell.AddScript(@"Disable-NetAdapterBinding -Name $name -ComponentID ms_tcpip6");
                powerShell.Invoke();
                if (powerShell.HadErrors)
                {
                    Log.Error("执行关闭 IPv6 的 PowerShell 指令时发生异常……");
                }
            }
        }

        public static void EnableIpv4(string networkAdapterName)
        {
            // Every single-quote form, both ASCII and typographic, is doubled so the name stays
            // one quoted literal, e.g. O'Net is sent as 'O''Net'; a null name becomes empty.
            var escapedName = (networkAdapterName ?? "").Replace("'", "''").Replace("‘", "‘‘").Replace("’", "’’");
            var result = ScriptUtil.RunPowerShellScript("Enable-NetAdapterBinding -Name '" + escapedName + "' -ComponentID ms_tcpip");
            // A non-zero exit code is logged with the script output.
            if (result.ExitCode != 0)
            {
                Log.Error($"打开 ipv4 失败，错误码: {result.ExitCode} 输出内容: {result.Output}");
            }

            Log.Info("打开ipv4成功");
        }

        /// <summary>
        /// Applies only the parts supplied to the configuration whose SettingID equals deviceId, in
        /// order: address with mask (both needed), then gateways, then DNS. Each IEnumerable is
        /// handed to WMI as it is. The loop stops after the first match, and no match does nothing.
        /// An exception part-way leaves the earlier steps applied.
        /// </summary>
        public static void SetIpAddressById(string deviceId, IEnumerable ip, IEnumerable subnetMask, IEnumerable gateway = null, IEnumerable dns = null)
        {
            try
            {
                foreach (var managementObject in GetAllNetworkAdapterConfigurationManagementObject())
                {
                    if (managementObject["SettingID"].ToString() != deviceId)
                    {
                        continue;
                    }

                    if (ip != null && subnetMask != null)
                    {
                        // 设置ip地址
                        var setIp = managementObject.GetMethodParameters("EnableStatic");

                        setIp["IPAddress"] = ip;
                        setIp["SubnetMask"] = subnetMask;

                        managementObject.InvokeMethod("EnableStatic", setIp, null);
                    }

                    if (gateway != null)
                    {
                        var setgateways = managementObject.GetMethodParameters("SetGateways");
                        setgateways["DefaultIPGateway"] = gateway;
                        managementObject.InvokeMethod("SetGateways", setgateways, null);
                    }

                    if (dns != null)
                    {
                        var setdns = managementObject.GetMethodParameters("SetDNSServerSearchOrder");
                        setdns["DNSServerSearchOrder"] = dns;
                        managementObject.InvokeMethod("SetDNSServerSearchOrder", setdns, null);
                    }

                    break;
                }
            }
            catch (Exception e)
            {
                Log.Error("SetIPAddress : " + e.Message);
            }
        }

        public static void EnableDHCPById(string deviceId)
        {
            try
            {
                // Stops at the first configuration whose SettingID equals deviceId; the DNS order
                // is reset before EnableDHCP is called.
                foreach (var adapterConfiguration in GetAllNetworkAdapterConfigurationManagementObject())
                {
                    if (adapterConfiguration["SettingID"].ToString() != deviceId)
                    {
                        continue;
                    }

                    // 设置DNS
                    adapterConfiguration.InvokeMethod("SetDNSServerSearchOrder", null);

                    adapterConfiguration.InvokeMethod("EnableDHCP", null);  // 使用DHCP动态获取IP
                    break;
                }
            }
            catch (Exception e)
            {
                Log.Error("EnableDHCP : " + e.Message);
            }
        }

        /// <summary>
        ///     设置网卡共享
        /// </summary>
        /// <param name="toShareName">被共享网卡，拥有公网连接的网卡的名称</param>
        /// <param name="shareForName">共享给X网卡，共享给目标网卡的名称</param>
        public static bool EnableSharingByName(string toShareName, string shareForName)
        {
            try
            {
                var findToShare = false;
                var findShareForName = false;

                // The CLSID is created through COM and cast to NetSharingManager, whose
                // EnumEveryConnection yields every connection to compare by exact name.
                var managementClassType = Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B"));
                var netSharingManager = (NETCONLib.NetSharingManager)Activator.CreateInstance(managementClassType);

                foreach (NETCONLib.INetConnection connection in netSharingManager.EnumEveryConnection)
                {
                    var netConnectionProps = netSharingManager.get_NetConnectionProps(connection);
                    var netSharingConfig = netSharingManager[connection];
                    // Because of the else-if, a connection whose name equals both arguments only
                    // receives public sharing.
                    if (netConnectionProps.Name == toShareName)
                    {
                        netSharingConfig.EnableSharing(NETCONLib.tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PUBLIC);
                        findToShare = true;
                    }
                    else if (netConnectionProps.Name == shareForName)
                    {
                        netSharingConfig.EnableSharing(NETCONLib.tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PRIVATE);
                        findShareForName = true;
                    }
                }

                // True only when both names were found and EnableSharing threw on neither; false
                // also covers any COM failure.
                return findToShare && findShareForName;
            }
            catch (Exception e)
            {
                Log.Error("EnableSharing : " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Enables sharing like EnableSharingByName but matches connection GUIDs. It then judges
        /// success with a fresh manager: any connection reporting SharingEnabled is counted, and
        /// true is returned at the second one. Fewer than two enabled connections, or any
        /// exception, gives false.
        /// </summary>
        public static bool EnableSharingById(string toShareId, string shareForId)
        {
            try
            {
                var managementClassType = Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B"));
                var netSharingManager = (NETCONLib.NetSharingManager)Activator.CreateInstance(managementClassType);

                foreach (NETCONLib.INetConnection connection in netSharingManager.EnumEveryConnection)
                {
                    var netConnectionProps = netSharingManager.get_NetConnectionProps(connection);
                    var netSharingConfig = netSharingManager[connection];
                    if (netConnectionProps.Guid == toShareId)
                    {
                        netSharingConfig.EnableSharing(NETCONLib.tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PUBLIC);
                    }
                    else if (netConnectionProps.Guid == shareForId)
                    {
                        netSharingConfig.EnableSharing(NETCONLib.tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PRIVATE);
                    }
                }

                // check sharing is enable
                var enableSharingCount = 0;
                var checkManagerType = Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B"));
                var checkSharingManager = (NETCONLib.NetSharingManager)Activator.CreateInstance(checkManagerType);

                foreach (NETCONLib.INetConnection connection in checkSharingManager.EnumEveryConnection)
                {
                    var netSharingConfig = checkSharingManager[connection];
                    if (netSharingConfig.SharingEnabled)
                    {
                        enableSharingCount++;
                        if (enableSharingCount == 2)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("EnableSharing : " + e.Message);
            }

            return false;
        }

        public static void DisableSharing()
        {
            try
            {
                // Every connection reporting SharingEnabled has sharing turned off; an exception
                // ends the pass and is logged, leaving later connections untouched.
                var managementClassType = Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B"));
                var netSharingManager = (NETCONLib.NetSharingManager)Activator.CreateInstance(managementClassType);

                foreach (NETCONLib.INetConnection connection in netSharingManager.EnumEveryConnection)
                {
                    var netSharingConfig = netSharingManager[connection];
                    if (netSharingConfig.SharingEnabled)
                    {
                        netSharingConfig.DisableSharing();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("DisableSharing : " + e.Message);
            }
        }

        /// <summary>
        /// Second way to clear sharing, through the HomeNet WMI namespace: each
        /// HNet_ConnectionProperties object with IsIcsPrivate or IsIcsPublic true has that flag set
        /// false and is saved with Put after each change. Failures on one object skip it, and query
        /// failures are ignored without logging.
        /// </summary>
        public static void Disable_ICS_WMI()
        {
            try
            {
                var scope = new ManagementScope(@"\\.\ROOT\Microsoft\HomeNet");
                var query = new ObjectQuery("SELECT * FROM HNet_ConnectionProperties");
                var searcher = new ManagementObjectSearcher(scope, query);

                foreach (ManagementObject mo in searcher.Get())
                {
                    try
                    {
                        foreach (var prop in mo.Properties)
                        {
                            if (prop.Name == "IsIcsPrivate")
                            {
                                if ((bool)prop.Value)
                                {
                                    prop.Value = false;
                                    mo.Put();
                                }
                            }
                            else if (prop.Name == "IsIcsPublic")
                            {
                                if ((bool)prop.Value)
                                {
                                    prop.Value = false;
                                    mo.Put();
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks one level up the device tree: locate the node for deviceId, get its parent, ask
        /// for the parent ID's length, then read the ID into a buffer of that length. Any non-zero
        /// status or exception returns false with an empty result.
        /// </summary>
        public static bool TryGetDriverIdParent(string deviceId, out string resultDeviceId)
        {
            resultDeviceId = "";
            try
            {
                var ulFlag = 0;
                var configMgrNoError = 0;

                var devRootInst = 0;
                var code = CM_Locate_DevNodeA(ref devRootInst, deviceId, ulFlag);
                if (code != configMgrNoError)
                {
                    return false;
                }

                code = CM_Get_Parent(out var devPInst, (uint)devRootInst, ulFlag);
                if (code != configMgrNoError)
                {
                    return false;
                }

                code = CM_Get_Device_ID_Size(out var reqBufSize, devPInst, ulFlag);
                if (code != configMgrNoError)
                {
                    return false;
                }

                var deviceIdChars = new char[reqBufSize];
                code = CM_Get_Device_ID(devPInst, deviceIdChars, reqBufSize, 0);
                if (code != configMgrNoError)
                {
                    return false;
                }

                // The string is built from the whole buffer of the reported length.
                resultDeviceId = new string(deviceIdChars);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        ///     Ping host
        /// </summary>
        /// <returns>true is success. Otherwise returns false</returns>
        public static bool PingHost(string hostNameOrAddress)
        {
            // False for any non-success status or a PingException; other exceptions, such as
            // ArgumentNullException for a null host, propagate to the caller.
            var pingResult = false;
            using var ping = new Ping();
            try
            {
                pingResult = ping.Send(hostNameOrAddress)?.Status == IPStatus.Success;
            }
            catch (PingException)
            {
            }

            return pingResult;
        }

        /// <summary>
        /// Hosts are tried in order with one Ping instance, returning true at the first success; a
        /// PingException moves on to the next host, and an empty array gives false.
        /// </summary>
        public static bool PingHost(string[] hostNameOrAddresses)
        {
            var pingResult = false;
            using var ping = new Ping();
            foreach (var hostNameOrAddress in hostNameOrAddresses)
            {
                try
                {
                    pingResult = ping.Send(hostNameOrAddress)?.Status == IPStatus.Success;
                    if (pingResult)
                    {
                        break;
                    }
                }
                catch (PingException)
                {
                }
            }

            return pingResult;
        }
    }
}
