using System;
using System.Runtime.InteropServices;

namespace SideSlipService
{
    /// <summary>
    /// user32 的显示设备枚举
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Only the flags read here are declared. StateFlags may carry other bits, so test these
        /// with a bitwise AND rather than equality.
        /// </summary>
        [Flags]
        public enum DisplayDeviceStateFlags : int
        {
            PrimaryDevice = 0x4,
            MirroringDriver = 0x8,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAY_DEVICE
        {
            /// <summary>
            /// Before each EnumDisplayDevices call, cb must be set to Marshal.SizeOf of this
            /// struct. The SizeConst values fix the character array lengths so the size matches.
            /// </summary>
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// Returns false once iDevNum passes the last device, so enumeration counts up from 0 until
        /// false.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);
    }
}
