/*
 * Static brightness helper over the UDI client that reads and sets screen brightness as a 0 to 1
 * fraction while the service works in hundredths, and raises BackLightChanged when the service
 * pushes a backlight event.
 */
using System;
using System.Threading.Tasks;
using Sytazo.IO;
using Newtonsoft.Json;

namespace ResidentSideBar.Business
{
    public class BrightnessInfo
    {
        [JsonProperty("value")]
        public double Value { get; set; }
    }

    /// <summary>
    /// UDI 帮助类
    /// </summary>
    public static class UdiHelper
    {
        private static readonly UdiClient Client;

        /// <summary>
        /// The static constructor runs on first use of UdiHelper, which is when the backlight
        /// listener gets attached to the shared client.
        /// </summary>
        static UdiHelper()
        {
            Client = UdiClient.GetInstance();
            Client.UdiNotify += Client_OnUdiNotify;
        }

        private static void Client_OnUdiNotify(object sender, NotifyInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.EventName))
            {
                return;
            }

            // Only backlight events are handled; other event names from the shared client are
            // ignored.
            if (info.EventName.Equals(UdiCommand.BackLight))
            {
                try
                {
                    Log.Info($"收到亮度变化的通知 : {info.Content}");
                    var brightnessInfo = JsonConvert.DeserializeObject<BrightnessInfo>(info.Content);
                    // Scaled to a fraction, so a value of 75 raises 0.75; the sender is null
                    // because the event is static.
                    BackLightChanged?.Invoke(null, brightnessInfo.Value / 100);
                }
                catch (Exception e)
                {
                    Log.Error($"处理亮度变化通知出现异常 {e.Message}");
                }
            }
        }

        /// <summary>
        /// 获取当前屏幕亮度
        /// </summary>
        public static async Task<double> GetBrightnessAsync()
        {
            try
            {
                var state = await Client.GetAsync(UdiCommand.BackLight);
                Log.Info($"请求 UDI : {UdiCommand.BackLight}, 返回结果: {state}");
                return JsonConvert.DeserializeObject<BrightnessInfo>(state).Value / 100;
            }
            catch (Exception e)
            {
                Log.Info($"获取 {UdiCommand.BackLight} 失败： {e.Message}");
                // A failure returns 0, the same value as a fully dark reading.
                return 0;
            }
        }

        /// <summary>
        /// 设置当前产品的屏幕亮度
        /// </summary>
        /// <param name="value">亮度值为 0~1 的一个 float 类型值</param>
        public static async Task SetBrightnessAsync(double value)
        {
            try
            {
                // For example 0.756 becomes Math.Round(75.6) = 76; Math.Round sends midpoints to
                // the even number, so 0.125 gives 12.
                value = Math.Round(value * 100);
                var state = await Client.PostAsync(UdiCommand.BackLight, new BrightnessInfo { Value = value }.ToJson());
                Log.Info($"请求 UDI : {UdiCommand.BackLight}, 返回结果: {state}");
            }
            catch (Exception e)
            {
                Log.Info($"设置 {UdiCommand.BackLight} 失败： {e.Message}");
            }
        }

        public static event EventHandler<double> BackLightChanged;
    }
}
