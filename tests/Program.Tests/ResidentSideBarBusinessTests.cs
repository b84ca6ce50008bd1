using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using ResidentSideBar.Api;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Business;
using ResidentSideBar.Business.LightIot;
using ResidentSideBar.Business.Weather;
using ResidentSideBar.Util;
using Sytazo.Composition;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using Win.AppConfig;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The side bar's business rules that run without WPF: command lines, operate actions and
    /// their recovery, the registry readers, the weather service.
    /// </summary>
    [Collection("Container")]
    public class ResidentSideBarBusinessTests
    {
        private static readonly string Registry = TestHelper.NewFolder();

        /// <summary>
        /// Puts the exe name first, as the actions expect it. CommandLineArgs gets the list without
        /// it (Skip(1)).
        /// </summary>
        private static List<string> Args(string commandLine) => new[] { "ResidentSideBar.exe" }.Concat(commandLine.Split(' ')).ToList();

        [Fact]
        public void CommandLineArgs_ParsesTheUsageLines()
        {
            var operate = new CommandLineArgs(Args("--operate --actionType HideMark --pid 42").Skip(1).ToList());
            Assert.True(operate.IsOperate);
            Assert.Equal("HideMark", operate.ActionType);
            Assert.Equal("42", operate.PId);
            // A flag that is not given stays null.
            Assert.Null(operate.Position);

            var register = new CommandLineArgs(Args("--register --id g1 --iconpath /i.png --title Tool --isNeedPosition true --exepath /t.exe a b").Skip(1).ToList());
            Assert.True(register.IsRegister);
            Assert.Equal(new[] { "g1", "/i.png", "Tool", "/t.exe", "true" }, new[] { register.Id, register.IconPath, register.Title, register.ExePath, register.IsNeedPosition });
            // The words left after the flags become Params, in order.
            Assert.Equal(new[] { "a", "b" }, register.Params);
            // isNew not given is null, not false.
            Assert.Null(register.IsNew);

            // A line that fits no usage line leaves everything unset (its output goes to PrintExit).
            var wrong = new CommandLineArgs(Args("--operate --pid 42").Skip(1).ToList());
            Assert.False(wrong.IsOperate);
            Assert.False(wrong.IsRegister);
        }

        /// <summary>
        /// Records what the action hands over: a CreateRegisterMode for register, the id for
        /// unregister.
        /// </summary>
        private class RecordingRegister : IRegister
        {
            public readonly List<object> Calls = new List<object>();

            public void CreateRegisterItem(CreateRegisterMode createRegisterMode) => Calls.Add(createRegisterMode);

            public void DestroyRegisterItem(string id) => Calls.Add(id);
        }

        [Fact]
        public void RegisterAction_HandsRegisterAndUnregisterToTheIRegisterInTheContainer()
        {
            var register = new RecordingRegister();
            // The container is shared. The Container collection keeps tests that set it from
            // running at the same time.
            Container.Current.Set<IRegister>(register);

            // An empty list or an operate line is no register line, so the result is false.
            Assert.False(new RegisterAction().Execute(new List<string>()));
            Assert.False(new RegisterAction().Execute(Args("--operate --actionType HideMark")));
            Assert.True(new RegisterAction().Execute(Args("--register --id g1 --iconpath /i.png --title Tool --isNeedPosition false --isNew true --exepath /t.exe x")));
            Assert.True(new RegisterAction().Execute(Args("--unregister --id g1")));

            var mode = Assert.IsType<CreateRegisterMode>(register.Calls[0]);
            // Params come through as a string, and isNeedPosition and isNew as bools.
            Assert.Equal(("g1", "Tool", "/i.png", "/t.exe", "x", false, true),
                (mode.Id, mode.Title, mode.Iconpath, mode.Exepath, mode.Params, mode.IsNeedPosition, mode.IsNew));
            Assert.Equal("g1", register.Calls[1]);
        }

        [Fact]
        public void OperateAction_StacksRequestsPerGroup_AndRecoversWhenTheSenderExits()
        {
            var published = new BlockingCollection<string>();
            Service.EventAggregator.Subscribe(Command.HideQuickAppTab, (s, e) => published.Add(Command.HideQuickAppTab));
            Service.EventAggregator.Subscribe(Command.ShowQuickAppTab, (s, e) => published.Add(Command.ShowQuickAppTab));
            Service.EventAggregator.Subscribe<RecoverOperationArgs>((s, e) => published.Add("recover " + e.ActionType));
            string Next() => published.TryTake(out var e, 5000) ? e : "nothing";

            var action = new OperateAction();
            // Two live senders. sleep 30 keeps them alive until they are killed.
            var first = Process.Start("sleep", "30");
            var second = Process.Start("sleep", "30");
            try
            {
                Assert.False(action.Execute(new List<string>()));
                Assert.False(action.Execute(Args("--register --id x")));
                // A sender that is not running is ignored but counts as handled.
                Assert.True(action.Execute(Args("--operate --actionType HideQuickAppTab --pid 999999")));
                Assert.True(action.Execute(Args($"--operate --actionType HideQuickAppTab --pid {first.Id}")));
                Assert.Equal(Command.HideQuickAppTab, Next());
                Assert.True(action.Execute(Args($"--operate --actionType ShowQuickAppTab --pid {second.Id}")));
                Assert.Equal(Command.ShowQuickAppTab, Next());

                // Show and Hide share one stack: when the later sender exits, the earlier request
                // is current again; when none is left, the group is recovered.
                second.Kill();
                Assert.Equal(Command.HideQuickAppTab, Next());
                first.Kill();
                Assert.Equal("recover " + MutualKey.ShowHideQuickAppTab, Next());
                // Nothing more is published after the recovery.
                Assert.Equal("nothing", published.TryTake(out var extra, 300) ? extra : "nothing");
            }
            finally
            {
                // Only processes still running are killed, so that a failed assert leaves none
                // behind.
                foreach (var process in new[] { first, second }.Where(p => !p.HasExited))
                {
                    process.Kill();
                }
            }
        }

        private static void SetValues(string path, params (string Name, string Value)[] values)
        {
            // Written to the 32-bit view of LocalMachine.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(path))
            {
                foreach (var (name, value) in values)
                {
                    key.SetValue(name, value);
                }
            }
        }

        [Fact]
        public void RegistryReaders_FindToolsActionsDevicesAndStartAppsByName()
        {
            // Mark writes the arguments it was started with to args.txt beside itself, so they can
            // be read back.
            var mark = TestHelper.WriteScript(Path.Combine(TestHelper.NewFolder(), "Mark.exe"), "echo \"$@\" > \"$(dirname \"$0\")/args.txt\"");
            // AppManager maps the name Mark to an app id, and that id's key holds the exe path.
            // Opening by name follows both.
            SetValues(@"SOFTWARE\SOLLEVO\AppManager", ("Mark", "com.test.mark"));
            SetValues(@"SOFTWARE\SOLLEVO\com.test.mark", ("ActualExePath", mark));
            SetValues(@"SOFTWARE\SOLLEVO\AppTools\whiteboard", ("buttonType", "1"), ("appName", "Whiteboard"));
            SetValues(@"SOFTWARE\SOLLEVO\ToolbarActions\Back\launcher", ("appName", "Launcher"), ("actualExePath", "/l.exe"), ("params", "-b"), ("isNeedPosition", "True"));
            SetValues(@"SOFTWARE\ResidentSideBar\LightIot\pen-1", ("product", "smartpen"), ("connectState", "ON"));

            Assert.Contains("whiteboard", RegistryHelper.GetAllAppTools());
            Assert.Equal("1", RegistryHelper.GetAppToolsInfo("buttonType", "whiteboard"));
            // A missing value reads as an empty string, not null.
            Assert.Equal(string.Empty, RegistryHelper.GetAppToolsInfo("index", "whiteboard"));
            Assert.Equal("Whiteboard", RegistryHelper.Read("appName", @"SOFTWARE\SOLLEVO\AppTools\whiteboard", RegistryHive.LocalMachine));
            // A missing key makes TryRead false.
            Assert.False(RegistryHelper.TryRead("appName", @"SOFTWARE\SOLLEVO\AppTools\none", out string _, RegistryHive.LocalMachine));

            var back = RegistryHelper.GetBackActionInfos().Single();
            // "True" becomes the bool true, and params lands in ParamsStr.
            Assert.Equal(("Launcher", "/l.exe", "-b", true), (back.AppName, back.ActualExePath, back.ParamsStr, back.IsNeedPosition));
            // No Home entries were written, so the list is empty rather than null.
            Assert.Empty(RegistryHelper.GetHomeActionInfos());

            List<DeviceInfo> devices = null;
            var service = new LightIotService();
            service.DeviceChanged += (s, list) => devices = list;
            // DeviceChanged fires before Init returns, since the list is checked right after.
            service.Init();
            var pen = Assert.Single(devices);
            Assert.Equal(("pen-1", "smartpen", "ON"), (pen.Sid, pen.Product, pen.ConnectState));

            // The Mark button starts Mark by its AppManager name with its side.
            Assert.True(CommonSetup.TryToOpenProcess("Mark", "{position:1}"));
            var args = Path.Combine(Path.GetDirectoryName(mark), "args.txt");
            // Mark runs as its own process, so the test waits up to 50 × 100 ms = 5 s for the
            // file.
            for (var i = 0; i < 50 && !File.Exists(args); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("{position:1}", File.ReadAllText(args).Trim());
            // A name with no AppManager entry gives false.
            Assert.False(CommonSetup.TryToOpenProcess("Unknown", string.Empty));
        }

        [Fact]
        public void SessionRequests_ReachTheOperationsWithTheSenderAsSession()
        {
            // A fresh service name keeps this server apart from the others.
            var serviceName = "ResidentSideBar." + Guid.NewGuid().ToString("N");
            var server = new ServerService(serviceName);
            var sessions = new SessionManager(server);
            var global = new GlobalManager(sessions);
            Container.Current.Set<ISessionManager>(sessions);
            Container.Current.Set<IGlobalManager>(global);
            var visibility = new BlockingCollection<bool>();
            global.ChangeWindowVisibility += (s, visible) => visibility.Add(visible);
            server.Start();
            var a = new ClientService("session-a");
            var b = new ClientService("session-b");
            a.Start(serviceName);
            b.Start(serviceName);
            // The body is JSON with actionType as a number and content as a string.
            string Send(ClientService client, int actionType, string content = "x") =>
                client.Request(new RequestMessage(new RequestMessageHeader(serviceName, 5), $"{{\"actionType\":{actionType},\"content\":\"{content}\"}}")).Body;
            try
            {
                Assert.Equal("{\"ReturnCode\":200,\"ReturnValue\":\"success\",\"Message\":\"\"}", Send(a, (int)SideBarActionType.HideSideBarWindow));
                // Hiding raises ChangeWindowVisibility with false.
                Assert.False(visibility.Take());
                // Only the session that hid the window shows it again.
                Assert.DoesNotContain("\"success\"", Send(b, (int)SideBarActionType.ShowSideBarWindow));
                Assert.Contains("\"success\"", Send(a, (int)SideBarActionType.ShowSideBarWindow));
                Assert.True(visibility.Take());
                Assert.Contains("SideBarActionType is error", Send(a, 99));
                // Empty content makes Request throw instead of answering with an error body.
                Assert.Throws<InvalidOperationException>(() => Send(a, (int)SideBarActionType.HideSideBarWindow, string.Empty));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WeatherService_ReadsTodaysForecastFromTheConfiguredApi()
        {
            var port = TestHelper.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string authorization = null, query = null;
            // The listener answers one request only. The first forecast is the one read as
            // today's.
            listener.BeginGetContext(result =>
            {
                var context = listener.EndGetContext(result);
                authorization = context.Request.Headers["Authorization"];
                query = context.Request.Url.PathAndQuery;
                var body = System.Text.Encoding.UTF8.GetBytes("{\"code\":200,\"message\":\"ok\",\"curTemperature\":21," +
                    "\"forecasts\":[{\"weatherText\":\"Sunny\",\"weatherIconSmall\":\"http://icons/sun.png\"},{\"weatherText\":\"Rain\"}]}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            // The config file points the weather service at the listener, with its token.
            AppConfig.ConfigFile = Path.Combine(TestHelper.NewFolder(), "AppConfig.ini");
            File.WriteAllText(AppConfig.ConfigFile, $"[weather]\nweather_api_address=http://127.0.0.1:{port}/\nweather_api_token=t0ken\n");
            try
            {
                var weather = new WeatherService().GetCurrentWeather("en", "").Result;

                // The temperature comes from curTemperature, the text and icon from the first
                // forecast.
                Assert.Equal((21, "Sunny", "http://icons/sun.png"), (weather.CurTemperature, weather.WeatherText, weather.WeatherIconSmall));
                Assert.Equal("t0ken", authorization);
                // The address ends with "/" and the path still has a single slash, with lang taken
                // from the call.
                Assert.Equal("/globalweather/v1/open/api/forcast3day?lang=en", query);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
