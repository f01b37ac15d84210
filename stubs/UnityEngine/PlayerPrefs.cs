// Stand-in for UnityEngine.PlayerPrefs (Unity 4 API): kept in the file playerprefs.txt in the data folder named by the
// environment variable STANDIN_DATA (default: .data in the working folder), so each run and test can have its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        /// <summary>The data folder in use (not part of Unity's API).</summary>
        public static string DataFolder { get; private set; }

        internal static void Open(string folder)
        {
            DataFolder = folder ?? Environment.GetEnvironmentVariable("STANDIN_DATA") ?? Path.GetFullPath(".data");
            Directory.CreateDirectory(DataFolder);
            file = Path.Combine(DataFolder, "playerprefs.txt");
            values.Clear();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] p = line.Split('\t');
                if (p.Length < 3) continue;
                string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                values[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                    : p[0] == "f" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
            }
        }

        static void Put(string key, object value)
        {
            if (file == null) Open(null);
            values[key] = value;
            // Each set writes the whole file at once, whereas Unity keeps changes in memory until
            // Save is called or the application quits.
            Save();
        }

        static T GetValue<T>(string key, T fallback)
        {
            if (file == null) Open(null);
            return values.TryGetValue(key, out object v) && v is T t ? t : fallback;
        }

        public static void SetInt(string key, int value) { Put(key, value); }
        public static void SetFloat(string key, float value) { Put(key, value); }
        public static void SetString(string key, string value) { Put(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0) { return GetValue(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return GetValue(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return GetValue(key, defaultValue); }
        /// <summary>
        /// If no get or set has opened the store yet, this leaves the file on disk untouched,
        /// whereas Unity's DeleteKey removes the saved key.
        /// </summary>
        public static void DeleteKey(string key) { values.Remove(key); Save(); }

        public static void Save()
        {
            if (file == null) return;
            File.WriteAllLines(file, values.Select(kv =>
                (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" +
                Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }
}
