/*
 * Lets a user pick a dated log folder at the console, scans its Log.txt for "[Scene]" entries, and
 * reports scene state for one of two problem types. Main gets the date from GetDate, reads the
 * file line by line and passes the text after each "[Scene]" tag to Classifier, which fills the
 * shared static lists, the parent dictionary and _currentScene. Operation then asks which problem
 * was seen and either prints the current scene with its parent or runs Analyzer over the collected
 * lists. All state is static, so Operation and Analyzer rely on the read loop having finished
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LogAnalyzer
{
    class Program
    {
        /// <summary>
        /// Default folder under the roaming application-data folder; Main replaces it only when the
        /// typed path exists.
        /// </summary>
        private static string _logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLLEVO", "ResidentSideBar", "Log");
        /// <summary>
        /// Keyed by each subfolder's last-write date as a short date string; when two folders share
        /// a date, only the first one enumerated is kept.
        /// </summary>
        private static Dictionary<string, DirectoryInfo> _logDirectoryInfo = new Dictionary<string, DirectoryInfo>();

        /// <summary>
        /// Maps a new scene id to its parent scene id, filled from "[new]" records.
        /// </summary>
        private static Dictionary<string, string> _newSceneDictionary = new Dictionary<string, string>();
        private static List<string> _lockScene = new List<string>();
        private static List<string> _unLockScene = new List<string>();
        private static List<string> _deleteScene = new List<string>();
        /// <summary>
        /// Set by every parsed "[current]" or "[new]" line, so after the full read it holds the
        /// last one in the file.
        /// </summary>
        private static string _currentScene;

        private static FileInfo _logFile;

        static void Main(string[] args)
        {
            Console.WriteLine("please write log file absolute path (default path is %appdata%/SOLLEVO/ResidentSideBar/Log)");

            string inputFolder = Console.ReadLine();
            if (!string.IsNullOrEmpty(inputFolder) && Directory.Exists(inputFolder))
            {
                _logFolder = inputFolder;
            }

            string date = GetDate();
            // GetDate returns only once the typed date is a key, so this branch runs whenever it
            // returns.
            if (_logDirectoryInfo.ContainsKey(date))
            {
                _logDirectoryInfo.TryGetValue(date, out DirectoryInfo directoryInfo);
                // _logFile is only set when the folder holds a file named exactly "Log.txt".
                var files = directoryInfo.GetFiles();
                foreach (var file in files)
                {
                    if (file.Name.Equals("Log.txt"))
                    {
                        _logFile = file;
                        break;
                    }
                }
                if (_logFile == null)
                {
                    Console.WriteLine("There is no Log.txt in the folder of this date");
                    Console.ReadKey();
                    return;
                }

                // FileShare.ReadWrite lets the log be read while another process still has it open
                // for writing.
                using (StreamReader sr = new StreamReader(new FileStream(Path.Combine(_logFolder, directoryInfo.Name, _logFile.Name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                {
                    string content;
                    while ((content = sr.ReadLine()) != null)
                    {
                        if (content.Contains("[Scene]"))
                        {
                            // Adding 7, the length of "[Scene]", starts the substring right after
                            // the tag, e.g. "x [Scene][lock]：A" gives "[lock]：A".
                            int index = content.IndexOf("[Scene]") + 7;
                            Classifier(content.Substring(index));
                        }
                    }
                }
                Operation();
            }
            Console.ReadKey();
        }

        private static string GetDate()
        {
            Console.WriteLine("The date list is as follows：");
            DirectoryInfo dir = new DirectoryInfo(_logFolder);
            DirectoryInfo[] dirInfo = dir.GetDirectories();

            foreach (var info in dirInfo)
            {
                // The short date format follows the current culture, so the user must type the
                // date in that same format.
                string lastWriteDate = info.LastWriteTime.ToShortDateString();
                if (_logDirectoryInfo.ContainsKey(lastWriteDate))
                {
                    continue;
                }
                _logDirectoryInfo.Add(lastWriteDate, info);
                Console.WriteLine(lastWriteDate);
            }

            Console.WriteLine("Please input the problem's date in the date-list above, or the nearest problem's date (e.g." + _logDirectoryInfo.Keys.LastOrDefault() + "）：");
            string date = Console.ReadLine();
            // Keeps asking until the typed text matches a listed date key exactly.
            while (!_logDirectoryInfo.ContainsKey(date))
            {
                Console.WriteLine("The date is incorrect, please retype it：");
                date = Console.ReadLine();
            }

            return date;
        }

        /// <summary>
        /// The tag checks are separate ifs, so a "[new]" line both records a parent and sets
        /// _currentScene further down.
        /// </summary>
        private static void Classifier(string content)
        {
            if (content.StartsWith("[new]"))
            {
                Queue<string> queue = new Queue<string>();
                string[] split = content.Split(';');
                foreach (var item in split)
                {
                    // The full-width colon is tried before the ASCII one, and a segment counts
                    // only if it splits into exactly two parts. For example,
                    // "[new]id：S1;parent：P1" enqueues S1 then P1, while "x:a:b" adds nothing.
                    var sceneRecord = item.Split('：');
                    if (sceneRecord.Length == 2)
                    {
                        queue.Enqueue(sceneRecord[1]);
                    }
                    else
                    {
                        var sceneEnRecord = item.Split(':');
                        if (sceneEnRecord.Length == 2)
                        {
                            queue.Enqueue(sceneEnRecord[1]);
                        }

                    }
                }
                
                // The first two accepted records are taken as the new scene and its parent. A line
                // with fewer is skipped, and a scene id seen twice keeps its last parent.
                if (queue.Count >= 2)
                {
                    string currentScene = queue.Dequeue();
                    string parentScene = queue.Dequeue();
                    _newSceneDictionary[currentScene] = parentScene;
                }
            }

            if (content.StartsWith("[delete]"))
            {
                AddToList(content, _deleteScene);
            }
            if (content.StartsWith("[lock]"))
            {
                AddToList(content, _lockScene);
            }
            if (content.StartsWith("[unlock]"))
            {
                AddToList(content, _unLockScene);
            }
            if (content.StartsWith("[current]") || content.StartsWith("[new]"))
            {
                // Only the first ';' segment is read, taking the text after its colon as the scene
                // id.
                var split = content.Split(';');
                var currentSceneCn = split[0].Split('：');
                if (currentSceneCn.Length == 2)
                {
                    _currentScene = currentSceneCn[1];
                    return;
                }
                var currentSceneEn = split[0].Split(':');
                if (currentSceneEn.Length == 2)
                {
                    _currentScene = currentSceneEn[1];
                }
            }
        }

        /// <summary>
        /// Appends the id from the first segment with the same colon rules as Classifier. Repeated
        /// ids are added again, and a segment with no usable colon adds nothing.
        /// </summary>
        private static void AddToList(string content, List<string> sceneList)
        {
            var splitStr = content.Split(';');
            var cnRecord = splitStr[0].Split('：');
            if (cnRecord.Length == 2)
            {
                sceneList.Add(cnRecord[1]);
                return;
            }
            var enRecord = splitStr[0].Split(':');
            if (enRecord.Length == 2)
            {
                sceneList.Add(enRecord[1]);
            }
        }

        private static void Operation()
        {
            Console.WriteLine("What problem did you find? Please input the serial number");
            Console.WriteLine("1.The sidebar disappeared.");
            Console.WriteLine("2.The Mark button in the sidebar missed.");
            string type = Console.ReadLine();
            switch (type)
            {
                case "1":
                    Analyzer();
                    break;
                case "2":
                    Console.WriteLine("Current Scene：" + _currentScene);
                    // The null check is needed because Dictionary.TryGetValue throws on a null
                    // key, and _currentScene stays null when no "[current]" or "[new]" line was
                    // parsed.
                    if (_currentScene != null && _newSceneDictionary.TryGetValue(_currentScene, out string parentScene))
                    {
                        Console.WriteLine("Subordinate to the session:" + parentScene);
                    }
                    break;
                default:
                    Console.WriteLine("Except above problem,please contact the sidebar's developer");
                    break;
            }
        }

        private static void Analyzer()
        {
            if (_lockScene == null || _unLockScene == null)
            {
                return;
            }
            
            // For every match of a deleted id, one lock and one unlock entry are removed. If A was
            // locked twice and unlocked once, both locks and the single unlock go.
            foreach (var deleteScene in _deleteScene)
            {
                List<string> sceneTemp = new List<string>();
                try
                {
                    sceneTemp = _lockScene.Where(t => t.Equals(deleteScene)).ToList();
                }
                catch { }
                // sceneTemp is a separate list, so removing items from _lockScene here does not
                // disturb this enumeration.
                foreach (var item in sceneTemp)
                {
                    _lockScene.Remove(item);
                    _unLockScene.Remove(item);
                }
            }

            if (_lockScene.Count > 0)
            {
                // Except yields distinct ids that were locked but never unlocked, so one unlock
                // clears every lock of that id. For example, locks [A, A, B] with unlocks [A] give
                // [B].
                var notUnLockItems = _lockScene.Except(_unLockScene).ToList();
                foreach (var notUnLockItem in notUnLockItems)
                {
                    Console.WriteLine("Not-delete and unlocked scene after locked：" + notUnLockItem);
                    if (_newSceneDictionary.TryGetValue(notUnLockItem, out string parentsScene))
                    {
                        Console.WriteLine("Subordinate to the session:" + parentsScene);
                    }
                }
            }
            else
            {
                // Reached when no locked scene is left after deletions, which includes the case
                // where no lock was logged at all.
                Console.WriteLine("Please contact the sidebar's developer");
            }
        }
    }
}
