/*
 * Lets a script host use named services through ClientService instances: it connects and
 * disconnects them, sends broadcasts, notifications and requests, and passes state changes,
 * notifications and incoming requests to host callbacks. Each public entry point runs its work on
 * a thread-pool task and reads its fields from a loosely typed input object. It reports problems
 * by throwing an Exception whose message is a short numeric code string, and calls that return no
 * data yield "200". Connections live in one static list shared by all instances and guarded by one
 * lock. ConnectAsync adds to the list, DisConnectAsync removes from it, and every other public
 * method finds its entry by clientId through GetWrapperClientByClientId, so until ConnectAsync has
 * added an entry for a clientId those methods throw "412" for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sytazo.IO;
using SOLLEVO.WCF;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using System.Dynamic;
using System.IO;


namespace NodeJSWrapper
{
    /// <summary>
    /// WCF服务类
    /// </summary>
    public class WCFClient
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        static WCFClient()
        {
            // The static constructor runs once, before the class is first used, so logging is set
            // up before any entry point writes to Log. Logs go to LightAppWCF\NodeJSWrapper\Logs
            // under the current user's application-data folder.
            LogInitInfo loginfo = new LogInitInfo
            {
                LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LightAppWCF", "NodeJSWrapper", "Logs")
            };
            Log.Init(loginfo);
        }

        /// <summary>
        /// 服务端列表
        /// </summary>
        private static readonly List<NodeJSWrapperClient> Clients = new List<NodeJSWrapperClient>();
        /// <summary>
        /// ServerStateChanged所用的线程锁
        /// </summary>
        private static readonly object ClientsLock = new object();

        /// <summary>
        /// 连接服务端
        /// </summary>
        /// <param name="input">传入的对象</param>
        /// <returns></returns>        
        public async Task<object> ConnectAsync(dynamic input)
        {
            // The blocking work runs on the thread pool, and the returned task yields the clientId
            // on success.
            return await Task.Run(() =>
            {
                string serviceName, clientId;
                // Any failure reading the two fields, such as a missing member on the input,
                // becomes "406". A null value casts without error and passes through.
                try
                {
                    clientId = (string)(input.clientId);
                    serviceName = (string)(input.serviceName);
                    Log.Info($"[connect]clientId is {clientId}, serviceName is {serviceName}");
                }
                catch (Exception)
                {
                    throw new Exception("406");
                }
                lock (ClientsLock)
                {

                    // Entries are keyed by the pair of serviceName and clientId. One clientId
                    // connected to two services therefore gives two entries, which is why
                    // GetWrapperClientByClientId has to choose among several.
                    var client = Clients.FirstOrDefault(c => c.ServiceName == serviceName && c.ClientId == clientId);
                    if (client == null)
                    {
                        // The new entry is added to the list before any connection attempt, so it
                        // stays registered even if Start throws below.
                        client = new NodeJSWrapperClient
                        {
                            Client = new ClientService(clientId),
                            ClientId = clientId,
                            ServiceName = serviceName,
                            Events = new Dictionary<Func<object, Task<object>>, EventHandler<ServiceState>>()
                        };
                        Clients.Add(client);
                    }
                    try
                    {
                        if (client.Client == null)
                        {
                            Log.Error("[Connect]clientWrapper.Client is null...");
                            // This "500" is caught by the handler below, which logs it and throws
                            // "500" again.
                            throw new Exception("500");
                        }
                        // An entry already in the Open state is returned without being restarted,
                        // and its registered handlers stay in place.
                        if (client.Client.State == ServiceState.Open)
                        {
                            Log.Info(serviceName + " 此连接还活着,直接返回");
                            return client.ClientId;
                        }
                        Log.Info("开始连接" + serviceName);
                        // Any other state goes through Stop(true) and then Start(serviceName). The
                        // list lock is held the whole time, so concurrent connects and lookups
                        // wait until this finishes.
                        client.Client.Stop(true);
                        client.Client.Start(serviceName);
                        Log.Info("成功连接" + serviceName);
                        return client.ClientId;
                    }
                    catch (Exception ex)
                    {
                        Log.Info($"[Connect]{serviceName}连接失败，Exception:{ex}");
                        throw new Exception("500");
                    }
                }

            });
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        /// <param name="clientId">表示clientId的字符串</param>
        /// <returns></returns>
        public async Task<object> DisConnectAsync(dynamic clientId)
        {
            return await Task.Run(() =>
            {
                // The id arrives as the bare argument, not inside an object. Anything other than a
                // string gives "406".
                if (!(clientId is string))
                {
                    throw new Exception("406");
                }
                // An unknown id throws "412" here, outside the try, so it is not turned into
                // "500".
                var client = GetWrapperClientByClientId(clientId);
                Log.Info($"[DisConnectAsync]Client id is {clientId}");
                try
                {
                    // Stop runs before removal. If Stop throws, the entry stays in the list and
                    // the caller gets "500".
                    client.Client.Stop();
                    lock (ClientsLock)
                    {
                        Clients.Remove(client);
                    }
                    return "200";
                }
                catch (Exception ex)
                {
                    Log.Error($"[DisConnect]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }

        /// <summary>
        /// 添加ServerStateChanged事件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> AddServerStateChangedEventAsync(dynamic input)
        {
            return await Task.Run(() =>
            {
                Func<object, Task<object>> func;
                string clientId;
                try
                {

                    // The callback and the clientId must both cast to their expected types, or the
                    // call fails with "406".
                    func = (Func<object, Task<object>>)(input.func);
                    clientId = (string)(input.clientId);
                    // The key is the delegate itself, so passing an equal func (same method and
                    // target) again is a no-op, and removal needs a func equal to the one added.
                }
                catch (Exception)
                {
                    throw new Exception("406");
                }
                var client = GetWrapperClientByClientId(clientId);
                Log.Info($"[AddServerStateChangedEventAsync]Client id is {clientId}, key is {func}");
                // Events is locked on itself, not on ClientsLock, so handler bookkeeping for one
                // entry does not hold up lookups in the shared list.
                lock (client.Events)
                {
                    if (client.Events.ContainsKey(func))
                    {
                        return "200";
                    }
                }
                try
                {
                    // The handler does not capture this entry. It looks up the sender in Clients
                    // on every event, so once DisConnectAsync removes the entry, the handler logs
                    // an error and returns without calling back.
                    EventHandler<ServiceState> handler = (s, e) =>
                    {
                        Log.Info("[ServiceStateChanged]");
                        ClientService cli = s as ClientService;
                        if (cli != null)
                        {
                            NodeJSWrapperClient wrapperClient;
                            lock (ClientsLock)
                            {
                                wrapperClient = Clients.FirstOrDefault(c => c.Client == cli);
                            }
                            if (wrapperClient == null)
                            {
                                Log.Error("[ServiceStateChanged]未找到对应的Client！");
                                return;
                            }
                            Log.Info($"[ServerStateChanged]state is [{e}], clientid is [{wrapperClient.ClientId}], serverName is [{wrapperClient.ServiceName}]");
                            // The callback receives both the clientId and the new state, so one
                            // callback can serve several connections and still tell them apart.
                            var stateInput = new
                            {
                                clientId = wrapperClient.ClientId,
                                state = e
                            };
                            // Wait blocks the thread that raised ServerStateChanged until the
                            // callback's task completes. If that task faults, the failure surfaces
                            // on that thread as an AggregateException.
                            func(stateInput).Wait();
                        }
                        else
                        {
                            Log.Error($"S的类型为{s.GetType()}");
                        }
                    };
                    // The dictionary entry and the event subscription are made together under the
                    // same lock. This lets RemoveServerStateChangedEventAsync find the exact
                    // handler instance to unsubscribe.
                    lock (client.Events)
                    {
                        client.Events.Add(func, handler);
                        client.Client.ServerStateChanged += handler;
                    }

                    return "200";
                }
                catch (AggregateException)
                {
                    throw new Exception("599");
                }
                catch (Exception ex)
                {
                    Log.Error($"[AddServerStateChangedEvent]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }

        /// <summary>
        /// 移除ServerStateChanged事件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> RemoveServerStateChangedEventAsync(dynamic input)
        {
            return await Task.Run(() =>
            {
                Func<object, Task<object>> func;
                string clientId;
                try
                {

                    func = (Func<object, Task<object>>)(input.func);
                    clientId = (string)(input.clientId);
                }
                catch (Exception)
                {
                    throw new Exception("406");
                }

                var client = GetWrapperClientByClientId(clientId);
                Log.Info($"[RemoveServerStateChangedEventAsync]Client id is {clientId}, key is {func}");
                try
                {
                    lock (client.Events)
                    {
                        // Only the handler stored for this func is unsubscribed. A func that was
                        // never added is ignored, and the call still yields "200".
                        if (client.Events.ContainsKey(func))
                        {
                            // Unsubscribing must use the stored handler. Each add builds a new
                            // lambda, so the func alone would not match the subscription.
                            client.Client.ServerStateChanged -= client.Events[func];
                            client.Events.Remove(func);
                        }
                    }
                    return "200";
                }
                catch (Exception ex)
                {
                    Log.Error($"[RemoveServerStateChangedEvent]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }

        /// <summary>
        /// 注册Responder
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> RegisterResponderAsync(dynamic input)
        {
            return await Task.Run(() =>
            {
                string clientId;
                Func<string, string, string> func;
                try
                {

                    // Only the casts can fail inside this try. The wrapper lambda's body runs
                    // later, when the client invokes the responder, so its errors are never
                    // reported as "406".
                    Func<object, Task<object>> innerfunc = (Func<object, Task<object>>)(input.func);
                    clientId = (string)(input.clientId);
                    // This adapts the callback to a synchronous (sourceName, content) => reply
                    // function. It packs both strings into one object, blocks on the callback's
                    // task, and returns the task's value as the reply.
                    func = (sourceName, content) =>
                    {
                        Log.Info($"[ResponseFunc]sourceName is " + sourceName + ", content is " + content);
                        dynamic callbackInput = new
                        {
                            sourceName = sourceName,
                            content = content
                        };
                        // Because callbackInput is dynamic, this call is bound at run time, and
                        // its result is converted to string at that point. A callback that
                        // resolves to a non-string fails there, and Result blocks the invoking
                        // thread until the callback finishes.
                        string result = innerfunc(callbackInput).Result;
                        Log.Info($"[InvokeResponder]Result:[{result}]");
                        return result;
                    };

                }
                catch (Exception ex)
                {
                    Log.Error($"[RegisterResponder]Exception:{ex}");
                    throw new Exception("406");
                }
                var client = GetWrapperClientByClientId(clientId);
                Log.Info($"[RegisterResponderAsync]Client id is {clientId}");
                try
                {
                    // Registration goes straight to the client, and the wrapper keeps no record of
                    // it.
                    client.Client.RegisterResponder(func);
                    return "200";
                }
                catch (Exception ex)
                {
                    Log.Error($"[RegisterResponder]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }

        /// <summary>
        /// 注册Notifier
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> RegisterNotifierAsync(dynamic input)
        {
            return await Task.Run(() =>
            {
                string clientId;
                Action<string, string> act;
                try
                {
                    Func<object, Task<object>> innerfunc = (Func<object, Task<object>>)(input.func);
                    clientId = (string)(input.clientId);
                    // This works like the responder adapter in RegisterResponderAsync but sends no
                    // reply. Wait blocks until the callback's task completes, and the callback's
                    // result is discarded.
                    act = (sourceName, content) =>
                    {
                        Log.Info($"[NotifyAction]sourceName is " + sourceName + ", content is " + content);
                        dynamic callbackInput = new
                        {
                            sourceName = sourceName,
                            content = content
                        };
                        innerfunc(callbackInput).Wait();
                    };
                }
                catch (Exception ex)
                {
                    Log.Error($"[RegisterNotifier]Exception:{ex}");
                    throw new Exception("406");

                }
                NodeJSWrapperClient client = GetWrapperClientByClientId(clientId);
                Log.Info($"[RegisterNotifier]Client id is {clientId}");
                try
                {
                    // As with the responder, the exception handler below catches only failures
                    // thrown by this registration call, not failures inside the notify callback.
                    client.Client.RegisterNotifier(act);
                    return "200";
                }
                catch (Exception ex)
                {
                    Log.Error($"[RegisterResponder]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }
        /// <summary>
        /// 广播
        /// </summary>
        /// <param name="input"></param>
        /// <returns>是否广播成功</returns>
        public async Task<object> BroadcastAsync(dynamic input)
        {
            return await Task.Run(() =>
            {
                string cid;
                string content;
                try
                {
                    // A missing clientId or content, or one that is not a string, yields "406".
                    cid = (string)input.clientId;
                    content = (string)input.content;
                }
                catch
                {
                    throw new Exception("406");
                }
                int timeout;
                // The timeout defaults to 5 when absent, and when present it must be a positive
                // int. For example, no timeout gives 5, 10 gives 10, and 0, -1 or the string "10"
                // give "406".
                if (!IsPropertyExist(input, "timeout"))
                {
                    timeout = 5;
                }
                else if (input.timeout is int && input.timeout > 0)
                {
                    timeout = (int)input.timeout;
                }
                else
                {
                    throw new Exception("406");
                }
                var client = GetWrapperClientByClientId(cid);
                // Only the Open state passes. Any other state is rejected with "412" before a
                // message is built.
                if (client.Client.State != ServiceState.Open)
                {
                    Log.Error($"[Broadcast]当前连接状态异常。当前状态为：{client.Client.State}");
                    throw new Exception("412");
                }
                Log.Info("[Broadcast]content is "+content);
                try
                {
                    // The header targets BuildinTargetId.AllUser with the chosen timeout, so no
                    // caller-given target is involved.
                    RequestMessage reqmsg = new RequestMessage(new RequestMessageHeader(BuildinTargetId.AllUser, timeout, null), content);
                    client.Client.Broadcast(reqmsg);
                    return "200";
                }
                catch (Exception ex)
                {
                    Log.Error($"[Broadcast]Exception:{ex}");
                    throw new Exception("500");
                }

            });
        }

        /// <summary>
        /// 简单消息
        /// </summary>
        /// <param name="input"></param>
        /// <returns>消息是否发送成功</returns>
        public async Task<object> NotifyAsync(dynamic input)
        {
            return await Task.Run(() =>
            {
                string cid;
                string targetid;
                string content;
                try
                {
                    cid = (string)input.clientId;
                    // Parsing is the same as in BroadcastAsync, plus a targetId that must be a
                    // string.
                    targetid = (string)input.targetId;
                    content = (string)input.content;

                }
                catch
                {
                    throw new Exception("406");
                }
                int timeout;
                // The timeout rule is the same as in BroadcastAsync: an absent value gives 5, a
                // positive int is used as is, and anything else gives "406".
                if (!IsPropertyExist(input, "timeout"))
                {
                    timeout = 5;
                }
                else if (input.timeout is int && input.timeout > 0)
                {
                    timeout = (int)input.timeout;
                }
                else
                {
                    throw new Exception("406");
                }
                var client = GetWrapperClientByClientId(cid);
                // The connection must be in the Open state, just as for a broadcast, or the call
                // fails with "412".
                if (client.Client.State != ServiceState.Open)
                {
                    Log.Error($"[Notify]当前连接状态异常。当前状态为：{client.Client.State}");
                    throw new Exception("412");
                }
                Log.Info($"[Notify]targetid is " + targetid + ", content is " + content);

                try
                {

                    // Unlike BroadcastAsync, the header addresses targetid. Notify returns
                    // nothing, so success is reported as "200".
                    RequestMessage reqmsg = new RequestMessage(new RequestMessageHeader(targetid, timeout, null), content);
                    client.Client.Notify(reqmsg);
                    return "200";
                }
                catch (Exception ex)
                {
                    Log.Error($"[Notify]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }
        /// <summary>
        /// 消息
        /// </summary>
        /// <param name="input"></param>
        /// <returns>得到的消息</returns>
        public async Task<object> RequestAsync(dynamic input)
        {

            return await Task.Run(() =>
            {
                string cid;
                string targetid;
                string content;
                try
                {
                    // All three fields must be present strings, or the call fails with "406".
                    cid = (string)input.clientId;
                    targetid = (string)input.targetId;
                    content = (string)input.content;

                }
                catch
                {
                    throw new Exception("406");
                }
                int timeout;
                // The timeout is parsed exactly as in NotifyAsync, so an absent timeout means 5.
                if (!IsPropertyExist(input, "timeout"))
                {
                    timeout = 5;
                }
                else if (input.timeout is int && input.timeout > 0)
                {
                    timeout = (int)input.timeout;
                }
                else
                {
                    throw new Exception("406");
                }
                var client = GetWrapperClientByClientId(cid);
                // A request is sent only over an Open connection; any other state gives "412".
                if (client.Client.State != ServiceState.Open)
                {
                    Log.Error($"[Request]当前连接状态异常。当前状态为：{client.Client.State}");
                    throw new Exception("412");
                }
                Log.Info($"[Request]targetid is " + targetid + ", content is " + content);

                try
                {

                    RequestMessage reqmsg = new RequestMessage(new RequestMessageHeader(targetid, timeout, null), content);
                    // The reply from Request is turned into a string with ToString and becomes the
                    // task's result, in place of "200". Any exception here becomes "500".
                    return client.Client.Request(reqmsg).ToString();
                }
                catch (Exception ex)
                {
                    Log.Error($"[Request]Exception:{ex}");
                    throw new Exception("500");
                }
            });
        }
        /// <summary>
        /// 检查属性是否存在
        /// </summary>
        /// <param name="input">输入的对象</param>
        /// <param name="name">属性名称</param>
        /// <returns>属性是否存在</returns>
        private bool IsPropertyExist(dynamic input, string name)
        {
            // An ExpandoObject keeps its members in its IDictionary<string, object> view, which
            // reflection cannot see, so it is checked by key.
            if (input is ExpandoObject)
                return ((IDictionary<string, object>)input).ContainsKey(name);
            // Other inputs, such as anonymous objects, are checked by reflection on their runtime
            // type, which finds only public properties. A dictionary that is not an ExpandoObject
            // therefore reports false, and callers fall back to the default timeout.
            return input.GetType().GetProperty(name) != null;
        }

        /// <summary>
        /// 通过clientId取出Client
        /// </summary>
        /// <param name="clientId">用于在Clients中定位的clientId</param>
        /// <returns>Wrapper WCF客户端</returns>
        private NodeJSWrapperClient GetWrapperClientByClientId(string clientId)
        {
            NodeJSWrapperClient[] wrapperClients;
            // The matches are copied to an array under the lock, so the state checks below run
            // without holding it.
            lock (ClientsLock)
            {
                wrapperClients = Clients.Where(c =>
                {
                    // Null entries are logged and skipped instead of matched.
                    if (c != null) return c.ClientId == clientId;
                    Log.Error("c居然为null");
                    return false;
                }).ToArray();
            }
            Log.Info($"[GetWrapperClientByClientId]获取到 clientId 为[{clientId}] 的 WrapperClient 共{wrapperClients.Length}个--");
            // No match throws "412". Every caller invokes this outside its try block, so the code
            // reaches the host unchanged.
            if (wrapperClients == null || wrapperClients.Length < 1)
            {
                throw new Exception("412");
            }
            if (wrapperClients.Length == 1) return wrapperClients[0];
            // With several matches, as when one clientId is connected to two services, the first
            // entry in the Opened or Open state wins. For example, entries [not open, Open] return
            // the second one; if none qualifies, the first is returned after a log line.
            var openClient = wrapperClients.FirstOrDefault(c => c.Client.State == ServiceState.Opened || c.Client.State == ServiceState.Open);
            if (openClient == null)
            {
                Log.Info("[GetWrapperClientByClientId]并未获取到状态为Open的client，将返回第一特定id的client");
            }
            return openClient ?? wrapperClients[0];
        }
    }
}
