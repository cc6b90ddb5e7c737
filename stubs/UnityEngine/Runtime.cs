// Stand-in for the Unity engine's static services: Time (timeScale pauses game time), Input
// (touches, mouse and keys handed in by the start or a test for the next frame), Screen,
// Application (LoadLevel hands the scene name to the start), Resources (a blank object),
// PlayerPrefs (in memory) and Debug.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Time and Input hold the per-frame state that the engine steps with Advance and clears with
	/// EndFrame; screen, platform and saved preferences are plain fields and an in-memory
	/// dictionary.
	/// </summary>
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		internal static void Reset() { time = 0; deltaTime = 0; realtimeSinceStartup = 0; frameCount = 0; timeScale = 1f; }
		internal static void Advance(float dt)
		{
			frameCount++;
			// Real time grows by the same step that is handed in, not by a wall clock as in Unity;
			// only game time is scaled by timeScale.
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

	public static class Input
	{
		static readonly List<Touch> touches = new List<Touch>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static bool mouseDown, mouseHeld, mouseUp;
		public static Vector3 mousePosition { get; private set; }
		public static bool multiTouchEnabled = true;

		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		/// <summary>
		/// Gives the same answer as GetKeyDown, so a key counts only in the frame it was pressed,
		/// whereas Unity's GetKey stays true while the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

		/// <summary>The start and the tests hand in this frame's touch; the mouse follows the first one.</summary>
		public static void SetTouch(Touch t)
		{
			touches.Add(t);
			if (touches.Count > 1) return;
			mousePosition = t.position;
			mouseDown = t.phase == TouchPhase.Began;
			mouseHeld = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			mouseUp = !mouseHeld;
		}
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		internal static void EndFrame() { touches.Clear(); keysDown.Clear(); mouseDown = mouseUp = false; }
		internal static void Reset() { EndFrame(); mouseHeld = false; mousePosition = Vector3.zero; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width = 320;
		public static int height = 480;
		public static float dpi = 160;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		public static bool fullScreen = true;
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WP8Player = 20 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath = System.IO.Path.GetTempPath();
		public static readonly List<string> openedUrls = new List<string>();
		/// <summary>The scene is loaded at the end of this frame by the start's scene descriptions.</summary>
		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		public static void Quit() { Engine.ApplicationQuit(); }
		public static void OpenURL(string url) { openedUrls.Add(url); }
	}

	public static class Resources
	{
		/// <summary>A blank object, not in the scene (there are no assets here).</summary>
		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static Object Load(string path, Type type)
		{
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = path };
			if (type == typeof(Material)) return new Material((Shader)null) { name = path };
			// Never returns null: a path with no asset still gives a blank object named after its
			// last segment ("ui/Button" gives "Button"), where Unity returns null.
			var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), false) { blank = true };
			return go;
		}
		public static void UnloadUnusedAssets() { }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static int GetInt(string key, int def = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : def; }
		public static float GetFloat(string key, float def = 0) { return values.TryGetValue(key, out object v) && v is float f ? f : def; }
		public static string GetString(string key, string def = "") { return values.TryGetValue(key, out object v) && v is string s ? s : def; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
		/// <summary>
		/// Does nothing here, so values live only in memory and are lost when the process ends;
		/// Unity writes them to storage.
		/// </summary>
		public static void Save() { }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Log?.WriteLine(message); }
		public static void LogWarning(object message) { Engine.Log?.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Engine.Log?.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Engine.Report(e); }
	}
}
