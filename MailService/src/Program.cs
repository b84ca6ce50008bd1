/*
 * Checks mail settings given on the command line and prints one JSON result. Main logs the
 * arguments with the password left out, lets Docopt parse them against Usage, and rejects a blank
 * address, user name or SMTP server and a port that is not an integer. It then checks network
 * state, loads the values into a temporary MailSetting instance and blocks on its effectiveness
 * check. Each path through the try block prints one MailResult, and the temporary setting is
 * disposed afterwards.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DocoptNet;

namespace MailService
{
    internal class Program
    {
        private const string Address = "--address";
        private const string UserName = "--username";
        private const string SmtpServer = "--smtpserver";
        private const string Port = "--port";
        private const string Password = "--password";
        private const string Usage = @"Mail Protocol.

    Usage:
      MailService.exe --address=<address> --username=<name> --smtpserver=<smtp> --port=<port> [--password=<password>]
      MailService.exe (-h | --help)
      MailService.exe --version

    Options:
      -h --help     Show this screen.
      --version     Show version.
      --address=<address> Mail Address.
      --username=<name>   User Name.
      --password=<password>  Mail Password.
      --smtpserver=<smtp> SMTP Server.
      --port=<port> Port.

    ";

        // 判断是否连网  
        [DllImport("winInet.dll")]
        public static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        private static void Main(string[] args)
        {
            InitLog();

            // The password is kept out of the logged text in both forms: "--password=x" fails the
            // StartsWith test, and in "--password x" the value right after the flag fails the
            // index check.
            var argumentText = args
                .Where((arg, index) => !arg.StartsWith(Password) && (index == 0 || args[index - 1] != Password))
                .Aggregate(string.Empty, (current, argument) => current + argument + " ");
            Sytazo.IO.Log.Info("参数表：" + argumentText);

            var arguments = new Docopt().Apply(Usage, args,
                help: true, version: "Mail Protocol V1.0", exit: true);

            try
            {
                var emailAddress = arguments[Address].ToString();
                if (string.IsNullOrWhiteSpace(emailAddress))
                    throw new ArgumentException(nameof(Address));

                var userName = arguments[UserName].ToString();
                if (string.IsNullOrWhiteSpace(userName))
                    throw new ArgumentException(nameof(UserName));

                var smtpServer = arguments[SmtpServer].ToString();
                if (string.IsNullOrWhiteSpace(smtpServer))
                    throw new ArgumentException(nameof(SmtpServer));

                // The port is stored back as text through port.ToString(), so "0025" parses to 25
                // and is saved as "25".
                if (!arguments.TryGetValue(Port, out var portObject) ||
                    !int.TryParse(portObject.ToString(), out var port))
                    throw new ArgumentException(nameof(Port));

                // A null value here becomes an empty string, so the optional password never
                // reaches the setting as null.
                var password = arguments[Password]?.ToString() ?? string.Empty;

                //网络状态校验
                var systemState = 0;
                var isConnect = InternetGetConnectedState(ref systemState, 0);
                if (!isConnect)
                {
                    Console.WriteLine(new MailResult(false, "network error").SerializeToJson());
                    return;
                }

                // The values are written to the temporary instance only, and
                // MailSetting.DisposeTempMailSetting in the finally block releases it.
                var mailSetting = MailSetting.GetTempMailSettingInstance(); //使用临时实例进行校验

                mailSetting.OutboxAddress = emailAddress;
                mailSetting.Username = userName;
                mailSetting.SmtpServer = smtpServer;
                mailSetting.SmtpPort = port.ToString();
                mailSetting.Password = password;

                // Blocking on .Result is needed because Main is synchronous; a failure arrives
                // wrapped in AggregateException, so the catch reports the wrapper's message.
                var result = mailSetting.IsMailSettingEffective().Result;
                if (!result.Item1)
                {
                    Console.WriteLine(new MailResult(false, result.Item2).SerializeToJson());
                    return;
                }


                Console.WriteLine(new MailResult(true, "").SerializeToJson());
            }
            catch (Exception exception)
            {
                Console.WriteLine(new MailResult(false,
                        "写入邮箱配置时发生异常，异常信息：" + exception.Message)
                    .SerializeToJson());
            }
            finally
            {
                // This also runs after the early returns for a network failure or a failed check.
                MailSetting.DisposeTempMailSetting();
            }
        }

        /// <summary>
        /// Any failure while setting up the log is swallowed, so the check still runs without
        /// logging; the folder is under CommonApplicationData rather than a per-user location.
        /// </summary>
        private static void InitLog()
        {
            try
            {
                var userLogFolder = System.IO.Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData), "LightAppSetting", "MailService",
                    "Logs");
                Sytazo.IO.Log.Init(new Sytazo.IO.LogInitInfo {LogFolder = userLogFolder});
            }
            catch (Exception)
            {
            }
        }
    }
}
