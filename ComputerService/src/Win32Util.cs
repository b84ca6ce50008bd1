/*
 * Declares the Win32 computer-name format values and the kernel32 imports used to rename the
 * computer.
 */
using System;
using System.Runtime.InteropServices;

namespace ComputerService
{
    public class Win32Util
    {
        /// <summary>
        /// Members take the values 0 to 7 in declaration order, matching the native enumeration, so
        /// reordering them would change which name gets set.
        /// </summary>
        [Flags]
        public enum COMPUTER_NAME_FORMAT
        {
            ////指定本地计算机的NetBIOS名称。
            ComputerNameNetBIOS,
            ////指定本地计算机的DNS主机名。
            ComputerNameDnsHostname,
            ////指定主DNS域名的域名系统（DNS）名称。
            ComputerNameDnsDomain,
            ////指定本地计算机的完全限定DNS名称。
            ComputerNameDnsFullyQualified,
            ////指定与本地计算机关联的NetBIOS名称。
            ComputerNamePhysicalNetBIOS,
            ////指定计算机的DNS主机名。
            ComputerNamePhysicalDnsHostname,
            ////指定与本地计算机关联的主要DNS域名。
            ComputerNamePhysicalDnsDomain,
            ////指定为本地计算机分配的完全限定DNS名称。如果计算机是域的成员，则解析为主DNS域名。
            ComputerNamePhysicalDnsFullyQualified,
        }

        /// <summary>
        /// SetLastError = true makes the runtime save the call's error code for
        /// Marshal.GetLastWin32Error, and CharSet.Auto selects the wide-character entry point on
        /// Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetComputerNameEx(COMPUTER_NAME_FORMAT nameType, string lpBuffer);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        public static extern uint GetLastError();
        
    }
}
