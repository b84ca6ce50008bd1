using System;
using Sytazo.CommandLine;
using Xunit;

namespace Program.Tests
{
    public class SytazoCommandLineTests
    {
        [Fact]
        public void ProgramExecutor_ReturnsExitCodeAndOutput()
        {
            // The script writes to both streams and exits with 3, so each part of the output is
            // checked on its own.
            var output = ProgramExecutor.Execute("/bin/sh", "-c \"echo out; echo err 1>&2; exit 3\"");

            Assert.Equal(3, output.ExitCode);
            Assert.False(output.IsExitNormally);
            Assert.Equal("out\n", output.StandardOutput);
            Assert.True(output.HasErrorOutput);

            // A program that reads its input to the end gets an ended input.
            var cat = System.Threading.Tasks.Task.Run(() => ProgramExecutor.Execute("/bin/cat"));
            // The timeout makes a hang fail the test instead of blocking the run.
            Assert.True(cat.Wait(10000), "cat did not end");
        }

        [Fact]
        public void CommandLine_Execute_ReturnsOutputAndThrowsOnFailure()
        {
            TestHelper.UseStub("cmd");

            var output = CommandLine.Execute("echo hello");
            Assert.StartsWith("hello", output.StandardOutput);
            // Only the command's output comes back, not the command line itself.
            Assert.DoesNotContain("echo hello", output.StandardOutput);

            // A nonzero exit code throws rather than returning output.
            Assert.Throws<InvalidOperationException>(() => CommandLine.Execute("exit 1"));
        }

        [Fact]
        public void CommandLine_Execute_KeepsTheRedirectionOfAnErrorStream()
        {
            TestHelper.UseStub("cmd");

            // Run on a task so that a hang shows as a timeout below; 2>&1 sends the error text to
            // standard output.
            var run = System.Threading.Tasks.Task.Run(() => CommandLine.Execute("echo x 2>&1"));

            Assert.True(run.Wait(10000), "the command did not end");
            Assert.StartsWith("x", run.Result.StandardOutput);
        }
    }
}
