/*
 * Radio button that, while IsOptional is true (the default), clears itself when it is clicked
 * again while already checked.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// 可选项 RadioButton,再点击时，切换IsChecked属性
    /// </summary>
    public class OptionalRadioButton : RadioButton
    {
        public static readonly DependencyProperty IsOptionalProperty =
            DependencyProperty.Register("IsOptional", typeof(bool), typeof(OptionalRadioButton), new PropertyMetadata(true));

        public bool IsOptional
        {
            get { return (bool)GetValue(IsOptionalProperty); }
            set { SetValue(IsOptionalProperty, value); }
        }

        protected override void OnClick()
        {
            // The state is read before base.OnClick checks the button, so only a click on an
            // already checked button clears it.
            var wasChecked = IsChecked;
            base.OnClick();
            if (IsOptional && wasChecked == true)
            {
                IsChecked = false;
            }
        }
    }
}
