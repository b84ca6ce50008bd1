/*
 * Tool-bar button data that adds a change-notifying in-use flag and a group name to
 * DisplayButtonInfo, and orders instances by Priority.
 */
using System;
using Sytazo.Windows;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 工具栏类型
    /// </summary>
    internal class IotToolInfo : DisplayButtonInfo, IComparable<IotToolInfo>
    {
        private bool _isUsing;

        /// <summary>
        /// 是否点击
        /// </summary>
        public bool IsUsing
        {
            get => _isUsing;
            set
            {
                // Notifies only on an actual change.
                if (_isUsing == value)
                {
                    return;
                }

                _isUsing = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 按钮所在的分组名
        /// </summary>
        public string GroupName { get; set; }

        /// <inheritdoc />
        public int CompareTo(IotToolInfo other)
        {
            // The operands are reversed, so sorting puts higher Priority first, e.g. 90 before 10.
            return other.Priority.CompareTo(Priority);
        }
    }
}
