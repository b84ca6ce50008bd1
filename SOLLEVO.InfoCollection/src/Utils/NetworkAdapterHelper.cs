using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Sytazo.IO;

namespace SOLLEVO.InfoCollection.Utils
{
    /// <summary>
    /// Builds NetworkAdapter snapshots from NetworkInterface objects.
    /// </summary>
    public class NetworkAdapterHelper
    {

        /// <summary>
        /// Returns null for anything that is not wired Ethernet or Wi-Fi, lacks IPv4, or has no
        /// IPv4 unicast address. A null argument throws.
        /// </summary>
        public static NetworkAdapter GenerateNetworkAdapter(NetworkInterface ni)
        {
            if (ni == null)
            {
                throw new ArgumentNullException("ni");
            }
            // Loopback, tunnel, PPP and all other interface types are dropped here.
            if (ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet && ni.NetworkInterfaceType != NetworkInterfaceType.GigabitEthernet && ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
            {
                return null;
            }

            // Must come before Getindex and IsDhcpEnable, because GetIPv4Properties throws on an
            // interface without IPv4.
            if (!ni.Supports(NetworkInterfaceComponent.IPv4))
            {
                return null;
            }
            IPInterfaceProperties ipIn = ni.GetIPProperties();
            if (ipIn == null)
            {
                return null;
            }
            // Only the first IPv4 unicast address is kept; further addresses on the same adapter
            // are ignored.
            var ipInfo = ipIn.UnicastAddresses.FirstOrDefault(p => p.Address.AddressFamily == AddressFamily.InterNetwork);
            if (ipInfo == null)
            {
                return null;
            }

            NetworkAdapter adapterInfo = new NetworkAdapter
            {
                Index = GetIndex(ipIn),
                Id = ni.Id,
                Speed = ni.Speed,
                Name = ni.Name,
                IsDhcpEnable = IsDhcpEnable(ipIn),
                IPAddress = GetIP(ipInfo),
                Ipv4MaskAddress = GetMask(ipInfo),
                DnsAddress = GetDnsAddrs(ipIn),
                GatewayAddress = GetGatewayAddrs(ipIn),
                Description = ni.Description,
                OperationalStatus = ni.OperationalStatus,
                NetworkInterfaceType = ni.NetworkInterfaceType,
            };
            return adapterInfo;
        }
        #region Private

        private static int GetIndex(IPInterfaceProperties ipIn)
        {
            if (ipIn == null)
            {
                throw new ArgumentNullException("ipIn");
            }
            return ipIn.GetIPv4Properties().Index;

        }
        private static bool IsDhcpEnable(IPInterfaceProperties ipIn)
        {
            if (ipIn == null)
            {
                throw new ArgumentNullException("ipIn");
            }
            return ipIn.GetIPv4Properties().IsDhcpEnabled;
        }
        private static List<string> GetGatewayAddrs(IPInterfaceProperties ipIn)
        {
            if (ipIn == null)
            {
                throw new ArgumentNullException("ipIn");
            }
            List<string> vals = new List<string>();
            // Only IPv4 gateways are kept, in the order reported; none gives an empty list, never
            // null.
            foreach (GatewayIPAddressInformation gip in ipIn.GatewayAddresses)
            {
                if (gip.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    string addr = gip.Address.ToString();
                    if (!string.IsNullOrEmpty(addr))
                    {
                        vals.Add(addr);
                    }
                }
            }
            return vals;
        }
        private static List<string> GetDnsAddrs(IPInterfaceProperties ipIn)
        {
            if (ipIn == null)
            {
                throw new ArgumentNullException("ipIn");
            }
            List<string> vals = new List<string>();
            // Same rule as the gateways: IPv4 only, order kept, empty list when there are none.
            foreach (IPAddress dip in ipIn.DnsAddresses)
            {
                if (dip.AddressFamily != AddressFamily.InterNetwork)
                    continue;
                if (!string.IsNullOrEmpty(dip.ToString()))
                {
                    vals.Add(dip.ToString());
                }
            }
            return vals;
        }
        private static string GetIP(UnicastIPAddressInformation ipInfo)
        {
            if (ipInfo == null)
            {
                throw new ArgumentNullException("ipInfo");
            }
            return ipInfo.Address.ToString();
        }
        private static string GetMask(UnicastIPAddressInformation ipInfo)
        {
            if (ipInfo == null)
            {
                throw new ArgumentNullException("ipInfo");
            }
            return ipInfo.IPv4Mask.ToString();
        }

        /// <summary>
        /// Puts a colon between each pair of characters, e.g. "AABBCC" becomes "AA:BB:CC". An odd
        /// length makes Substring throw, which returns the empty string.
        /// </summary>
        private static string StrToMAC(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            var stringBuilder = new StringBuilder();
            try
            {
                stringBuilder.Append(str.Substring(0, 2));
                for (int i = 2; i < str.Length; i += 2)
                {
                    stringBuilder.Append(":");
                    stringBuilder.Append(str.Substring(i, 2));
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                Log.Error($"[ToMAC]Exception: {ex}");
                return string.Empty;
            }
        }
        #endregion
    }
    /// <summary>
    /// Plain data holder. Setters are internal except IsDhcpEnable, which any caller can change.
    /// </summary>
    public class NetworkAdapter
    {
        public NetworkAdapter()
        {

        }

        public int Index { get; internal set; }

        public string Id { get; internal set; }

        public long Speed { get; internal set; }

        public string Name { get; internal set; }

        public bool IsDhcpEnable { get; set; }

        public string IPAddress { get; internal set; }

        public string MACAddress { get; internal set; }

        public string Ipv4MaskAddress { get; internal set; }

        public List<string> DnsAddress { get; internal set; }

        public List<string> GatewayAddress { get; internal set; }

        public string Description { get; internal set; }

        public OperationalStatus OperationalStatus { get; internal set; }

        public NetworkInterfaceType NetworkInterfaceType { get; internal set; }

    }
}
