// Stand-in for the Unity engine: UnityEngine.PlayerPrefs, kept in a plain text file in Engine.DataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        internal static void Reset()
        {
            s_values = null;
        }

        static string FilePath
        {
            get { return Path.Combine(Engine.DataPath, "PlayerPrefs.txt"); }
        }

        // One line a key: "name<TAB>value".
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                s_values[line.Substring(0, tab)] = line.Substring(tab + 1);
                            }
                        }
                    }
                }
                return s_values;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string s;
            int v;
            return Values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        /// <summary>
        /// Each setter and delete rewrites the whole file at once in this stub; Unity keeps changes
        /// in memory and writes them at quit or when Save is called.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString(CultureInfo.InvariantCulture);
            Save();
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string s;
            float v;
            return Values.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string s;
            return Values.TryGetValue(key, out s) ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            // Line breaks become spaces so each entry stays on one line of the file; Unity stores
            // the string unchanged.
            Values[key] = (value ?? "").Replace('\n', ' ');
            Save();
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> p in Values)
            {
                lines.Add(p.Key + "\t" + p.Value);
            }
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllLines(FilePath, lines);
        }
    }
}
