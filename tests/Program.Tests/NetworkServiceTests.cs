using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using NetworkService;
using NetworkService.Business;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 013's rules that run without WMI: the static address clean-up and the route rule check.
    /// </summary>
    public class NetworkServiceTests
    {
        static NetworkServiceTests()
        {
            TestHelper.UseStub("cmd");
        }

        [Fact]
        public void RemoveInvalidIp_DropsTheSharingAddressWhereverItStands()
        {
            var id = Guid.NewGuid().ToString("B");
            var path = $@"SYSTEM\ControlSet001\Services\Tcpip\Parameters\Interfaces\{id}";
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue("IPAddress", new[] { "10.0.0.5", "192.168.137.1" });
                key.SetValue("SubnetMask", new[] { "255.0.0.0", "255.255.255.0" });
            }
            var service = new NetworkSharingService();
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
            File.WriteAllText(table, "          0.0.0.0          0.0.0.0      192.168.1.1    25\n");
            TestHelper.WriteScript(Path.Combine(folder, "route"),
                $"if [ \"$1\" = print ]; then cat \"{table}\"; else echo \"$3  $5  $6\" >> \"{table}\"; fi");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var guard = new RouteGuard();

            guard.Route();
            guard.Route();

            // print, add, print: the second check finds the rule the first one added.
            Assert.Equal(3, TestHelper.Starts(Path.Combine(folder, "route")));
            Assert.EndsWith("192.168.154.0  255.255.255.0  192.168.153.253\n", File.ReadAllText(table));
        }
    }
}
