/*
 * Parses a sidebar command line against a docopt usage text and exposes the matched flags and
 * option values as typed properties. The constructor runs the parse once and stores the result
 * dictionary, and each property then reads its own key from it. Flags become bools, option values
 * become strings, and the trailing arguments become a list of strings.
 */
using System.Collections;
using System.Collections.Generic;
using DocoptNet;

namespace ResidentSideBar.Business
{
    public class CommandLineArgs
    {
        /// <summary>
        /// Docopt reads this text as the grammar: each Usage line is one accepted shape of the
        /// arguments, and the Options section declares which options take a value, so every option
        /// named here becomes a key in Args.
        /// </summary>
        private const string Usage =
            
            @"ResidentSideBar.

    Usage:
      ResidentSideBar.exe --register --id <id> --iconpath <iconpath> --title <title> [--isNeedPosition <isNeedPosition>] [--isNew <isNew>] --exepath <exePath> [<params>...] 
      ResidentSideBar.exe --operate --actionType <actionType> [--pid <pid>] [--position <position>]
      ResidentSideBar.exe --unregister --id <id>
      ResidentSideBar.exe -h | --help
      ResidentSideBar.exe --version
      ResidentSideBar.exe

    Options:
        -h --help     显示帮助.
        --version     显示版本.
        --id <id>     小工具唯一标识符，此字段必须为GUID.
        --exepath <exePath>      进程执行路径.
        --iconpath <iconpath>    图标的绝对路径（格式不限）.
        --title <title>   小工具名称.
        --actionType <actionType>   操作类型
        --isNeedPosition <isNeedPosition>  小工具的启动参数是否需要位置信息（默认为false）
        --isNew <isNew>   是否增加小工具新增标识(默认为false)
        --pid <pid>             进程id
        --position <position>       位置
    ";

        public IDictionary<string, ValueObject> Args { get; }

        public CommandLineArgs(ICollection<string> argv, bool help = true, object version = null,
            bool optionsFirst = false, bool exit = false)
        {
            var options = new Docopt();
            options.PrintExit += (sender, args) => { };
            Args = options.Apply(Usage, argv, help, version, optionsFirst, exit);
        }

        /// <summary>
        /// A flag reads as a bool; for example, once the program path is removed, "--operate
        /// --actionType ShowSideBar --pid 1234" gives IsOperate true, ActionType "ShowSideBar", PId
        /// "1234" and Position null.
        /// </summary>
        public bool IsRegister => Args["--register"].IsTrue;

        public bool IsUnRegister => Args["--unregister"].IsTrue;

        public bool IsOperate => Args["--operate"].IsTrue;

        public string ExePath => Args["--exepath"].ToString();

        public string IconPath => Args[@"--iconpath"].ToString();

        public string Title => Args[@"--title"].ToString();

        public string Id => Args[@"--id"].ToString();

        public string IsNeedPosition => Args[@"--isNeedPosition"]?.ToString();

        public string IsNew => Args[@"--isNew"]?.ToString();

        public string ActionType => Args[@"--actionType"].ToString();

        /// <summary>
        /// Null-conditional here because --pid is optional, as are --isNeedPosition and --isNew;
        /// the non-optional accessors above would throw if their key's value were null.
        /// </summary>
        public string PId => Args[@"--pid"]?.ToString();

        public string Position => Args[@"--position"]?.ToString();

        public List<string> Params
        {
            get
            {
                var paramStrs = new List<string>();
                // Only string items from the trailing arguments are kept; when none are given the
                // list comes back empty rather than null.
                if (Args[@"<params>"]?.AsList is ArrayList listObject && listObject.Count > 0)
                {
                    foreach (var param in listObject)
                    {
                        var valueObject = param as ValueObject;
                        if (valueObject != null && valueObject.IsString)
                        {
                            paramStrs.Add(valueObject.ToString());
                        }
                    }
                }

                return paramStrs;
            }
        }
    }
}
