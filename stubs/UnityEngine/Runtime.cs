// Stand-in for Unity's runtime services (Time, Debug, Application, Cursor, Input, PlayerPrefs, JsonUtility):
// working replacement. Time is the engine's virtual clock; input is the state the host sets through Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Unity smooths this value over recent frames; here it is the current deltaTime as is.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Unity reads a real clock that keeps running while the game is paused or frames stall;
        /// here it is the engine's virtual unscaled time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - Engine.levelLoadTime;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep { get; internal set; }
    }

    public static partial class Debug
    {
        static void Write(string kind, object message)
        {
            var line = kind + message;
            Engine.Logs.Add(line);
            if (Engine.EchoLogs) Console.Out.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception e)
        {
            Engine.Exceptions.Add(e);
            Engine.Logs.Add("Exception: " + e);
            if (Engine.EchoLogs) Console.Error.WriteLine("Exception: " + e);
        }
        /// <summary>
        /// Both draw calls have empty bodies, so nothing is drawn, while Unity draws the line or
        /// ray in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0, bool depthTest = true) { }
    }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static partial class Application
    {
        /// <summary>
        /// Unity returns a fixed folder for each platform. Here the path comes from GAME_DATA_PATH,
        /// or from a .game-data folder under the user profile. The folder is created on every read,
        /// and the path is returned with forward slashes.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                Directory.CreateDirectory(p);
                return p.Replace('\\', '/');
            }
        }
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Unity's systemLanguage is read-only and reports the device language; here it is a plain
        /// settable value that starts at English.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static event Action quitting;
        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is ignored and the process keeps running, unlike a Unity player, which closes.
        /// This call only sets Engine.QuitRequested, then runs the quitting event and each
        /// behaviour's OnApplicationQuit before returning.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Engine.QuitRequested = true;
            quitting?.Invoke();
            foreach (var mb in Engine.Behaviours.ToList()) Engine.CallIfPresent(mb, "OnApplicationQuit");
        }
        internal static void ClearEvents() { quitting = null; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class Input
    {
        public static bool GetKey(KeyCode key) => Engine.KeyHeld(key);
        public static bool GetKeyDown(KeyCode key) => Engine.KeyHeld(key) && !Engine.KeyHeldLastFrame(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetButtonDown(string name) => Engine.ButtonHeld(name, false) && !Engine.ButtonHeld(name, true);
        public static float GetAxisRaw(string name) => Engine.AxisValue(name);
        public static Vector3 mousePosition => Engine.mousePosition;
        public static Vector2 mouseScrollDelta => Engine.mouseScroll;
        public static bool anyKeyDown => Engine.AnyKeyDown();
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
        JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15,
        JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }

    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                            values[kv.Key] = kv.Value is long l ? (int)l : kv.Value is double d ? (float)d : kv.Value;
                }
                return values;
            }
        }
        internal static void Unload() { values = null; }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        /// <summary>
        /// Every SetInt or SetString rewrites the whole JSON file at once, whereas Unity keeps
        /// changes in memory until Save or quit.
        /// </summary>
        static void Set(string key, object v) { Values[key] = v; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
    }

    public static partial class JsonUtility
    {
        // Unity's rules: fields only, public ones and [SerializeField] private ones, no UnityEngine.Object references.
        class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                for (var ty = t; ty != null && ty != typeof(object); ty = ty.BaseType)
                    list.InsertRange(0, ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => Engine.IsSerializedField(f) && !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is ConstructorInfo ci)
                    c.DefaultCreator = () => ci.Invoke(null);
                return c;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
        };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { if (!string.IsNullOrEmpty(json)) JsonConvert.PopulateObject(json, objectToOverwrite, settings); }
    }
}
