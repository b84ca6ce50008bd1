using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// 把元素的 ActualWidth 和 ActualHeight 转成从原点开始的裁剪矩形
    /// </summary>
    public class SizeToClipRectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding that is unset or not yet laid out can deliver non-double values.
            // Rect.Empty is returned then.
            if (values.Length < 2 || !(values[0] is double width) || !(values[1] is double height))
            {
                return Rect.Empty;
            }
            return new Rect(0, 0, width, height);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion is one-way.
            throw new NotSupportedException();
        }
    }
}
