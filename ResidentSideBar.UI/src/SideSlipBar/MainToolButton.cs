/*
 * Adds nothing to DisplayButtonInfo and serves only as a distinct button type.
 */
using System.Windows.Controls;

namespace ResidentSideBar.UI.SideSlipBar
{
    internal class MainToolButton : DisplayButtonInfo
    {
    }
}
