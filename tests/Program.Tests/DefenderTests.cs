using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Program.Tests
{
    public class DefenderTests
    {
        [Fact]
        public void SideBarDefender_OfThisGeneration_RestartsTheSideBarEachTimeItExits()
        {
            var defender = TestHelper.CopyPart("ResidentSideBar.Defender", "ResidentSideBar.Defender.exe");
            // A script that exits after half a second, placed beside the defender copy under the
            // name of the side bar, so that each start ends quickly and is counted.
            var sideBar = TestHelper.WriteScript(Path.Combine(Path.GetDirectoryName(defender), "ResidentSideBar.exe"), "sleep 0.5");

            // The run is cut off after 4 s. With a 0.5 s side bar that leaves room for several
            // restarts, hence at least 3.
            TestHelper.RunMono(defender, env: new Dictionary<string, string> { ["MCU_PID"] = "3891" }, timeoutMs: 4000);

            Assert.True(TestHelper.Starts(sideBar) >= 3);
        }

        [Fact]
        public void SideBarDefender_OfAnotherGeneration_EndsWithoutStartingTheSideBar()
        {
            var defender = TestHelper.CopyPart("ResidentSideBar.Defender", "ResidentSideBar.Defender.exe");
            var sideBar = TestHelper.WriteScript(Path.Combine(Path.GetDirectoryName(defender), "ResidentSideBar.exe"), "sleep 0.5");

            // The gate waits up to 100 s for this generation's MCU before it gives up.
            var run = TestHelper.RunMono(defender, env: new Dictionary<string, string> { ["MCU_PID"] = "0x1234" }, timeoutMs: 150000);

            // Giving up at the gate is a normal end, with exit code 0.
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(0, TestHelper.Starts(sideBar));
        }

        [Fact]
        public void LastContainerDefender_StartsThePathFromTheRegistryAgainAndKillsStrays()
        {
            // The stray check below runs through taskkill, so the test stub has to be in place
            // first.
            TestHelper.UseStub("taskkill");
            var folder = TestHelper.NewFolder();
            var container = TestHelper.WriteScript(Path.Combine(folder, "LastContainer.exe"), "sleep 0.5");
            // A second LastContainer.exe in another folder that lives for 60 s. The defender has
            // to end it, and the final assert gives it 1 s.
            var stray = Process.Start(TestHelper.WriteScript(Path.Combine(TestHelper.NewFolder(), "LastContainer.exe"), "sleep 60"));
            var registry = Path.Combine(folder, "registry");
            // The defender takes the path it starts from this value, in the Mono registry folder
            // named by MONO_REGISTRY_PATH.
            TestHelper.SetMonoRegistryValue(registry,
                @"LocalMachine\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8e110f0c-33dd-4c56-b035-e182dbf62885}",
                "ActualExePath", container);

            TestHelper.RunMono(TestHelper.PartExe("LastContainer.Defender", "LastContainer.Defender.exe"),
                env: new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = registry }, timeoutMs: 5000);

            // Two or more starts means the container was started again after the first one exited.
            Assert.True(TestHelper.Starts(container) >= 2);
            Assert.True(stray.WaitForExit(1000));
        }
    }
}
