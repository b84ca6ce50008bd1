using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using SOLLEVO.WCF.Network;

namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 客户端：以自己的Id连接到按名字托管的服务，收发请求、通知和广播
    /// </summary>
    public class ClientService
    {
        /// <summary>
        /// Calls waiting for a reply, keyed by frame Id. ReadLoop completes them and Call removes
        /// them.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<Frame>> _pending =
            new ConcurrentDictionary<string, TaskCompletionSource<Frame>>();
        private readonly object _lock = new object();
        private Connection _connection;
        private Func<string, string, string> _responder;
        private Action<string, string> _notifier;
        /// <summary>
        /// Written under _lock, but read without it in Call and State.
        /// </summary>
        private ServiceState _state = ServiceState.Closed;

        public ClientService(string clientId)
        {
            ClientId = clientId;
        }

        public string ClientId { get; }

        public ServiceState State => _state;

        /// <summary>
        /// 连接状态变化，sender 为此 ClientService
        /// </summary>
        public event EventHandler<ServiceState> ServerStateChanged;

        /// <summary>
        /// 连接服务；服务不在或不接受此Id时抛出异常
        /// </summary>
        public void Start(string serviceName)
        {
            // The lock is held through the connect and handshake, up to 5 s or longer.
            // ServerStateChanged handlers run while it is held.
            lock (_lock)
            {
                SetState(ServiceState.Opening);
                var pipe = new NamedPipeClientStream(".", serviceName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    // Waits up to 5 s. A timeout or failure leaves the state Faulted and rethrows.
                    pipe.Connect(5000);
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    SetState(ServiceState.Faulted);
                    throw;
                }

                var connection = new Connection(pipe);
                // Opened means the pipe is up but the handshake is pending. Call refuses to send
                // until Open.
                SetState(ServiceState.Opened);
                connection.Send(new Frame { Kind = FrameKind.Hello, Source = ClientId });
                // The handshake is read here, before ReadLoop starts, so the loop cannot take the
                // Welcome frame.
                var welcome = connection.Receive();
                // A null frame from a closed pipe, another kind, or an Error all fail the start.
                if (welcome?.Kind != FrameKind.Welcome || welcome.Error != null)
                {
                    connection.Dispose();
                    SetState(ServiceState.Faulted);
                    throw new InvalidOperationException(welcome?.Error ?? $"服务 {serviceName} 没有应答");
                }

                // Assigned only after Welcome, so Call never sends on a half-open connection.
                _connection = connection;
                SetState(ServiceState.Open);
                // The loop gets its own connection, so after Stop or a restart it can tell it was
                // replaced.
                new Thread(() => ReadLoop(connection)) { IsBackground = true, Name = $"WCF client {ClientId}" }.Start();
            }
        }

        public void Stop() => Stop(false);

        /// <param name="isQuiet">为true时不触发 ServerStateChanged（重连前的复位）</param>
        public void Stop(bool isQuiet)
        {
            lock (_lock)
            {
                var connection = _connection;
                // Cleared before Dispose, so ReadLoop, ending on the closed pipe, sees the swap
                // and does not report Faulted.
                _connection = null;
                if (!isQuiet)
                {
                    SetState(ServiceState.Closing);
                }
                connection?.Dispose();
                if (isQuiet)
                {
                    // Set directly to skip the event.
                    _state = ServiceState.Closed;
                }
                else
                {
                    SetState(ServiceState.Closed);
                }
            }
        }

        /// <summary>
        /// 处理发给此客户端的请求：(发送者Id, 内容) -> 回复内容
        /// </summary>
        public void RegisterResponder(Func<string, string, string> responder)
        {
            // Read by ReadLoop per request, so it can be set before or after Start.
            _responder = responder;
        }

        /// <summary>
        /// 处理发给此客户端的通知和广播：(发送者Id, 内容)
        /// </summary>
        public void RegisterNotifier(Action<string, string> notifier)
        {
            _notifier = notifier;
        }

        /// <summary>
        /// 发通知，服务端送达后返回；目标不在时抛出异常
        /// </summary>
        public void Notify(RequestMessage message)
        {
            // Sent as Notify, but it still waits for the server's Ack within Header.Timeout.
            Call(FrameKind.Notify, message);
        }

        /// <summary>
        /// 广播给所有客户端（目标为 BuildinTargetId.AllUser）
        /// </summary>
        public void Broadcast(RequestMessage message)
        {
            // Timeout and SourceId are kept; only the target is replaced.
            Call(FrameKind.Notify, new RequestMessage(
                new RequestMessageHeader(BuildinTargetId.AllUser, message.Header.Timeout, message.Header.SourceId), message.Body));
        }

        /// <summary>
        /// 发请求并等待目标的回复
        /// </summary>
        public ResponseMessage Request(RequestMessage message)
        {
            var response = Call(FrameKind.Request, message);
            // An Error was already thrown in Call, so only the body is left to carry.
            return new ResponseMessage(response.Body);
        }

        private Frame Call(FrameKind kind, RequestMessage message)
        {
            // A snapshot, so a concurrent Stop cannot null it between the check and Send.
            var connection = _connection;
            if (connection == null || _state != ServiceState.Open)
            {
                throw new InvalidOperationException($"连接状态为 {_state}，不能发送");
            }

            var frame = new Frame
            {
                Kind = kind,
                Id = Guid.NewGuid().ToString("N"),
                Source = message.Header.SourceId ?? ClientId,
                Target = message.Header.TargetId,
                Body = message.Body
            };
            var reply = new TaskCompletionSource<Frame>();
            // Registered before Send, so a fast reply cannot arrive before anyone waits for it.
            _pending[frame.Id] = reply;
            try
            {
                connection.Send(frame);
                // The timeout is in seconds, so 30 waits 30 s. The finally removes the entry on a
                // reply, a timeout or a Send failure, and a late reply is then dropped.
                if (!reply.Task.Wait(TimeSpan.FromSeconds(message.Header.Timeout)))
                {
                    throw new TimeoutException($"{message.Header.Timeout} 秒内 {frame.Target} 没有回复");
                }
            }
            finally
            {
                _pending.TryRemove(frame.Id, out _);
            }

            // A disconnect completes the wait with an Error frame, so it surfaces here as
            // InvalidOperationException, not a timeout.
            if (reply.Task.Result.Error != null)
            {
                throw new InvalidOperationException(reply.Task.Result.Error);
            }
            return reply.Task.Result;
        }

        private void ReadLoop(Connection connection)
        {
            Frame frame;
            while ((frame = connection.Receive()) != null)
            {
                switch (frame.Kind)
                {
                    case FrameKind.Response:
                    case FrameKind.Ack:
                        // A reply whose caller already gave up finds no entry and is dropped.
                        if (_pending.TryGetValue(frame.Id, out var reply))
                        {
                            reply.TrySetResult(frame);
                        }
                        break;
                    case FrameKind.Notify:
                        try
                        {
                            _notifier?.Invoke(frame.Source, frame.Body);
                        }
                        catch (Exception)
                        {
                            // 通知方不等结果，处理失败只影响本条
                        }
                        break;
                    case FrameKind.Request:
                        var request = frame;
                        // Answered on a pool thread, so a slow responder does not hold up replies
                        // and notifications. Responses may go out in a different order.
                        Task.Run(() => connection.Send(Respond(_responder, request, ClientId)));
                        break;
                }
            }

            // Fails every waiting call at once instead of letting each wait out its timeout.
            foreach (var pending in _pending.Values)
            {
                pending.TrySetResult(new Frame { Error = "连接已断开" });
            }

            lock (_lock)
            {
                // Stop 已经换掉了连接时，不是意外断开
                if (_connection == connection)
                {
                    _connection = null;
                    SetState(ServiceState.Faulted);
                }
            }
        }

        /// <summary>
        /// 用 responder 回答一个请求，得到回复帧
        /// </summary>
        internal static Frame Respond(Func<string, string, string> responder, Frame request, string selfId)
        {
            // The reply keeps the request Id so the caller's pending entry matches, and it goes
            // back to the request's Source.
            var response = new Frame { Kind = FrameKind.Response, Id = request.Id, Source = selfId, Target = request.Source };
            if (responder == null)
            {
                // Errors travel in the frame rather than being thrown, and the caller's Call turns
                // them into its exception.
                response.Error = $"{selfId} 没有注册 Responder";
                return response;
            }
            try
            {
                response.Body = responder(request.Source, request.Body);
            }
            catch (Exception e)
            {
                response.Error = $"{selfId} 处理请求失败：{e.Message}";
            }
            return response;
        }

        private void SetState(ServiceState state)
        {
            // A repeated state is not raised twice.
            if (_state == state)
            {
                return;
            }
            _state = state;
            ServerStateChanged?.Invoke(this, state);
        }
    }
}
