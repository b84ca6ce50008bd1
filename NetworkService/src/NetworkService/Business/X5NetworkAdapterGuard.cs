using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Sytazo.Diagnostics.Annotations;
using Sytazo.IO;

namespace NetworkService.Business
{
    public class X5NetworkAdapterGuard : NetworkAdapterGuard
    {
        #region
        /// <summary>
        /// Wired PCI hardware IDs; Y3NetworkAdapterGuard checks for either of them before it takes
        /// over the machine.
        /// </summary>
        public const string EthHardwareId = "PCI\\VEN_10EC&DEV_8168";
        public const string EthHardwareId2 = "PCI\\VEN_10EC&DEV_8125";

        private const int MinCheckSeconds = 5;
        private const int MaxCheckSeconds = 60;

        /// <summary>
        /// PCI ID prefixes joined with semicolons into the OuterNetworkAdapterParentId registry
        /// value by WriteNetworkAdapterParentIdHeaderToReg; nothing in this class matches adapters
        /// against them.
        /// </summary>
        private static readonly IList<string> OuterNetworkAdapterParentIdHeaderList =
            new List<string>
            {
                "PCI\\VEN_8086&DEV_A333",
                "PCI\\VEN_8086&DEV_A294",
                "PCI\\VEN_1D17&DEV_071E"
            };

        // 以下 ManagementObject visitor 会将数据写到注册表中供交控取用。
        private ManagementObject _innerNetworkCardManagementObject;
        // 注册表用的模板
        private string _regInnerNetworkAdapterParentId = string.Empty;
        /// <summary>
        /// Both fields hold what GetInnerNetworkCard found on its last search, so that search must
        /// run before WriteNetworkAdapterParentIdHeaderToReg; IsAdapterExists keeps this order.
        /// </summary>
        private string _regInnerNetworkAdapterId = string.Empty;
        /// <summary>
        /// Static, so the route deletion runs at most once per process, and the flag only becomes
        /// true after a run that did not throw.
        /// </summary>
        private static bool _154RouteDeleted = false;
        #endregion

        #region Single Instance

        private static readonly object SingleLock = new object();
        private static X5NetworkAdapterGuard _x5NetworkAdapterGuard;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from building two instances. The
        /// first call, which may come from Y3NetworkAdapterGuard, runs the constructor's SMBIOS and
        /// UEFI probes.
        /// </summary>
        [NotNull]
        public static X5NetworkAdapterGuard GetInstance()
        {
            if (_x5NetworkAdapterGuard == null)
            {
                lock (SingleLock)
                {
                    if (_x5NetworkAdapterGuard == null)
                    {
                        _x5NetworkAdapterGuard = new X5NetworkAdapterGuard();
                    }
                }
            }
            return _x5NetworkAdapterGuard;
        }

        #endregion

        protected override String RouteRuleCommand { get; } = "route add -p 192.168.154.0 mask 255.255.255.0 192.168.153.253 metric 291";
        protected override String RouteRuleContent { get; } = "192.168.154.0 255.255.255.0 192.168.153.253";

        /// <summary>
        /// Full PNPDeviceID resolved in the constructor; stays empty when neither source yields a
        /// match, and then both lookups in GetInnerNetworkCard return false at once.
        /// </summary>
        private readonly string _deviceId = string.Empty;

        /// <summary>
        /// Cleared by TestingMachine when a specific serial device is present; while false, the
        /// ping-and-restart step of CheckAndFixNetworkAdapter is skipped.
        /// </summary>
        private bool _pingable = true;

        #region Constructors

        private X5NetworkAdapterGuard() : base(MinCheckSeconds, MaxCheckSeconds)
        {
            // SMBIOS is tried first and UEFI second; a source counts only if it yields two ID
            // fragments and those fragments resolve to an existing PnP device. A failed attempt
            // rewrites _deviceId to empty through the out argument, so a partial SMBIOS result
            // never carries into the UEFI attempt.
            if (TryReadDeviceIdFromSMBIOS(out string smbios403, out string smbios405) &&
                TryGetIntactDeviceIdString(smbios403, smbios405, out _deviceId))
            {
                return;
            }
            if (TryReadDeviceIdFromUEFI(out string uefi403, out string uefi405) &&
                TryGetIntactDeviceIdString(uefi403, uefi405, out _deviceId))
            {
                return;
            }
        }

