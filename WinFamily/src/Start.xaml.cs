/*
 * Parses command-line tokens into a shared, linked list of StartArgs and installs a list of
 * installer executables grouped by priority. Run has SortExePriority build the priority groups,
 * then runs each group through DealSamePriorityTask, which starts one task per model and blocks
 * until all of them finish. Every task must take the single-slot semaphore in DealSemaphore, so
 * installers actually run one at a time. StartInstall runs each installer against a MaxTime
 * timeout, checks success by comparing registry and exe versions, and reports telemetry. Models
 * left marked failed get a second round, and _installedApplicationNum drives the progress written
 * to the registry and sent to the UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using WinFamily.MyouCollection;
using System.Diagnostics;
using Microsoft.Win32;
using Sytazo.IO;
using ResidentSideBar.Util;
using System.Timers;

namespace WinFamily
{
    ///<summary>
    /// StartArgs 调用方法如下
    /// var paserArgs = StartArgsParser.Parse(args);
    /// var ctype = paserArgs.Get("-ctype");
    /// var version = ctype.Take().ToString();
    /// if (ctype.ToString() == "-ctype" && version == "2")
    /// {
    /// }
    ///</summary>
    public class StartArgs
    {
        /// <summary>
        /// Position of this token in the shared list, which Next uses to find its successor.
        /// </summary>
        private readonly int _index;
        private readonly string _argumentText;
        /// <summary>
        /// The same list instance is shared by every StartArgs built by one parser, so each token
        /// can reach its neighbours through it.
        /// </summary>
        private readonly List<StartArgs> _arguments;

        /// <summary>
        /// The parser creates each token before adding it to the list, so Next only relies on the
        /// list being complete by the time it is read.
        /// </summary>
        public StartArgs(List<StartArgs> args, int index, string argument)
        {
            this._index = index;
            this._arguments = args;
            this._argumentText = argument;
        }


        ///<summary>
        /// 得到下一个参数
        /// 如果不存在则返回Null
        ///</summary>
        public StartArgs Next
        {
            get
            {
                // The last token has no successor. For example, with three tokens, index 2
                // satisfies 2 >= 2 and returns null.
                if (this._index >= this._arguments.Count - 1)
                {
                    return null;
                }
                return this._arguments[this._index + 1];
            }
        }


        ///<summary>
        /// 获取下一个参数
        /// 如果不存在则返回Null
        ///</summary>
        public StartArgs Take()
        {
            // Same as Next, so a missing value yields null, which the implicit string conversion
            // turns into an empty string.
            return this.Next;
        }

        ///<summary>
        /// 获取后n个参数的数组
        /// 如果不存在则返回一个空数组
        ///</summary>
        public StartArgs[] Take(int count)
        {
            // Walks the successor chain one step at a time and stops early at the end of the list.
            // For example, Take(3) on "-a" in ["-a","1"] returns just ["1"]. A count of 0 or less
            // gives an empty array.
            var find = new List<StartArgs>();
            var tempArgument = this;
            for (int i = 0; i < count; i++)
            {
                var next = tempArgument.Next;
                if (next == null)
                {
                    break;
                }
                find.Add(next);
                tempArgument = next;
            }
            return find.ToArray();
        }

        public override string ToString()
        {
            return this._argumentText;
        }

        ///<summary>
        /// 可直接转换成字符串
        ///</summary>
        public static implicit operator string(StartArgs argument)
        {
            // A null token converts to an empty string, so the result of Get for an absent name
            // can be compared as a string without a null check.
            return argument?._argumentText ?? string.Empty;
        }
    }

    public class StartArgsParser
    {
        private readonly List<StartArgs> _arguments;

        public StartArgsParser()
        {
            // GetCommandLineArgs puts the executable path at index 0, so indexes here are one
            // higher than in Main's args array.
            var inputParams = Environment.GetCommandLineArgs();
            //list
            this._arguments = new List<StartArgs>();
            for (int i = 0; i < inputParams.Length; i++)
            {
                //build
                this._arguments.Add(new StartArgs(this._arguments, i, inputParams[i]));
            }
        }

        /// <summary>
        /// Used by Parse to tokenise a caller-supplied array instead of the process command line.
        /// </summary>
        private StartArgsParser(IReadOnlyList<string> args)
        {
            //list
            this._arguments = new List<StartArgs>();
            for (var i = 0; i < args.Count; i++)
            {
                //build
                this._arguments.Add(new StartArgs(this._arguments, i, args[i]));
            }
        }

        public static StartArgsParser Parse(string[] args)
        {
            return new StartArgsParser(args);
        }

        public bool Has(string argumentName)
        {
            // The comparison converts p to string through the implicit operator, so matching is
            // exact and case-sensitive.
            return this._arguments.Count(p => p == argumentName) > 0;
        }

        public StartArgs Get(string argumentName)
        {
            // Returns the first matching token, or null if there is none. Read its value with Take
            // or Next.
            return this._arguments.FirstOrDefault(p => p == argumentName);
        }
    }

    public class ExeModel
    {
        /// <summary>
        /// Start resumes rather than restarts the Stopwatch, so a second StartInstall on the same
        /// model adds to the time already measured.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public string AppName { get; set; }

        public string Param { get; set; }

        //进程卡死时的判断依据： 超过最大时间，进程将会被杀掉
        public int MaxTime { get; set; }

        /// <summary>
        /// Higher values install first, and models with equal values form one group that waits for
        /// its members before the next group begins.
        /// </summary>
        public int Priority { get; set; }

        public string Path { get; set; }


        //卸载时需要的信息
        public string ProductCode { get; set; }

        //为null时，说明未开始安装或安装未结束
        public bool? IsInstallSuccess { get; set; }

        //计时属性和方法属性
        public TimeSpan ElapsedTime { get; private set; }

        public void StartCounting()
        {
            this._stopwatch.Start();
        }

        /// <summary>
        /// ElapsedTime changes only here, so it stays zero until StopCounting runs.
        /// </summary>
        public void StopCounting()
        {
            this._stopwatch.Stop();
            this.ElapsedTime = this._stopwatch.Elapsed;
        }
    }


    ///<summary>
    /// exe 方式安装类
    /// 主要做并行安装
    ///</summary>
    public class ExeOperation
    {
        //针对exe这种效果不好的方式，加互斥机制，强制同一时刻只能有一个线程操作，避免因为exe效率低而导致并行带来的高磁盘占用高cpu占用，注册表写入冲突
        private Semaphore _semaphore = new Semaphore(1, 1);
        /// <summary>
        /// Denominator of the progress fraction, set once per Run call.
        /// </summary>
        private int _applicationNum;
        /// <summary>
        /// Incremented once per DealSemaphore call across both rounds, so it can exceed
        /// _applicationNum when there are retries.
        /// </summary>
        private int _installedApplicationNum = 0;
        private List<Task> _taskCollection;
        /// <summary>
        /// Number of attempts made by one StartInstall call.
        /// </summary>
        private const int RETRY_TIME = 2;

        ///<summary>
        /// 安装的入口
        ///<param name="exeModels">exe安装包的参数列表</param>
        ///</summary>
        public void Run(List<ExeModel> exeModels)
        {
            if (exeModels == null || exeModels.Count == 0)
            {
                Log.Info("[LogAnalyzer][Error]传入的安装参数不正确，null 或 == 0, 因此不会往下执行安装逻辑");
                return;
            }

            this._applicationNum = exeModels.Count;
            //按照优先级排序传入的参数
            var sortedExesCollection = this.SortExePriority(exeModels);


            // Any exception that escapes a group stops all remaining groups and the retry round,
            // and is only logged.
            try
            {
                // 启动主线程计数器
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                //并行安装
                foreach (var item in sortedExesCollection)
                {
                    Log.Info($"并行安装--目前进入优先级为 {item.Key} 应用的安装");
                    // Blocks until the whole group finishes, which is what keeps lower priorities
                    // waiting behind higher ones.
                    this.DealSamePriorityTask(item.Value);
                    Log.Info($"并行安装--优先级为 {item.Key} 的应用已全部安装完成");
                }

                //释放掉原来的信号量
                this._semaphore.Close();
                // Replaced with a fresh single-slot semaphore so the retry round starts from an
                // unclaimed slot.
                this._semaphore.Dispose();

                //再次初始化安装时候设置进度值用的信号量
                this._semaphore = new Semaphore(1, 1);

                //串行安装重试失败的应用
                foreach (var item in sortedExesCollection)
                {
                    // Picks only models explicitly marked false. Successful models (true) and
                    // undecided ones (null) are not installed again.
                    var failedModels = item.Value.Where(t => t.IsInstallSuccess != null && t.IsInstallSuccess.Value == false).ToList();
                    if (failedModels.Any())
                    {
                        Log.Info($"串行安装--目前进入优先级为 {item.Key} 应用的安装");
                        this.DealSamePriorityTask(failedModels);
                        Log.Info($"串行安装--优先级为 {item.Key} 的应用已全部安装完成");
                    }
                }

                // 停止计时器
                stopwatch.Stop();
                // 输出结果, 格式为 00:00:00
                Log.Info($"[LogAnalyzer][Finish] 所有应用已经安装完毕, 耗时 {stopwatch.Elapsed}");

                // Total wall time of both rounds, reported in seconds.
                CollectionReport.Report(MyouId.TOTAL_INSTALL_DURATION, new[] { $"duration:{stopwatch.Elapsed.TotalSeconds}" });

                this._semaphore.Dispose();
            }
            catch (Exception e)
            {
                Log.Info($"错误原因: {e.Message}");
            }
        }

        ///<summary>
        /// 处理同一优先级下面需要做的几件事情
        /// 1. 初始化当前任务集合
        /// 2. 当前任务列表加入任务
        /// 3. 线程等待，直到线程任务完成后退出
        ///</summary>
        ///<param name="exeModels">相同优先级的exeModels集合</param>
        private void DealSamePriorityTask(List<ExeModel> exeModels)
        {
            // Rebuilt for each group, so it only holds the current group's tasks.
            this._taskCollection = new List<Task>();

            //并行安装相同优先级的应用
            foreach (var exeModel in exeModels)
            {
                // Each task captures its own exeModel, because the foreach variable is scoped to
                // the iteration.
                var task = new Task(() => { this.DealSemaphore(exeModel); });
                task.Start();
                this._taskCollection.Add(task);
            }

            // DealSemaphore catches its own exceptions, so this wait normally returns without
            // throwing even when installs fail.
            Task.WhenAll(this._taskCollection.ToArray()).Wait();
        }

        ///<summary>
        /// 添加信号量，以免并发导致的多次安装，在低配置机器上，启动多个安装包，反而会导致安装变慢。
        /// 计算完成任务数量后，发送进度通知。
        ///</summary>
        ///<param name="exeModel">单个安装单元</param>
        private void DealSemaphore(ExeModel exeModel)
        {
            // The finally block releases the slot on every path, including the early return when
            // the UI exe is missing.
            try
            {
                //让互斥锁不再可用,其他exe这个时候将无法继续操作，直到释放信号
                this._semaphore.WaitOne();

                // The semaphore allows one holder, so although every model has a task, only one
                // installer runs at a time.
                this.StartInstall(exeModel);

                // The slot stays held during this pause, which spaces out consecutive installers.
                Thread.Sleep(3000);

                //更新 finishTaskCounter 
                Interlocked.Increment(ref this._installedApplicationNum);

                //同步进度 从30 -> 100 = 70
                var percent = this._installedApplicationNum / (float)this._applicationNum;
                // Maps completion onto 30–100. For example, with 3 apps after the 2nd completes,
                // 2/3*70+30 ≈ 76.67, written as "76.67". The cap applies when retries push the
                // counter past _applicationNum.
                var progress = percent * 70 + 30d > 100 ? 100d : percent * 70 + 30d;
                // 将进度写到注册表
                RegistryHelper.SetFamilyInstallProgress(string.Format("{0:f2}", progress));

                //传进度给前端(UI)
                var installProgressWindow = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WinFamilyUI.exe");
                // Without the UI executable the registry value is the only progress output.
                if (!File.Exists(installProgressWindow))
                {
                    return;
                }
                // The UI receives the raw fraction, not the 30–100 value, formatted to two
                // decimals. The process handle is disposed at once without waiting for it.
                Process.Start(installProgressWindow, string.Format("-schedule {0:f2}", percent))?.Dispose();
            }
            catch (Exception e)
            {
                // Covers failures in any step, including progress reporting after a completed
                // install.
                Log.Error($"[{exeModel.AppName}] 安装过程出现异常", e);
                // 安装未得出结果就出现异常时按安装失败处理，以便第二轮重试
                if (exeModel.IsInstallSuccess == null)
                {
                    // Only an undecided result is overwritten, so a success recorded before a
                    // later progress-reporting error stays true.
                    exeModel.IsInstallSuccess = false;
                }
            }
            finally
            {
                //释放一个信号量
                this._semaphore.Release();
            }

        }

        ///<summary>
        /// 开始安装，核心安装逻辑。安装结束并上报给云端。
        /// 
        ///<remaks>
        /// 1. 采用Process方式启动exe安装包，进程是否正常结束通过超时时间（MaxTime，单位分钟）做判断。
        /// 
        /// 2. 安装结束后比较exe版本与注册表版本，失败开启重试，最多安装2次。
        /// </remaks>
        ///<param name="exeModel">安装包单位</param>
        private void StartInstall(ExeModel exeModel)
        {
            //开始计时，安装结束后才计时
            exeModel.StartCounting();

            //计数
            var retryTime = 0;

            //安装结束退出码
            var exitCode = 888; // 默认值
            //是否超时
            var isTimeOut = false;

            //安装前版本号
            //只能获得注册表的版本信息，有可能注册表存在残留，这是没法避免的事
            var appVersionBefore = this.GetCurrentInstalledVersionFromReg(exeModel);

            //从Exe获得当前安装包的版本
            var appExeVersion = this.GetVersionFromExe(exeModel);

            // Each attempt creates its own timeout of MaxTime*60*1000 ms (5 minutes gives 300000)
            // before launching. A successful attempt breaks out, leaving retryTime equal to i-1.
            for (int i = 1; i <= RETRY_TIME; i++)
            {
                //注意：exeModel.MaxTime 单位为分钟

                var asyncTask = Task.Delay(exeModel.MaxTime * 60 * 1000);


                // 每次安装开始重置计数器
                retryTime = i - 1;

                // The try/catch below either assigns process or continues, so it is always set
                // past that point.
                Process process;

                try
                {
                    // If every attempt throws here, IsInstallSuccess stays null and the model is
                    // marked false after the loop without any telemetry.
                    process = Process.Start(exeModel.Path, exeModel.Param);
                }
                catch (Exception e)
                {
                    Log.Info($"[LogAnalyzer][Error] 第 {i} 次 Process.Start {exeModel.AppName} 应用安装进程出现错误， 错误原因{e.Message}");
                    //1. 为了确保安装成功，继续重试安装
                    continue;
                }

                //2、判断Process是否构建成功（指定的文件名和参数）
                if (process == null)
                {
                    // No wait and no pause in this case. The loop moves straight to the next
                    // attempt.
                    Log.Info($"Process.Start 路径 {exeModel.Path} 时，返回关联进程为空");
                }
                else //3、路径正确，达到正常安装条件，安装逻辑
                {
                    /**
                     * 无论当前安装逻辑是否成功，都记录每次安装的exit code
                     */
                    var bridgeAsyncTask = Task.Run(() =>
                    {
                        // Runs on a pool thread, so the calling thread can race this wait against
                        // the timeout. exitCode is written from here.
                        process.WaitForExit();
                        //保存获取到的exitCode
                        exitCode = process.ExitCode;
                    });


                    // Whichever task finishes first decides whether the attempt counts as a
                    // timeout.
                    var task = Task.WhenAny(asyncTask, bridgeAsyncTask);
                    task.Wait();

                    //asyncTask 超时就是 asyncTask 先返回
                    if (task.Result == asyncTask)
                    {
                        //进行标记超时
                        isTimeOut = true;
                        //超时清理；避免资源占用；杀掉进程，达到提前结束进程的效果
                        process.Kill();

                        // A timeout leaves IsInstallSuccess unchanged and falls through to the
                        // pause and the next attempt.
                        Log.Info($"[LogAnalyzer][Error] 第 {i} 次 安装 {exeModel.AppName} 应用安装进程超时");

                    }
                    else
                    {
                        //没有超时 or 超时时间内完成了安装
                        isTimeOut = false;

                        //需要注册表对应productCode键值对 ，保证安装结束后，注册表版本与程序集版本一致
                        if (this.IsOk(exeModel, appExeVersion))
                        {
                            // IsOk decides success from registry and exe versions, not from the
                            // exit code.
                            Log.Info($"[{exeModel.AppName}] 第 [{i}] 次安装成功");
                            //正常安装结束，退出安装逻辑，当前安装状态正常
                            exeModel.IsInstallSuccess = true;
                            process.Dispose();
                            // Skips the pause, so a successful attempt ends immediately.
                            break;
                        }

                        // A finished process whose registry version does not match still counts as
                        // a failed attempt.
                        Log.Error("[" + exeModel.AppName + "]检测到安装完成了，但是注册表中查不到对应的版本号，默认安装失败，重新安装");
                    }

                    // Pause before the next attempt, applied after both timeouts and version
                    // mismatches.
                    Thread.Sleep(2000);
                    process.Dispose();
                }
            }


            //4、停止计时
            exeModel.StopCounting();


            //先获得用以遥测 reg 版本信息
            if (exeModel.IsInstallSuccess != null)
            {
                //从当前注册文件获得当前安装的版本信息
                var appVersionAfter = this.GetCurrentInstalledVersionFromReg(exeModel);
                // Reached only when the result was decided. In a first-round call that means
                // success, while retry-round models arrive already false, so failures are reported
                // there.
                Log.Info(exeModel.AppName + "-" + exeModel.ProductCode + " 从注册表中获取到的版本号为：" + appVersionAfter);

                //其他异常情况，版本为空 不报安装失败
                var stateCode = isTimeOut ? StateCode.InstallTimeout : this.GetInstallStateCode(exeModel, appExeVersion, appVersionAfter);

                // isTimeOut and exitCode describe only the last attempt. If no process ever
                // exited, the initial 888 is reported.
                Log.Info($"[LogAnalyzer] {exeModel.AppName} {(int)stateCode}, 耗时 {exeModel.ElapsedTime},返回码:{exitCode}");

                //报备用于 Myou 数据统计
                CollectionReport.Report(MyouId.INSTALL_DURATION, new[]
                {
                    // 包名
                    $"install_app_name:{exeModel.AppName}",
                    // 安装耗时
                    $"install_app_duration:{exeModel.ElapsedTime.TotalSeconds}",
                    //重装次数
                    $"install_app_retry_count:{retryTime}",
                    //退出码
                    $"install_app_exit_code:{exitCode}",
                    // 安装后版本
                    $"install_app_version_after:{appVersionAfter}",
                    //从exe获得的版本
                    $"install_app_exe_version:{appExeVersion}",
                    //安装前版本
                    $"install_app_version_before:{appVersionBefore}",
                    // 安装状态
                    $"install_app_state_code:{(int)stateCode}"
                });

            }
            else
            {
                // Leaving the model false lets Run's retry round pick it up.
                exeModel.IsInstallSuccess = false;
            }


        }

        ///<summary>
        /// 从Registry键值对获取当前注册表上该应用的版本
        /// 从注册表获得的版本号统一处理：首尾去除空格
        ///</summary>
        private string GetCurrentInstalledVersionFromReg(ExeModel exeModel)
        {
            //注意：找不到productCode时的特殊兜底操作
            if (string.IsNullOrEmpty(exeModel.ProductCode))
            {
                Log.Error(exeModel.AppName + " 找不到对应的ProductCode");
                // An empty result is what IsOk and GetInstallStateCode treat as having no registry
                // version.
                return string.Empty;
            }

            // Trimmed so that exact comparisons with the exe version ignore surrounding
            // whitespace.
            var version = RegistryHelper.GetVersionByProductCode(exeModel.ProductCode).Trim();
            Log.Info(exeModel.AppName + "-" + exeModel.ProductCode + " 从注册表中获取到当前安装的版本号为：" + version);
            return version;
        }

        ///<summary>
        /// 从Exe本身获取版本信息
        /// 从Exe本身可以获得的版本信息统一处理：首尾去除空格
        ///</summary>
        private string GetVersionFromExe(ExeModel exeModel)
        {
            //注意：找不到 exe 路径时的特殊兜底操作
            if (!File.Exists(exeModel.Path))
            {
                Log.Error(exeModel.AppName + " 找不到对应的本地文件");
                return string.Empty;
            }

            // ProductVersion is preferred, and FileVersion is used only when ProductVersion is
            // empty or whitespace.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(exeModel.Path);

            //先取产品版本
            var version = (fileVersionInfo.ProductVersion ?? string.Empty).Trim();
            //产品版本为空时，使用文件版本
            if (string.IsNullOrEmpty(version))
            {
                version = string.IsNullOrEmpty(fileVersionInfo.FileVersion) ? string.Empty : string.Format("{0}.{1}.{2}.{3}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
                if (string.IsNullOrEmpty(version))
                {
                    Log.Error(exeModel.AppName + " 获取不到版本号");
                    return string.Empty;
                }
            }

            Log.Info(exeModel.AppName + " 从exe中获取到的版本号为:" + version);
            return version;
        }

        ///<summary>
        /// 判断安装包是否按照预期安装
        /// 1. 有产品码且有exe版本：exe版本与注册表版本一致时成功
        /// 2. 没有产品码：成功
        /// 3. 没有exe版本：注册表中有版本时成功
        ///</summary>
        ///<param name="exeModel">定义变量的类</param>
        ///<param name="appExeVersion">从exe得到的版本</param>
        ///<returns>安装是否成功</returns>
        private bool IsOk(ExeModel exeModel, string appExeVersion)
        {
            // 正常情况 1
            if (!string.IsNullOrEmpty(exeModel.ProductCode) && !string.IsNullOrEmpty(appExeVersion))
            {
                //从Registry获得安装后的版本
                var releaseAppVersionAfter = this.GetCurrentInstalledVersionFromReg(exeModel);
                //如果安装后与目标安装版本一致
                if (appExeVersion.Equals(releaseAppVersionAfter))
                {
                    return true;
                }
            }

            //退化情况 1.5
            if (string.IsNullOrEmpty(exeModel.ProductCode))
            {
                // With no product code there is nothing to look up, so any finished process counts
                // as success.
                return true;
            }

            //退化情况 2
            if (string.IsNullOrEmpty(appExeVersion))
            {
                // When the exe has no version, any non-empty registry version counts as success.
                return !string.IsNullOrEmpty(this.GetCurrentInstalledVersionFromReg(exeModel));
            }

            // Reached when both a product code and an exe version exist but the registry version
            // differs.
            return false;
        }

        ///<summary>
        /// 判断当前应用是否安装成功
        /// 检测结果必须是 from exe version == version that get from reg
        ///</summary>
        ///<param name="exeModel">单个应用包</param>
        ///<param name="appExeVersion">从exe得到的版本</param>
        ///<param name="appVersionAfter">当前Windows端注册文件中，此应用的版本信息</param>
        ///<returns> 安装结果 </returns>
        private StateCode GetInstallStateCode(ExeModel exeModel, string appExeVersion, string appVersionAfter)
        {
            // Checks run in a fixed order, and the first missing item decides the code. A model
            // that IsOk accepts without a product code is still reported as MissProductCode.
            if (string.IsNullOrEmpty(appExeVersion))
            {
                Log.Error(exeModel.AppName + " 从exe中获取不到版本号");
                return StateCode.MissVersionFromExe;
            }

            //注意：找不到productCode时的特殊兜底操作
            if (string.IsNullOrEmpty(exeModel.ProductCode))
            {
                Log.Error(exeModel.AppName + " 没有ProductCode");
                return StateCode.MissProductCode;
            }

            if (!File.Exists(exeModel.Path))
            {
                Log.Error(exeModel.AppName + " 找不到路径");
                return StateCode.MissExe;
            }

            //注意：找不到对应注册表的情况
            if (string.IsNullOrEmpty(appVersionAfter))
            {
                // An empty value here means GetCurrentInstalledVersionFromReg found no version
                // after the install.
                return StateCode.MissVersionFromReg;
            }

            if (appExeVersion.Equals(appVersionAfter))
            {
                Log.Info($"{exeModel.AppName}版本号一致，判断已安装成功");
                return StateCode.Ok;
            }

            return StateCode.InconsistentVersion;
        }

        #region 并行安装核心管理功能

        ///<summary>
        /// 优先级排序，从大到小
        ///</summary>
        ///<param name="exeModels">原始队列</param>
        ///<returns>根据优先级分组排序好的exeModels，优先级高的先执行安装</returns>
        private Dictionary<int, List<ExeModel>> SortExePriority(List<ExeModel> exeModels)
        {
            // Sorts the caller's list in place in descending order (y - x). For example,
            // priorities [1,3,3] become [3,3,1] and produce groups 3:[two models] and 1:[one
            // model]. Order within a group may change.
            var sortedExes = new Dictionary<int, List<ExeModel>>();
            //按照优先级排序
            exeModels.Sort((x, y) => y.Priority - x.Priority);

            //加入队列
            foreach (var model in exeModels)
            {
                // Adjacent equal priorities accumulate into one list per value.
                if (sortedExes.ContainsKey(model.Priority))
                {
                    sortedExes[model.Priority].Add(model);
                }
                else
                {
                    var exeModelList = new List<ExeModel> { model };
                    sortedExes.Add(model.Priority, exeModelList);
                }
            }

            // Groups are added in descending priority order.
            return sortedExes;
        }

        #endregion
    }
}
