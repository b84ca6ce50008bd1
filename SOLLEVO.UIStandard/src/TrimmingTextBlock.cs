/*
 * TextBlock that, on each size change, shortens its Text to fit MaxWidth by removing characters
 * around the middle and inserting Ellipsis. Width is measured with FormattedText using the block's
 * own font settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SOLLEVO.UIStandard
{
    public class TrimmingTextBlock : TextBlock
    {
        public static readonly DependencyProperty EllipsisProperty =
            DependencyProperty.Register(nameof(Ellipsis), typeof(string), typeof(TrimmingTextBlock), new PropertyMetadata("..."));

        public string Ellipsis
        {
            get { return (string)GetValue(EllipsisProperty); }
            set { SetValue(EllipsisProperty, value); }
        }

        public TrimmingTextBlock()
        {
            // The text is trimmed only on size change, and the trimmed result becomes the current
            // value of Text (a binding on Text stays and shows later source updates), so widening
            // the block later cannot bring back the removed characters.
            this.SizeChanged += TrimmingTextBlock_SizeChanged;
        }

        private void TrimmingTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // MaxWidth defaults to infinity, so unless it is set the width test never passes and
            // Text is left as it is.
            this.SetCurrentValue(TextProperty, TextBlockCenterTrimming(this.Text, this.MaxWidth, this, this.Ellipsis));
        }

        // UI函数
        public static string TextBlockCenterTrimming(string text, double maxWidth, TextBlock textBlock, string ellipsis = "...")
        {
            var drawingWidth = GetDrawingWidth(text, textBlock);
            int maxLength = text.Length;
            if (string.IsNullOrWhiteSpace(text) || maxWidth <= 0)
            {
                return text;
            }
            string strSub = text;
            // 截取长度 
            int substrLen = 1;
            // Each pass drops one more character on each side of the midpoint. Example,
            // "abcdefghij": the first pass gives "abcd...ghij" and the second gives "abc...hij".
            // The width is checked before each pass, and the loop ends once substrLen passes half
            // the length, where only the ellipsis remains, even if that is still too wide.
            while (drawingWidth >= maxWidth && substrLen <= maxLength / 2)
            {
                //从中间截取部分文本 
                strSub = text.Substring(0, maxLength / 2 - substrLen) + ellipsis + text.Substring(maxLength / 2 + substrLen, maxLength - maxLength / 2 - substrLen);
                substrLen++;
                drawingWidth = GetDrawingWidth(strSub, textBlock);
                // Also stops once the shortened string is blank, for example when the ellipsis is
                // empty and nothing else is left.
                if (string.IsNullOrWhiteSpace(strSub))
                {
                    break;
                }
            }

            return strSub;
        }

        private static double GetDrawingWidth(string str, TextBlock textBlock)
        {
            var formattedText = new FormattedText(
                str,
                System.Globalization.CultureInfo.CurrentCulture,
                textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                textBlock.Foreground
                );
            return formattedText.Width;
        }
    }
}
