// Stand-in for Microsoft.WindowsAPICodePack.Net (not served here), written from its caller
// (011 InternetConnectedStateUtil.IsNetworkConnect): lists the machine's network connections from
// System.Net.NetworkInformation instead of Windows' Network List Manager. A connection is an
// interface that is up (loopback aside); it reaches the internet when it has an IPv4 gateway.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Microsoft.WindowsAPICodePack.Net
{
    public class NetworkConnection
    {
        internal NetworkConnection(NetworkInterface networkInterface)
        {
            IsConnectedToInternet = networkInterface.GetIPProperties().GatewayAddresses
                .Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork && !g.Address.Equals(System.Net.IPAddress.Any));
        }

        public bool IsConnectedToInternet { get; }
    }

    public static class NetworkListManager
    {
        public static IEnumerable<NetworkConnection> GetNetworkConnections()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => new NetworkConnection(n))
                .ToList();
        }
    }
}
