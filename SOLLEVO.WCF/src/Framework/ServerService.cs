using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SOLLEVO.WCF.Network;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 服务端：按名字托管服务，把请求和通知转给目标客户端（AllUser 为所有客户端），
    /// 发给服务本身（目标为服务名）的请求交给它的 Responder
    /// </summary>
    public class ServerService
    {
        /// <summary>
        /// Holds one entry per client Id. A second connection that sends an Id already present is
        /// refused in Serve, so an Id always maps to the connection that registered it first.
        /// </summary>
        private readonly ConcurrentDictionary<string, Connection> _clients = new ConcurrentDictionary<string, Connection>();

        /// <summary>
        /// 转发中的请求：请求Id -> (发送者, 目标)
        /// </summary>
        private readonly ConcurrentDictionary<string, (Connection Sender, string Target)> _forwarded =
            new ConcurrentDictionary<string, (Connection, string)>();
        private Func<string, string, string> _responder;
        private CancellationTokenSource _cancellation;
        private NamedPipeServerStream _listening;

        public ServerService(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }

        /// <summary>
        /// 一个客户端断开，参数为它的Id
        /// </summary>
        public event EventHandler<string> ClientClosed;

        public void Start()
        {
            // Each Start gets a fresh source, so a Stop followed by a Start does not inherit a
            // cancelled token.
            _cancellation = new CancellationTokenSource();
            var token = _cancellation.Token;
            // 第一个管道在返回前就开始监听，之后的等待在线程池上继续
            _ = AcceptLoop(token);
        }

        public void Stop()
        {
            // Cancelling ends the pending WaitForConnectionAsync. Disposing the listening pipe
            // also ends it if the token is not observed.
            _cancellation?.Cancel();
            _listening?.Dispose();
            foreach (var client in _clients.Values)
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// 处理发给服务的请求：(发送者Id, 内容) -> 回复内容；发送者Id即会话Id
        /// </summary>
        public void RegisterResponder(Func<string, string, string> responder)
        {
            _responder = responder;
        }

        /// <summary>
        /// 以服务的名义通知一个客户端（或 AllUser）；目标不在时抛出异常
        /// </summary>
        public void Notify(RequestMessage message)
        {
            var frame = new Frame
            {
                Kind = FrameKind.Notify,
                Id = Guid.NewGuid().ToString("N"),
                Source = message.Header.SourceId ?? ServiceName,
                Target = message.Header.TargetId,
                Body = message.Body
            };
            // A null sender means an AllUser notify reaches every client, because no connection is
            // skipped.
            var error = Deliver(frame, null);
            if (error != null)
            {
                throw new InvalidOperationException(error);
            }
        }

        private async Task AcceptLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // MaxAllowedServerInstances lets a new instance listen while earlier instances of
                // the same name are still serving clients.
                var pipe = new NamedPipeServerStream(ServiceName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                _listening = pipe;
                try
                {
                    // A cancelled or failed wait ends the loop for good. The unconnected pipe is
                    // disposed, so no instance stays listening.
                    await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    return;
                }

                var connection = new Connection(pipe);
                // Receive blocks on ReadLine, so each connection reads on its own background
                // thread, and open connections do not keep the process alive.
                new Thread(() => Serve(connection)) { IsBackground = true, Name = $"WCF server {ServiceName}" }.Start();
            }
        }

        private void Serve(Connection connection)
        {
            // The first frame must be a Hello whose Source is non-empty and is neither the service
            // name nor AllUser. Either of those would make routing by Target ambiguous.
            var hello = connection.Receive();
            var clientId = hello?.Kind == FrameKind.Hello ? hello.Source : null;
            if (string.IsNullOrEmpty(clientId) || clientId == ServiceName || clientId == BuildinTargetId.AllUser
                || !_clients.TryAdd(clientId, connection))
            {
                // A refused client gets a Welcome carrying only Error, so it can tell a refusal
                // from an accepted Welcome, which carries the service name as Source.
                connection.Send(new Frame { Kind = FrameKind.Welcome, Error = $"客户端Id {clientId} 无效或已连接" });
                connection.Dispose();
                return;
            }

            connection.ClientId = clientId;
            connection.Send(new Frame { Kind = FrameKind.Welcome, Source = ServiceName });

            Frame frame;
            while ((frame = connection.Receive()) != null)
            {
                // 发送者以连接为准，不能冒用别人的Id
                frame.Source = clientId;
                Handle(connection, frame);
            }

            // The Id is removed before pending calls are failed, so requests arriving meanwhile
            // are answered "not connected" instead of being forwarded to a dead pipe.
            _clients.TryRemove(clientId, out _);
            connection.Dispose();
            // ToList takes a snapshot before removing. TryRemove still guards against a Response
            // removing the same entry concurrently, so only one side answers the caller.
            foreach (var pending in _forwarded.Where(f => f.Value.Target == clientId).ToList())
            {
                if (_forwarded.TryRemove(pending.Key, out var call))
                {
                    TrySend(call.Sender, new Frame { Kind = FrameKind.Response, Id = pending.Key, Error = $"{clientId} 已断开" });
                }
            }
            ClientClosed?.Invoke(this, clientId);
        }

        private void Handle(Connection sender, Frame frame)
        {
            switch (frame.Kind)
            {
                case FrameKind.Request when frame.Target == ServiceName:
                    // The responder runs off the read thread, so a slow reply does not stop this
                    // connection from receiving further frames.
                    Task.Run(() => TrySend(sender, ClientService.Respond(_responder, frame, ServiceName)));
                    break;
                case FrameKind.Request:
                    if (_clients.TryGetValue(frame.Target ?? string.Empty, out var target))
                    {
                        // The entry is stored before sending so that a fast Response from the
                        // target already finds it.
                        _forwarded[frame.Id] = (sender, frame.Target);
                        if (TrySend(target, frame))
                        {
                            break;
                        }
                        // The send failed: the entry is dropped and the code falls through to the
                        // error Response below.
                        _forwarded.TryRemove(frame.Id, out _);
                    }
                    TrySend(sender, new Frame { Kind = FrameKind.Response, Id = frame.Id, Error = $"目标 {frame.Target} 未连接" });
                    break;
                case FrameKind.Response:
                    // A Response whose Id is unknown, such as one already failed on disconnect, is
                    // dropped.
                    if (_forwarded.TryRemove(frame.Id, out var call))
                    {
                        TrySend(call.Sender, frame);
                    }
                    break;
                case FrameKind.Notify:
                    // The Ack echoes the notify Id, and its Error is null when delivery succeeded.
                    TrySend(sender, new Frame { Kind = FrameKind.Ack, Id = frame.Id, Error = Deliver(frame, sender) });
                    break;
            }
        }

        /// <summary>
        /// 送达一条通知；返回错误信息，成功时为null
        /// </summary>
        private string Deliver(Frame frame, Connection sender)
        {
            if (frame.Target == BuildinTargetId.AllUser)
            {
                // Per-client send failures are ignored, so an AllUser notify reports success even
                // when no client received it.
                foreach (var client in _clients.Values.Where(c => c != sender))
                {
                    TrySend(client, frame);
                }
                return null;
            }

            // A null Target is mapped to an empty string because ConcurrentDictionary rejects null
            // keys; no client can register with an empty Id.
            return _clients.TryGetValue(frame.Target ?? string.Empty, out var target) && TrySend(target, frame)
                ? null
                : $"目标 {frame.Target} 未连接";
        }

        /// <summary>
        /// Every exception is swallowed, so a broken peer pipe only yields false and never ends the
        /// calling read thread or task.
        /// </summary>
        private static bool TrySend(Connection connection, Frame frame)
        {
            try
            {
                connection.Send(frame);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
