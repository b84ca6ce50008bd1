// Stand-in for Sytazo.Mcu's McuHunter, which finds the board's MCU (a USB device). No device is
// reachable here: the run tells which MCU is present through the environment variable MCU_PID
// (its USB product id, decimal or 0x-hex); unset means no MCU.
using System;
using System.Globalization;

namespace Sytazo.Mcu
{
    public class Mcu
    {
        public int Pid { get; set; }
    }

    public static class McuHunter
    {
        public static Mcu DetectedMcu { get; private set; }

        public static void FindMcu()
        {
            var pid = Environment.GetEnvironmentVariable("MCU_PID")?.Trim();
            var isHex = pid != null && pid.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            DetectedMcu = int.TryParse(isHex ? pid.Substring(2) : pid, isHex ? NumberStyles.HexNumber : NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var value) ? new Mcu { Pid = value } : null;
        }
    }
}
