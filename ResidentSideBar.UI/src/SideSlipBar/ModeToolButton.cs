/*
 * Mode button whose checked state comes from an async callback: InitState stores the callback and
 * sets IsChecked from its first result, and UpdateState later re-runs it without touching
 * IsChecked.
 */
using System;
using System.Threading.Tasks;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 模式按钮
    /// </summary>
    internal class ModeToolButton : DisplayButtonInfo
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                RaisePropertyChanged();
            }
        }

        public async Task<bool> UpdateState()
        {
            try
            {
                // False when no callback was stored or when it throws; the result is only
                // returned, so the caller decides whether to assign IsChecked.
                return _getCheckStateFunc != null && await _getCheckStateFunc();
            }
            catch (Exception)
            {
                return false;
            }
        }

        private Func<Task<bool>> _getCheckStateFunc;

        public async Task InitState(Func<Task<bool>> func)
        {
            try
            {
                // Stored before the await, so a callback that throws is still kept for UpdateState
                // while IsChecked keeps its old value; a null callback is stored too, and its call
                // throws and is caught.
                _getCheckStateFunc = func;
                IsChecked = await func();
            }
            catch (Exception)
            {
            }
        }
    }
}
