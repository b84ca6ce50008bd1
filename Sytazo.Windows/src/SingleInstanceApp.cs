using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Sytazo.Windows
{
    /// <summary>
    /// 另一个实例启动时传来的命令行（第一项为程序路径）
    /// </summary>
    public class OtherInstanceStartedUpEventArgs : EventArgs
    {
        public OtherInstanceStartedUpEventArgs(IEnumerable<string> commandLineArgs)
        {
            // The first item is the other instance's program path, because the sender passes
            // Environment.GetCommandLineArgs unchanged.
            CommandLineArgs = commandLineArgs;
        }

        public IEnumerable<string> CommandLineArgs { get; }
    }

    /// <summary>
    /// 每个名字只运行一个实例的应用：第二个实例把自己的命令行交给第一个实例后退出
    /// </summary>
    public class SingleInstanceApp : Application
    {
        private readonly string _uniqueName;
        private readonly Mutex _mutex;

        public SingleInstanceApp(string uniqueName)
        {
            _uniqueName = uniqueName;
            // The mutex is owned from creation and kept in a field for the app's lifetime. Its
            // existence under this name is what tells later instances they are not first.
            _mutex = new Mutex(true, uniqueName, out var isFirst);
            if (!isFirst)
            {
                // This runs inside the constructor, so a second instance hands over its arguments
                // and exits before any window is created.
                SendToFirstInstance(Environment.GetCommandLineArgs());
                Environment.Exit(0);
            }

            new Thread(Listen) { IsBackground = true, Name = uniqueName }.Start();
        }

        /// <summary>
        /// 另一个实例启动了（在 UI 线程上触发）
        /// </summary>
        public event EventHandler<OtherInstanceStartedUpEventArgs> OtherInstanceStartedUp;

        private void SendToFirstInstance(string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _uniqueName, PipeDirection.Out))
                {
                    // Waits up to 3000 ms for the first instance's listener, which exists only
                    // between one handled connection and the next.
                    pipe.Connect(3000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        foreach (var arg in args)
                        {
                            // 一行一个参数，参数里的换行写作转义
                            writer.WriteLine(arg.Replace("\\", "\\\\").Replace("\n", "\\n"));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 第一个实例不应答时，这次启动就此结束
            }
        }

        private void Listen()
        {
            while (true)
            {
                var args = new List<string>();
                // Only one server instance is allowed under the name. A new pipe is created for
                // each sender after the previous one is disposed, and a sender arriving in between
                // waits in Connect.
                using (var pipe = new NamedPipeServerStream(_uniqueName, PipeDirection.In, 1))
                {
                    // This blocks the background thread indefinitely; the thread ends with the
                    // process.
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line.Replace("\\n", "\n").Replace("\\\\", "\\"));
                        }
                    }
                }

                // The event is marshalled to the UI thread. Each connection gets its own list, so
                // handlers may keep the arguments.
                Dispatcher.BeginInvoke(new Action(() =>
                    OtherInstanceStartedUp?.Invoke(this, new OtherInstanceStartedUpEventArgs(args))));
            }
        }
    }
}
