using System.Collections.Generic;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// Static registry mapping each action type to one shared operation instance.
    /// </summary>
    public class OperationCollection
    {
        public static readonly Dictionary<SideBarActionType, OperationBase> OperationDictionary =
            new Dictionary<SideBarActionType, OperationBase>();

        /// <summary>
        /// Every operation is created once and reused for all requests, so subclasses must not keep
        /// per-request state.
        /// </summary>
        static OperationCollection()
        {
            //添加全局按钮
            OperationBase addGlobalButtonOperation = new AddGlobalButtonOperation();
            // Dictionary.Add throws on a duplicate key, so registering one action type twice fails
            // the type initializer.
            OperationDictionary.Add(SideBarActionType.AddGlobalButton, addGlobalButtonOperation);

            //移除全局按钮
            OperationBase removeGlobalButtonOperation = new RemoveGlobalButtonOperation();
            OperationDictionary.Add(SideBarActionType.RemoveGlobalButton, removeGlobalButtonOperation);

            //创建场景
            OperationBase creatSceneOperation = new CreatSceneOperation();
            OperationDictionary.Add(SideBarActionType.CreatScene, creatSceneOperation);

            //销毁场景
            OperationBase destroySceneOperation = new DestroySceneOperation();
            OperationDictionary.Add(SideBarActionType.DestroyScene, destroySceneOperation);

            //锁定场景
            OperationBase lockSideBarOperation = new LockSideBarOperation();
            OperationDictionary.Add(SideBarActionType.LockSideBar, lockSideBarOperation);

            //解锁场景
            OperationBase unLockSideBarOperation = new UnLockSideBarOperation();
            OperationDictionary.Add(SideBarActionType.UnLockSideBar, unLockSideBarOperation);

            //隐藏侧边栏窗体
            OperationBase hideSideBarWindow = new HideSideBarWindow();
            OperationDictionary.Add(SideBarActionType.HideSideBarWindow, hideSideBarWindow);

            //显示侧边栏窗体
            OperationBase showSideBarWindow = new ShowSideBarWindow();
            OperationDictionary.Add(SideBarActionType.ShowSideBarWindow, showSideBarWindow);
        }

        /// <summary>
        /// Never returns null: unknown action types get a new EmptyOperation on each call.
        /// </summary>
        public static OperationBase FindOperation(SideBarActionType actionType)
        {
            OperationDictionary.TryGetValue(actionType, out var value);

            if (value == null)
            {
                value = new EmptyOperation();
            }

            return value;
        }
    }
}
