// Stands in for the Zenmetor localisation package: Language.Get looks strings up by key in a
// data file of `key=value` lines (`\n` in a value is a newline), English only. A missing key
// reads as the key itself. The file is Language.DataPath, by default Localization/English.txt
// next to the running program.
using System;
using System.Collections.Generic;
using System.IO;

namespace Zenmetor.Localization
{
    public enum LanguageCode
    {
        EN,
    }

    public static class Language
    {
        static string s_dataPath = Path.Combine(AppContext.BaseDirectory, "Localization", "English.txt");
        static Dictionary<string, string> s_strings;

        // Setting it makes the next look-up read the new file.
        public static string DataPath
        {
            get { return s_dataPath; }
            set
            {
                s_dataPath = value;
                s_strings = null;
            }
        }

        public static LanguageCode CurrentLanguage()
        {
            return LanguageCode.EN;
        }

        public static bool KeyExists(string key)
        {
            return key != null && Strings.ContainsKey(key);
        }

        public static string Get(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            string value;
            return Strings.TryGetValue(key, out value) ? value : key;
        }

        static Dictionary<string, string> Strings
        {
            get
            {
                if (s_strings == null)
                {
                    s_strings = Load(s_dataPath);
                }
                return s_strings;
            }
        }

        static Dictionary<string, string> Load(string path)
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
            return strings;
        }
    }
}
