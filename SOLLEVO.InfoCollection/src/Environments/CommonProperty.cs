/*
 * Builds one process-wide block of device, application and OS details that the Friday and Sunday
 * collections attach to each payload before it is serialized. GetInstance creates it lazily under
 * a lock from the first CollectionInitInfo it receives. The constructor fills fields from that
 * info plus assembly, hardware and OS queries. Json.NET writes the result under the attribute
 * names.
 */
using System;
using SOLLEVO.InfoCollection.Analysis;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.Environments
{
    /// <summary>
    /// Device, application and OS details shared by every upload. The JsonProperty names are the
    /// wire field names, so renaming them changes the payload.
    /// </summary>
    [Serializable]
    internal class CommonProperty
    {
        /// <summary>
        /// Guards only creation of _commonProperty; the fast path in GetInstance reads the field
        /// without taking it.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// Assigned once in GetInstance and never reset, so the first instance lives for the rest
        /// of the process.
        /// </summary>
        private static CommonProperty _commonProperty;

        /// <summary>
        /// Leaves every property null, so Json.NET can build the object when a cached .message file
        /// is read back and then set each property by its JSON name.
        /// </summary>
        public CommonProperty()
        {
        }

        /// <summary>
        /// Collects the hardware and OS values once, when the object is built. Later changes such
        /// as screen resolution are not seen.
        /// </summary>
        public CommonProperty(CollectionInitInfo info)
        {
            // Values copied from info are passed through unchecked, and any null ones are written
            // as JSON null under Json.NET's default settings.
            FridayId = info.FridayAppId;
            // Payload format version sent as "$ver".
            DataVersion = "2.0.1";
            Tid = info.UserId;

            // Assembly, hardware and OS queries run once per process, because the instance is
            // cached.
            AppName = AssemblyAnalysis.GetAppName();
            AppVersion = AssemblyAnalysis.GetAppVersion();
            SdkVersion = AssemblyAnalysis.GetSdkVersion();

            DeviceId = info.DeviceId;
            PcSerialNumber = info.PcSerialNumber;
            Resolution = HardwareAnalysis.GetScreenResolution();
            Dpi = HardwareAnalysis.GetScreenDpi();
            DiskSize = HardwareAnalysis.GetHardDriveSize();
            RamSize = HardwareAnalysis.GetRamSize();
            Mac = HardwareAnalysis.GetDeviceMAC();
            Cpu = HardwareAnalysis.GetCpuInfo();
            ScreenSize = HardwareAnalysis.GetPhysicalScreenSize();
            ScreenType = info.ScreenType;
            GraphicsCard = HardwareAnalysis.GetGraphicsCardInfo();

            // Platform is fixed rather than detected, and NetworkType is an empty string, not
            // null.
            Platform = "Windows";
            OsVersion = OperateSystemAnalysis.GetOsVersion();
            Language = OperateSystemAnalysis.GetOsLanguage();
            AndroidRomVersion = info.AndroidRomVersion;
            NetworkType = "";
        }

        [JsonProperty("$appId")]
        public string FridayId { get; set; }

        [JsonProperty("$ver")]
        public string DataVersion { get; set; }

        [JsonProperty("$tid")]
        public string Tid { get; set; }

        //软件属性
        [JsonProperty("app_name")]
        public string AppName { get; set; }

        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("sdk_version")]
        public string SdkVersion { get; set; }

        //交互端硬件属性
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("PC_SN")]
        public string PcSerialNumber { get; set; }

        [JsonProperty("res")]
        public string Resolution { get; set; }

        [JsonProperty("dpi")]
        public string Dpi { get; set; }

        [JsonProperty("PC_DISKSPACE")]
        public string DiskSize { get; set; }

        [JsonProperty("PC_MEMORY")]
        public string RamSize { get; set; }

        [JsonProperty("mac")]
        public string Mac { get; set; }

        [JsonProperty("PC_CPU")]
        public string Cpu { get; set; }

        [JsonProperty("screen_size")]
        public string ScreenSize { get; set; }

        [JsonProperty("screen_type")]
        public string ScreenType { get; set; }

        [JsonProperty("PC_DISPLAYCARD")]
        public string GraphicsCard { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("os_version")]
        public string OsVersion { get; set; }

        [JsonProperty("OS_LANGUAGE")]
        public string Language { get; set; }

        [JsonProperty("rom_version")]
        public string AndroidRomVersion { get; set; }

        //其他
        [JsonProperty("network_type")]
        public string NetworkType { get; set; }

        /// <summary>
        /// Double-checked lazy singleton. The info passed on the first call wins, and later calls
        /// with a different CollectionInitInfo still get the first instance.
        /// </summary>
        public static CommonProperty GetInstance(CollectionInitInfo info)
        {
            // Fast path: once built, callers return without locking.
            if (_commonProperty == null)
            {
                lock (LockObj)
                {
                    // Second check, because another thread may have built the instance while this
                    // one waited for the lock; without it a second instance would replace the
                    // first.
                    if (_commonProperty != null)
                    {
                        return _commonProperty;
                    }
                    _commonProperty = new CommonProperty(info);
                    return _commonProperty;
                }
            }
            return _commonProperty;
        }
    }
}
