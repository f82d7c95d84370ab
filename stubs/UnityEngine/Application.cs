// Stand-in for the Unity engine's Application, Debug, PlayerPrefs (kept in a file named by the
// setting WW_PREFS), SystemInfo, Social (a local sign-in stand-in that records what it is asked) and
// WWW/WWWForm (real HTTP; the setting WW_HOSTS points the hosts that the code names at this machine,
// and a host that no setting maps gets an error without any request leaving the machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11
    }

    public static class Application
    {
        public static bool isEditor = false;
        public static bool isLoadingLevel = false;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string loadedLevelName = "";
        public static bool QuitRequested;

        /// The URLs the game opened in the phone's browser, for a host to show.
        public static List<string> OpenedURLs = new List<string>();
        public static List<string> Screenshots = new List<string>();

        /// Raised when the game asks for another level (scene) to be loaded; the host loads it.
        public static event Action<string> LevelLoadRequested;

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
        }

        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
            if (LevelLoadRequested != null)
                LevelLoadRequested(name);
        }

        public static void Quit()
        {
            QuitRequested = true;
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            Screenshots.Add(filename);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild = false;

        /// Where the log goes; the setting WW_LOG=1 sends it to standard error, else it is dropped.
        public static TextWriter Output = Environment.GetEnvironmentVariable("WW_LOG") == "1" ? Console.Error : null;

        public static void Log(object message)
        {
            if (Output != null)
                Output.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Log("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Log("Error: " + message);
        }
    }

    /// Kept in a text file, one "key<TAB>type<TAB>value" line each, written at every change, so that a
    /// second run with the same file continues the first. FilePath comes from the setting WW_PREFS.
    public static class PlayerPrefs
    {
        static string s_path = Environment.GetEnvironmentVariable("WW_PREFS") ?? "witchsworkshop.prefs";
        static Dictionary<string, object> s_values;

        public static string FilePath
        {
            get { return s_path; }
            set { s_path = value; s_values = null; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null)
                    return s_values;
                s_values = new Dictionary<string, object>();
                if (File.Exists(s_path))
                {
                    foreach (string line in File.ReadAllLines(s_path))
                    {
                        string[] parts = line.Split('\t', 3);
                        if (parts.Length < 3)
                            continue;
                        string value = Uri.UnescapeDataString(parts[2]);
                        if (parts[1] == "i")
                            s_values[parts[0]] = int.Parse(value);
                        else if (parts[1] == "f")
                            s_values[parts[0]] = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                        else
                            s_values[parts[0]] = value;
                    }
                }
                return s_values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : pair.Value.ToString();
                sb.Append(pair.Key).Append('\t').Append(type).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
            }
            File.WriteAllText(s_path, sb.ToString());
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public static class SystemInfo
    {
        /// The setting WW_DEVICE names the device; the stand-in's own name otherwise.
        public static string deviceUniqueIdentifier = Environment.GetEnvironmentVariable("WW_DEVICE") ?? "stand-in-device";
    }

    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    /// The phone's sign-in and leaderboard service, not rebuilt: the local user signs in, and what the
    /// game asks is recorded in Calls.
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public string userName { get { return "Player"; } }

            public void Authenticate(Action<bool> callback)
            {
                Calls.Add("Authenticate");
                authenticated = true;
                callback(true);
            }
        }

        public static List<string> Calls = new List<string>();
        public static ILocalUser localUser = new LocalUser();

        public static void ShowLeaderboardUI()
        {
            Calls.Add("ShowLeaderboardUI");
        }

        public static void ShowAchievementsUI()
        {
            Calls.Add("ShowAchievementsUI");
        }
    }

    public sealed class WWWForm
    {
        List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        internal HttpContent Content()
        {
            return new FormUrlEncodedContent(m_fields);
        }
    }

    /// An HTTP request that is done when it is made (a coroutine that yields it goes on at once).
    public sealed class WWW : YieldInstruction, IDisposable
    {
        static HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// host -> "127.0.0.1:port", from the setting WW_HOSTS ("host=127.0.0.1:port;other=...").
        public static Dictionary<string, string> HostMap = (Environment.GetEnvironmentVariable("WW_HOSTS") ?? "")
            .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
            .Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public byte[] bytes { get; private set; }
        public float progress { get { return isDone ? 1f : 0f; } }

        public string text { get { return bytes != null ? Encoding.UTF8.GetString(bytes) : ""; } }

        /// Art is blank: an empty texture of the downloaded image's size when it is a PNG.
        public Texture2D texture
        {
            get
            {
                bool png = bytes != null && bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                Texture2D t = png ? new Texture2D(ReadInt(16), ReadInt(20)) : new Texture2D(8, 8);
                t.name = url;
                return t;
            }
        }

        int ReadInt(int at)
        {
            return (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
        }

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Request(form);
            isDone = true;
        }

        void Request(WWWForm form)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                error = "Malformed URL";
                return;
            }
            string target;
            if (!HostMap.TryGetValue(uri.Host, out target))
            {
                error = "Couldn't resolve host '" + uri.Host + "' (no host mapping)";
                return;
            }
            Uri local = new Uri("http://" + target + uri.PathAndQuery);
            try
            {
                HttpResponseMessage response = form == null ? s_client.GetAsync(local).Result : s_client.PostAsync(local, form.Content()).Result;
                bytes = response.Content.ReadAsByteArrayAsync().Result;
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = (e.InnerException ?? e).Message;
            }
        }

        public void Dispose()
        {
        }
    }
}
