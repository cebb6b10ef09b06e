// Stand-in for the Unity engine: PlayerPrefs, kept in a text file. The path comes from the
// PLAYERPREFS_FILE environment variable, else "playerprefs.txt" in the working folder. The first
// use reads the file and Save writes it: one key a line, "type<TAB>key<TAB>value" with type i or
// s, and backslash, tab and line breaks escaped in keys and values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _prefs;

        private static string path
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                return string.IsNullOrEmpty(p) ? "playerprefs.txt" : p;
            }
        }

        private static Dictionary<string, object> prefs
        {
            get
            {
                if (_prefs == null)
                {
                    _prefs = new Dictionary<string, object>();
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            string[] parts = line.Split('\t');
                            string key = Unescape(parts[1]);
                            string value = Unescape(parts[2]);
                            if (parts[0] == "i")
                            {
                                _prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                _prefs[key] = value;
                            }
                        }
                    }
                }
                return _prefs;
            }
        }

        public static bool HasKey(string key)
        {
            return prefs.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            prefs.Remove(key);
        }

        public static void DeleteAll()
        {
            prefs.Clear();
        }

        // A key holding another type reads as the default, as in Unity.
        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            prefs[key] = value;
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in prefs)
            {
                string type = kv.Value is int ? "i" : "s";
                string value = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(path, sb.ToString());
        }

        // Drops what is in memory, so the next use reads the file again (Host.Reset).
        internal static void Forget()
        {
            _prefs = null;
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }
}
