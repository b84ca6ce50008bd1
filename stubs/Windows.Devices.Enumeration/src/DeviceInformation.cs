// Plain stand-in for WinRT's Windows.Devices.Enumeration pairing API (a Bluetooth device API, not
// here), with only what 015 BlueToothService calls. The devices present are the lines of the file
// that BLUETOOTH_DEVICES names: "<device id>", or "<device id> paired" once paired; pairing marks
// the line. CreateFromIdAsync fails for an id that is not listed, as the real call does for a
// device it cannot find. PairAsync answers AlreadyPaired for a paired device; otherwise it raises
// PairingRequested with the first ceremony of the requested kinds and pairs if the handler accepts.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Enumeration
{
    [Flags]
    public enum DevicePairingKinds
    {
        None = 0,
        ConfirmOnly = 1,
        DisplayPin = 2,
        ProvidePin = 4,
        ConfirmPinMatch = 8,
        ProvidePasswordCredential = 16,
    }

    public enum DevicePairingProtectionLevel
    {
        Default = 0,
    }

    public enum DevicePairingResultStatus
    {
        Paired = 0,
        AlreadyPaired = 3,
        AuthenticationNotAllowed = 8,
        RejectedByHandler = 17,
    }

    public class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status)
        {
            Status = status;
        }

        public DevicePairingResultStatus Status { get; }
    }

    public class DevicePairingRequestedEventArgs
    {
        internal DevicePairingRequestedEventArgs(DevicePairingKinds pairingKind)
        {
            PairingKind = pairingKind;
        }

        public DevicePairingKinds PairingKind { get; }

        internal bool IsAccepted { get; private set; }

        public void Accept()
        {
            IsAccepted = true;
        }
    }

    public class DeviceInformationCustomPairing
    {
        private readonly string _id;

        internal DeviceInformationCustomPairing(string id)
        {
            _id = id;
        }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public Task<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported, DevicePairingProtectionLevel minProtectionLevel)
        {
            return Task.Run(() =>
            {
                var lines = DeviceInformation.ReadDevices();
                var index = Array.FindIndex(lines, line => line.Split(' ')[0] == _id);
                if (lines[index].EndsWith(" paired"))
                {
                    return new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired);
                }

                // Takes the lowest requested flag whatever the device is. On Windows the ceremony
                // offered depends on what the device supports, within the requested kinds.
                var kind = Enum.GetValues(typeof(DevicePairingKinds)).Cast<DevicePairingKinds>()
                    .FirstOrDefault(k => k != DevicePairingKinds.None && pairingKindsSupported.HasFlag(k));
                if (kind == DevicePairingKinds.None)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.AuthenticationNotAllowed);
                }

                var args = new DevicePairingRequestedEventArgs(kind);
                PairingRequested?.Invoke(this, args);
                if (!args.IsAccepted)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.RejectedByHandler);
                }

                lines[index] = _id + " paired";
                File.WriteAllLines(DeviceInformation.DevicesFile, lines);
                return new DevicePairingResult(DevicePairingResultStatus.Paired);
            });
        }
    }

    public class DeviceInformationPairing
    {
        internal DeviceInformationPairing(string id)
        {
            Custom = new DeviceInformationCustomPairing(id);
        }

        public DeviceInformationCustomPairing Custom { get; }
    }

    public class DeviceInformation
    {
        internal static string DevicesFile => Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES") ?? "bluetooth-devices.txt";

        private DeviceInformation(string id)
        {
            Pairing = new DeviceInformationPairing(id);
        }

        public DeviceInformationPairing Pairing { get; }

        internal static string[] ReadDevices()
        {
            return File.Exists(DevicesFile) ? File.ReadAllLines(DevicesFile) : new string[0];
        }

        public static Task<DeviceInformation> CreateFromIdAsync(string deviceId)
        {
            return Task.Run(() =>
            {
                if (!ReadDevices().Any(line => line.Split(' ')[0] == deviceId))
                {
                    throw new COMException("Element not found.", unchecked((int)0x80070490));
                }
                return new DeviceInformation(deviceId);
            });
        }
    }
}
