/*
 * Command-line entry point that logs its arguments, dispatches on the first one and writes "true"
 * or "false" to standard output. Only "SetComputerName" is recognised, and it takes the new name
 * from the second argument. Any other command prints false, and a missing argument raises an index
 * exception that the catch also turns into false.
 */
using System;
using System.Linq;

namespace ComputerService
{
    class Program
    {
        static void Main(string[] arguments)
        {
            InitLog();

            // Each argument is followed by a space, e.g. {"SetComputerName","PC1"} gives
            // "SetComputerName PC1 ".
            string argumentList = arguments.Aggregate(string.Empty, (current, argument) => current + (argument + " "));
            Sytazo.IO.Log.Info("参数表：" + argumentList);

            try
            {
                bool result = false;

                if (arguments[0] == "SetComputerName")
                {
                    result = SettingTool.SetComputerName(arguments[1]);
                }
                else
                {
                    Sytazo.IO.Log.Info("没有找到对应的方法……");
                }

                Sytazo.IO.Log.Info(string.Format("result is {0}.", result));

                Console.WriteLine(result ? "true" : "false");
            }
            catch (Exception ex)
            {
                Sytazo.IO.Log.Error(string.Format("[Exception]:{0}", ex));
                Console.WriteLine("false");
            }
        }

        private static void InitLog()
        {
            try
            {
                // Logs go under the common application data folder, and a failed init is swallowed
                // so the command still runs.
                var logFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                       "LightAppSetting", "ComputerService", "Logs");

                Sytazo.IO.Log.Init(new Sytazo.IO.LogInitInfo
                {
                    LogFolder = logFolder,
                });
            }
            catch (Exception){}
        }
    }
}