        /// <summary>
        /// Scans every Win32_PnPEntity and returns the first PNPDeviceID containing both fragments
        /// as plain substrings in any position; for example fragments ABCD and 1234 match an ID
        /// beginning PCI\VEN_ABCD&amp;DEV_1234. Blank input returns false without a WMI query.
        /// </summary>
        private bool TryGetIntactDeviceIdString(string pid, string vid, out string pidVid)
        {
            pidVid = string.Empty;
            if (string.IsNullOrWhiteSpace(pid) || string.IsNullOrWhiteSpace(vid))
            {
                return false;
            }
            using (var managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            {
                foreach (var t in managementObjectSearcher.Get())
                {
                    if (t.Properties["PNPDeviceID"].Value != null
                        && t.Properties["PNPDeviceID"].Value.ToString().Contains(pid)
                        && t.Properties["PNPDeviceID"].Value.ToString().Contains(vid))
                    {
                        pidVid = t.Properties["PNPDeviceID"].Value.ToString();
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Order on start: base start-up, the base route check, the NAT setup, then the serial-port
        /// probe that decides whether pinging is used.
        /// </summary>
        public override void Start()
        {
            base.Start();

            CheckRoute();

            SetNetNatWhenItMiss();

            TestingMachine();
        }
        /// <summary>
        /// Looks for a serial port whose PNPDeviceID carries both fragments below and clears
        /// _pingable on the first match. Nothing here sets it back to true, and a WMI error is
        /// logged with _pingable left unchanged.
        /// </summary>
        private void TestingMachine()
        {
            try
            {
                using (var managementObjectSearcher = new ManagementObjectSearcher("select * from Win32_SerialPort"))
                {
                    foreach (var t in managementObjectSearcher.Get())
                    {
                        if (t.Properties["PNPDeviceID"].Value != null)
                        {
                            var pnpDeviceId = t.Properties["PNPDeviceID"].Value.ToString();
                            if (pnpDeviceId.Contains("PID_0F53") && pnpDeviceId.Contains("VID_1FF7"))
                            {
                                _pingable = false;
                                break;
                            }
                        }
                    }
                    managementObjectSearcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"TestingMachine异常：{ex}");
            }
        }
        /// <summary>
        /// Dropping the cached WMI object makes the next GetInnerNetworkCard call search WMI again
        /// and recompute the registry fields.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            _innerNetworkCardManagementObject = null;
        }

        private void SetNetNatWhenItMiss()
        {
            var createNatCommand = @"New-NetNat -Name SOLLEVO_NAT -InternalIPInterfaceAddressPrefix 192.168.153.0/24";
            var queryNatCommand = @"Get-NetNat SOLLEVO_NAT";
            NetNatUtil.SetNetNatConfig(createNatCommand, queryNatCommand);
        }

        /// <summary>
        /// Sends one ICMP echo with the default timeout and reports true only for IPStatus.Success;
        /// a PingException counts as failure, while other exceptions reach the caller's handler.
        /// </summary>
        private bool PingHost(string nameOrAddress)
        {
            var pingSucceeded = false;

            Ping pinger = null;

            try
            {
                pinger = new Ping();
                var reply = pinger.Send(nameOrAddress);
                pingSucceeded = (reply?.Status == IPStatus.Success);
            }
            catch (PingException)
            {
                // ignored
            }
            finally
            {
                pinger?.Dispose();
            }

            return pingSucceeded;
        }

 

        /// <summary>
        /// Returns false whenever the USB card of Y3NetworkAdapterGuard is present, so the two
        /// guards do not both claim the machine. Otherwise a found inner card triggers the one-time
        /// route deletion and rewrites the registry values from the fields GetInnerNetworkCard has
        /// just set.
        /// </summary>
        public override bool IsAdapterExists()
        {
            // 由于 003201 和 002010 的 Y 上有两个共存网卡一个 USB 一个 原生，但不知道为什么外网 USB 网卡的驱动 ID 和内网
            // PCI 的父节点相同，然后会先找到外网网卡，所以要先找有没有内网网卡，有再判断外网网卡
            if (NetworkUtil.GetNetworkAdapterByHardwareId(Y3NetworkAdapterGuard.VelsatecEggPainMqttNetworkCardHardwareId).Any())
            {
                return false;
            }
            var innerNetworkCardExists = GetInnerNetworkCard() != null;
            if (innerNetworkCardExists)
            {
                Delete154Route();
                WriteNetworkAdapterParentIdHeaderToReg();
            }
            return innerNetworkCardExists;
        }

        protected override bool CheckAndFixNetworkAdapter()
        {
            NetworkAdapter networkAdapter = null;
            try
            {
                Log.Info("开始检测 MQTT 网卡……");
                var innerNetworkCard = GetInnerNetworkCard();
                if (innerNetworkCard == null)
                {
                    Log.Info("没有检测到 MQTT 网卡……");
                    return false;
                }
                // A new wrapper is built on each call and disposed in finally, while the cached
                // card object itself is kept.
                networkAdapter = NetworkUtil.GetNetworkAdapter(innerNetworkCard);

                if (!networkAdapter.IsAdapterEnabled)
                {
                    Log.Info("检测到 MQTT 网卡被禁用……");
                    NetworkUtil.EnableAdapter(networkAdapter.NetworkAdapterManagementObject);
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
                    Log.Info("检测到 MQTT 网卡 IP 地址错误……,目前的IP地址是:" + networkAdapter.NetworkAddress);
                    NetworkUtil.SetIpAddress(networkAdapter.NetworkAdapterConfigurationManagementObject,
                        "192.168.153.254",
                        "255.255.255.0");
                    Log.Info("恢复 MQTT 网卡 IP 地址为 192.168.153.254……");

                    // Gives the address change time to apply before the adapter is read again.
                    Thread.Sleep(5000);
                    // The card itself is read again; only its configuration object is new each time.
                    networkAdapter.NetworkAdapterConfigurationManagementObject?.Dispose();
                    networkAdapter = NetworkUtil.GetNetworkAdapter(innerNetworkCard);
                    if (networkAdapter.NetworkAddress == "192.168.153.254")
                    {
                        return false;
                    }
                    else
                    {
                        Log.Error("设置IP失败，此时需要修复当前的糟糕情况1了");
                        FixTheCurrentBadSituationForIp254(networkAdapter);


                        Thread.Sleep(5000);
                        networkAdapter.NetworkAdapterConfigurationManagementObject?.Dispose();
                        networkAdapter = NetworkUtil.GetNetworkAdapter(innerNetworkCard);
                        if (networkAdapter.NetworkAddress == "192.168.153.254")
                        {
                            Log.Info("从糟糕情况1设置内网网卡IP成功，立大功了");
                            return false;
                        }
                        else
                        {
                            Log.Error("还是设置IP失败，此时需要修复当前的糟糕情况2了");
                            FixTheCurrentBadSituationForUnknownIp254(networkAdapter);

                            Thread.Sleep(5000);
                            networkAdapter.NetworkAdapterConfigurationManagementObject?.Dispose();
                            networkAdapter = NetworkUtil.GetNetworkAdapter(innerNetworkCard);
                            if (networkAdapter.NetworkAddress == "192.168.153.254")
                            {
                                Log.Info("从糟糕情况2设置内网网卡IP成功，立大功了");
                                return false;
                            }
                            return false;
                        }
                    }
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
                if (networkAdapter.GatewayAddress == "0.0.0.0")
                {
                    Log.Info("检测到 MQTT 网卡网关为 0.0.0.0……");
                    NetworkUtil.DeleteZeroGateway(networkAdapter.NetworkAddress);
                    Log.Info("清空 MQTT 网卡网关……");
                    return false;
                }
                if (networkAdapter.IsIPv6Enabled)
                {
                    Log.Info("检测到 MQTT 网卡开启了 IPv6 协议……");
                    NetworkUtil.DisabledIPv6(networkAdapter);
                    Log.Info("恢复 MQTT 网卡的 IPv6 协议为禁用……");
                    return false;
                }

                #region 找到了192.168.153.254 但 ping不通192.168.153.253 这样就重启设备，但加了时间限制在开机一分钟以后

                // Runs only while _pingable is set and the interface is not Down. The card is
                // cycled only when the logical startup time is more than 60 seconds old. For
                // example, a failed ping 45 seconds after startup only logs and returns false,
                // while the same failure at 90 seconds disables the card, waits 3 s, enables it
                // and waits 3 s more.
                if (_pingable && networkAdapter.OperationalStatus != OperationalStatus.Down && !PingHost("192.168.153.253"))
                {

                    if (DateTime.Now - ComputerUtil.LogicalStartupTime > TimeSpan.FromSeconds(60))
                    {
                        Log.Info($"检测到ping不通192.168.153.253,并且距离开机超过了1分钟");
                        NetworkUtil.DisableAdapter(networkAdapter.NetworkAdapterManagementObject);
                        Log.Info($"此时禁用掉网卡，等待重启");
                        Thread.Sleep(3000);
                        NetworkUtil.EnableAdapter(networkAdapter.NetworkAdapterManagementObject);
                        Log.Info($"此时网卡是否启动:{networkAdapter.IsAdapterEnabled}");
                        Thread.Sleep(3000);
                        return false;
                    }
                    else
                    {
                        Log.Info($"距离开机时间还没超过1分钟，但此时Ping不通192.168.153.253,等到后面轮询再看看");
                        return false;
                    }

                }


                #endregion

                Log.Info("MQTT 网卡正常");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"恢复网卡出现异常:{ex}");
                return true;
            }

            finally
            {
                // 避免因系统的 ManagementBaseObject 无法释放导致大量内存占用
                networkAdapter?.Dispose();
                // The second collection after WaitForPendingFinalizers reclaims objects whose
                // finalizers ran in between.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

        }
        /// <summary>
        /// 这个方法是测试偶然机器遇到的问题：
        /// 1.找到了内网网卡
        /// 2.但这个内网网卡没有 192.168.153.254 的IP地址
        /// 3.使用netsh enable/diable -> ipconfig /release -> ipconfig /renew 命令都无法恢复
        /// 4.因此想了解zero代码中查找外网网卡的方式，找到这个外网网卡先破坏它本来的DHCP，但禁用它并设置上153.254
        /// 
        /// 主要是看了 zero 的寻找外网网卡逻辑：
        /// 1. 获取内网网卡的Mac地址
        /// 2. 通过此Mac地址获取外网网卡的Mac地址
        /// 3. 使用外网网卡的Mac地址遍历所有网卡，找到相同Mac的网卡即为外网网卡
        /// </summary>
        private void FixTheCurrentBadSituationForUnknownIp254(NetworkAdapter networkAdapter)
        {
            string networkAdapterMacAddress = networkAdapter.MacAddress;
            try
            {
                if (TryGetOuterNetworkInterfaces(networkAdapterMacAddress, out List<NetworkInterface> networkInterfaces))
                {
                    if (networkInterfaces.Any())
                    {
                        Log.Info($"总共找到{networkInterfaces.Count}张外网网卡：");
                        networkInterfaces.ForEach(t => Log.Info($"MAC为：{t.GetPhysicalAddress()}"));

                        foreach (var networkInterface in networkInterfaces)
                        {
                            Log.Info($"开始操作名为：{networkInterface.Name}的网卡");
                            // Quotes are stripped so the name can be wrapped in quotes on the
                            // netsh command line without breaking it.
                            var interfaceName = networkInterface.Name.Replace("\"", string.Empty);
                            using (var process = new Process
                            {
                                StartInfo =
                                {
                                    FileName = "cmd.exe",
                                    UseShellExecute = false,
                                    RedirectStandardInput = true,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true,
                                    CreateNoWindow = true
                                }
                            })
                            {
                                process.Start();

                                // AutoFlush sends each WriteLine to cmd at once, so the disable
                                // takes effect during the sleep that follows and not only when the
                                // process is disposed.
                                process.StandardInput.AutoFlush = true;


                                process.StandardInput.WriteLine($"netsh interface set interface \"{interfaceName}\" disable");

                                Thread.Sleep(5000);

                                Log.Info($"开始设置IP给内网网卡");
                                NetworkUtil.SetIpAddress(networkAdapter.NetworkAdapterConfigurationManagementObject, "192.168.153.254", "255.255.255.0");
                                                                Thread.Sleep(5000);
                               
                                process.StandardInput.WriteLine($"netsh interface set interface \"{interfaceName}\" enable&exit");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"FixTheCurrentBadSituationForUnknownIp254：{ex}");
            }
        }
        private void FixTheCurrentBadSituationForIp254(NetworkAdapter networkAdapter)
        {
            string networkAdapterMacAddress = networkAdapter.MacAddress;
            if (string.IsNullOrWhiteSpace(networkAdapterMacAddress))
                return;
            try
            {
                if (TryGetOuterNetworkInterfaces(networkAdapterMacAddress, out List<NetworkInterface> networkInterfaces))
                {
                    if (networkInterfaces.Any())
                    {
                        Log.Info($"总共找到{networkInterfaces.Count}张外网网卡：");
                        networkInterfaces.ForEach(t => Log.Info($"MAC为：{t.GetPhysicalAddress()}"));

                        foreach (var networkInterface in networkInterfaces)
                        {
                            //M3， 610C的内网网卡本身会被设置为 192.168.153.254 需要干掉，内网网卡则为 x.x.x.0
                            if (networkInterface.GetIPProperties().UnicastAddresses.Any(t =>
                                t.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                                "192.168.153.254".Equals(t.Address.ToString())))
                            {
                                Log.Info($"匹配上IP为192.168.153.254的外网网卡，准备设置为自动获取IP");
                                using (var process = new Process
                                {
                                    StartInfo =
                                    {
                                        FileName = "cmd.exe",
                                        UseShellExecute = false,
                                        RedirectStandardInput = true,
                                        RedirectStandardOutput = true,
                                        RedirectStandardError = true,
                                        CreateNoWindow = true
                                    }
                                })
                                {
                                    process.Start();

                                    process.StandardInput.AutoFlush = true;

                                    // Chaining exit ends cmd after netsh, which lets WaitForExit
                                    // return.
                                    process.StandardInput.WriteLine(
                                        $"netsh interface ip set address name = \"{networkInterface.Name.Replace("\"", string.Empty)}\" source = dhcp&exit");

                                    process.WaitForExit();
                                    process.Close();
                                }
                            }
                        }
                        NetworkUtil.SetIpAddress(networkAdapter.NetworkAdapterConfigurationManagementObject,
                                                "192.168.153.254",
                                                "255.255.255.0");
                        Log.Info("恢复 MQTT 网卡 IP 地址为 192.168.153.254……");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"FixTheCurrentBadSituationForIp254：{ex}");
            }
        }

        /// <summary>
        /// Lists interfaces whose Connection registry key has a PnpInstanceID starting with PCI,
        /// leaving out the one whose MAC equals the inner card's. Colons are removed first because
        /// PhysicalAddress.ToString() has no separators: AA:BB:CC:DD:EE:FF becomes AABBCCDDEEFF,
        /// and both sides are upper-cased before comparing. Returns true even for an empty list,
        /// and false only when enumeration throws, possibly with some interfaces already added.
        /// </summary>
        private bool TryGetOuterNetworkInterfaces(string networkAdapterMacAddress,
                                                  out List<NetworkInterface> networkInterfaces)
        {
            networkInterfaces = new List<NetworkInterface>();

            networkAdapterMacAddress = networkAdapterMacAddress.Replace(":", "");
            Log.Info($"内网网卡的MAC地址为:{networkAdapterMacAddress}");
            try
            {
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    var connectionKeyPath =
                        "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" +
                        $"{networkInterface.Id}\\Connection";
                    // Interfaces without this key are skipped.
                    using var registryKey = Registry.LocalMachine.OpenSubKey(connectionKeyPath, false);
                    if (registryKey != null)
                    {
                        var pnpInstanceId = registryKey.GetValue("PnpInstanceID", "").ToString();
                        // The length test guards Substring; the prefix comparison is
                        // case-sensitive, so only an uppercase PCI prefix matches.
                        if (pnpInstanceId.Length > 3 && pnpInstanceId.Substring(0, 3) == "PCI")
                        {
                            if (!networkInterface.GetPhysicalAddress().ToString().ToUpperInvariant().Equals(networkAdapterMacAddress.ToUpperInvariant()))
                            {
                                networkInterfaces.Add(networkInterface);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error($"查找外网网卡出现异常：{e}");
            }
            return false;
        }
        /// <summary>
        /// Returns the cached object when there is one. Otherwise it tries the USB-style match,
        /// then the parent match, and each path also sets the two registry fields. A USB match
        /// stores _deviceId as the adapter ID with no parent. A parent match stores the adapter's
        /// own PNPDeviceID with _deviceId as parent. A miss clears both fields and leaves the cache
        /// null, so the next call searches again.
        /// </summary>
        public ManagementObject GetInnerNetworkCard()
        {
            #region 使用USB网卡的DeviceId查找USB网卡
            if (_innerNetworkCardManagementObject != null)
            {
                return _innerNetworkCardManagementObject;
            }
            Log.Info("从SMBIOS/UEFI中获取到数据进行查询到的DeviceId为:" + _deviceId);
            Log.Info("用查找USB网卡的方式，来查找对应的内网网卡开始");
            if (TryGetUsbInnerNetworkCard(_deviceId, out _innerNetworkCardManagementObject))
            {
                Log.Info($"用查找USB网卡的方式，来查找对应的内网网卡成功,网卡名为：{_innerNetworkCardManagementObject.Properties["Name"].Value},描述为：{_innerNetworkCardManagementObject.Properties["Description"].Value}");
                _regInnerNetworkAdapterId = _deviceId;
                _regInnerNetworkAdapterParentId = string.Empty;
                return _innerNetworkCardManagementObject;
            }
            Log.Info($"用查找USB网卡的方式，来查找对应的内网网卡失败");
            #endregion

            #region 使用父节点的DeviceId查找内网网卡

            Log.Info("用网卡找到父系的方式，来查找对应的内网网卡开始");
            if (TryGetInnerNetworkCardFromParent(_deviceId, out _innerNetworkCardManagementObject))
            {
                Log.Info($"用网卡找到父系的方式，来查找对应的内网网卡成功,网卡名为：{_innerNetworkCardManagementObject.Properties["Name"].Value},描述为：{_innerNetworkCardManagementObject.Properties["Description"].Value},设备Id为：{_innerNetworkCardManagementObject.Properties["PNPDeviceID"].Value}");
                _regInnerNetworkAdapterId = _innerNetworkCardManagementObject.Properties["PNPDeviceID"].Value.ToString();
                _regInnerNetworkAdapterParentId = _deviceId;
                return _innerNetworkCardManagementObject;
            }
            Log.Info($"用网卡找到父系的方式，来查找对应的内网网卡失败");
            #endregion

            Log.Info($"找不到网卡了，返回null");
            _regInnerNetworkAdapterId = string.Empty;
            _regInnerNetworkAdapterParentId = string.Empty;
            return null;
        }

        /// <summary>
        /// Returns the first Win32_NetworkAdapter whose parent ID, as given by
        /// NetworkUtil.TryGetDriverIdParent, contains the device ID; adapters without a PNPDeviceID
        /// or without a parent are skipped. An empty device ID returns false without a query.
        /// </summary>
        private bool TryGetInnerNetworkCardFromParent(string networkAdapterParentDeviceId,
                                                      out ManagementObject management)
        {
            management = null;
            if (string.IsNullOrEmpty(networkAdapterParentDeviceId))
            {
                return false;
            }
            using (var search = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter"))
            {
                foreach (var deviceObject in search.Get())
                {
                    if (deviceObject.Properties["PNPDeviceID"].Value != null && NetworkUtil.TryGetDriverIdParent(deviceObject.Properties["PNPDeviceID"].Value.ToString(), out var driverIdParent) && !string.IsNullOrEmpty(driverIdParent))
                    {
                        if (driverIdParent.Contains(networkAdapterParentDeviceId))
                        {
                            var nic = deviceObject as ManagementObject;
                            if (nic != null)
                            {
                                management = nic;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Needs exactly one match: zero adapters, or several, whose PNPDeviceID contains the ID
        /// both return false, and GetInnerNetworkCard then goes on to the parent search.
        /// </summary>
        private bool TryGetUsbInnerNetworkCard(string networkAdapterDeviceId,
                                         out ManagementObject management)
        {
            management = null;
            if (string.IsNullOrEmpty(networkAdapterDeviceId))
            {
                return false;
            }
            using (var managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter"))
            {
                var listNetworkAdapter = managementObjectSearcher.Get()
                                                                                .Cast<ManagementObject>()
                                                                                .ToList()
                                                                                .Where(x => ((string)x.GetPropertyValue("PNPDeviceID"))?.Contains(networkAdapterDeviceId) == true).ToList();
                if (listNetworkAdapter.Count == 1)
                {
                    management = listNetworkAdapter[0];
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs Resource\UEFI.exe from the application directory and takes the first
        /// VEN_xxxx&amp;DEV_xxxx pair in its output, matched case-insensitively with exactly four
        /// letters or digits in each part. For example, output containing VEN_ABCD&amp;DEV_1234
        /// gives ven ABCD and dev 1234. A missing executable or no match returns false with both
        /// values empty.
        /// </summary>
        private static bool TryReadDeviceIdFromUEFI([NotNull] out string ven, [NotNull] out string dev)
        {
            ven = string.Empty;
            dev = string.Empty;
            Log.Info("尝试从 UEFI 获取内网网卡信息……");
            var executable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "UEFI.exe");
            if (!File.Exists(executable))
            {
                Log.Info("无法找到 " + executable);
                return false;
            }
            Log.Info("开始调用 " + executable);
            var rawResult = ScriptUtil.RunCmd(executable);
            var match = Regex.Match(rawResult, @"VEN_([0-9A-Za-z]{4})&DEV_([0-9A-Za-z]{4})", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                Log.Warn("从 UEFI 获取内网网卡信息失败，错误信息：" + rawResult);
                return false;
            }
            Log.Info("从 UEFI 获取内网网卡信息成功，网卡信息为：" + match.Value);
            if (match.Groups.Count >= 3)
            {
                ven = match.Groups[1].Value.Trim();
                dev = match.Groups[2].Value.Trim();
                Log.Info($"获取到的VEN:{ven},DEV:{dev}……");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads OEMStringArray from Win32_ComputerSystem and, when it has at least five entries,
        /// returns entries 3 and 4 with every 0x removed, so 0xABCD becomes ABCD. A result that is
        /// too short, or that throws, is logged and the next result is tried; if none is usable,
        /// both values stay empty.
        /// </summary>
        private bool TryReadDeviceIdFromSMBIOS([NotNull] out string pid, [NotNull] out string vid)
        {
            pid = string.Empty;
            vid = string.Empty;
            using (var managementObjectSearcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_ComputerSystem")))
            {
                foreach (var t in managementObjectSearcher.Get())
                {
                    try
                    {
                        ManagementObject managementObject = (ManagementObject)t;
                        managementObject.Get();
                        string[] oemStrings = managementObject["OEMStringArray"] as string[];
                        if (oemStrings != null && oemStrings.Length >= 5)
                        {
                            pid = oemStrings[3].Replace("0x", "");
                            vid = oemStrings[4].Replace("0x", "");
                            Log.Info($"获取到的pid为{pid},vid为{vid}……");
                            return true;
                        }
                        Log.Error("从 SMBIOS 获取到的信息异常");
                    }
                    catch (Exception e)
                    {
                        Log.Error($"处理SMBIOS的数据出现异常{e}");
                    }

                }
                return false;
            }
        }

        /// <summary>
        /// Creates or opens the WANAdapter key under HKLM and overwrites three string values. With
        /// three prefixes A, B and C, OuterNetworkAdapterParentId reads A;B;C in list order. The
        /// inner values come from the last GetInnerNetworkCard search, so the parent value is empty
        /// after a USB match.
        /// </summary>
        private void WriteNetworkAdapterParentIdHeaderToReg()
        {
            using (var adapterKey =
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
                    "HARDWARE\\SYTAZO\\NetworkAdapters\\WANAdapter", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {

                if (adapterKey == null)
                {
                    return;
                }
                var outerParentIds = string.Empty;
                for (var i = 0; i < OuterNetworkAdapterParentIdHeaderList.Count; i++)
                {
                    outerParentIds += (i == 0 ? string.Empty : ";") + OuterNetworkAdapterParentIdHeaderList[i];
                }
                adapterKey.SetValue("OuterNetworkAdapterParentId", outerParentIds, RegistryValueKind.String);
                adapterKey.SetValue("InnerNetworkAdapterId", _regInnerNetworkAdapterId, RegistryValueKind.String);
                adapterKey.SetValue("InnerNetworkAdapterParentId",
                    _regInnerNetworkAdapterParentId,
                    RegistryValueKind.String);
                adapterKey.Close();
            }
        }

        private static void Delete154Route()
        {
            if (_154RouteDeleted)
            {
                return;
            }

            try
            {
                Log.Info("开始删除 154 的路由");
                CommandUtil.RunCmd("route delete -p 192.168.154.0 mask 255.255.255.0 192.168.153.1");
                _154RouteDeleted = true;
                Log.Info("完成删除 154 的路由");
            }
            catch (Exception e)
            {
                Log.Error("Delete154Route 异常：" + e.Message);
            }
        }
    }
}
