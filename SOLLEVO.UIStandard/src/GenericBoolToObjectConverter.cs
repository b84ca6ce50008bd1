/*
 * Maps a boolean binding value to one of two configured objects: Positive for true and Negative
 * for everything else. The pair is swapped when the converter parameter parses as true. Both
 * objects must be instances of the binding target type, or conversion throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SOLLEVO.UIStandard
{
    public class GenericBoolToObjectConverter : IValueConverter
    {
        public object Positive { get; set; }
        public object Negative { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsInstanceOfType(Positive))
            {
                throw new InvalidCastException(
                    string.Format("invalid cast from {0} to {1}", Positive.GetType(), targetType));
            }

            if (!targetType.IsInstanceOfType(Negative))
            {
                throw new InvalidCastException(
                    string.Format("invalid cast from {0} to {1}", Negative.GetType(), targetType));
            }

            bool inverse;

            // A missing parameter, or one that does not parse as a boolean such as "yes", leaves
            // the mapping unswapped.
            if (!bool.TryParse(parameter?.ToString(), out inverse))
            {
                inverse = false;
            }

            // Null, false and any value that is not a boolean all take the Negative branch.
            if ((value as bool?) == true)
            {
                return inverse ? Negative : Positive;
            }
            return inverse ? Positive : Negative;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
