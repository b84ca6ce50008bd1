/*
 * Declares SetupAPI interop types: flag bits that choose which devices a device-information query
 * returns, and the per-device record that the query fills in.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLLEVO.InfoCollection.Utils
{
	/// <summary>
	/// Each value is a distinct bit, so the flags can be combined with bitwise OR.
	/// </summary>
	[Flags]
	/// <summary>
	/// More documentation here: http://msdn.microsoft.com/en-us/library/windows/hardware/ff551069(v=vs.85).aspx
	/// </summary>
	internal enum DIGCF : uint
	{
		DIGCF_DEFAULT = 0x00000001,
		DIGCF_PRESENT = 0x00000002,
		DIGCF_ALLCLASSES = 0x00000004,
		DIGCF_PROFILE = 0x00000008,
		DIGCF_DEVICEINTERFACE = 0x00000010
	}

	/// <summary>
	/// More documentation here: http://msdn.microsoft.com/en-us/library/windows/hardware/ff550976(v=vs.85).aspx
	/// </summary>
	internal struct SP_DEVINFO_DATA
	{
		// 此结构所占内存大小
		public int cbSize;
		public Guid ClassGuid;
		public UInt32 DevInst;
		public IntPtr Reserved;
	}
}
