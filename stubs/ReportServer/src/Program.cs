// Stand-in for the telemetry report endpoints of 011 SOLLEVO.InfoCollection (Friday events,
// Sunday exceptions): an HTTP server on 127.0.0.1 that answers every POST with 200 and writes it
// to <folder>/<n>.json as {"Path", "Headers", "Body"}.
//   mono stubs/ReportServer/bin/Debug/net48/ReportServer.exe <port> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;

namespace ReportServer
{
    public static class Program
    {
        public static HttpListener Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var count = 0;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }
                    var headers = new Dictionary<string, string>();
                    foreach (string name in context.Request.Headers)
                    {
                        headers[name] = context.Request.Headers[name];
                    }
                    var file = Path.Combine(folder, $"{Interlocked.Increment(ref count)}.json");
                    File.WriteAllText(file, JsonConvert.SerializeObject(new { Path = context.Request.Url.AbsolutePath, Headers = headers, Body = body }));
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {file}");
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine($"Report server on http://127.0.0.1:{args[0]}/, reports in {Path.GetFullPath(args[1])}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
