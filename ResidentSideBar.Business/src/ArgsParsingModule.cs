using Sytazo.Windows;
using ResidentSideBar.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 指令解析模块
    /// </summary>
    public class ArgsParsingModule
    {
        /// <summary> 执行操作集合 </summary>
        private readonly List<IArgAction> _actions = new List<IArgAction>();


        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            _actions.Add(new OperateAction());   // 注册操作指令
            _actions.Add(new RegisterAction());  // 注册/注销小工具指令

            Service.AppLife.Ready               += AppLife_Ready;                // 应用启动后解析启动参数
            Service.SingleInstanceApp.OtherInstanceStartedUp += SingleInstanceApp_OtherInstanceStartedUp;   // 监听其他实例传来的启动参数

        }

        /// <summary>
        /// 应用进程已启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SingleInstanceApp_OtherInstanceStartedUp(object sender, OtherInstanceStartedUpEventArgs e)
        {
            // Copied into a new list because actions mutate the list they receive.
            var args = e.CommandLineArgs.ToList();
            ExecuteCommand(args);
        }

        /// <summary>
        /// 应用启动事件响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppLife_Ready(object sender, EventArgs e)
        {
            var args = Environment.GetCommandLineArgs().ToList();
            ExecuteCommand(args);
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="args">命令信息</param>
        private void ExecuteCommand(List<string> args)
        {
            // Fewer than two arguments means only the program path was passed, so there is no
            // command to run.
            if (args.Count < 2)
            {
                return;
            }

            // Actions are tried in registration order and the first one that reports it handled
            // the list stops the search. Each gets its own copy, because actions trim the list.
            foreach (var action in _actions)
            {
                if (action.Execute(args.ToList()))
                {
                    return;
                }
            }
        }
    }
}
