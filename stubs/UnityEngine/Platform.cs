// Stand-in for the Unity engine's platform layer: PlayerPrefs (kept in a file), Application (paths from
// settings), Debug, Screen, QualitySettings, Resources (text assets read from Resources/ beside the game;
// sprites, fonts and textures are blank placeholders), Input (keys and axes that the host sets), Handheld,
// and the Android bridge (absent: a call throws, as on a desktop build).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { Android, IPhonePlayer, WindowsPlayer, LinuxPlayer, OSXPlayer, WindowsEditor, LinuxEditor }

    public static class Application
    {
        static string _persistent, _data;

        /// <summary>Settable by the host; defaults to UNITY_PERSISTENT_DATA_PATH or a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistent == null)
                {
                    _persistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                                  ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrivingGame");
                    Directory.CreateDirectory(_persistent);
                }
                return _persistent;
            }
            set { _persistent = value; Directory.CreateDirectory(value); PlayerPrefs.Reload(); }
        }

        /// <summary>Settable by the host; defaults to UNITY_DATA_PATH or the folder of the game's assemblies.</summary>
        public static string dataPath
        {
            get => _data ??= Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? AppContext.BaseDirectory.TrimEnd('/', '\\');
            set => _data = value;
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isEditor => false;
        /// <summary>
        /// Fixed to true, as the platform below is fixed to Android, whereas Unity reports the
        /// device the build actually runs on.
        /// </summary>
        public static bool isMobilePlatform => true;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// A fixed string, whereas Unity returns the version set in the project's player settings.
        /// </summary>
        public static string version => "1.0";

        /// <summary>Every URL the game asked the device to open, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitCalled { get; private set; }

        /// <summary>
        /// Nothing is opened and the URL is only recorded, whereas Unity hands it to the system to
        /// open.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);
        /// <summary>
        /// Only sets the flag and the game keeps running, whereas a Unity build closes the
        /// application.
        /// </summary>
        public static void Quit() => QuitCalled = true;

        internal static void Reset()
        {
            OpenedUrls.Clear(); QuitCalled = false; targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _values;
        static string _file;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values != null) return _values;
                _file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                _values = File.Exists(_file)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file))
                    : new Dictionary<string, JsonElement>();
                return _values;
            }
        }

        internal static void Reload() { _values = null; }

        /// <summary>
        /// Every set writes the whole file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(Values));
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        /// <summary>Everything logged, so a host can read it back.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo = Environment.GetEnvironmentVariable("UNITY_LOG") == "1";

        static void Write(string kind, object m)
        {
            var line = kind + (m?.ToString() ?? "Null");
            lock (Lines) { Lines.Add(line); if (Lines.Count > 5000) Lines.RemoveRange(0, 1000); }
            if (Echo) Console.Error.WriteLine(line);
        }

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception ex) => Write("Exception: ", ex);
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size that only the host changes, whereas Unity reports the real screen.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class QualitySettings
    {
        /// <summary>
        /// Always these three names, with level 2 chosen at the start, whereas Unity lists the
        /// quality levels set up in the project.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High" };
        static int _level = 2;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, names.Length - 1);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        /// <summary>
        /// Re-encodes the text as UTF-8 instead of giving the file's raw bytes as Unity does, so
        /// bytes that are not valid UTF-8 come back changed.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public static class Resources
    {
        /// <summary>The Resources folder beside the game's assemblies (src/Resources copied to the output).</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var dir = Path.GetDirectoryName(Path.Combine(Root, path));
                var file = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"))
                    : null;
                if (file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                if (type == typeof(TextAsset)) return null;
            }
            // No art ships with the scripts: sprites, fonts, textures and the rest are blank placeholders.
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f, path);
            if (type == typeof(Object)) return null;
            // Any other type gives a new blank object named after the path even when nothing is
            // stored there, whereas Unity returns null for a missing asset.
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            return o;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Mouse0
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        static readonly HashSet<int> Buttons = new HashSet<int>();

        public static Vector3 acceleration { get; private set; }
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        public static float GetAxis(string axis) => Axes.TryGetValue(axis, out var v) ? v : 0f;
        /// <summary>
        /// Both axis calls return the value the host set, with no smoothing, whereas in Unity only
        /// GetAxisRaw is unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axis) => GetAxis(axis);
        public static bool GetMouseButton(int button) => Buttons.Contains(button);

        /// <summary>The host presses a key: down in the next frame, held until released.</summary>
        public static void Press(KeyCode key) { if (Held.Add(key)) Down.Add(key); }
        public static void Release(KeyCode key) { if (Held.Remove(key)) Up.Add(key); }
        public static void SetAxis(string axis, float value) => Axes[axis] = value;
        public static void SetAcceleration(Vector3 value) => acceleration = value;
        public static void SetMouseButton(int button, bool pressed) { if (pressed) Buttons.Add(button); else Buttons.Remove(button); }

        internal static void EndFrame() { Down.Clear(); Up.Clear(); }
        internal static void Reset() { Held.Clear(); Down.Clear(); Up.Clear(); Axes.Clear(); Buttons.Clear(); acceleration = Vector3.zero; }
    }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    public static class Handheld
    {
        /// <summary>The movies the game played full screen, in order.</summary>
        public static readonly List<string> PlayedMovies = new List<string>();
        /// <summary>
        /// Records the path and plays nothing, whereas Unity plays the movie.
        /// </summary>
        public static void PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode mode, FullScreenMovieScalingMode scaling) => PlayedMovies.Add(path);
        public static void PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode mode) => PlayedMovies.Add(path);
        public static void Vibrate() { }
    }

    /// <summary>There is no Android runtime here: as on a desktop build, a Java call throws.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) => throw new Exception("AndroidJavaObject: no Android runtime on this platform (" + className + ")");
        protected AndroidJavaObject() { }
        public void Call(string method, params object[] args) => throw new Exception("AndroidJavaObject: no Android runtime");
        public T Call<T>(string method, params object[] args) => throw new Exception("AndroidJavaObject: no Android runtime");
        public T GetStatic<T>(string field) => throw new Exception("AndroidJavaObject: no Android runtime");
        public T CallStatic<T>(string method, params object[] args) => throw new Exception("AndroidJavaObject: no Android runtime");
        public void CallStatic(string method, params object[] args) => throw new Exception("AndroidJavaObject: no Android runtime");
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw new Exception("AndroidJavaClass: no Android runtime on this platform (" + className + ")");
    }
}
