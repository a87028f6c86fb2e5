// Stand-in for Unity's services: PlayerPrefs (a real store saved to a file the host names), Input (state that the
// host sets), Debug (standard output and Application.logMessageReceived), Application, Screen, QualitySettings,
// RenderSettings and SystemInfo as values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		static readonly Dictionary<string, object> store = new Dictionary<string, object>();
		static string file;

		/// <summary>The file that Save writes and that the store is read from; the host names it.</summary>
		public static string FilePath
		{
			get { return file; }
			set
			{
				file = value;
				store.Clear();
				if (file == null || !File.Exists(file)) return;
				foreach (string line in File.ReadAllLines(file))
				{
					string[] p = line.Split('\t');
					if (p.Length < 3) continue;
					string key = Uri.UnescapeDataString(p[1]), val = Uri.UnescapeDataString(p[2]);
					if (p[0] == "i") store[key] = int.Parse(val, CultureInfo.InvariantCulture);
					else if (p[0] == "f") store[key] = float.Parse(val, CultureInfo.InvariantCulture);
					else store[key] = val;
				}
			}
		}

		public static void SetInt(string key, int value) { store[key] = value; }
		public static void SetFloat(string key, float value) { store[key] = value; }
		public static void SetString(string key, string value) { store[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return store.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return store.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return store.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return store.ContainsKey(key); }
		public static void DeleteKey(string key) { store.Remove(key); }
		public static void DeleteAll() { store.Clear(); }
		public static void Save()
		{
			if (file == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in store)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string val = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(val)).Append('\n');
			}
			File.WriteAllText(file, sb.ToString());
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly bool[] mouse = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		static readonly List<Touch> touchList = new List<Touch>();

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		public static int touchCount { get { return touchList.Count; } }
		public static Touch[] touches { get { return touchList.ToArray(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static bool multiTouchEnabled { get; set; }

		/// <summary>Unity's name of a key: "space", "left shift", "h", "up", "joystick 1 button 0".</summary>
		public static string KeyName(KeyCode key)
		{
			string n = key.ToString();
			if (n.StartsWith("Alpha")) return n.Substring(5);
			if (n.EndsWith("Arrow")) return n.Substring(0, n.Length - 5).ToLowerInvariant();
			Match m = Regex.Match(n, @"^Joystick(\d*)Button(\d+)$");
			if (m.Success) return "joystick " + (m.Groups[1].Value.Length > 0 ? m.Groups[1].Value + " " : "") + "button " + m.Groups[2].Value;
			return Regex.Replace(n, "(?<=[a-z])(?=[A-Z0-9])", " ").ToLowerInvariant();
		}
		public static bool GetKey(KeyCode key) { return GetKey(KeyName(key)); }
		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(KeyName(key)); }
		public static bool GetKeyDown(string name) { return down.Contains(name); }
		public static bool GetKeyUp(KeyCode key) { return GetKeyUp(KeyName(key)); }
		public static bool GetKeyUp(string name) { return up.Contains(name); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		/// <summary>
		/// An axis the host never set gives 0 here. Unity throws an ArgumentException for an axis
		/// that is not set up in the Input Manager, and it smooths keyboard axes over time; this
		/// stub returns the set value as it stands.
		/// </summary>
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { float v = GetAxis(axisName); return v > 0f ? 1f : v < 0f ? -1f : 0f; }
		/// <summary>
		/// An unknown button name gives false in this stub, unlike Unity, which throws an
		/// ArgumentException for a button that is not set up.
		/// </summary>
		public static bool GetButton(string buttonName) { return held.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return up.Contains(buttonName); }
		public static bool GetMouseButton(int button) { return mouse[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }

		// The host's side: a player's input for the frames that follow.
		public static void SetKey(string name, bool pressed)
		{
			if (pressed && held.Add(name)) down.Add(name);
			if (!pressed && held.Remove(name)) up.Add(name);
		}
		public static void SetKey(KeyCode key, bool pressed) { SetKey(KeyName(key), pressed); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !mouse[button]) mouseDown[button] = true;
			if (!pressed && mouse[button]) mouseUp[button] = true;
			mouse[button] = pressed;
		}
		public static void SetTouches(params Touch[] current) { touchList.Clear(); touchList.AddRange(current); }
		internal static void EndFrame()
		{
			down.Clear(); up.Clear();
			Array.Clear(mouseDown, 0, 3); Array.Clear(mouseUp, 0, 3);
		}
		internal static void Reset()
		{
			held.Clear(); EndFrame(); axes.Clear(); Array.Clear(mouse, 0, 3); touchList.Clear();
			mousePosition = Vector3.zero; acceleration = Vector3.zero;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static partial class Debug
	{
		/// <summary>
		/// Always true here, unlike Unity, which gives true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Write(message, LogType.Log); }
		/// <summary>
		/// The context object is ignored here. Unity uses it to pick out that object when the
		/// message is selected in the editor console.
		/// </summary>
		public static void Log(object message, Object context) { Write(message, LogType.Log); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? ""); }
		/// <summary>
		/// The DrawLine and DrawRay overloads draw nothing in this stub, unlike Unity, which draws
		/// the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		/// <summary>
		/// Does nothing here, unlike Unity, which pauses the editor.
		/// </summary>
		public static void Break() { }
		public static void DebugBreak() { }

		static void Write(object message, LogType type, string stack = "")
		{
			string text = message == null ? "Null" : message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.Raise(text, stack, type);
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static LogCallback registered;
		public static void RegisterLogCallback(LogCallback handler) { registered = handler; }
		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			registered?.Invoke(condition, stackTrace, type);
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string identifier { get; set; } = "com.game.driving";
		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		/// <summary>
		/// The process's current directory, unlike Unity, which gives a per-application folder
		/// chosen by the platform.
		/// </summary>
		public static string persistentDataPath { get { return Directory.GetCurrentDirectory(); } }
		public static bool quitRequested { get; private set; }
		/// <summary>
		/// Only logs the URL. Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		/// <summary>
		/// Only sets quitRequested and logs, unlike Unity, which closes the player.
		/// </summary>
		public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
	}

	public enum ShadowQuality { Disable, HardOnly, All }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static partial class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; }
	}

	public static partial class QualitySettings
	{
		static int level = 2;
		public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
		public static float shadowDistance { get; set; } = 40f;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static float lodBias { get; set; } = 1f;
		public static int pixelLightCount { get; set; } = 2;
	}

	public static partial class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; } = Color.gray;
	}

	public static partial class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in device"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier { get { return "standin-" + Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		/// <summary>
		/// The memory the garbage collector reports as available, in megabytes (shifted right by
		/// 20), not the device's RAM as Unity reports it.
		/// </summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string graphicsDeviceName { get { return "Stand-in renderer"; } }
		/// <summary>
		/// A fixed value, unlike Unity, which reports the graphics device's memory.
		/// </summary>
		public static int graphicsMemorySize { get { return 1024; } }
	}
}
