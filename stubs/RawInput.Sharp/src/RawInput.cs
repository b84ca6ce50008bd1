// Stand-in for the RawInput.Sharp package (Linearstar.Windows.RawInput, not served here), written
// from its callers (ResidentSideBar.Util.ScreenInput's RawInputWrapper and receiver window) with
// only the members they call, over user32's raw input calls and hid.dll's report parsing: a
// window registers for a HID usage, and each WM_INPUT handle becomes a RawInputData; a touch
// screen's report becomes its contacts (identifier, X, Y and their logical maximums), one per
// finger collection, as many as the report's contact count says.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Linearstar.Windows.RawInput.Native;

namespace Linearstar.Windows.RawInput
{
    public struct HidUsageAndPage
    {
        public static readonly HidUsageAndPage TouchScreen = new HidUsageAndPage(0x0D, 0x04);

        public HidUsageAndPage(ushort usagePage, ushort usage)
        {
            UsagePage = usagePage;
            Usage = usage;
        }

        public ushort UsagePage { get; }

        public ushort Usage { get; }
    }

    [Flags]
    public enum RawInputDeviceFlags
    {
        None = 0,
        Remove = 0x1,
        InputSink = 0x100,
    }

    public class RawInputDevice
    {
        internal RawInputDevice(string devicePath)
        {
            DevicePath = devicePath;
        }

        public string DevicePath { get; }

        public static void RegisterDevice(HidUsageAndPage usageAndPage, RawInputDeviceFlags flags, IntPtr hWndTarget)
        {
            Register(usageAndPage, flags, hWndTarget);
        }

        public static void UnregisterDevice(HidUsageAndPage usageAndPage)
        {
            Register(usageAndPage, RawInputDeviceFlags.Remove, IntPtr.Zero);
        }

        private static void Register(HidUsageAndPage usageAndPage, RawInputDeviceFlags flags, IntPtr hWndTarget)
        {
            var device = new User32.RawInputDeviceRegistration
            {
                UsagePage = usageAndPage.UsagePage,
                Usage = usageAndPage.Usage,
                Flags = (uint)flags,
                HwndTarget = hWndTarget,
            };
            if (!User32.RegisterRawInputDevices(new[] { device }, 1, (uint)Marshal.SizeOf(device)))
            {
                throw new System.ComponentModel.Win32Exception();
            }
        }
    }

    public abstract class RawInputData
    {
        private const uint RidInput = 0x10000003;
        private const uint RimTypeHid = 2;
        private const ushort DigitizerPage = 0x0D;

        /// <summary>Reads the WM_INPUT packet behind the handle (a message's lParam).</summary>
        public static RawInputData FromHandle(IntPtr lParam)
        {
            var headerSize = (uint)Marshal.SizeOf(typeof(User32.RawInputHeader));
            uint size = 0;
            User32.GetRawInputData(lParam, RidInput, null, ref size, headerSize);
            var buffer = new byte[size];
            if (User32.GetRawInputData(lParam, RidInput, buffer, ref size, headerSize) != size)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                var header = Marshal.PtrToStructure<User32.RawInputHeader>(handle.AddrOfPinnedObject());
                if (header.Type != RimTypeHid)
                {
                    // Mouse and keyboard packets throw here. The library reads those as well and
                    // returns its mouse and keyboard data types for them.
                    throw new NotSupportedException("Only HID input is read.");
                }
                var reportSize = BitConverter.ToInt32(buffer, (int)headerSize);
                var count = BitConverter.ToInt32(buffer, (int)headerSize + 4);
                var reports = Enumerable.Range(0, count)
                    .Select(i => buffer.Skip((int)headerSize + 8 + i * reportSize).Take(reportSize).ToArray())
                    .ToArray();

                var device = new RawInputDevice(User32.GetDeviceName(header.Device));
                var preparsed = User32.GetPreparsedData(header.Device);
                return Hid.GetTopLevelUsagePage(preparsed) == DigitizerPage
                    ? new RawInputDigitizerData(device, reports.SelectMany(r => Hid.ReadContacts(preparsed, r)).ToArray())
                    : new RawInputHidData(device);
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public class RawInputHidData : RawInputData
    {
        internal RawInputHidData(RawInputDevice device)
        {
            Device = device;
        }

        public RawInputDevice Device { get; }
    }

    public class RawInputDigitizerData : RawInputHidData
    {
        internal RawInputDigitizerData(RawInputDevice device, RawInputDigitizerContact[] contacts) : base(device)
        {
            Contacts = contacts;
        }

        public RawInputDigitizerContact[] Contacts { get; }
    }

    public class RawInputDigitizerContact
    {
        public int? Identifier { get; internal set; }

        public int X { get; internal set; }

        public int Y { get; internal set; }

        public int MaxX { get; internal set; }

        public int MaxY { get; internal set; }
    }
}

namespace Linearstar.Windows.RawInput.Native
{
    public static class User32
    {
        private const uint RidiDeviceName = 0x20000007;
        private const uint RidiPreparsedData = 0x20000005;

