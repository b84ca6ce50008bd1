// Stand-in for the LaunchDarkly.EventSource package (not served here), written from its caller
// (003 UdiClient): a server-sent events client. It GETs the stream through the given HttpClient,
// raises MessageReceived for each event, Closed when the stream ends and Error when it fails,
// and connects again a second later until Close is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LaunchDarkly.EventSource
{
    public class Configuration
    {
        internal Uri Uri;
        internal HttpClient Client;
        internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static ConfigurationBuilder Builder(Uri uri) => new ConfigurationBuilder(uri);
    }

    public class ConfigurationBuilder
    {
        private readonly Configuration _configuration = new Configuration();

        internal ConfigurationBuilder(Uri uri)
        {
            _configuration.Uri = uri;
        }

        public ConfigurationBuilder HttpClient(HttpClient client)
        {
            _configuration.Client = client;
            return this;
        }

        public ConfigurationBuilder RequestHeader(string name, string value)
        {
            _configuration.Headers[name] = value;
            return this;
        }

        public Configuration Build() => _configuration;
    }

    public class MessageEvent
    {
        public MessageEvent(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(MessageEvent message, string eventName)
        {
            Message = message;
            EventName = eventName;
        }

        public MessageEvent Message { get; }

        public string EventName { get; }
    }

    public class StateChangedEventArgs : EventArgs
    {
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class EventSource : IDisposable
    {
        private readonly Configuration _configuration;
        private readonly CancellationTokenSource _close = new CancellationTokenSource();

        public EventSource(Configuration configuration)
        {
            _configuration = configuration;
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler<StateChangedEventArgs> Closed;

        public event EventHandler<ExceptionEventArgs> Error;

        public async Task StartAsync()
        {
            var client = _configuration.Client ?? new HttpClient();
            while (!_close.IsCancellationRequested)
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, _configuration.Uri);
                    request.Headers.Accept.ParseAdd("text/event-stream");
                    foreach (var header in _configuration.Headers)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _close.Token))
                    {
                        response.EnsureSuccessStatusCode();
                        using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync(), Encoding.UTF8))
                        {
                            await ReadEvents(reader);
                        }
                    }
                    Closed?.Invoke(this, new StateChangedEventArgs());
                }
                catch (Exception e) when (!_close.IsCancellationRequested)
                {
                    Error?.Invoke(this, new ExceptionEventArgs(e));
                }
                catch (Exception)
                {
                    break;
                }

                try
                {
                    // This is a fixed one-second wait between connections, and "retry:" and "id:"
                    // lines are ignored. The library lengthens and jitters its reconnect delay,
                    // honours "retry:", and sends the last event id when it reconnects.
                    await Task.Delay(1000, _close.Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// "event:" names the event (default "message"), "data:" lines are joined with "\n", and a
        /// blank line dispatches it.
        /// </summary>
        private async Task ReadEvents(StreamReader reader)
        {
            var eventName = "message";
            var data = new StringBuilder();
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                if (line.Length == 0)
                {
                    if (data.Length > 0)
                    {
                        MessageReceived?.Invoke(this, new MessageReceivedEventArgs(
                            new MessageEvent(data.ToString(0, data.Length - 1)), eventName));
                    }
                    eventName = "message";
                    data.Clear();
                    continue;
                }

                var colon = line.IndexOf(':');
                var field = colon < 0 ? line : line.Substring(0, colon);
                // Strips every leading space, where the server-sent events standard strips only
                // one, so a value sent as "  x" arrives here as "x" but from the library as " x".
                var value = colon < 0 ? string.Empty : line.Substring(colon + 1).TrimStart(' ');
                if (field == "event")
                {
                    eventName = value;
                }
                else if (field == "data")
                {
                    data.Append(value).Append('\n');
                }
            }
        }

        public void Close()
        {
            _close.Cancel();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
