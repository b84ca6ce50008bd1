/*
 * Declares a window-width threshold type and a contract whose implementers map each lower width
 * bound to a resource-name format and take values per condition.
 */
using System.Collections.Generic;

namespace Sytazo.Windows
{
    /// <summary>
    /// 自适应条件：窗口宽度不小于 MinWindowWidth 时适用
    /// </summary>
    public class AdaptiveCondition
    {
        public double MinWindowWidth { get; set; }
    }

    /// <summary>
    /// 按窗口宽度选用的资源：宽度下限 -> 资源名格式
    /// </summary>
    public interface IAdaptiveResourceInfo
    {
        void AssignAdaptiveValue(AdaptiveCondition condition, double value);

        Dictionary<double, string> AdaptiveResourceFormats { get; }
    }
}
