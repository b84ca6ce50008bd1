using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Sytazo.Windows.Localization
{
    /// <summary>
    /// 界面文字：语言目录下每种语言一个 &lt;语言名&gt;.json（键 -> 文字），
    /// 找不到当前语言时依次用它的父语言、en
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// The cached table for the current folder; null means it is loaded again on the next
        /// lookup.
        /// </summary>
        private static Dictionary<string, string> _strings;
        private static string _folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language");

        /// <summary>
        /// 语言目录
        /// </summary>
        public static string Folder
        {
            get => _folder;
            set
            {
                _folder = value;
                // Changing the folder drops the cache. Changing the UI culture does not, because
                // Current is read only inside Load.
                _strings = null;
            }
        }

        public static CultureInfo Current => CultureInfo.CurrentUICulture;

        /// <summary>
        /// 键对应的文字；没有时为键本身
        /// </summary>
        public static string Get(string key)
        {
            // A missing key or a null key yields the key itself, so an untranslated entry still
            // shows something.
            return TryGet(key, out var value) ? value : key;
        }

        public static bool TryGet(string key, out string value)
        {
            value = null;
            return key != null && Strings.TryGetValue(key, out value);
        }

        private static Dictionary<string, string> Strings => _strings ?? (_strings = Load());

        private static Dictionary<string, string> Load()
        {
            // Walks from the culture to its parents, e.g. zh-CN, then zh, then invariant, which
            // reads en.json. The invariant culture's name is empty and it is its own parent, so
            // the empty-name check below ends the loop.
            for (var culture = Current; ; culture = culture.Parent)
            {
                var name = string.IsNullOrEmpty(culture.Name) ? "en" : culture.Name;
                var file = Path.Combine(Folder, name + ".json");
                if (File.Exists(file))
                {
                    // The first existing file wins even if it lacks keys; keys are not merged from
                    // parent languages. Read and parse errors propagate to the caller.
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
                }
                if (string.IsNullOrEmpty(culture.Name))
                {
                    return new Dictionary<string, string>();
                }
            }
        }
    }
}
