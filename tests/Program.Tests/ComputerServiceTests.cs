using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Program.Tests
{
    public class ComputerServiceTests
    {
        private static readonly string Exe = TestHelper.PartExe("ComputerService", "ComputerService.exe");

        [Fact]
        public void SetComputerName_RenamesThroughKernel32AndPrintsTrue()
        {
            var file = Path.Combine(TestHelper.NewFolder(), "name.txt");
            // COMPUTERNAME_FILE receives the new name, so the test can read back what the rename
            // wrote.
            var env = new Dictionary<string, string> { ["COMPUTERNAME_FILE"] = file };

            var run = TestHelper.RunMono(Exe, "SetComputerName MEETING-ROOM-7", env: env);

            Assert.Equal("true", run.Output.Trim());
            Assert.Equal("MEETING-ROOM-7", File.ReadAllText(file).Trim());
        }

        [Fact]
        public void SetComputerName_PrintsItsResultWhenTheLogCannotBeWritten()
        {
            // 017 logs under CommonApplicationData (/usr/share under Mono), which nobody may not write.
            var folder = TestHelper.NewFolder();
            // Opened to everyone so the run as nobody can still create name.txt here.
            Process.Start("chmod", $"777 \"{folder}\"").WaitForExit();
            var file = Path.Combine(folder, "name.txt");

            // A copy under the temp folder, which nobody may read wherever the repository is.
            var run = TestHelper.RunMono(TestHelper.CopyPart("ComputerService", "ComputerService.exe"), "SetComputerName LOBBY-2", env: new Dictionary<string, string> { ["COMPUTERNAME_FILE"] = file }, asNobody: true);

            // Both the printed result and the file must hold even though the log cannot be
            // written.
            Assert.Equal("true", run.Output.Trim());
            Assert.Equal("LOBBY-2", File.ReadAllText(file).Trim());
        }

        [Theory]
        [InlineData("SetComputerName")]
        [InlineData("SetComputerName \" \"")]
        [InlineData("")]
        public void MissingOrBlankName_PrintsFalse(string args)
        {
            var file = Path.Combine(TestHelper.NewFolder(), "name.txt");

            var run = TestHelper.RunMono(Exe, args, env: new Dictionary<string, string> { ["COMPUTERNAME_FILE"] = file });

            Assert.Equal("false", run.Output.Trim());
            // A rejected name never reaches the rename, so the file is not even created.
            Assert.False(File.Exists(file));
        }
    }
}
