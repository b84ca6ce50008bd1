/*
 * Maps each sidebar action type to one shared operation instance, filled once in the static
 * constructor, and resolves an action type to the operation that runs it.
 */
using System.Collections.Generic;

namespace ResidentSideBar.Business
{
    public class OperationCollection
    {
        /// <summary>
        /// The registered operations keep no fields, so one instance of each serves every request.
        /// </summary>
        public static readonly Dictionary<SideBarActionType, OperationBase> OperationDictionary =
            new Dictionary<SideBarActionType, OperationBase>();

        static OperationCollection()
        {
            //添加全局按钮
            // Dictionary.Add throws on a duplicate key, so registering one action type twice fails
            // the type initializer.
            OperationDictionary.Add(SideBarActionType.AddGlobalButton, new AddGlobalButtonOperation());

            //移除全局按钮
            OperationDictionary.Add(SideBarActionType.RemoveGlobalButton, new RemoveGlobalButtonOperation());

            //创建场景
            OperationDictionary.Add(SideBarActionType.CreatScene, new CreateSceneOperation());

            //销毁场景
            OperationDictionary.Add(SideBarActionType.DestroyScene, new DestroySceneOperation());

            //锁定场景
            OperationDictionary.Add(SideBarActionType.LockSideBar, new LockSideBarOperation());

            //解锁场景
            OperationDictionary.Add(SideBarActionType.UnLockSideBar, new UnLockSideBarOperation());

            //隐藏侧边栏窗体
            OperationDictionary.Add(SideBarActionType.HideSideBarWindow, new HideSideBarWindow());

            //显示侧边栏窗体
            OperationDictionary.Add(SideBarActionType.ShowSideBarWindow, new ShowSideBarWindow());
        }

        /// <summary>
        /// TryGetValue leaves value null on a miss, and the null check then creates a new
        /// EmptyOperation, so callers never get null; an action type with no entry ends in an empty
        /// result and an error message.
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
