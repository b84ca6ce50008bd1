// Stand-in SMTP server for the runs and tests of 018 MailService, built on the served netDumbster
// package: listens on 127.0.0.1 and writes each message it receives, as sent, to
// <folder>/<n>.eml.
//   mono stubs/SmtpServer/bin/Debug/net48/SmtpStandIn.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Threading;
using netDumbster.smtp;

namespace SmtpStandIn
{
    public static class Program
    {
        public static SimpleSmtpServer Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();
            var count = 0;
            server.MessageReceived += (sender, e) =>
            {
                var file = Path.Combine(folder, $"{Interlocked.Increment(ref count)}.eml");
                File.WriteAllText(file, e.Message.Data);
                Console.WriteLine($"received {file}");
            };
            return server;
        }

        private static void Main(string[] args)
        {
            using (Start(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine($"SMTP stand-in on 127.0.0.1:{args[0]}, messages in {Path.GetFullPath(args[1])}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
