using System;
using NAudio.CoreAudioApi;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// 默认播放设备的主音量（0-100）和静音，变化时触发事件（NAudio 的 Core Audio 接口）
    /// </summary>
    public static class VolumeUtil
    {
        /// <summary>
        /// The device is resolved on the first Get or Set call and stays bound to the device that
        /// was default then. Subscribing to the events alone starts no notifications.
        /// </summary>
        private static readonly Lazy<AudioEndpointVolume> Endpoint = new Lazy<AudioEndpointVolume>(() =>
        {
            var endpoint = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioEndpointVolume;
            // lastMute makes VolumeMuteChanged fire only when mute flips, while VolumeChanged
            // fires on every notification.
            var lastMute = endpoint.Mute;
            endpoint.OnVolumeNotification += data =>
            {
                // MasterVolume is 0–1, so 0.35 is reported as 35.
                VolumeChanged?.Invoke(null, data.MasterVolume * 100);
                if (data.Muted != lastMute)
                {
                    lastMute = data.Muted;
                    VolumeMuteChanged?.Invoke(null, data.Muted);
                }
            };
            return endpoint;
        });

        public static event EventHandler<float> VolumeChanged;

        public static event EventHandler<bool> VolumeMuteChanged;

        public static float GetMasterVolume() => Endpoint.Value.MasterVolumeLevelScalar * 100;

        /// <summary>
        /// Clamped to 0–100 first: 150 sets 1.0 and -5 sets 0.
        /// </summary>
        public static void SetMasterVolume(float volume) => Endpoint.Value.MasterVolumeLevelScalar = Math.Max(0, Math.Min(100, volume)) / 100;

        public static bool GetMasterVolumeMute() => Endpoint.Value.Mute;

        public static void SetMasterVolumeMute(bool isMute) => Endpoint.Value.Mute = isMute;
    }
}
