// Stand-in for the HttpOverStream package (not served here), written from its callers (003
// UdiClient, 008 HalfScreenService): an HttpClient that sends each request as HTTP/1.1 over a new
// connection to a named pipe and streams the response body (so server-sent events work).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HttpOverStream.NamedPipe
{
    public class NamedPipeHttpClientBuilder
    {
        private readonly string _pipeName;

        public NamedPipeHttpClientBuilder(string pipeName)
        {
            _pipeName = pipeName;
        }

        public HttpClient Build()
        {
            return new HttpClient(new NamedPipeHandler(_pipeName)) { Timeout = Timeout.InfiniteTimeSpan };
        }
    }

    internal class NamedPipeHandler : HttpMessageHandler
    {
        private readonly string _pipeName;

        public NamedPipeHandler(string pipeName)
        {
            _pipeName = pipeName;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(1000, cancellationToken);
            try
            {
                var body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync();
                var head = new StringBuilder($"{request.Method} {request.RequestUri.PathAndQuery} HTTP/1.1\r\nHost: {request.RequestUri.Host}\r\n");
                foreach (var header in request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()))
                {
                    if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        head.Append($"{header.Key}: {string.Join(", ", header.Value)}\r\n");
                    }
                }
                head.Append($"Content-Length: {body.Length}\r\n\r\n");
                var headBytes = Encoding.ASCII.GetBytes(head.ToString());
                await pipe.WriteAsync(headBytes, 0, headBytes.Length, cancellationToken);
                await pipe.WriteAsync(body, 0, body.Length, cancellationToken);
                await pipe.FlushAsync(cancellationToken);

                var reader = new HeadReader(pipe);
                var status = reader.ReadLine()?.Split(new[] { ' ' }, 3) ?? throw new IOException("The pipe closed before the response.");
                var response = new HttpResponseMessage((HttpStatusCode)int.Parse(status[1])) { RequestMessage = request, ReasonPhrase = status.Length > 2 ? status[2] : string.Empty };
                var headers = new List<KeyValuePair<string, string>>();
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    var colon = line.IndexOf(':');
                    headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
                }

                var length = headers.Where(h => h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)).Select(h => (long?)long.Parse(h.Value)).FirstOrDefault();
                response.Content = new StreamContent(new BodyStream(pipe, length));
                foreach (var header in headers)
                {
                    if (!response.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                return response;
            }
            catch (Exception)
            {
                pipe.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads the status line and headers byte by byte, keeping nothing past them.
        /// </summary>
        private class HeadReader
        {
            private readonly Stream _stream;

            public HeadReader(Stream stream)
            {
                _stream = stream;
            }

            public string ReadLine()
            {
                var bytes = new List<byte>();
                int b;
                while ((b = _stream.ReadByte()) >= 0 && b != '\n')
                {
                    bytes.Add((byte)b);
                }
                if (b < 0 && bytes.Count == 0)
                {
                    return null;
                }
                return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
            }
        }

        /// <summary>
        /// The response body: Content-Length bytes, or everything until the server closes the pipe.
        /// </summary>
        private class BodyStream : Stream
        {
            private readonly Stream _pipe;
            private long? _remaining;

            public BodyStream(Stream pipe, long? length)
            {
                _pipe = pipe;
                _remaining = length;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_remaining == 0)
                {
                    return 0;
                }
                var read = _pipe.Read(buffer, offset, (int)Math.Min(count, _remaining ?? count));
                _remaining -= read;
                return read;
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                if (_remaining == 0)
                {
                    return 0;
                }
                var read = await _pipe.ReadAsync(buffer, offset, (int)Math.Min(count, _remaining ?? count), cancellationToken);
                _remaining -= read;
                return read;
            }

            protected override void Dispose(bool disposing)
            {
                _pipe.Dispose();
                base.Dispose(disposing);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
