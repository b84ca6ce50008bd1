// Stand-in for the display's UDI device service (a device's server, not rebuilt): HTTP/1.1 over
// the named pipe com.ifpdos.udi.server (a Unix socket under Mono), one request per connection,
// with only the endpoints that 003 (UdiClient, UdiHelper, UdiControlHardware) and 008
// (HalfScreenService) call. The values live in memory: the four display modes and the half
// screen ({"enable":bool}), the backlight ({"value":0-100}, 50 at start); the input sources are
// the comma-separated names in UDI_SOURCES. POST /v1/udi/events/add|remove ({"Uuid","EventNames"})
// keeps each client's event names, and GET /v1/udi/events/subscribe?uuid= is its server-sent
// event stream: when a value changes, each client that subscribed to it (its path, with or
// without the leading slash) gets "event: <the name it subscribed>" and "data: <the value>".
// A request without a Bearer Authorization header gets 401.
//   mono stubs/UdiServer/bin/Debug/net48/UdiServer.exe
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UdiServer
{
    public class UdiServer : IDisposable
    {
        public const string PipeName = "com.ifpdos.udi.server";

        private static readonly string[] EnablePaths =
        {
            "/v1/picture/autolight/enable", "/v1/touchmenu/eyecare/enable", "/v1/device/energy/save",
            "/v1/touchmenu/readmode/enable", "/v1/system/screen/half/enable",
        };

        private const string BackLightPath = "/v1/picture/backlight/current";

        private readonly object _lock = new object();
        private readonly Dictionary<string, JObject> _values = new Dictionary<string, JObject>();
        private readonly Dictionary<string, HashSet<string>> _subscriptions = new Dictionary<string, HashSet<string>>();
        private readonly List<(string Uuid, StreamWriter Writer)> _streams = new List<(string, StreamWriter)>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        // Under Mono the pipes of one name share a listening socket that lives while any of them is
        // open, and a pending wait ignores its token: Dispose closes them all.
        private readonly HashSet<Stream> _pipes = new HashSet<Stream>();

        public UdiServer()
        {
            foreach (var path in EnablePaths)
            {
                _values[path] = new JObject { ["enable"] = false };
            }
            _values[BackLightPath] = new JObject { ["value"] = 50 };
        }

        public JObject Value(string path)
        {
            lock (_lock)
            {
                return (JObject)_values[path].DeepClone();
            }
        }

        public UdiServer Start(string pipeName = PipeName)
        {
            // The first pipe listens before Start returns; the waits go on on the thread pool.
            _ = AcceptLoop(pipeName);
            return this;
        }

        private async Task AcceptLoop(string pipeName)
        {
            while (!_stop.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                lock (_lock)
                {
                    _pipes.Add(pipe);
                }
                try
                {
                    await pipe.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                    _stop.Token.ThrowIfCancellationRequested();
                }
                catch (Exception)
                {
                    Close(pipe);
                    return;
                }
                _ = Task.Run(() => Serve(pipe));
            }
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            try
            {
                var request = ReadLine(pipe)?.Split(' ');
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while (!string.IsNullOrEmpty(line = ReadLine(pipe)))
                {
                    var colon = line.IndexOf(':');
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                for (var read = 0; read < body.Length;)
                {
                    read += pipe.Read(body, read, body.Length - read);
                }

                var target = request[1].Split(new[] { '?' }, 2);
                Console.WriteLine($"{request[0]} {request[1]}");
                if (!headers.TryGetValue("Authorization", out var authorization) || !authorization.StartsWith("Bearer "))
                {
                    Respond(pipe, 401, "{\"message\":\"Unauthorized\"}");
                }
                else if (request[0] == "GET" && target[0] == "/v1/udi/events/subscribe")
                {
                    OpenStream(pipe, target.Length > 1 ? target[1].Replace("uuid=", string.Empty) : string.Empty);
                    return;
                }
                else
                {
                    var (status, answer) = Handle(request[0], target[0], Encoding.UTF8.GetString(body));
                    Respond(pipe, status, answer);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Request failed: {e.Message}");
            }
            Close(pipe);
        }

        private void Close(Stream pipe)
        {
            pipe.Dispose();
            lock (_lock)
            {
                _pipes.Remove(pipe);
            }
        }

        private (int, string) Handle(string method, string path, string body)
        {
            try
            {
                var json = method == "POST" ? JObject.Parse(body) : null;
                lock (_lock)
                {
                    if (path == "/v1/source/list/all" && method == "GET")
                    {
                        var names = (Environment.GetEnvironmentVariable("UDI_SOURCES") ?? string.Empty)
                            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        return (200, new JObject { ["sources"] = new JArray(names.Select(n => new JObject { ["name"] = n.Trim() })) }.ToString(Formatting.None));
                    }
                    if (path == "/v1/touchmenu/control" && method == "POST")
                    {
                        // The device opens the setting the value names; here it is only logged.
                        Console.WriteLine($"control: {json["value"]}");
                        return (200, json.ToString(Formatting.None));
                    }
                    if (path == "/v1/udi/events/add" || path == "/v1/udi/events/remove")
                    {
                        var uuid = (string)json["Uuid"];
                        if (!_subscriptions.TryGetValue(uuid, out var names))
                        {
                            _subscriptions[uuid] = names = new HashSet<string>();
                        }
                        foreach (var name in json["EventNames"].Values<string>())
                        {
                            if (path.EndsWith("add")) names.Add(name); else names.Remove(name);
                        }
                        return (200, new JObject { ["Uuid"] = uuid, ["EventNames"] = new JArray(names) }.ToString(Formatting.None));
                    }
                    if (!_values.TryGetValue(path, out var value))
                    {
                        return (404, "{\"message\":\"Not Found\"}");
                    }
                    if (method == "GET")
                    {
                        return (200, value.ToString(Formatting.None));
                    }

                    var key = path == BackLightPath ? "value" : "enable";
                    var isValid = path == BackLightPath
                        ? (json[key]?.Type == JTokenType.Integer || json[key]?.Type == JTokenType.Float) && (double)json[key] >= 0 && (double)json[key] <= 100
                        : json[key]?.Type == JTokenType.Boolean;
                    if (!isValid)
                    {
                        return (400, "{\"message\":\"Bad Request\"}");
                    }
                    var changed = !JToken.DeepEquals(value[key], json[key]);
                    value[key] = json[key];
                    if (changed)
                    {
                        Publish(path, value.ToString(Formatting.None));
                    }
                    return (200, value.ToString(Formatting.None));
                }
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is NullReferenceException || e is InvalidCastException)
            {
                return (400, "{\"message\":\"Bad Request\"}");
            }
        }

        private void OpenStream(Stream pipe, string uuid)
        {
            var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            writer.Write("HTTP/1.1 200 OK\r\nContent-Type: text/event-stream\r\nCache-Control: no-cache\r\n\r\n");
            lock (_lock)
            {
                _streams.Add((uuid, writer));
            }
        }

        /// <summary>Sends the value to each open stream whose client subscribed to the path.</summary>
        private void Publish(string path, string data)
        {
            foreach (var stream in _streams.ToList())
            {
                var name = _subscriptions.TryGetValue(stream.Uuid, out var names)
                    ? names.FirstOrDefault(n => n.Trim('/') == path.Trim('/'))
                    : null;
                if (name == null)
                {
                    continue;
                }
                try
                {
                    stream.Writer.Write($"event: {name}\ndata: {data}\n\n");
                }
                catch (Exception)
                {
                    _streams.Remove(stream);
                }
            }
        }

        private static void Respond(Stream pipe, int status, string body)
        {
            var reason = status == 200 ? "OK" : status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : "Bad Request";
            var bytes = Encoding.UTF8.GetBytes(body);
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\n\r\n");
            pipe.Write(head, 0, head.Length);
            pipe.Write(bytes, 0, bytes.Length);
            pipe.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                bytes.Add((byte)b);
            }
            return b < 0 && bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        public void Dispose()
        {
            _stop.Cancel();
            lock (_lock)
            {
                foreach (var pipe in _pipes)
                {
                    pipe.Dispose();
                }
                _pipes.Clear();
                _streams.Clear();
            }
        }
    }

    public static class Program
    {
        private static void Main(string[] args)
        {
            new UdiServer().Start(args.Length > 0 ? args[0] : UdiServer.PipeName);
            Console.WriteLine($"UDI service stand-in on the named pipe {(args.Length > 0 ? args[0] : UdiServer.PipeName)}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
