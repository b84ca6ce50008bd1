/*
 * Singleton facade over the UDI client for display settings: it reads and writes on/off states
 * through the enable JSON shape, lists input sources, opens a settings page, and re-raises the
 * client's notifications as Notify. Each call catches its own exceptions, so getters fall back to
 * false or an empty source list and setters only log a failure.
 */
using System;
using System.Threading.Tasks;
using Sytazo.IO;
using Newtonsoft.Json;

namespace ResidentSideBar.Business
{
    public class UdiControlHardware : IControlHardware
    {
        private static readonly object SingleLock = new object();
        private static UdiControlHardware _controlHardware;
        private readonly UdiClient _client;

        /// <summary>
        /// Same double-checked locking as UdiClient; the constructor runs once, so the client's
        /// notifications are attached only once.
        /// </summary>
        public static UdiControlHardware GetInstance()
        {
            if (_controlHardware == null)
            {
                lock (SingleLock)
                {
                    if (_controlHardware == null)
                    {
                        _controlHardware = new UdiControlHardware();
                    }
                }
            }

            return _controlHardware;
        }

        private UdiControlHardware()
        {
            _client = UdiClient.GetInstance();
            _client.UdiNotify += Client_OnUdiNotify;
        }

        /// <summary>
        /// Forwards with the original sender and filters nothing, so listeners receive every event
        /// name.
        /// </summary>
        private void Client_OnUdiNotify(object sender, NotifyInfo e)
        {
            Notify?.Invoke(sender, e);
        }

        public event EventHandler<NotifyInfo> Notify;

        public async Task<bool> GetAutoLightState()
        {
            return await GetCommandState(UdiCommand.AutoLightEnable);
        }

        public async Task<bool> GetEnergySaveState()
        {
            return await GetCommandState(UdiCommand.EnergySaveEnable);
        }

        public async Task<bool> GetEyeCareState()
        {
            return await GetCommandState(UdiCommand.EyeCareEnable);
        }

        public async Task<bool> GetReadingState()
        {
            return await GetCommandState(UdiCommand.ReadModeEnable);
        }

        public async Task OpenSetting()
        {
            // Posts a fixed control body instead of an enable flag.
            await SetCommandState(UdiCommand.OpenSetting, "{\"value\":\"MORE_SETTING\"}");
        }

        public async Task<InputSource> GetAllInputSource()
        {
            try
            {
                var state = await _client.GetAsync(UdiCommand.AllInputSource);
                Log.Info($"请求 UDI : {UdiCommand.AllInputSource}, 返回结果: {state}");
                return JsonConvert.DeserializeObject<InputSource>(state);
            }
            catch (Exception e)
            {
                Log.Info($"获取 {UdiCommand.AllInputSource} 失败： {e.Message}");
                // The fallback InputSource has a null Sources list, so callers must check it for
                // null.
                return new InputSource();
            }
        }

        public async Task SetAutoLightState(bool state)
        {
            await SetCommandState(UdiCommand.AutoLightEnable, GetStateJsonStr(state));
        }

        public async Task SetEnergySaveState(bool state)
        {
            await SetCommandState(UdiCommand.EnergySaveEnable, GetStateJsonStr(state));
        }

        public async Task SetEyeCareState(bool state)
        {
            await SetCommandState(UdiCommand.EyeCareEnable, GetStateJsonStr(state));
        }

        public async Task SetReadingState(bool state)
        {
            await SetCommandState(UdiCommand.ReadModeEnable, GetStateJsonStr(state));
        }

        /// <summary>
        /// Expects a body such as {"enable":true}, which yields true. A failed request, a non-200
        /// reply, unparsable JSON or a body of null (which deserializes to null and then throws on
        /// Enable) all reach the catch and return false, so false cannot be told apart from a
        /// failure.
        /// </summary>
        private async Task<bool> GetCommandState(string command)
        {
            try
            {
                var state = await _client.GetAsync(command);
                Log.Info($"请求 UDI : {command}, 返回结果: {state}");
                return JsonConvert.DeserializeObject<StateInfo>(state).Enable;
            }
            catch (Exception e)
            {
                Log.Info($"获取 {command} 失败： {e.Message}, 默认关闭");
                return false;
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so awaiting a setter does not tell the caller whether
        /// the device changed.
        /// </summary>
        private async Task SetCommandState(string command, string stateInfo)
        {
            try
            {
                var state = await _client.PostAsync(command, stateInfo);
                Log.Info($"请求 UDI : {command}, 返回结果: {state}");
            }
            catch (Exception e)
            {
                Log.Info($"设置 {command} 失败： {e.Message}");
            }
        }

        /// <summary>
        /// For example true serializes to {"enable":true}.
        /// </summary>
        private string GetStateJsonStr(bool state)
        {
            return JsonConvert.SerializeObject(new StateInfo { Enable = state });
        }
    }

    /// <summary>
    /// Shape of both state replies and state request bodies, with the single key enable.
    /// </summary>
    public class StateInfo
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }

    /// <summary>
    /// Request paths start with a slash because they are appended to the localhost base; the Event
    /// constants drop it and are the names sent when subscribing. BackLight has no event variant
    /// and serves both as request path and as subscribed name.
    /// </summary>
    public class UdiCommand
    {
        public const string AutoLightEnable = "/v1/picture/autolight/enable";
        public const string EyeCareEnable = "/v1/touchmenu/eyecare/enable";
        public const string EnergySaveEnable = "/v1/device/energy/save";
        public const string ReadModeEnable = "/v1/touchmenu/readmode/enable";
        public const string OpenSetting = "/v1/touchmenu/control";
        public const string AllInputSource = "/v1/source/list/all";
        public const string BackLight = "/v1/picture/backlight/current";

        public const string AutoLightEnableEvent = "v1/picture/autolight/enable";
        public const string EyeCareEnableEvent = "v1/touchmenu/eyecare/enable";
        public const string EnergySaveEnableEvent = "v1/device/energy/save";
        public const string ReadModeEnableEvent = "v1/touchmenu/readmode/enable";
    }
}
