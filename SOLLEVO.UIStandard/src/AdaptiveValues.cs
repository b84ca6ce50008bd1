/*
 * Defines three ascending minimum-window-width thresholds and an adaptive-resource object whose
 * AssignAdaptiveValue writes a given value into a condition's MinWindowWidth, linking each
 * threshold to a layout condition.
 */
using System.Collections.Generic;
using Sytazo.Windows;

namespace SOLLEVO.UIStandard
{
    public static class AdaptiveValues
    {
        public const double HdWidth = 0;
        public const double FhdWidth = 1500;
        public const double UhdWidth = 3000;

        /// <summary>
        /// Ordered ascending (0, 1500, 3000) and starting at zero, so no width falls below the
        /// first entry.
        /// </summary>
        public static readonly double[] WidthList = new double[] { HdWidth, FhdWidth, UhdWidth };
        public static readonly IAdaptiveResourceInfo ResourceFormats = new AdaptiveResourceFormatObject();


        private class AdaptiveResourceFormatObject : IAdaptiveResourceInfo
        {
            public void AssignAdaptiveValue(AdaptiveCondition condition, double value)
            {
                condition.MinWindowWidth = value;
            }

            Dictionary<double, string> IAdaptiveResourceInfo.AdaptiveResourceFormats
            {
                get;
            }
        }
    }
}
