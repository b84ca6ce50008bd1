using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using NodeJSWrapper;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 005's WCFClient called as Edge calls it (ExpandoObject inputs, Func callbacks) against a
    /// SOLLEVO.WCF ServerService.
    /// </summary>
    public class NodeJSWrapperTests : IDisposable
    {
        /// <summary>
        /// New names for each test instance, so servers and clients from other tests do not clash.
        /// </summary>
        private readonly string _service = "test." + Guid.NewGuid().ToString("N");
        private readonly string _a = "A" + Guid.NewGuid().ToString("N");
        private readonly string _b = "B" + Guid.NewGuid().ToString("N");
        private readonly ServerService _server;
        private readonly WCFClient _wcf = new WCFClient();
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        public NodeJSWrapperTests()
        {
            _server = new ServerService(_service);
            // Every request to the service comes back with its source and content, so the sender
            // can be checked.
            _server.RegisterResponder((source, content) => $"service:{source}:{content}");
            _server.Start();
        }

        public void Dispose() => _server.Stop();

        /// <summary>
        /// The wrapper reads its inputs from an ExpandoObject, by member name.
        /// </summary>
        private static ExpandoObject Input(params (string Name, object Value)[] members)
        {
            IDictionary<string, object> input = new ExpandoObject();
            foreach (var (name, value) in members)
            {
                input[name] = value;
            }
            return (ExpandoObject)input;
        }

        /// <summary>
        /// Callback arguments are read by reflection, by property name.
        /// </summary>
        private static object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        /// <summary>
        /// Each notification becomes "who&lt;source:content" in _events.
        /// </summary>
        private Func<object, Task<object>> Record(string who) => o =>
        {
            _events.Add($"{who}<{Get(o, "sourceName")}:{Get(o, "content")}");
            return Task.FromResult<object>(null);
        };

        /// <summary>
        /// Events in arrival order, or "nothing" after 5 s.
        /// </summary>
        private string Next() => _events.TryTake(out var e, 5000) ? e : "nothing";

        private void Connect(params string[] ids)
        {
            foreach (var id in ids)
            {
                // A successful connect answers with the client id.
                Assert.Equal(id, _wcf.ConnectAsync(Input(("clientId", id), ("serviceName", _service))).Result);
            }
        }

        /// <summary>
        /// Failures come back as faulted tasks. .Result wraps them in AggregateException, and the
        /// code is the inner message.
        /// </summary>
        private static string Error(Task<object> call) =>
            Assert.Throws<AggregateException>(() => call.Result).InnerException.Message;

        [Fact]
        public void Request_IsAnsweredByTheTargetClientOrByTheService_WithTheSender()
        {
            Connect(_a, _b);
            _wcf.RegisterResponderAsync(Input(("clientId", _b),
                ("func", new Func<object, Task<object>>(o => Task.FromResult<object>($"B:{Get(o, "sourceName")}:{Get(o, "content")}"))))).Wait();

            Assert.Equal($"B:{_a}:hi", _wcf.RequestAsync(Input(("clientId", _a), ("targetId", _b), ("content", "hi"))).Result);
            Assert.Equal($"service:{_a}:hi", _wcf.RequestAsync(Input(("clientId", _a), ("targetId", _service), ("content", "hi"))).Result);
        }

        [Fact]
        public void NotifyAndBroadcast_ReachTheirTargets()
        {
            Connect(_a, _b);
            _wcf.RegisterNotifierAsync(Input(("clientId", _a), ("func", Record("A")))).Wait();
            _wcf.RegisterNotifierAsync(Input(("clientId", _b), ("func", Record("B")))).Wait();

            // A positive timeout is needed, because timeout 0 gives 406 below.
            Assert.Equal("200", _wcf.NotifyAsync(Input(("clientId", _a), ("targetId", _b), ("content", "note"), ("timeout", 3))).Result);
            Assert.Equal($"B<{_a}:note", Next());

            // A broadcast reaches every other client, not the sender.
            Assert.Equal("200", _wcf.BroadcastAsync(Input(("clientId", _a), ("content", "all"))).Result);
            Assert.Equal($"B<{_a}:all", Next());

            // The side bar's button callbacks: the service notifies one client.
            _server.Notify(new RequestMessage(new RequestMessageHeader(_a, 5), "callback"));
            Assert.Equal($"A<{_service}:callback", Next());
            // Another 300 ms without an event shows that the broadcast and the callback each
            // reached one client only.
            Assert.Equal("nothing", _events.TryTake(out var extra, 300) ? extra : "nothing");
        }

        [Fact]
        public void StateChanges_AreReportedOnDisconnectAndWhenTheServiceStops()
        {
            Connect(_a, _b);
            foreach (var id in new[] { _a, _b })
            {
                var who = id;
                _wcf.AddServerStateChangedEventAsync(Input(("clientId", id), ("func", new Func<object, Task<object>>(o =>
                {
                    _events.Add($"{(who == _a ? "A" : "B")}:{Get(o, "state")}");
                    return Task.FromResult<object>(null);
                })))).Wait();
            }

            // DisConnectAsync takes the client id itself, not an ExpandoObject.
            Assert.Equal("200", _wcf.DisConnectAsync(_a).Result);
            Assert.Equal("A:Closing", Next());
            Assert.Equal("A:Closed", Next());

            _server.Stop();
            // B is still connected when the server stops, so B reports Faulted.
            Assert.Equal($"B:{ServiceState.Faulted}", Next());
        }

        [Fact]
        public void Errors_406ForBadInput_412ForAnUnknownOrClosedConnection_500ForAnAbsentTarget()
        {
            Connect(_a);

            // 406 for input of the wrong type or value: a number as clientId or as the id to
            // disconnect, and timeout 0.
            Assert.Equal("406", Error(_wcf.ConnectAsync(Input(("clientId", 5), ("serviceName", _service)))));
            Assert.Equal("406", Error(_wcf.NotifyAsync(Input(("clientId", _a), ("targetId", _b), ("content", "x"), ("timeout", 0)))));
            Assert.Equal("406", Error(_wcf.DisConnectAsync(5)));
            // 412: a client id that never connected.
            Assert.Equal("412", Error(_wcf.RequestAsync(Input(("clientId", "nobody"), ("targetId", _a), ("content", "x")))));
            // 500: _b never connected in this test.
            Assert.Equal("500", Error(_wcf.NotifyAsync(Input(("clientId", _a), ("targetId", _b), ("content", "x")))));
            Assert.Equal("500", Error(_wcf.RequestAsync(Input(("clientId", _a), ("targetId", _b), ("content", "x")))));
            // 500 for a service that does not exist.
            Assert.Equal("500", Error(_wcf.ConnectAsync(Input(("clientId", _b), ("serviceName", "no.such.service")))));

            _server.Stop();
            // Once the client has had time to see the server gone, its connection counts as
            // closed, and the answer is 412.
            Thread.Sleep(300);
            Assert.Equal("412", Error(_wcf.NotifyAsync(Input(("clientId", _a), ("targetId", _a), ("content", "x")))));
        }
    }
}
