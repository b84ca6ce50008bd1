using System.Collections.Concurrent;
using ResidentSideBar;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Business;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using Sytazo.Composition;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The side bar's start (ResidentSideBar.exe) as far as it runs without WPF: the container it
    /// fills and the service that client apps connect to.
    /// </summary>
    [Collection("Container")]
    public class ResidentSideBarTests
    {
        [Fact]
        public void Start_ServesClientAppsThroughTheContainersManagers()
        {
            var server = ResidentSideBar.Program.InitServices(new AppPath());
            var client = new ClientService("client-app");
            try
            {
                var visibility = new BlockingCollection<bool>();
                // Subscribe before the client starts, so the event raised while the request is
                // handled is not missed.
                Container.Current.Get<IGlobalManager>().ChangeWindowVisibility += (s, visible) => visibility.Add(visible);
                client.Start(ResidentSideBar.Program.ServiceName);
                var reply = client.Request(new RequestMessage(new RequestMessageHeader(ResidentSideBar.Program.ServiceName, 5),
                    $"{{\"actionType\":{(int)SideBarActionType.HideSideBarWindow},\"content\":\"x\"}}"));

                Assert.Contains("\"success\"", reply.Body);
                // Take blocks until the handler has added a value; hiding the window must report
                // false.
                Assert.False(visibility.Take());
            }
            finally
            {
                // Both are stopped even when an assertion fails, so later tests in the Container
                // collection start without this server.
                client.Stop();
                server.Stop();
            }
        }
    }
}
