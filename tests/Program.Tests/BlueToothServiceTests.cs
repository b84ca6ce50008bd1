using System.Collections.Generic;
using System.IO;
using BlueToothService;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 015 pairs a device through the Bluetooth stand-in, run as its user does.
    /// </summary>
    public class BlueToothServiceTests
    {
        [Fact]
        public void Pair_PairsAKnownDeviceOnce_AndFailsAnUnknownOne()
        {
            var devices = Path.Combine(TestHelper.NewFolder(), "devices.txt");
            // Only dev1 is listed here, so dev2 in the last run is a device the service does not
            // know.
            File.WriteAllText(devices, "BTHENUM#dev1\n");
            var env = new Dictionary<string, string> { ["BLUETOOTH_DEVICES"] = devices };
            var exe = TestHelper.PartExe("BlueToothService", "BlueToothService.exe");

            Assert.Equal("{\"Status\":0,\"Message\":\"Paired\"}", TestHelper.RunMono(exe, "-id BTHENUM#dev1 -kind 1 -level 0", env: env).Output.Trim());
            // Same device and same environment again: the pairing from the first run must still be
            // seen, so the answer is Status 3, not 0.
            Assert.Equal("{\"Status\":3,\"Message\":\"AlreadyPaired\"}", TestHelper.RunMono(exe, "-id BTHENUM#dev1 -kind 1 -level 0", env: env).Output.Trim());
            // StartsWith, because the error message goes on past this prefix.
            Assert.StartsWith("{\"Status\":-1,\"Message\":\"WinRT Internal Error.", TestHelper.RunMono(exe, "-id BTHENUM#dev2 -kind 1 -level 0", env: env).Output);
        }

        [Fact]
        public void GetArgument_ReadsSeparateAndJoinedValues()
        {
            // Flags match without regard to case ("-ID" finds "-id"), quotes around a value are
            // dropped, and a value may be joined to its flag ("-kind4").
            var args = new[] { "BlueToothService.exe", "-ID", "\"dev 1\"", "-kind4", "-level" };

            Assert.Equal("dev 1", CommandArgParse.GetArgument(args, "-id"));
            Assert.Equal("4", CommandArgParse.GetArgument(args, "-kind"));
            // A flag given last, or absent, has no value: the job answers Param Error.
            Assert.Equal(string.Empty, CommandArgParse.GetArgument(args, "-level"));
            Assert.Equal(string.Empty, CommandArgParse.GetArgument(args, "-mode"));
        }
    }
}
