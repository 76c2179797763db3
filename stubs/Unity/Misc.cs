// Stand-in for the Unity engine's services (UnityEngine): Debug (to the console), Application, PlayerPrefs (in memory),
// Random (seeded, so runs repeat), LayerMask with a fixed layer table, KeyCode, HumanBodyBones, GUILayout, UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) => Write(null, message);
        /// <summary>
        /// The context object is dropped here and in the other context overloads, unlike Unity,
        /// which ties the message to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(null, message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogFormat(string format, params object[] args) => Write(null, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));

        /// <summary>One line: the exception's type and message and the innermost frames of its stack.</summary>
        public static void LogException(Exception exception)
        {
            string stack = exception.StackTrace ?? "";
            string[] frames = stack.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> shown = new List<string>();
            // At most four frames are kept, unlike Unity, which logs the full stack trace.
            for (int i = 0; i < frames.Length && shown.Count < 4; i++) shown.Add(frames[i].Trim());
            Write("Exception: ", exception.GetType().FullName + ": " + exception.Message + (shown.Count > 0 ? " [" + string.Join(" <- ", shown.ToArray()) + "]" : ""));
        }

        public static void LogException(Exception exception, Object context) => LogException(exception);

        private static void Write(string prefix, object message)
        {
            string text = (prefix ?? "") + (message?.ToString() ?? "Null");
            // Line breaks become spaces so each message stays on one console line, unlike Unity,
            // which keeps multi-line messages.
            Console.WriteLine(text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
        }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, WindowsServer = 46, LinuxServer = 47 }

    public static partial class Application
    {
        /// <summary>
        /// Fixed true, unlike Unity, where it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isBatchMode { get; set; }
        /// <summary>
        /// Any OS other than Windows NT reports LinuxPlayer, macOS included, unlike Unity, which
        /// reports the real platform.
        /// </summary>
        public static RuntimePlatform platform => Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "0.0.0";
        public static string productName { get; set; } = "StandIn";
        public static string dataPath { get; set; } = System.IO.Directory.GetCurrentDirectory();
        public static string persistentDataPath { get; set; } = System.IO.Directory.GetCurrentDirectory();
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Raised by Quit; the host ends its loop when it sees QuitRequested.</summary>
        public static event Action quitting;
        public static bool QuitRequested { get; private set; }

        /// <summary>
        /// Only sets the flag and raises quitting once; the process keeps running, unlike Unity,
        /// whose player exits.
        /// </summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            quitting?.Invoke();
        }
    }

    public static partial class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void SetString(string key, string value) => s_Values[key] = value;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => s_Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => s_Values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => s_Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void DeleteKey(string key) => s_Values.Remove(key);
        public static void DeleteAll() => s_Values.Clear();
        /// <summary>
        /// An empty body, so values live only in memory and are lost when the process ends, unlike
        /// Unity, which writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    /// <summary>Seeded with a fixed number at start (InitState changes it), so that runs repeat.</summary>
    public static partial class Random
    {
        /// <summary>
        /// The seed is the same on every run, unlike Unity, which picks a different seed each run.
        /// </summary>
        private static System.Random s_Random = new System.Random(20240607);

        public static void InitState(int seed) => s_Random = new System.Random(seed);

        /// <summary>A float in [min, max] (both inclusive).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>An int in [min, max) (max exclusive); min when max &lt;= min.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);

        public static float value => (float)(s_Random.Next(0, 16777217) / 16777216.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Random.NextDouble() * 2.0 * Math.PI, r = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Random.NextDouble() * 2.0 - 1.0, angle = s_Random.NextDouble() * 2.0 * Math.PI, r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(s_Random.NextDouble(), 1.0 / 3.0);

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }

    /// <summary>Layers by a fixed plain table: Unity's built-in ones, then the names the plug-in uses.</summary>
    public partial struct LayerMask
    {
        /// <summary>
        /// The layer names are fixed here, unlike Unity, which reads them from the project's tag
        /// and layer settings.
        /// </summary>
        private static readonly string[] s_Names = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "character", "character_ghost", "character_net", "Default_small", "hitbox", "item", "piece", "piece_nonsolid",
            "static_solid", "terrain", "vehicle", "WaterVolume", null, null, null, null,
            null, null, null, null, null, null, null, null
        };

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>The layer number of a name, or -1.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";

        /// <summary>The mask of the named layers; unknown names are left out.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_Type;
        internal readonly object m_Value;
        internal GUILayoutOption(string type, object value) { m_Type = type; m_Value = value; }
    }

    /// <summary>Immediate-mode GUI: there is no screen, so a text area shows its text unchanged.</summary>
    public static class GUILayout
    {
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("ExpandWidth", expand);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("ExpandHeight", expand);
        /// <summary>
        /// The layout options are ignored.
        /// </summary>
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334,
        JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339
    }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal, UpperChest, LastBone
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A list of listeners that Invoke calls in order.</summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction a in m_Listeners.ToArray()) a();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in m_Listeners.ToArray()) a(arg0);
        }
    }
}
