using System;
using System.Collections.Generic;
using System.IO;
using WinFamily;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 009's batch install through ExeOperation, with bash installers that write their version into
    /// this run's Mono registry. Its telemetry goes where InfoCollectionTests' report server
    /// listens, so the two do not run at once.
    /// </summary>
    [Collection("InfoCollection")]
    public class WinFamilyTests
    {
        [Fact]
        public void Run_InstallsByPriority_AndRetriesUntilTheRegistryHasTheVersion()
        {
            var folder = TestHelper.NewFolder();
            var order = Path.Combine(folder, "order.txt");
            var registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            ExeModel Installer(string name, int priority, string body)
            {
                var code = "{" + Guid.NewGuid() + "}";
                var key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", code);
                var write = $"mkdir -p \"{key}\"; echo '<values><value name=\"DisplayVersion\" type=\"string\">1.0</value></values>' > \"{key}/values.xml\"";
                var script = TestHelper.WriteScript(Path.Combine(folder, name), $"echo {name} >> \"{order}\"\n" + body.Replace("WRITE", write));
                return new ExeModel { AppName = name, Path = script, Priority = priority, MaxTime = 1, ProductCode = code };
            }
            // "low" writes its version only when it runs the second time.
            var low = Installer("low", 1, $"[ \"$(grep -c low \"{order}\")\" -ge 2 ] && WRITE");
            var high = Installer("high", 2, "WRITE");

            new ExeOperation().Run(new List<ExeModel> { low, high });

            Assert.Equal(new[] { "high", "low", "low" }, File.ReadAllLines(order));
            Assert.True(high.IsInstallSuccess);
            Assert.True(low.IsInstallSuccess);
        }
    }
}
