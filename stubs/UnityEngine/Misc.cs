// Stand-in of the Unity engine: Debug, Application, settings, layers, Resources, WWW and Analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Debug, Application, settings, layer, Resources, WWW and Analytics classes
    /// on plain .NET, writing to the console where Unity logs and giving fixed values for hardware
    /// queries.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        /// <summary>
        /// Draws nothing here, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static string s_persistentDataPath;
        /// <summary>
        /// Always reports LinuxPlayer, unlike Unity, which gives the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        /// <summary>Settable by the host (tests use a temporary folder).</summary>
        public static string persistentDataPath
        {
            get { return s_persistentDataPath ?? (s_persistentDataPath = DefaultDataPath()); }
            set { s_persistentDataPath = value; }
        }
        static string DefaultDataPath()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "UnityPlayerData");
        }
        /// <summary>
        /// Only prints the address, while Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        /// <summary>Writes a PNG of the screen's size; with no renderer it holds the main camera's background.</summary>
        public static void CaptureScreenshot(string filename)
        {
            Camera cam = Camera.main;
            var tex = new Texture2D(Screen.width, Screen.height);
            Color c = cam != null ? cam.backgroundColor : Color.black;
            c.a = 1f;
            for (int i = 0; i < tex.m_pixels.Length; i++) tex.m_pixels[i] = c;
            File.WriteAllBytes(filename, tex.EncodeToPNG());
        }
        internal static void Reset() { targetFrameRate = -1; QualitySettings.vSyncCount = 1; QualitySettings.antiAliasing = 0; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int GetQualityLevel() { return 0; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string processorType { get { return Environment.ProcessorCount + " processors"; } }
        /// <summary>
        /// Fixed values here, unlike Unity, which reports the real graphics device.
        /// </summary>
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
    }

    public struct LayerMask
    {
        static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        /// <summary>Built-in layers keep Unity's numbers; other names get 8, 9, ... in the order first asked.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = s_names.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_names.Count >= 32) return -1;
            s_names.Add(layerName);
            return s_names.Count - 1;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>No asset files here: a blank placeholder of the type, named after the path, the same one on every call.</summary>
        public static Object Load(string path, Type type)
        {
            Object o;
            if (s_cache.TryGetValue((path, type), out o) && o) return o;
            if (type == typeof(Object) || type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            o = (Object)Activator.CreateInstance(type, true);
            o.name = path;
            return s_cache[(path, type)] = o;
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    /// <summary>A real HTTP GET, or a form POST when a form is given; no network service of its own.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task m_task;
        string m_text, m_error;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            m_task = Run(url, form);
        }
        async Task Run(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage r = form == null ? await s_client.GetAsync(url) : await s_client.PostAsync(url, new FormUrlEncodedContent(form.m_fields));
                m_text = await r.Content.ReadAsStringAsync();
                if (!r.IsSuccessStatusCode) m_error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                m_error = e.GetBaseException().Message;
                m_text = "";
            }
        }
        public bool isDone { get { return m_task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string text { get { return isDone ? m_text : ""; } }
        public string error { get { return isDone ? m_error : null; } }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>Every custom event sent, in order; tests read it.</summary>
        public static readonly List<(string Name, Dictionary<string, object> Data)> Events = new List<(string, Dictionary<string, object>)>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            Events.Add((customEventName, data));
            var parts = new List<string>();
            foreach (var p in data) parts.Add(p.Key + "=" + Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture));
            Console.WriteLine("Analytics event " + customEventName + ": " + string.Join(", ", parts));
            return AnalyticsResult.Ok;
        }
        /// <summary>
        /// Does nothing here, and CustomEvent only records and prints each event, while Unity sends
        /// events to its analytics service.
        /// </summary>
        public static AnalyticsResult FlushEvents() { return AnalyticsResult.Ok; }
    }
}
