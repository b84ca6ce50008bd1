// Runs commands through 012 Sytazo.CommandLine: a command through cmd (CommandLine.Execute), a
// failing command, and a program (ProgramExecutor.Execute), and prints what comes back. Under
// Mono, stubs/cmd goes first on PATH so that "cmd.exe" is the stand-in.
//   PATH=$PWD/stubs/cmd:$PATH mono examples/SytazoCommandLine.Example/bin/Debug/net48/SytazoCommandLine.Example.exe
using System;
using Sytazo.CommandLine;

namespace SytazoCommandLine.Example
{
    internal static class Program
    {
        private static void Main()
        {
            var output = CommandLine.Execute("echo hello from cmd");
            Console.WriteLine($"Execute(\"echo hello from cmd\"): standard output [{output.StandardOutput.Trim()}], error output: {output.HasErrorOutput}");

            try
            {
                CommandLine.Execute("dir no-such-folder");
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine($"Execute(\"dir no-such-folder\") failed: {e.Message.Replace(Environment.NewLine, " ")}");
            }

            var program = ProgramExecutor.Execute("uname", "-s");
            Console.WriteLine($"ProgramExecutor.Execute(\"uname\", \"-s\"): exit code {program.ExitCode}, output [{program.StandardOutput.Trim()}]");
        }
    }
}