        [StructLayout(LayoutKind.Sequential)]
        internal struct RawInputDeviceRegistration
        {
            public ushort UsagePage;
            public ushort Usage;
            public uint Flags;
            public IntPtr HwndTarget;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RawInputHeader
        {
            public uint Type;
            public uint Size;
            public IntPtr Device;
            public IntPtr WParam;
        }

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool RegisterRawInputDevices(RawInputDeviceRegistration[] devices, uint count, uint size);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetRawInputData(IntPtr rawInput, uint command, byte[] data, ref uint size, uint headerSize);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetRawInputDeviceInfo(IntPtr device, uint command, byte[] data, ref uint size);

        internal static string GetDeviceName(IntPtr device)
        {
            uint size = 0;
            GetRawInputDeviceInfo(device, RidiDeviceName, null, ref size);
            var data = new byte[size * 2];
            GetRawInputDeviceInfo(device, RidiDeviceName, data, ref size);
            return System.Text.Encoding.Unicode.GetString(data).TrimEnd('\0');
        }

        internal static byte[] GetPreparsedData(IntPtr device)
        {
            uint size = 0;
            GetRawInputDeviceInfo(device, RidiPreparsedData, null, ref size);
            var data = new byte[size];
            GetRawInputDeviceInfo(device, RidiPreparsedData, data, ref size);
            return data;
        }
    }

    internal static class Hid
    {
        private const int HidpInput = 0;
        private const int HidpStatusSuccess = 0x00110000;
        private const ushort GenericDesktopPage = 0x01, UsageX = 0x30, UsageY = 0x31;
        private const ushort DigitizerPage = 0x0D, UsageContactId = 0x51, UsageContactCount = 0x54;

        [StructLayout(LayoutKind.Sequential)]
        private struct HidpCaps
        {
            public ushort Usage;
            public ushort UsagePage;
            public ushort InputReportByteLength;
            public ushort OutputReportByteLength;
            public ushort FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public ushort[] Reserved;
            public ushort NumberLinkCollectionNodes;
            public ushort NumberInputButtonCaps;
            public ushort NumberInputValueCaps;
            public ushort NumberInputDataIndices;
            public ushort NumberOutputButtonCaps;
            public ushort NumberOutputValueCaps;
            public ushort NumberOutputDataIndices;
            public ushort NumberFeatureButtonCaps;
            public ushort NumberFeatureValueCaps;
            public ushort NumberFeatureDataIndices;
        }

        /// <summary>HIDP_VALUE_CAPS (72 bytes); only the fields read here are named.</summary>
        [StructLayout(LayoutKind.Explicit, Size = 72)]
        private struct HidpValueCaps
        {
            [FieldOffset(0)] public ushort UsagePage;
            [FieldOffset(6)] public ushort LinkCollection;
            [FieldOffset(44)] public int LogicalMax;
            [FieldOffset(56)] public ushort Usage;
        }

        [DllImport("hid.dll")]
        private static extern int HidP_GetCaps(byte[] preparsedData, out HidpCaps caps);

        [DllImport("hid.dll")]
        private static extern int HidP_GetValueCaps(int reportType, [Out] HidpValueCaps[] valueCaps, ref ushort length, byte[] preparsedData);

        [DllImport("hid.dll")]
        private static extern int HidP_GetUsageValue(int reportType, ushort usagePage, ushort linkCollection, ushort usage,
            out int usageValue, byte[] preparsedData, byte[] report, uint reportLength);

        internal static ushort GetTopLevelUsagePage(byte[] preparsedData)
        {
            return HidP_GetCaps(preparsedData, out var caps) == HidpStatusSuccess ? caps.UsagePage : (ushort)0;
        }

        /// <summary>One contact per link collection that has X and Y; the first "contact count" of them.</summary>
        internal static IEnumerable<RawInputDigitizerContact> ReadContacts(byte[] preparsedData, byte[] report)
        {
            HidP_GetCaps(preparsedData, out var caps);
            var length = caps.NumberInputValueCaps;
            var valueCaps = new HidpValueCaps[length];
            HidP_GetValueCaps(HidpInput, valueCaps, ref length, preparsedData);

            int? Read(ushort page, ushort collection, ushort usage) =>
                HidP_GetUsageValue(HidpInput, page, collection, usage, out var value, preparsedData, report, (uint)report.Length) == HidpStatusSuccess
                    ? value
                    : (int?)null;

            var count = valueCaps.Where(c => c.UsagePage == DigitizerPage && c.Usage == UsageContactCount)
                .Select(c => Read(DigitizerPage, c.LinkCollection, UsageContactCount)).FirstOrDefault() ?? int.MaxValue;
            var contacts = new List<RawInputDigitizerContact>();
            foreach (var group in valueCaps.GroupBy(c => c.LinkCollection))
            {
                var x = group.FirstOrDefault(c => c.UsagePage == GenericDesktopPage && c.Usage == UsageX);
                var y = group.FirstOrDefault(c => c.UsagePage == GenericDesktopPage && c.Usage == UsageY);
                if (x.Usage != UsageX || y.Usage != UsageY || contacts.Count >= count)
                {
                    continue;
                }
                contacts.Add(new RawInputDigitizerContact
                {
                    Identifier = Read(DigitizerPage, group.Key, UsageContactId),
                    X = Read(GenericDesktopPage, group.Key, UsageX) ?? 0,
                    Y = Read(GenericDesktopPage, group.Key, UsageY) ?? 0,
                    MaxX = x.LogicalMax,
                    MaxY = y.LogicalMax,
                });
            }
            return contacts;
        }
    }
}
