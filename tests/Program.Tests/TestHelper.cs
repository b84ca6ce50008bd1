using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;

namespace Program.Tests
{
    /// <summary>
    /// Runs the suite's programs the way their users do: `mono X.exe args`, with input on stdin.
    /// </summary>
    internal static class TestHelper
    {
        /// <summary>
        /// Mono keeps the registry in files: this test run gets its own, read once per process, so
        /// every test class calls TestHelper before it touches the registry or WMI.
        /// </summary>
        static TestHelper()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
            // The WMI stand-in's instances (a processor, memory modules, a display configuration).
            Environment.SetEnvironmentVariable("WMI_DATA", Path.Combine(RepoRoot, "stubs", "System.Management", "wmi.json"));
        }

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
                {
                    dir = dir.Parent;
                }
                return dir.FullName;
            }
        }

        /// <summary>A program in its own part's output folder (where its stand-in DLLs are built).</summary>
        public static string PartExe(string part, string exe)
        {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(RepoRoot, part, "bin", bin.Parent.Name, bin.Name, exe);
        }

        /// <summary>Copies a part's output folder to a new folder, to put files beside its exe.</summary>
        public static string CopyPart(string part, string exe)
        {
            var folder = NewFolder();
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(PartExe(part, exe))))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return Path.Combine(folder, exe);
        }

        /// <summary>Writes a bash script that records each start in starts.txt beside it.</summary>
        public static string WriteScript(string path, string body)
        {
            File.WriteAllText(path, $"#!/usr/bin/env bash\necho $$ >> \"{Path.GetDirectoryName(path)}/starts.txt\"\n{body}\n");
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        public static int Starts(string script)
        {
            var file = Path.Combine(Path.GetDirectoryName(script), "starts.txt");
            return File.Exists(file) ? File.ReadAllLines(file).Length : 0;
        }

        /// <summary>Sets a string value in Mono's file registry under root (MONO_REGISTRY_PATH).</summary>
        public static void SetMonoRegistryValue(string root, string keyPath, string name, string value)
        {
            var folder = Path.Combine(root, keyPath.ToLowerInvariant().Replace("localmachine", "LocalMachine").Replace('\\', '/'));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "values.xml"),
                $"<values>\n<value name=\"{SecurityElement.Escape(name)}\"\ntype=\"string\">{SecurityElement.Escape(value)}</value>\n</values>\n");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ProgramTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Puts stubs/&lt;name&gt; first on this process's PATH (children inherit it).</summary>
        public static void UseStub(string name)
        {
            var stub = Path.Combine(RepoRoot, "stubs", name);
            var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (!path.StartsWith(stub + Path.PathSeparator))
            {
                Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + path);
            }
        }

        public static (int ExitCode, string Output) RunMono(string exePath, string args = "", string input = null,
            IDictionary<string, string> env = null, int timeoutMs = 60000, bool asNobody = false)
        {
            // As nobody (uid 65534), who may write only where every user may.
            var info = new ProcessStartInfo(asNobody ? "setpriv" : "mono",
                (asNobody ? "--reuid=65534 --regid=65534 --clear-groups mono " : string.Empty) + $"\"{exePath}\" {args}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (env != null)
            {
                foreach (var pair in env)
                {
                    info.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }
            using (var process = Process.Start(info))
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                }
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                }
                return (process.HasExited ? process.ExitCode : -1, output.Result + error.Result);
            }
        }
    }
}
