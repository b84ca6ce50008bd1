/*
 * Mirrors the SetupAPI device-information record and the device-list filter flags for native
 * enumeration calls.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkService
{
    internal struct SP_DEVINFO_DATA
    {
        /// <summary>
        /// Set to the struct's marshaled size before use.
        /// </summary>
        public int cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public IntPtr Reserved;
    }

    [Flags]
    internal enum DIGCF : uint
    {
        DIGCF_DEFAULT = 1,
        DIGCF_PRESENT = 2,
        DIGCF_ALLCLASSES = 4,
        DIGCF_PROFILE = 8,
        DIGCF_DEVICEINTERFACE = 0x10,
    }
}
