// Stand-in for Unity's Time, Debug, Application, Screen, PlayerPrefs and SystemInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Time moves only when the host calls Advance, which scales deltaTime by timeScale, and Reset
    /// restores the start. PlayerPrefs stores escaped key, tab, value lines in a file.
    /// </summary>
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float _step)
        {
            unscaledDeltaTime = _step;
            deltaTime = _step * timeScale;
            unscaledTime += _step;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object _message)
        {
            Console.Error.WriteLine(_message);
        }

        public static void Log(object _message, Object _context)
        {
            Log(_message);
        }

        public static void LogWarning(object _message)
        {
            Console.Error.WriteLine("Warning: " + _message);
        }

        public static void LogException(Exception _exception)
        {
            // Also records the exception in Engine.Exceptions, besides printing it.
            Engine.Exceptions.Add(_exception);
            Console.Error.WriteLine("Exception: " + _exception);
        }

        /// <summary>
        /// The DrawLine overloads draw nothing here; Unity draws them in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 _start, Vector3 _end) { }
        public static void DrawLine(Vector3 _start, Vector3 _end, Color _color) { }
        public static void DrawLine(Vector3 _start, Vector3 _end, Color _color, float _duration) { }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer,
        Android,
        OSXPlayer
    }

    public static class Application
    {
        /// <summary>The folder named by MARS_COLONY_DATA, else a folder in the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("MARS_COLONY_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MarsColony");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// These are plain writable fields with fixed defaults, where Unity's are read-only values
        /// set by the build.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static bool isPlaying = true;
        public static string bundleIdentifier = "com.pelbebex.marscolony";
        public static string version = "1.0";

        /// <summary>Addresses the game asked the system to open, newest last.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public static void OpenURL(string _url)
        {
            Debug.Log("OpenURL " + _url);
            OpenedURLs.Add(_url);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Writable, with a fixed 1920 × 1080 default; Unity reports the real display.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceModel { get { return "Host"; } }
        /// <summary>
        /// Returns the machine name, not a per-device identifier as Unity does.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    /// <summary>PlayerPrefs kept in a file under persistentDataPath, read again when that folder changes.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = path;
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                            }
                        }
                    }
                }
                return values;
            }
        }

        static string Escape(string _s)
        {
            return _s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t").Replace("\r", "\\r");
        }

        static string Unescape(string _s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < _s.Length; i++)
            {
                if (_s[i] == '\\' && i + 1 < _s.Length)
                {
                    char c = _s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(_s[i]);
                }
            }
            return sb.ToString();
        }

        internal static void Reload()
        {
            values = null;
        }

        static void Set(string _key, string _value)
        {
            Values[_key] = _value;
            // Each set writes the whole file at once, where Unity keeps changes in memory until
            // Save or quit.
            Save();
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values)
            {
                lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
            }
            File.WriteAllLines(FilePath, lines);
        }

        public static bool HasKey(string _key)
        {
            return Values.ContainsKey(_key);
        }

        public static void DeleteKey(string _key)
        {
            if (Values.Remove(_key))
            {
                Save();
            }
        }

        public static void SetInt(string _key, int _value)
        {
            Set(_key, _value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetFloat(string _key, float _value)
        {
            Set(_key, _value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void SetString(string _key, string _value)
        {
            Set(_key, _value ?? "");
        }

        public static int GetInt(string _key)
        {
            return GetInt(_key, 0);
        }

        public static int GetInt(string _key, int _default)
        {
            string s;
            int v;
            return Values.TryGetValue(_key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : _default;
        }

        public static float GetFloat(string _key)
        {
            return GetFloat(_key, 0f);
        }

        public static float GetFloat(string _key, float _default)
        {
            string s;
            float v;
            return Values.TryGetValue(_key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : _default;
        }

        public static string GetString(string _key)
        {
            return GetString(_key, "");
        }

        public static string GetString(string _key, string _default)
        {
            string s;
            return Values.TryGetValue(_key, out s) ? s : _default;
        }
    }
}
