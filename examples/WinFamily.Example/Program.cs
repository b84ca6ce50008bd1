// Runs 009's batch install (ExeOperation.Run) under Mono on installers of its own: small bash
// scripts that write their DisplayVersion into Mono's file registry (MONO_REGISTRY_PATH), two of
// priority 1, one of priority 2, and one path with no file. Prints each model's result.
//   MONO_REGISTRY_PATH=/tmp/registry mono examples/WinFamily.Example/bin/Debug/net48/WinFamily.Example.exe -folder /tmp/installers [-log /tmp/winfamily-log]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Sytazo.IO;

namespace WinFamily.Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var parser = StartArgsParser.Parse(args);
            string folder = parser.Has("-folder") ? parser.Get("-folder").Take() : Path.Combine(Path.GetTempPath(), "WinFamily.Example");
            string log = parser.Has("-log") ? parser.Get("-log").Take() : Path.Combine(folder, "log");
            var registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            if (string.IsNullOrEmpty(registry))
            {
                Console.WriteLine("Set MONO_REGISTRY_PATH to the folder of Mono's registry.");
                return;
            }

            Directory.CreateDirectory(folder);
            Log.Init(new LogInitInfo { LogFolder = log, AppVersion = "example" });
            var models = new List<ExeModel>
            {
                Installer(folder, registry, "AppA", 1, "1.0.0"),
                Installer(folder, registry, "AppB", 1, "2.1.0"),
                Installer(folder, registry, "AppC", 2, "3.0.1"),
                new ExeModel { AppName = "AppD", Path = Path.Combine(folder, "missing.exe"), Priority = 1, MaxTime = 1, ProductCode = "{AppD}" },
            };

            var stopwatch = Stopwatch.StartNew();
            new ExeOperation().Run(models);
            foreach (var model in models)
            {
                Console.WriteLine($"{model.AppName} (priority {model.Priority}): success {model.IsInstallSuccess}, {model.ElapsedTime.TotalMilliseconds:f0} ms");
            }
            Console.WriteLine($"Order of the installs: {File.ReadAllText(Path.Combine(folder, "order.txt")).Trim().Replace(Environment.NewLine, ", ")}");
            Console.WriteLine($"All done in {stopwatch.Elapsed.TotalSeconds:f1} s; log in {log}");
        }

        /// <summary>
        /// An installer that records its start in order.txt and writes its version under
        /// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{name} in Mono's registry.
        /// </summary>
        private static ExeModel Installer(string folder, string registry, string name, int priority, string version)
        {
            var path = Path.Combine(folder, name + ".sh");
            var key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "{" + name.ToLowerInvariant() + "}");
            File.WriteAllText(path, "#!/usr/bin/env bash\n" +
                                    $"echo {name} >> \"{Path.Combine(folder, "order.txt")}\"\n" +
                                    $"mkdir -p \"{key}\"\n" +
                                    $"echo '<values><value name=\"DisplayVersion\" type=\"string\">{version}</value></values>' > \"{key}/values.xml\"\n");
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return new ExeModel { AppName = name, Path = path, Param = "/S", Priority = priority, MaxTime = 1, ProductCode = "{" + name + "}" };
        }
    }
}
