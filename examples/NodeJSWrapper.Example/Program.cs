// Does Edge.js's part for 005 NodeJSWrapper (Edge cannot be built here): calls WCFClient the way
// Edge does, with ExpandoObject inputs and Func<object, Task<object>> callbacks, against a
// SOLLEVO.WCF ServerService hosted in the same program.
//   mono examples/NodeJSWrapper.Example/bin/Debug/net48/NodeJSWrapper.Example.exe
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using NodeJSWrapper;
using SOLLEVO.WCF.Framework;

namespace NodeJSWrapper.Example
{
    internal static class Program
    {
        private const string ServiceName = "NodeJSWrapper.Example";

        /// <summary>
        /// The service is started before any client connects, so the connect calls naming
        /// ServiceName have a host to reach; each Call blocks on its task, so the steps run
        /// strictly in the order written.
        /// </summary>
        private static void Main()
        {
            var server = new ServerService(ServiceName);
            // Answers requests aimed at ServiceName; for content "hello" the reply ends in
            // "HELLO", as ToUpperInvariant upper-cases the content.
            server.RegisterResponder((source, content) => $"service answers {source}: {content.ToUpperInvariant()}");
            server.Start();

            var wcf = new WCFClient();
            Call("connect A", wcf.ConnectAsync(Input(("clientId", "A"), ("serviceName", ServiceName))));
            Call("connect B", wcf.ConnectAsync(Input(("clientId", "B"), ("serviceName", ServiceName))));
            Call("watch A's state", wcf.AddServerStateChangedEventAsync(Input(("clientId", "A"),
                ("func", Callback(o => Print($"  A's state is now {Get(o, "state")}"))))));
            Call("watch B's state", wcf.AddServerStateChangedEventAsync(Input(("clientId", "B"),
                ("func", Callback(o => Print($"  B's state is now {Get(o, "state")}"))))));
            // Given as a raw Func rather than through Callback, so its string, not null, is the
            // result of the responder's task.
            Call("B answers requests", wcf.RegisterResponderAsync(Input(("clientId", "B"),
                ("func", new Func<object, Task<object>>(o => Task.FromResult<object>($"B answers {Get(o, "sourceName")}: {Get(o, "content")}!"))))));
            foreach (var id in new[] { "A", "B" })
            {
                // In C# 5 and later each foreach pass gets its own id, so each lambda prints the
                // client it was registered for.
                Call($"{id} receives notifications", wcf.RegisterNotifierAsync(Input(("clientId", id),
                    ("func", Callback(o => Print($"  {id} was notified by {Get(o, "sourceName")}: {Get(o, "content")}"))))));
            }

            Call("A requests B", wcf.RequestAsync(Input(("clientId", "A"), ("targetId", "B"), ("content", "hello"))));
            Call("A requests the service", wcf.RequestAsync(Input(("clientId", "A"), ("targetId", ServiceName), ("content", "hello"))));
            Call("A notifies B", wcf.NotifyAsync(Input(("clientId", "A"), ("targetId", "B"), ("content", "a note"), ("timeout", 3))));
            Call("A broadcasts", wcf.BroadcastAsync(Input(("clientId", "A"), ("content", "to everyone"))));
            // From here on, the calls exercise failing inputs; Call catches the AggregateException
            // from each one and prints its inner message, so the run carries on.
            Call("A notifies C, who is not connected", wcf.NotifyAsync(Input(("clientId", "A"), ("targetId", "C"), ("content", "x"))));
            Call("A requests with a bad timeout", wcf.RequestAsync(Input(("clientId", "A"), ("targetId", "B"), ("content", "x"), ("timeout", "5"))));
            Call("Z, never connected, notifies B", wcf.NotifyAsync(Input(("clientId", "Z"), ("targetId", "B"), ("content", "x"))));
            Call("disconnect A", wcf.DisConnectAsync("A"));
            Call("A, now disconnected, notifies B", wcf.NotifyAsync(Input(("clientId", "A"), ("targetId", "B"), ("content", "x"))));
            Print("stop the service");
            server.Stop();
            // Gives callbacks still running on other threads time to print before Main returns.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Builds the input an Edge caller would pass: setting a name through the IDictionary view
        /// adds a dynamic member, and a repeated name keeps its last value.
        /// </summary>
        private static ExpandoObject Input(params (string Name, object Value)[] members)
        {
            var input = new ExpandoObject();
            foreach (var (name, value) in members)
            {
                ((System.Collections.Generic.IDictionary<string, object>)input)[name] = value;
            }
            return input;
        }

        /// <summary>
        /// Adapts an Action to the Func&lt;object, Task&lt;object&gt;&gt; shape the client expects,
        /// returning an already completed task whose result is null.
        /// </summary>
        private static Func<object, Task<object>> Callback(Action<object> action) =>
            o =>
            {
                action(o);
                return Task.FromResult<object>(null);
            };

        /// <summary>Reads a member of the anonymous object that WCFClient hands to a callback.</summary>
        private static object Get(object o, string name) => o.GetType().GetProperty(name)?.GetValue(o);

        /// <summary>
        /// Result waits for the task and wraps any failure in an AggregateException, which is
        /// unwrapped for the message; the 100 ms pause then spaces the steps apart.
        /// </summary>
        private static void Call(string what, Task<object> call)
        {
            try
            {
                Print($"{what} -> {call.Result}");
            }
            catch (AggregateException e)
            {
                Print($"{what} -> error {e.InnerException?.Message}");
            }
            Thread.Sleep(100);
        }

        private static void Print(string line)
        {
            // Main-thread and callback output share this one lock, so their lines do not
            // interleave on the console.
            lock (typeof(Program))
            {
                Console.WriteLine(line);
            }
        }
    }
}
