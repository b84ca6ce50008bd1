using System.IO;
using MimeKit;
using Xunit;

namespace Program.Tests
{
    public class MailServiceTests
    {
        private static readonly string Exe = TestHelper.PartExe("MailService", "MailService.exe");

        [Fact]
        public void SendsTheTestMailThroughTheSmtpServer()
        {
            var port = TestHelper.FreePort();
            var folder = TestHelper.NewFolder();
            // The server saves each mail it receives as n.eml in the folder, numbered from 1.
            using (SmtpStandIn.Program.Start(port, folder))
            {
                var run = TestHelper.RunMono(Exe, $"--address=me@example.com --username=me --smtpserver=127.0.0.1 --port={port}");

                // An empty Message goes with success.
                Assert.Equal("{\"Result\":true,\"Message\":\"\"}", run.Output.Trim());

                // A password goes only over an encrypted connection, which this server does not offer.
                run = TestHelper.RunMono(Exe, $"--address=me@example.com --username=me --smtpserver=127.0.0.1 --port={port} --password=secret");
                Assert.StartsWith("{\"Result\":false,", run.Output.Trim());
            }
            // Checked after the server is disposed: the run with a password must not have
            // delivered a second mail.
            Assert.False(File.Exists(Path.Combine(folder, "2.eml")));

            var mail = MimeMessage.Load(Path.Combine(folder, "1.eml"));
            Assert.Equal("me@example.com", mail.To.ToString());
            Assert.Equal("Your account has been successfully configured on the conference tablet.", mail.Subject);
            Assert.StartsWith("Your account has been configured to the following devices", mail.TextBody);
        }

        [Theory]
        [InlineData("--address=me@example.com --username=me --smtpserver=127.0.0.1 --port={0}", "Connection refused")]
        [InlineData("--address= --username=me --smtpserver=127.0.0.1 --port={0}", "Address")]
        [InlineData("--address=me@example.com --username=me --smtpserver=127.0.0.1 --port=x{0}", "Port")]
        public void Failure_PrintsResultFalseWithTheReason(string args, string reason)
        {
            // Each case gets a new free port, put in place of {0}.
            var run = TestHelper.RunMono(Exe, string.Format(args, TestHelper.FreePort()));

            Assert.StartsWith("{\"Result\":false,\"Message\":\"", run.Output.Trim());
            Assert.Contains(reason, run.Output);
        }

        [Fact]
        public void HelpAndVersion_PrintUsageAndVersion()
        {
            Assert.Contains("Usage:", TestHelper.RunMono(Exe, "-h").Output);
            // --version prints this text alone.
            Assert.Equal("Mail Protocol V1.0", TestHelper.RunMono(Exe, "--version").Output.Trim());
        }
    }
}
