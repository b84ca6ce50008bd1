using System;
using System.Threading.Tasks;
using DesktopHalfScreen;
using ResidentSideBar.Business;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The side bar's UDI client and 008's half-screen request against the UDI service stand-in
    /// on the named pipe. One class: both use the same pipe, one at a time.
    /// </summary>
    public class UdiTests
    {
        [Fact]
        public async Task SideBar_ToggleReachesTheServiceAndComesBackAsAnEvent()
        {
            using (var server = new UdiServer.UdiServer().Start())
            {
                var hardware = UdiControlHardware.GetInstance();
                var notified = new TaskCompletionSource<NotifyInfo>();
                hardware.Notify += (sender, info) => notified.TrySetResult(info);

                // The client subscribes on its own thread: toggle until the stream carries the change.
                var state = await hardware.GetEyeCareState();
                for (var i = 0; i < 40 && !notified.Task.IsCompleted; i++)
                {
                    state = !state;
                    await hardware.SetEyeCareState(state);
                    await Task.WhenAny(notified.Task, Task.Delay(250));
                }

                Assert.Equal(state, (bool)server.Value(UdiCommand.EyeCareEnable)["enable"]);
                Assert.True(notified.Task.IsCompleted);
                Assert.Equal(UdiCommand.EyeCareEnableEvent, notified.Task.Result.EventName);
                Assert.Equal(state, (await hardware.GetEyeCareState()));

                await UdiHelper.SetBrightnessAsync(0.456);
                Assert.Equal(46, (int)server.Value(UdiCommand.BackLight)["value"]);
                Assert.Equal(0.46, await UdiHelper.GetBrightnessAsync(), 3);
            }

            // No service: reads fall back to off and 0.
            Assert.False(await UdiControlHardware.GetInstance().GetEyeCareState());
            Assert.Equal(0, await UdiHelper.GetBrightnessAsync());
        }

        [Fact]
        public async Task HalfScreen_EnablesThroughTheServiceAndReportsAnAbsentPipe()
        {
            using (var server = new UdiServer.UdiServer().Start())
            {
                var response = await new HalfScreenService().SetHalfScreenEnabledAsync();
                Assert.True(response.Success);
                Assert.True((bool)server.Value("/v1/system/screen/half/enable")["enable"]);
            }

            var failed = await new HalfScreenService().SetHalfScreenEnabledAsync();
            Assert.False(failed.Success);
            Assert.True(failed.IsRequestError);
            // The HResult that App shows as its environment notice.
            Assert.Equal(-2146233083, failed.ErrorCode);
        }
    }
}
