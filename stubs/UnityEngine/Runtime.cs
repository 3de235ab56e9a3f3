// Stand-in for the Unity engine's static services: Time, Input, Application, Debug, Screen,
// Resources and LayerMask, with the values of a desktop development build.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		internal static float levelLoadTime;

		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

		internal static void Reset()
		{
			time = deltaTime = realtimeSinceStartup = levelLoadTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}

	public enum KeyCode
	{
		None, Space, Return, Escape,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>What the host pressed for this frame.</summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		internal static readonly List<Touch> touchList = new List<Touch>();

		/// <summary>
		/// GetKeyDown reads the same set as GetKey in this stub, so it stays true for as long as
		/// the host keeps the key in that set, unlike Unity, where it is true only in the frame the
		/// key went down.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
		public static bool GetKey(KeyCode key) { return pressed.Contains(key); }
		public static Touch[] touches { get { return touchList.ToArray(); } }
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, IPhonePlayer, Android }

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }

		public static void LoadLevel(string name) { Engine.RequestLevel(name); }

		/// <summary>
		/// This stub only prints the address, where Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("Opening " + url); }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }

		/// <summary>Pauses the editor in Unity; there is no editor here.</summary>
		public static void Break() { }
	}

	public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
		public static ScreenOrientation orientation;
	}

	public static class Resources
	{
		public static Object Load(string path, Type type) { return Engine.LoadResource(path, type); }
	}

	public static class LayerMask
	{
		static readonly string[] names = new string[32];

		static LayerMask() { names[0] = "Default"; }

		/// <summary>The host names its layers, as a project's tag manager does.</summary>
		public static void SetLayerName(int layer, string name) { names[layer] = name; }

		public static int NameToLayer(string name) { return Array.IndexOf(names, name); }

		internal static void Reset()
		{
			Array.Clear(names, 0, names.Length);
			names[0] = "Default";
		}
	}
}
