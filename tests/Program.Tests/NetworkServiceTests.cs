using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using NetworkService;
using NetworkService.Business;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 013's guard as the service runs it on the stand-ins, and its rules: the static address
    /// clean-up and the route rule check.
    /// </summary>
    public class NetworkServiceTests
    {
        static NetworkServiceTests()
        {
            // Every test in this class runs with the stub cmd.
            TestHelper.UseStub("cmd");
        }

        [Fact]
        public void Service_PicksTheX5Guard_EnablesTheCard_SetsItsAddress_AndAddsTheRouteAndNat()
        {
            // The X5 board's WMI data: its card starts disabled, with DHCP and a DNS server.
            var folder = TestHelper.NewFolder();
            var wmi = Path.Combine(folder, "wmi.json");
            // Copied because the service rewrites the WMI data, and the repository's x5.json must
            // stay as it is.
            File.Copy(Path.Combine(TestHelper.RepoRoot, "stubs", "System.Management", "x5.json"), wmi);
            var exe = TestHelper.PartExe("NetworkService", "NetworkService.exe");
            var info = new ProcessStartInfo("mono", $"\"{exe}\"") { UseShellExecute = false };
            info.EnvironmentVariables["WMI_DATA"] = wmi;
            // The routes and nat files read at the end are written under this folder.
            info.EnvironmentVariables["NETWORK_STATE"] = folder;
            // So that native libraries beside the exe are found.
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.GetDirectoryName(exe);
            // The stub cmd, route, netsh and powershell come first on PATH, ahead of any real
            // ones.
            info.EnvironmentVariables["PATH"] = string.Join(Path.PathSeparator.ToString(),
                new[] { "cmd", "route", "netsh", "powershell" }.Select(s => Path.Combine(TestHelper.RepoRoot, "stubs", s))) +
                Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");

            // The first check enables the card, the next (5 s later) gives it the static address.
            string data;
            using (var service = Process.Start(info))
            {
                var started = DateTime.Now;
                do
                {
                    Thread.Sleep(200);
                    data = File.ReadAllText(wmi);
                } while (!data.Contains("192.168.153.254") && DateTime.Now - started < TimeSpan.FromSeconds(20));
                // The service does not exit by itself, so it is killed, and the data is read again
                // once it has stopped.
                service.Kill();
                service.WaitForExit();
            }
            data = File.ReadAllText(wmi);

            Assert.Contains("\"NetEnabled\":true", data);
            Assert.Contains("\"DHCPEnabled\":false,\"IPAddress\":[\"192.168.153.254\"],\"IPSubnet\":[\"255.255.255.0\"]", data);
            Assert.Equal("192.168.154.0 255.255.255.0 192.168.153.253 291 persistent\n", File.ReadAllText(Path.Combine(folder, "routes")));
            Assert.Equal("SOLLEVO_NAT 192.168.153.0/24\n", File.ReadAllText(Path.Combine(folder, "nat")));
        }

        [Fact]
        public void RemoveInvalidIp_DropsTheSharingAddressWhereverItStands()
        {
            // The B format puts the id in braces, the form of the interface key name.
            var id = Guid.NewGuid().ToString("B");
            var path = $@"SYSTEM\ControlSet001\Services\Tcpip\Parameters\Interfaces\{id}";
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                // The sharing address sits after another address. It has to go together with the
                // mask at the same index, and the other pair must stay.
                key.SetValue("IPAddress", new[] { "10.0.0.5", "192.168.137.1" });
                key.SetValue("SubnetMask", new[] { "255.0.0.0", "255.255.255.0" });
            }
            var service = new NetworkSharingService();
            // Private field and method, reached by reflection. IsDhcpEnabled false marks the
            // adapter as using static addresses.
            typeof(NetworkSharingService).GetField("_ethAdapter", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(service, new NetworkAdapter { Id = id, IsDhcpEnabled = false });

            typeof(NetworkSharingService).GetMethod("RemoveInvalidIp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                Assert.Equal(new[] { "10.0.0.5" }, (string[])key.GetValue("IPAddress"));
                Assert.Equal(new[] { "255.0.0.0" }, (string[])key.GetValue("SubnetMask"));
            }
        }

        private class RouteGuard : NetworkAdapterGuard
        {
            public RouteGuard() : base(5, 60)
            {
            }

            protected override string RouteRuleCommand => "route add -p 192.168.154.0 mask 255.255.255.0 192.168.153.253 metric 291";

            protected override string RouteRuleContent => "192.168.154.0 255.255.255.0 192.168.153.253";

            /// <summary>
            /// Both are overridden so that only the route check runs.
            /// </summary>
            public override bool IsAdapterExists() => true;

            protected override bool CheckAndFixNetworkAdapter() => true;

            public void Route() => CheckRoute();
        }

        [Fact]
        public void CheckRoute_AddsTheRuleOnlyWhenTheTableLacksIt()
        {
            // route: "print" lists the table (columns padded like Windows' route), "add" records.
            var folder = TestHelper.NewFolder();
            var table = Path.Combine(folder, "table.txt");
            // Only a default route at first, so the rule is missing.
            File.WriteAllText(table, "          0.0.0.0          0.0.0.0      192.168.1.1    25\n");
            TestHelper.WriteScript(Path.Combine(folder, "route"),
                $"if [ \"$1\" = print ]; then cat \"{table}\"; else echo \"$3  $5  $6\" >> \"{table}\"; fi");
            // Put first so this route script is found before the one in the stubs folder.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var guard = new RouteGuard();

            guard.Route();
            guard.Route();

            // print, add, print: the second check finds the rule the first one added.
            Assert.Equal(3, TestHelper.Starts(Path.Combine(folder, "route")));
            // Appended once only.
            Assert.EndsWith("192.168.154.0  255.255.255.0  192.168.153.253\n", File.ReadAllText(table));
        }
    }
}
