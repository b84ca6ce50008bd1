/*
 * Handles "--operate" requests sent by other processes. Each request names an action type and a
 * live process id; it is pushed onto a stack keyed by that type, or by one shared key for mutually
 * exclusive types, and the type is published at once. The first request from a process starts a
 * single exit watcher for it. When that process exits, its entries leave every stack, and each
 * affected stack either re-publishes its new top request or, once empty, publishes a
 * RecoverOperationArgs carrying the stack key.
 */
using Sytazo.IO;
using ResidentSideBar.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// ActionType holds the stack key, so for the quick-app tab commands it is the joined mutual
    /// key, not a single command.
    /// </summary>
    public class RecoverOperationArgs : EventArgs
    {
        /// <summary>
        /// 进程结束后需要响应的操作
        /// </summary>
        public string ActionType { get; set; }
    }

    /// <summary>
    /// 操作指令
    /// </summary>
    public class OperateAction : IArgAction
    {
        /// <summary>
        /// action调用信息存储容器
        /// </summary>
        private readonly Dictionary<string, Stack<OperateInfo>> _actionTypeRecordDictionary = new Dictionary<string, Stack<OperateInfo>>();
        /// <summary>
        /// Processes that already have an exit watcher; removing a pid on exit lets a later request
        /// with a reused pid register again.
        /// </summary>
        private readonly List<int> _pidRecord = new List<int>();
        /// <summary>
        /// Both tab commands share one stack, so the latest of either wins and, when its process
        /// exits, the earlier request beneath it is replayed.
        /// </summary>
        private readonly Dictionary<string, string> _mutualDictionary = new Dictionary<string, string>
        {
            { Command.HideQuickAppTab, MutualKey .ShowHideQuickAppTab },  // 主机 -> 三方工具相关 -> 主机
            { Command.ShowQuickAppTab, MutualKey .ShowHideQuickAppTab },  // 主机 -> 三方工具相关 -> 主机
        };





        /// <summary>
        /// 执行指令
        /// </summary>
        /// <param name="args">启动参数</param>
        public bool Execute(List<string> args)
        {
            // Removes the program path in place; callers must pass a list they own.
            if (args.Count == 0)
            {
                return false;
            }
            args.RemoveAt(0);

            if (!args.Contains(@"--operate"))
            {
                return false;
            }

            var cmd = new CommandLineArgs(args, true, "ResidentSideBar 5.1");

            if (!cmd.IsOperate)
            {
                return false;
            }

            // A missing, unparsable or dead pid still reports the request as handled, so no later
            // action sees it, but nothing is recorded; an unparsable pid is logged as 0.
            if (!int.TryParse(cmd.PId, out var pId) || !ProcessHelper.IsProcessExist(pId))
            {
                Log.Info($"传递的参数进程 Id:{pId} 不存在");
                return true;
            }

            if (!_pidRecord.Contains(pId))
            {
                _pidRecord.Add(pId);
                RecoverWhenProcessExit(pId);
            }

            // For example, "ShowQuickAppTab" is stored under "ShowQuickAppTab_HideQuickAppTab",
            // while "ShowSideBar" is stored under itself.
            var actionType = _mutualDictionary.ContainsKey(cmd.ActionType) ? _mutualDictionary[cmd.ActionType] : cmd.ActionType;
            if (!_actionTypeRecordDictionary.ContainsKey(actionType))
            {
                _actionTypeRecordDictionary.Add(actionType, new Stack<OperateInfo>());
            }

            _actionTypeRecordDictionary[actionType].Push(new OperateInfo { Pid = pId, Type = cmd.ActionType });
            Service.EventAggregator.Publish(cmd.ActionType);
            return true;
        }

        /// <summary>
        /// 处理进程结束
        /// </summary>
        /// <param name="processId">进程Id</param>
        private void RecoverWhenProcessExit(int processId)
        {
            // Runs when the process exits, or at once if it is already gone, on the thread that
            // handles the requests (the UI thread), which alone touches the records.
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            ProcessHelper.ExecuteWhenProcessExit(processId, () => context.Post(state =>
            {
                Log.Info($"进程 {processId} 已退出");
                _pidRecord.Remove(processId);   // 对进程记录进行处理
                // The snapshot lets the loop replace stack values, which would invalidate an
                // enumerator running over the live dictionary.
                foreach (var operate in _actionTypeRecordDictionary.ToList())
                {
                    if (operate.Value.Any())
                    {
                        if (operate.Value.Where(x => x.Pid == processId).Any())
                        {
                            var temp = new Stack<OperateInfo>();
                            // A stack enumerates top first, so reversing and pushing rebuilds it
                            // in the same order: top to bottom C (pid 2), B (pid 1), A (pid 2)
                            // becomes just B when pid 2 exits, and B is then re-published.
                            foreach (var item in operate.Value.Reverse())
                            {
                                if (item.Pid != processId)
                                {
                                    temp.Push(item);
                                }
                            }

                            _actionTypeRecordDictionary[operate.Key] = temp;
                            if (temp.Any())
                            {
                                var currentInfo = temp.Peek();
                                Log.Info($"响应栈中进程 Id:{currentInfo.Pid} 传递的 {currentInfo.Type} 操作");
                                Service.EventAggregator.Publish(currentInfo.Type);
                            }
                            else
                            {
                                Service.EventAggregator.Publish(new RecoverOperationArgs { ActionType = operate.Key });   //恢复操作
                            }
                        }
                    }
                }
            }, null));
        }
    }
}
