/*
 * Keeps the sidebar's scene state: one current scene whose function buttons are shown, and a stack
 * of scenes beneath it to return to. Sessions create scenes by copying the buttons of a scene
 * already in the stack. They can delete, lock or unlock only scenes they own, checked through each
 * scene's SessionId, and _sessionDictionary lets DeleteSceneBySessionId find every scene a session
 * created. Two fixed scenes, the default (annotation) scene and the system scene, are not pushed
 * again when a new scene replaces them. They are not popped when they become current after a
 * deletion, so they form the floor of the stack. CurrentSceneBar must already be set through
 * SetCurrentScene when the other methods read its SceneId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Sytazo.IO;
using Sytazo.Windows.Input;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 场景管理类
    /// </summary>
    public class SceneManager : ISceneManager
    {
        /// <summary>
        /// 默认应用会话Id
        /// </summary>
        private const string DefaultSessionId = "_DEFAULT_APP_SESSION_";

        /// <summary>
        /// 默认场景Id
        /// </summary>
        private const string DefaultSceneId = "_DEFAULT_APP_SCENE_";

        /// <summary>
        /// 系统场景Id
        /// </summary>
        private const string SystemSceneId = "_SYSTEM_APP_SCENE_";

        /// <summary>
        /// 不合理场景Id
        /// </summary>
        private const string InvalidSceneId = "_INVALID_APP_SCENE_";

        /// <summary>
        /// 不合理按钮Id
        /// </summary>
        private const string InvalidBtnId = "_INVALID_BUTTON_";

        /// <summary>
        /// 场景栈锁
        /// </summary>
        private static readonly object LockObj = new object();

        /// <summary>
        /// 当前场景（批注）
        /// </summary>
        private SceneBarMode _currentSceneBar;

        /// <summary>
        /// 切换场景时触发事件
        /// </summary>
        public event EventHandler<ISceneBarMode> CurrentSceneBarChanged;

        /// <summary>
        /// 功能按钮点击事件
        /// </summary>
        public event EventHandler FunctionBtnClicked;

        /// <summary>
        /// 当前场景Builder
        /// </summary>
        public SceneBarMode CurrentSceneBar
        {
            // Read only inside this class; outside code sets it through SetCurrentScene.
            private get => _currentSceneBar;
            // A value with the same SceneId as the current scene is ignored and raises nothing.
            // The first assignment always goes through, and only a real change raises
            // CurrentSceneBarChanged.
            set
            {
                //判断是否abab切换
                if (_currentSceneBar != null && _currentSceneBar.SceneId.Equals(value.SceneId)) return;

                _currentSceneBar = value;

                //触发切换事件
                CurrentSceneBarChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// 锁外部方法，设置当前场景场景
        /// </summary>
        /// <param name="iSceneBar">场景ISceneBarMode</param>
        public void SetCurrentScene(ISceneBarMode iSceneBar)
        {
            // Any other ISceneBarMode implementation is ignored without notice.
            if (iSceneBar is SceneBarMode sceneBarMode)
            { //设置当前场景
                CurrentSceneBar = sceneBarMode;
            }
        }

        /// <summary>
        /// 锁外部方法，设置场景栈
        /// </summary>
        /// <param name="iSceneBar">场景ISceneBarMode</param>
        public void PushToStack(ISceneBarMode iSceneBar)
        {
            // Unlike SetCurrentScene, this push is made under LockObj.
            if (iSceneBar is SceneBarMode sceneBarMode)
            {
                lock (LockObj)
                {
                    _sceneStack.Push(sceneBarMode); //设置场景栈
                }
            }
        }

        /// <summary>
        /// 创建默认场景（批注场景）
        /// </summary>
        public void CreateDefaultScene()
        {
            // Builds the default scene only when the annotation app's entry is found in the
            // registry and no default scene is in the stack yet.
            string markVersion = RegistryHelper.GetRegistryNameFromAppManager("com.sytazo.sollevo.writing.mark");
            if (string.IsNullOrEmpty(markVersion) || FindSceneBar(DefaultSceneId) != null)
            {
                return;
            }

            //初始化默认场景(批注)
            var scene = new SceneBarMode();
            // These are WPF resource keys, not file paths; AddBtnToSideBar resolves them with
            // FindResource.
            string normalKey = "MarkNormal";
            string pressKey = "MarkPressed";
            Dictionary<ButtonState, string> resources = new Dictionary<ButtonState, string>
            {
                { ButtonState.Normal , normalKey},
                { ButtonState.Highlight , pressKey},
            };
            ButtonInfo buttonInfo = new ButtonInfo
            {
                ButtonType = ButtonType.TriggerButton,
                Resources = resources
            };
            string btnId = AddBtnToSideBar(scene, buttonInfo);
            // If the button cannot be built, the new scene is dropped and neither the stack nor
            // the current scene changes.
            if (btnId == InvalidBtnId)
            {
                scene.SceneId = InvalidSceneId;
                return;
            }

            scene.SessionId = DefaultSessionId;
            scene.SceneId = DefaultSceneId;

            //判断当前场景是否是默认/系统场景
            if (CurrentSceneBar.SceneId.Equals(SystemSceneId))
            {
                // When the system scene is current, the default scene becomes current and is also
                // pushed, so it is both shown and findable by FindSceneBar.
                CurrentSceneBar = scene;
                PushToStack(CurrentSceneBar);
                return;
            }

            //如果当前场景不是默认场景，则需要取出系统场景，把默认场景插到系统场景之上（当前场景不变）
            lock (LockObj)
            {
                // ToList gives the stack top first. Example: top to bottom [C, B, S] gives list
                // [C, B, S]. S and then the default scene D are pushed, S is taken out of the
                // list, and the rest is reversed to [B, C] and pushed, leaving [C, B, D, S] with
                // the current scene unchanged.
                List<SceneBarMode> list = _sceneStack.ToList();
                _sceneStack.Clear();
                SceneBarMode systemSceneInStack = list.FirstOrDefault(x => x.SceneId.Equals(SystemSceneId));
                _sceneStack.Push(systemSceneInStack);
                _sceneStack.Push(scene);
                list.Remove(systemSceneInStack);
                list.Reverse();
                foreach (SceneBarMode sceneBarMode in list)
                {
                    _sceneStack.Push(sceneBarMode);
                }
            }
            Log.Info($"当前场景为：{CurrentSceneBar.SceneId};所属会话：{CurrentSceneBar.SessionId}");
        }

        /// <summary>
        /// 删除默认场景（批注场景）
        /// </summary>
        public void DeleteDefaultScene()
        {
            // FindSceneBar searches only the stack, so this returns early unless the default scene
            // is in it.
            if (FindSceneBar(DefaultSceneId) == null)
                return;
            lock (LockObj)
            {
                //重新设置场景栈
                var list = _sceneStack.ToList();
                // The stack is rebuilt without the default scene; the top-first list is reversed
                // before pushing, which keeps the remaining order.
                list.Remove(list.Find(x => x.SceneId.Equals(DefaultSceneId)));
                Log.Info("批注软件卸载，删除默认场景");
                _sceneStack.Clear();
                list.Reverse();
                foreach (SceneBarMode sceneBarMode in list)
                {
                    _sceneStack.Push(sceneBarMode);
                }
                foreach (SceneBarMode sceneBarMode in _sceneStack)
                {
                    Log.Info("(DeleteDefaultScene)场景栈中存在：" + sceneBarMode.SceneId);
                }

                //如果正在执行，则退回到默认场景下一层的场景
                if (DefaultSceneId.Equals(_currentSceneBar.SceneId))
                {
                    // When the default scene was current, the top of the rebuilt stack becomes
                    // current and is popped, unless it is the system scene, which stays as the
                    // floor.
                    CurrentSceneBar = _sceneStack.Peek();
                    if (!CurrentSceneBar.SceneId.Equals(SystemSceneId))
                        _sceneStack.Pop();
                }
                Log.Info($"(DeleteDefaultScene)当前场景为：{CurrentSceneBar.SceneId};所属会话：{CurrentSceneBar.SessionId}");

            }
        }

        /// <summary>
        /// 在全屏侧边栏指定场景内增加按钮
        /// </summary>
        /// <param name="ownerScene">宿主场景</param>
        /// <param name="buttonInfo">按钮Builder</param>
        /// <returns>btnid(成功) InvalidBtnId(失败)</returns>
        private string AddBtnToSideBar(SceneBarMode ownerScene, ButtonInfo buttonInfo)
        {
            // Returns InvalidBtnId instead of throwing when the scene, the info or its resources
            // are missing, or when either key is empty.
            if (ownerScene == null || buttonInfo == null || buttonInfo.Resources == null)
                return InvalidBtnId;

            buttonInfo.Resources.TryGetValue(ButtonState.Normal, out string normalKey);
            buttonInfo.Resources.TryGetValue(ButtonState.Highlight, out string pressedKey);

            //检验资源
            if (string.IsNullOrEmpty(normalKey) || string.IsNullOrEmpty(pressedKey))
                return InvalidBtnId;


            string btnId = Guid.NewGuid().ToString();

            // Every type other than TriggerButton gives a switch button here.
            SideBarButtonBase btn;
            //判断按钮类型，创建对应的按钮
            if (buttonInfo.ButtonType == ButtonType.TriggerButton)
                btn = new DisplayTriggerBtnItem();
            else
                btn = new DisplaySwitchBtnItem();

            try
            {
                btn.ButtonId = btnId;
                // FindResource throws for a missing key and the cast throws for a resource that is
                // not an ImageSource; the catch turns both into InvalidBtnId.
                btn.NormalImage = (System.Windows.Media.ImageSource)Application.Current.FindResource(normalKey);
                btn.PressImage = (System.Windows.Media.ImageSource)Application.Current.FindResource(pressedKey);
                btn.Executor = new DelegateCommand<FrameworkElement>(element =>
                {
                    FunctionBtnClicked?.Invoke(this, EventArgs.Empty);

                    // A click raises FunctionBtnClicked and starts the Mark process with
                    // {position:1} when the element sits on the left, and {position:2} otherwise.
                    string argument = (ElementHelper.GetElementLocation(element) == Location.Left)
                        ? "{position:1}"
                        : "{position:2}";
                    CommonSetup.TryToOpenProcess("Mark", argument);
                });

                // The button joins the scene only after every step above has succeeded.
                ownerScene.FunctionSideBarButtons.Add(btn);
            }
            catch (Exception e)
            {
                //若出现异常，则按钮添加失败
                btnId = InvalidBtnId;
                Log.Info(string.Format("添加功能按钮失败：{0}", e));
            }

            return btnId;
        }

        /// <summary>
        /// 场景栈
        /// </summary>
        private readonly Stack<SceneBarMode> _sceneStack = new Stack<SceneBarMode>();

        /// <summary>
        /// 会话与场景字典
        /// </summary>
        private readonly Dictionary<string, string> _sessionDictionary = new Dictionary<string, string>();

        /// <summary>
        /// 从场景栈中获取场景
        /// </summary>
        /// <param name="sceneId">查询的场景Id</param>
        /// <returns>场景实体类</returns>
        private SceneBarMode FindSceneBar(string sceneId)
        {
            // Null, empty and InvalidSceneId return null without taking the lock.
            if (IsInvalidScene(sceneId))
            {
                return null;
            }

            lock (LockObj)
            {
                // Walks the stack from the top and returns the first match; a current scene that
                // was never pushed is not found here.
                foreach (SceneBarMode item in _sceneStack)
                {
                    if (sceneId.Equals(item.SceneId))
                        return item;
                }
            }

            return null;
        }

        /// <summary>
        /// 创建场景方法
        /// </summary>
        /// <param name="sessionId">创建场景的会话Id</param>
        /// <param name="content">创建的场景的场景类型</param>
        /// <returns>场景Id</returns>
        public (string, string) CreateSceneBar(string sessionId, string content)
        {
            // The template must be a scene in the stack. The new scene gets a GUID id, the calling
            // session as owner and the template's buttons, then becomes current.
            CreateSceneByTemplate create = Serializer.ToObject<CreateSceneByTemplate>(content);
            Log.Info($"新场景会话Id：{sessionId}；被复制场景Id：{create.SceneId}");
            string templateSceneId = create.SceneId;
            if (IsInvalidScene(templateSceneId))
            {
                return (InvalidSceneId, "sceneId is invalid");
            }

            SceneBarMode scene = FindSceneBar(templateSceneId);
            if (scene != null)
            {
                //如果是默认/系统场景则直接设置(不要放入场景栈中)
                if (!CurrentSceneBar.SceneId.Equals(DefaultSceneId) &&
                    !CurrentSceneBar.SceneId.Equals(SystemSceneId))
                    PushToStack(CurrentSceneBar);

                string sceneId = Guid.NewGuid().ToString();
                var sceneBar = new SceneBarMode()
                {
                    SessionId = sessionId,
                    SceneId = sceneId,
                    //添加复制的场景的按钮
                    FunctionSideBarButtons = scene.FunctionSideBarButtons,
                };
                Log.Info($"[Scene][new]新创建的场景ID为：{sceneBar.SceneId};所属会话：{sessionId};场景类型：{create.SceneId}");
                CurrentSceneBar = sceneBar;
                // Keyed by scene id with the owning session as value, so DeleteSceneBySessionId
                // can later find this scene.
                _sessionDictionary.Add(sceneBar.SceneId, sessionId);

                foreach (SceneBarMode sceneBarMode in _sceneStack)
                {
                    Log.Info("场景栈中存在：" + sceneBarMode.SceneId);
                }
                return (sceneId, string.Empty);
            }
            return (InvalidSceneId, "target scene not found");
        }

        /// <summary>
        /// 删除场景，按id删除
        /// </summary>
        /// <param name="sessionId">发送消息应用id</param>
        /// <param name="content">场景消息内容</param>
        /// <param name="message">操作结果</param>
        /// <returns></returns>
        public bool DeleteSceneBySceneId(string sessionId, string content, out string message)
        {
            // The default and system scenes can never be deleted this way.
            string sceneId = Serializer.ToObject<DestroyScene>(content).SceneId;
            Log.Info($"从栈中删除场景：{sceneId};所属会话：{sessionId}");
            if (IsInvalidScene(sceneId) || sceneId.Equals(DefaultSceneId) || sceneId.Equals(SystemSceneId))
            {
                message = "sceneId is inval or sceneId is default/system Scene";
                return false;
            }


            //判断是否是删除当前场景
            if (sceneId.Equals(_currentSceneBar.SceneId) && sessionId.Equals(_currentSceneBar.SessionId))
            {
                // Deleting the current scene falls back to the top of the stack, which is popped
                // unless it is the default or system scene. Example: with current C and stack [B,
                // D, S], B becomes current and the stack is [D, S]. Deleting B then makes D
                // current and leaves [D, S].
                lock (LockObj)
                {
                    Log.Info($"[Scene][delete]删除当前场景：{sceneId};所属会话：{sessionId}");

                    //根据sceneId从字典中删除场景
                    _sessionDictionary.Remove(sceneId);
                    //重新设置当前场景为栈顶的下一个
                    CurrentSceneBar = _sceneStack.Peek();
                    Log.Info($"[Scene][current]当前场景为：{CurrentSceneBar.SceneId};所属会话：{CurrentSceneBar.SessionId}");
                    if (!CurrentSceneBar.SceneId.Equals(DefaultSceneId) && !CurrentSceneBar.SceneId.Equals(SystemSceneId))
                        _sceneStack.Pop();
                    message = string.Empty;
                    return true;
                }
            }

            //获取目标场景
            SceneBarMode destroyScene = FindSceneBar(sceneId);

            // A scene that is not current must be in the stack and owned by the calling session.
            if (destroyScene == null || !(destroyScene.SessionId.Equals(sessionId)))
            {
                message = "scene not found";
                return false;
            }

            lock (LockObj)
            {
                //重新设置场景栈
                _sessionDictionary.Remove(sceneId);
                // The same rebuild as in DeleteDefaultScene: the top-first list loses the scene
                // and is reversed before pushing, so [C, X, B, S] without X becomes [C, B, S]. The
                // current scene is not touched.
                var list = _sceneStack.ToList();
                list.Remove(list.FirstOrDefault(x => x.SceneId.Equals(sceneId)));
                Log.Info($"[Scene][delete]删除场景：{sceneId};所属会话：{sessionId}");
                _sceneStack.Clear();
                list.Reverse();
                foreach (SceneBarMode sceneBarMode in list)
                {
                    _sceneStack.Push(sceneBarMode);
                }
                foreach (SceneBarMode sceneBarMode in _sceneStack)
                {
                    Log.Info("场景栈中存在：" + sceneBarMode.SceneId);
                }
                Log.Info($"[Scene][current]当前场景为：{CurrentSceneBar.SceneId};所属会话：{CurrentSceneBar.SessionId}");
                message = string.Empty;
                return true;
            }

        }
        /// <summary>
        /// 通过应用Id删除场景
        /// </summary>
        /// <param name="sessionId"></param>
        public void DeleteSceneBySessionId(string sessionId)
        {
            //删除当前会话Id的场景
            List<KeyValuePair<string, string>> temp = _sessionDictionary.Where((x => x.Value.Equals(sessionId))).ToList();
            // Copied with ToList first, because each DeleteSceneBySceneId call removes its entry
            // from _sessionDictionary; failed deletions are ignored.
            foreach (KeyValuePair<string, string> pair in temp)
            {
                Log.Info($"即将删除Id为{pair.Key}场景");
                DestroyScene destroy = new DestroyScene
                {
                    SceneId = pair.Key
                };
                DeleteSceneBySceneId(sessionId, Serializer.ToJson(destroy), out _);
            }
        }
        /// <summary>
        /// 锁定场景
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="content"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool LockScene(string sessionId, string content, out string message)
        {
            // The current scene is checked before the stack because it may not be in the stack,
            // and either way only the owning session may lock it. Locking an already locked scene
            // still succeeds, just without the log line.
            string sceneId = Serializer.ToObject<Lock>(content).SceneId;
            if (IsInvalidScene(sceneId))
            {
                message = "sceneId is invalid";
                return false;
            }

            if (CurrentSceneBar.SceneId.Equals(sceneId) && sessionId.Equals(CurrentSceneBar.SessionId))
            {
                if (CurrentSceneBar.IsUnLocked)
                {
                    Log.Info($"[Scene][lock]当前场景被锁定：{sceneId};所属会话：{sessionId}");
                }
                CurrentSceneBar.IsUnLocked = false;
                message = string.Empty;
                return true;
            }
            SceneBarMode sceneBarMode = FindSceneBar(sceneId);
            if (sceneBarMode != null && sessionId.Equals(sceneBarMode.SessionId))
            {
                if (sceneBarMode.IsUnLocked)
                {
                    Log.Info($"[Scene][lock]场景被锁定：{sceneId};所属会话：{sessionId}");
                }
                sceneBarMode.IsUnLocked = false;
                message = string.Empty;
                return true;
            }
            message = "sceneId not found";
            return false;
        }
        /// <summary>
        /// 解锁场景
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="content"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool UnLockScene(string sessionId, string content, out string message)
        {
            // Mirrors LockScene but sets IsUnLocked to true, with the same lookup order and
            // ownership check.
            string sceneId = Serializer.ToObject<Unlock>(content).SceneId;
            if (IsInvalidScene(sceneId))
            {
                message = "sceneId is invalid";
                return false;
            }

            if (CurrentSceneBar.SceneId.Equals(sceneId) && sessionId.Equals(CurrentSceneBar.SessionId))
            {
                if (!CurrentSceneBar.IsUnLocked)
                    Log.Info($"[Scene][unlock]当前场景被解锁：{sceneId};所属会话：{sessionId}");
                CurrentSceneBar.IsUnLocked = true;
                message = string.Empty;
                return true;
            }
            SceneBarMode sceneBarMode = FindSceneBar(sceneId);
            if (sceneBarMode != null && sessionId.Equals(sceneBarMode.SessionId))
            {
                if (!sceneBarMode.IsUnLocked)
                    Log.Info($"[Scene][unlock]场景被解锁：{sceneId};所属会话：{sessionId}");
                sceneBarMode.IsUnLocked = true;
                message = string.Empty;
                return true;
            }
            message = "sceneId not found";
            return false;
        }
        private bool IsInvalidScene(string sceneId)
        {
            // Null, empty and InvalidSceneId count as invalid; any other string passes, whether or
            // not such a scene exists.
            return string.IsNullOrEmpty(sceneId)
                   || sceneId.Equals(InvalidSceneId);
        }


    }
}
