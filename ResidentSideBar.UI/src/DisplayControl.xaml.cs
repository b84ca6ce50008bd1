using System;
using System.Windows;
using System.Windows.Controls;
using Sytazo.IO;
using ResidentSideBar.Util.DisplayUtil;

namespace ResidentSideBar.UI
{
    /// <summary>
    /// 双屏显示方式弹窗：显示当前的显示拓扑，点击切换
    /// </summary>
    public partial class DisplayControl : UserControl
    {
        public DisplayControl()
        {
            InitializeComponent();
        }

        private void DisplayControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Refreshed every time the control becomes visible, since the topology may have
            // changed in the meantime.
            if (!IsVisible)
            {
                return;
            }

            var status = DisplayUtil.DisplayStatus;
            foreach (RadioButton button in new[] { InternalButton, CloneButton, ExtendButton, ExternalButton })
            {
                // Each button's Tag must be a DISPLAYCONFIG_TOPOLOGY_ID member name. A button is
                // checked only when its Tag equals the name of the current status.
                button.IsChecked = (string)button.Tag == status.ToString();
            }
        }

        private void TopologyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Enum.Parse throws if a Tag is not an enum member name.
            var topology = (DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID)Enum.Parse(typeof(DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID), (string)((FrameworkElement)sender).Tag);
            Log.Info($"切换显示方式：{topology}");
            DisplayUtil.DisplayStatus = topology;
            Visibility = Visibility.Collapsed;
        }
    }
}
