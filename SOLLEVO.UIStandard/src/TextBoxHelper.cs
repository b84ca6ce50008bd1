/*
 * Attached properties for TextBox hint text and a NumberOnly input filter. The four hint
 * properties only store values. Setting NumberOnly on a TextBox hooks its TextChanged event, and
 * on each edit the handler accepts integers, rounds other decimals, or cuts out the newly inserted
 * characters.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SOLLEVO.UIStandard
{
    public static class TextBoxHelper
    {
        /// <summary>
        /// Default is null, and no callback reacts when it changes.
        /// </summary>
        public static readonly DependencyProperty HintTextProperty = DependencyProperty.RegisterAttached("HintText", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null));

        public static string GetHintText(DependencyObject obj)
        {
            return (string)obj.GetValue(HintTextProperty);
        }

        public static void SetHintText(DependencyObject obj, string value)
        {
            obj.SetValue(HintTextProperty, value);
        }
        #region HintTextPadding
        /// <summary>
        /// This property and the two hint properties after it store values only; their defaults are
        /// a zero Thickness, 0 and null.
        /// </summary>
        public static readonly DependencyProperty HintTextPaddingProperty = DependencyProperty.RegisterAttached("HintTextPadding", typeof(Thickness), typeof(TextBoxHelper), new PropertyMetadata(default(Thickness)));

        public static void SetHintTextPadding(DependencyObject element, Thickness value)
        {
            element.SetValue(HintTextPaddingProperty, value);
        }

        public static Thickness GetHintTextPadding(DependencyObject element)
        {
            return (Thickness)element.GetValue(HintTextPaddingProperty);
        }
        #endregion

        #region HintTextFontSize
        public static readonly DependencyProperty HintTextFontSizeProperty = DependencyProperty.RegisterAttached("HintTextFontSize", typeof(double), typeof(TextBoxHelper), new PropertyMetadata(0d));

        public static void SetHintTextFontSize(DependencyObject element, double value)
        {
            element.SetValue(HintTextFontSizeProperty, value);
        }

        public static double GetHintTextFontSize(DependencyObject element)
        {
            return (double)element.GetValue(HintTextFontSizeProperty);
        }
        #endregion

        #region HintTextForeground
        public static readonly DependencyProperty HintTextForegroundProperty =
            DependencyProperty.RegisterAttached("HintTextForeground", typeof(Brush), typeof(TextBoxHelper), new PropertyMetadata(null));

        public static void SetHintTextForeground(DependencyObject element, Brush value)
        {
            element.SetValue(HintTextForegroundProperty, value);
        }

        public static Brush GetHintTextForeground(DependencyObject element)
        {
            return (Brush)element.GetValue(HintTextForegroundProperty);
        }
        #endregion

        /// <summary>
        /// 设置仅能输入数字
        /// </summary>
        public static readonly DependencyProperty NumberOnlyProperty = DependencyProperty.RegisterAttached("NumberOnly", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false, OnNumberOnlyChanged));

        public static bool GetNumberOnly(DependencyObject obj)
        {
            return (bool)obj.GetValue(NumberOnlyProperty);
        }
        public static void SetNumberOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(NumberOnlyProperty, value);
        }

        /// <summary>
        /// Runs on every change of NumberOnly, including a change back to false; targets that are
        /// not a TextBox are ignored.
        /// </summary>
        private static void OnNumberOnlyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is TextBox tb))
            {
                return;
            }
            // Removing before adding keeps exactly one subscription however often the flag
            // changes; the handler stays attached when the flag turns false and instead checks the
            // flag on each edit.
            tb.TextChanged -= ValidateChanged;
            tb.TextChanged += ValidateChanged;
        }

        private static void ValidateChanged(object sender, TextChangedEventArgs e)
        {
            if (GetNumberOnly((DependencyObject)sender))
            {
                if (!(sender is TextBox tb))
                {
                    return;
                }
                // Integers, including a leading sign such as "-5", are left unchanged; parsing
                // uses the current culture.
                if (int.TryParse(tb.Text, out _))
                {
                    return;
                }
                // Text that is not an int but parses as a double, such as "2.7", becomes its
                // rounded invariant-culture form "3"; setting Text raises TextChanged again, and
                // "3" then passes the int check.
                if (double.TryParse(tb.Text, out double number))
                {
                    tb.Text = (Math.Round(number))
                        .ToString(CultureInfo.InvariantCulture);    //四舍五入到整数
                    return;
                }
                // Otherwise the first reported change is undone: typing "a" after "12" gives
                // offset 2 and added length 1, and removing that restores "12".
                var changes = new TextChange[e.Changes.Count];
                e.Changes.CopyTo(changes, 0);
                int offset = changes[0].Offset;
                // Pure deletions add nothing and pass through, so deleting every digit leaves an
                // empty box rather than "0".
                if (changes[0].AddedLength <= 0)
                {
                    return;
                }
                tb.Text = tb.Text.Remove(offset, changes[0].AddedLength);
                // Blank text left after the removal, for example from pasting "abc" into an empty
                // box, is replaced by "0".
                if (string.IsNullOrWhiteSpace(tb.Text))
                {
                    tb.Text = "0";
                }
                // Places the caret where the rejected input began, with nothing selected.
                tb.Select(offset, 0);
            }
        }
    }
}
