using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using SOLLEVO.InfoCollection;
using SOLLEVO.InfoCollection.Environments;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 011's upload paths against the report server stand-in, which the settings file
    /// (InfoCollection.json beside the library) points at.
    /// </summary>
    [Collection("InfoCollection")]
    public class InfoCollectionTests : IDisposable
    {
        private readonly string _reports = TestHelper.NewFolder();
        private HttpListener _server;
        private readonly int _port = TestHelper.FreePort();

        public InfoCollectionTests()
        {
            // The server writes each request it receives (Path, Headers, Body) as a file under
            // _reports, and Reports reads these back.
            _server = ReportServer.Program.Start(_port, _reports);
            // Written beside the library, where the settings are read. CommitThreshold 3 turns the
            // seven events of Main into two posted batches of three, which leaves event7 unposted.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Info).Assembly.Location), "InfoCollection.json"), $@"{{
  ""CanReport"": true,
  ""FridayReportAddress"": ""http://127.0.0.1:{_port}/friday"",
  ""SundayReportAddress"": ""http://127.0.0.1:{_port}/sunday/{{0}}"",
  ""DefaultCollectionInitInfo"": {{ ""CollectionInfoId"": ""x"", ""CommitThreshold"": 3, ""FridayAppId"": ""friday-app"",
    ""SundayAuthAppId"": ""sunday-app"", ""SundayAuthAppSecret"": ""s3cret"" }}
}}");
            // CommonProperty (device details) names the reporting program, its entry assembly, and
            // the test host's domain has none: the tests here give it the instance it would have
            // made once; the first builds it for real in a program's domain (Main below).
            var field = typeof(Info).Assembly.GetType("SOLLEVO.InfoCollection.Environments.CommonProperty")
                .GetField("_commonProperty", BindingFlags.NonPublic | BindingFlags.Static);
            // Set only while still null, so an instance already made in this domain is kept.
            if (field.GetValue(null) == null)
            {
                var common = Activator.CreateInstance(field.FieldType);
                // The same app id that the settings file carries.
                field.FieldType.GetProperty("FridayId").SetValue(common, "friday-app");
                field.SetValue(null, common);
            }
        }

        public void Dispose() => _server.Close();

        /// <summary>
        /// Polls up to 100 × 50 ms = 5 s for the expected count, then waits 200 ms more so that a
        /// late extra report still shows up in the count. The files are ordered by name.
        /// </summary>
        private List<JObject> Reports(int expected)
        {
            for (var i = 0; i < 100 && Directory.GetFiles(_reports).Length < expected; i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(200);
            return Directory.GetFiles(_reports).OrderBy(f => f).Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
        }

        /// <summary>
        /// There is one cache folder per platform for an id, and the one whose name ends with the
        /// platform is taken.
        /// </summary>
        private static string CacheFolder(string id, string platform) =>
            new SOLLEVO.InfoCollection.Cache.InfoCollection().GetCacheFolder(new CollectionInitInfo { CollectionInfoId = id })
                .First(f => f.EndsWith(platform));

        /// <summary>A program that reports seven events through Info, as the side bar does:
        /// Program.Tests.exe &lt;address id&gt;.</summary>
        public static void Main(string[] args)
        {
            for (var i = 1; i <= 7; i++)
            {
                // args[0] is the address id, and it also picks the cache folder that the test
                // checks afterwards.
                Info.ReportEvent($"event{i}", new Dictionary<string, string> { ["n"] = i.ToString() }, args[0]);
            }
        }

        [Fact]
        public void ReportEvent_PostsEachBatchOnceWhenItReachesTheThreshold_WithTheDeviceDetails()
        {
            // A fresh id keeps this run's cache folder apart from those of other runs.
            var id = Guid.NewGuid().ToString("N");
            // A separate domain with the same setup, so that the entry assembly is this test
            // assembly and CommonProperty is built for real: app_name comes out as Program.Tests.
            var program = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            program.ExecuteAssembly(typeof(InfoCollectionTests).Assembly.Location, new[] { id });

            var reports = Reports(2);
            AppDomain.Unload(program);
            Assert.Equal(2, reports.Count);
            var posted = reports.Select(r => JObject.Parse((string)r["Body"])).ToList();
            // Six events in two batches of three. event7 stays below the threshold and is never
            // posted.
            Assert.Equal(new[] { "event1", "event2", "event3", "event4", "event5", "event6" },
                posted.SelectMany(b => b["$sp"]).Select(e => (string)e["$code"]));
            Assert.Equal("1", (string)posted[0]["$sp"][0]["n"]);
            var device = posted[0]["$cp"];
            Assert.Equal("friday-app", (string)device["$appId"]);
            Assert.Equal("Program.Tests", (string)device["app_name"]);
            // From the display (Xvfb here) and the WMI stand-in's data (TestHelper).
            Assert.Matches(@"^[1-9]\d*\*[1-9]\d*$", (string)device["res"]);
            Assert.True(int.Parse((string)device["dpi"]) > 0);
            Assert.Matches(@"^\d+inch$", (string)device["screen_size"]);
            Assert.Equal("12GB", (string)device["PC_MEMORY"]);
            Assert.Equal($"Intel(R) Core(TM) i5-8500 CPU @ 3.00GHz,{Environment.ProcessorCount}核", (string)device["PC_CPU"]);
            Assert.Equal("Intel(R) UHD Graphics 630", (string)device["PC_DISPLAYCARD"]);
            Assert.Equal("/friday", (string)reports[0]["Path"]);
            Assert.Equal("friday-app", (string)reports[0]["Headers"]["X-Friday-Appid"]);
            Assert.True(long.Parse((string)reports[0]["Headers"]["X-Friday-Time"]) > 0);
            // Once its batches are posted, the Friday cache folder holds nothing.
            Assert.Empty(Directory.GetFiles(CacheFolder(id, "Friday")));
        }

        [Fact]
        public void ReportError_PostsTheExceptionSignedForTheSundayApp()
        {
            Exception error;
            try
            {
                throw new InvalidOperationException("boom");
            }
            catch (Exception e)
            {
                error = e;
            }

            Info.ReportError(new ExceptionReport { Exception = error, Context = "while testing" }, Guid.NewGuid().ToString("N"));

            var report = Reports(1).Single();
            var headers = report["Headers"];
            Assert.Equal("/sunday/sunday-app", (string)report["Path"]);
            Assert.Equal("sunday-app", (string)headers["x-auth-app"]);
            // The sign is the uppercase hex MD5 of "&time=<x-auth-time>&appSecret=<secret>",
            // recomputed here from the time header that was sent.
            Assert.Equal(Md5($"&time={headers["x-auth-time"]}&appSecret=s3cret"), (string)headers["x-auth-sign"]);
            var body = JObject.Parse((string)report["Body"]);
            Assert.Equal("InvalidOperationException", (string)body["name"]);
            // The stack text begins with the message, a space and CRLF.
            Assert.StartsWith("boom \r\n", (string)body["stack"]);
            Assert.Equal("while testing", (string)body["message"]);
            Assert.Equal("boom", (string)body["extra"]["Message"]);
            Assert.NotNull(body["$cp"]);
        }

        [Fact]
        public void CacheData_WritesTheBatch_FlushCacheData_UploadsAndDeletesIt_AndKeepsItWhenThePostFails()
        {
            // A threshold of 100 keeps the single event from posting on its own, so only CacheData
            // and FlushCacheData move it.
            var info = new CollectionInitInfo { CollectionInfoId = Guid.NewGuid().ToString("N"), CommitThreshold = 100, FridayAppId = "friday-app" };
            var collection = new SOLLEVO.InfoCollection.Cache.InfoCollection();
            collection.ReportEvent(info, new EventReport("cached"));
            collection.CacheData(info);
            var folder = CacheFolder(info.CollectionInfoId, "Friday");
            // Cached as one .message file, with nothing posted yet.
            Assert.Single(Directory.GetFiles(folder, "*.message"));
            Assert.Empty(Directory.GetFiles(_reports));

            // With the server closed the flush fails and the file has to stay. The 1 s sleep gives
            // the failed post time to finish.
            _server.Close();
            collection.FlushCacheData(info);
            Thread.Sleep(1000);
            Assert.Single(Directory.GetFiles(folder, "*.message"));

            // The same port again, so the settings file still points at it.
            _server = ReportServer.Program.Start(_port, _reports);
            collection.FlushCacheData(info);
            var report = Reports(1).Single();
            Assert.Equal("cached", (string)JObject.Parse((string)report["Body"])["$sp"][0]["$code"]);
            Assert.Empty(Directory.GetFiles(folder, "*.message"));
        }

        /// <summary>
        /// Uppercase hex of the MD5 of the ASCII bytes, the form in which the header is compared.
        /// </summary>
        private static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("X2")));
            }
        }
    }
}
