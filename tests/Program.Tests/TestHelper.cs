using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Program.Tests
{
    /// <summary>
    /// Runs the suite's programs the way their users do: `mono X.exe args`, with input on stdin.
    /// </summary>
    internal static class TestHelper
    {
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
            IDictionary<string, string> env = null, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo("mono", $"\"{exePath}\" {args}")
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
