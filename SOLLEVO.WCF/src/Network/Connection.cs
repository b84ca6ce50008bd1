using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// Hello and Welcome form the handshake. A Request and its Response are paired by Id, and a
    /// Notify is answered by an Ack with the same Id.
    /// </summary>
    internal enum FrameKind
    {
        Hello,
        Welcome,
        Request,
        Response,
        Notify,
        Ack
    }

    /// <summary>
    /// 管道上传输的一帧：一行 JSON
    /// </summary>
    internal class Frame
    {
        public FrameKind Kind { get; set; }

        public string Id { get; set; }

        public string Source { get; set; }

        public string Target { get; set; }

        public string Body { get; set; }

        public string Error { get; set; }
    }

    /// <summary>
    /// 一条管道连接，按行收发帧；发送可以在多个线程上进行
    /// </summary>
    internal class Connection : IDisposable
    {
        private readonly PipeStream _pipe;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        private readonly object _writeLock = new object();

        public Connection(PipeStream pipe)
        {
            _pipe = pipe;
            var encoding = new UTF8Encoding(false);
            _reader = new StreamReader(pipe, encoding);
            // AutoFlush sends each frame as soon as it is written; otherwise the peer's ReadLine
            // would wait on buffered data.
            _writer = new StreamWriter(pipe, encoding) { AutoFlush = true };
        }

        /// <summary>
        /// 对端的客户端Id
        /// </summary>
        public string ClientId { get; set; }

        public void Send(Frame frame)
        {
            // Serialization happens outside the lock. The lock only keeps lines from different
            // threads from interleaving on the pipe.
            var line = JsonConvert.SerializeObject(frame);
            lock (_writeLock)
            {
                _writer.WriteLine(line);
            }
        }

        /// <summary>
        /// 读下一帧；连接关闭时返回null
        /// </summary>
        public Frame Receive()
        {
            try
            {
                var line = _reader.ReadLine();
                // One frame per line works because unindented JSON escapes newlines inside
                // strings.
                return line == null ? null : JsonConvert.DeserializeObject<Frame>(line);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is JsonException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
