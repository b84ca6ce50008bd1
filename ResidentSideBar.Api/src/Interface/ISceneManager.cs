/*
 * Contract for scene bars. A default scene can be created and deleted, and bars can be pushed onto
 * a stack or set as the current scene. Calls scoped to a session create, delete, lock and unlock
 * scenes from a string content payload. The bool-returning calls pass their text back through an
 * out message.
 */
using System;

namespace ResidentSideBar.Api.Interface
{
    public interface ISceneManager
    {
        event EventHandler<ISceneBarMode> CurrentSceneBarChanged;
        event EventHandler FunctionBtnClicked;

        void CreateDefaultScene();
        void PushToStack(ISceneBarMode sceneBar);
        void SetCurrentScene(ISceneBarMode iSceneBar);
        void DeleteDefaultScene();
        /// <summary>
        /// 创建场景
        /// </summary>
        (string, string) CreateSceneBar(string sessionId, string content);
        /// <summary>
        /// 删除场景
        /// </summary>
        bool DeleteSceneBySceneId(string sessionId, string content, out string message);
        /// <summary>
        /// 根据sessionId删除创建的所有场景
        /// </summary>
        void DeleteSceneBySessionId(string sessionId);
        /// <summary>
        /// 场景锁场
        /// </summary>
        bool LockScene(string sessionId, string content, out string message);
        /// <summary>
        /// 场景解锁
        /// </summary>
        bool UnLockScene(string sessionId, string content, out string message);
    }
}
