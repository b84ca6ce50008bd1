using System.Collections.Generic;
using SOLLEVO.InfoCollection;

namespace WinFamily.MyouCollection
{
    /// <summary>
    /// 上报安装的埋点：事件属性写作 "键:值"，发往默认的埋点通道
    /// </summary>
    public static class CollectionReport
    {
        public static void Report(string eventId, string[] properties)
        {
            // While collection is disabled nothing is parsed or sent.
            if (!Info.IsEnable)
            {
                return;
            }

            var eventProperties = new Dictionary<string, string>();
            foreach (var property in properties)
            {
                // 键在第一个冒号之前，值里可以再有冒号
                var index = property.IndexOf(':');
                // "a:b:c" gives key "a" with value "b:c"; "flag" gives key "flag" with an empty
                // value; a repeated key keeps its last value.
                eventProperties[index < 0 ? property : property.Substring(0, index)] = index < 0 ? string.Empty : property.Substring(index + 1);
            }

            Info.ReportEvent(eventId, eventProperties, CollectionInitInfoManager.GetInstance().GetDefaultCollectionInitInfo().CollectionInfoId);
        }
    }

    /// <summary>
    /// 埋点事件 Id
    /// </summary>
    public class MyouId
    {
        /// <summary>
        /// 全部应用安装的总耗时
        /// </summary>
        public const string TOTAL_INSTALL_DURATION = @"winfamily_total_install_duration";

        /// <summary>
        /// 单个应用的安装耗时和结果
        /// </summary>
        public const string INSTALL_DURATION = @"winfamily_install_duration";
    }

    /// <summary>
    /// 单个应用的安装结果
    /// </summary>
    public enum StateCode
    {
        Ok = 0,
        InstallTimeout = 1,
        MissVersionFromExe = 2,
        MissProductCode = 3,
        MissExe = 4,
        MissVersionFromReg = 5,
        InconsistentVersion = 6,
    }
}
