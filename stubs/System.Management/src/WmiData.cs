// Stand-in for WMI's repository (System.Management, a Windows service that Mono does not
// implement): the instances are read from the JSON file that WMI_DATA names, per namespace and
// class, e.g. { "root\\CIMV2": { "Win32_Processor": [ { "Name": "..." } ] } }. Names are
// case-insensitive; a class that the file does not hold has no instances, and a property that an
// instance does not hold reads as null. Values keep their JSON types (true/false, numbers,
// strings, string arrays).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace System.Management
{
    internal static class WmiData
    {
        private const string DefaultNamespace = @"root\CIMV2";
        private static readonly object LockObj = new object();

        private static readonly Regex Query = new Regex(
            @"^\s*select\s+(?<columns>.+?)\s+from\s+(?<class>\w+)(\s+where\s+(?<property>\w+)\s*(?<notNull>!=\s*null)?(=\s*'(?<value>[^']*)')?)?\s*$",
            RegexOptions.IgnoreCase);

        private static string FilePath => Environment.GetEnvironmentVariable("WMI_DATA");

        public static string Namespace(string scope)
        {
            if (string.IsNullOrEmpty(scope))
            {
                return DefaultNamespace;
            }
            // \\server\root\cimv2 and root\cimv2 name the same namespace here.
            return scope.StartsWith(@"\\") ? scope.Substring(scope.IndexOf('\\', 2) + 1) : scope;
        }

        /// <summary>Runs a WQL SELECT: * or a column list, one class, and optionally
        /// "WHERE property != NULL" or "WHERE property='value'" (backslashes doubled).</summary>
        public static List<ManagementObject> Select(string scope, string query)
        {
            var match = Query.Match(query ?? "");
            if (!match.Success || (match.Groups["property"].Success && match.Groups["notNull"].Success == match.Groups["value"].Success))
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            var columns = match.Groups["columns"].Value.Trim() == "*" ? null : match.Groups["columns"].Value.Split(',').Select(c => c.Trim()).ToList();
            var property = match.Groups["property"].Value;
            var value = match.Groups["value"].Value.Replace(@"\\", @"\");
            return Instances(Namespace(scope), match.Groups["class"].Value)
                .Where(o => property == "" || (match.Groups["notNull"].Success
                    ? o[property] != null
                    : string.Equals(o[property]?.ToString(), value, StringComparison.OrdinalIgnoreCase)))
                .Select(o =>
                {
                    if (columns != null)
                    {
                        var all = new Dictionary<string, object>(o.Values, StringComparer.OrdinalIgnoreCase);
                        o.Values.Clear();
                        columns.ForEach(c => o.Values[c] = all.TryGetValue(c, out var v) ? v : null);
                    }
                    return o;
                }).ToList();
        }

        public static List<ManagementObject> Instances(string ns, string className)
        {
            var list = Find(Find(Load(), ns), className) as IEnumerable;
            return list == null ? new List<ManagementObject>() : list.Cast<IDictionary<string, object>>()
                .Select((instance, index) =>
                {
                    var o = new ManagementObject(ns, className, index);
                    o.Fill(instance);
                    return o;
                }).ToList();
        }

        /// <summary>The stored properties of one instance, or null when it is gone.</summary>
        public static IDictionary<string, object> Read(string ns, string className, int index)
        {
            var list = Find(Find(Load(), ns), className) as IList;
            return list != null && index < list.Count ? list[index] as IDictionary<string, object> : null;
        }

        /// <summary>Writes an instance's properties back into the file.</summary>
        public static void Write(ManagementObject o)
        {
            lock (LockObj)
            {
                var root = Load();
                var instance = (Find(Find(root, o.Namespace), o.ClassName) as IList)?[o.Index] as IDictionary<string, object>;
                if (instance == null)
                {
                    throw new InvalidOperationException("Not found");
                }
                foreach (var property in o.Values)
                {
                    var key = instance.Keys.FirstOrDefault(k => string.Equals(k, property.Key, StringComparison.OrdinalIgnoreCase)) ?? property.Key;
                    instance[key] = property.Value;
                }
                File.WriteAllText(FilePath, new JavaScriptSerializer().Serialize(root));
            }
        }

        /// <summary>JSON arrays of strings become string[], as WMI hands them out.</summary>
        public static object ToValue(object value)
        {
            if (value is string || !(value is IEnumerable items))
            {
                return value;
            }
            var array = items.Cast<object>().ToArray();
            return array.All(i => i is string) ? array.Cast<string>().ToArray() : array;
        }

        private static IDictionary<string, object> Load()
        {
            lock (LockObj)
            {
                var path = FilePath;
                return string.IsNullOrEmpty(path) || !File.Exists(path)
                    ? new Dictionary<string, object>()
                    : (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path));
            }
        }

        private static object Find(object parent, string name)
        {
            var dictionary = parent as IDictionary<string, object>;
            var key = dictionary?.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            return key == null ? null : dictionary[key];
        }
    }
}
