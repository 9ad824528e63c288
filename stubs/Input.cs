// Stand-in for the Unity engine's Input: keys, buttons, mouse buttons and axes held in the current
// frame, which the host sets before each frame. Unity itself does not run here.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None, Space, LeftShift, Alpha1, Alpha2, C, E, G, S, W, X }

	public static class Input
	{
		// The names held in the coming frame: KeyCode names, button names, "Mouse0" to "Mouse2".
		public static HashSet<string> Held = new HashSet<string>();
		public static Dictionary<string, float> Axes = new Dictionary<string, float>();
		static HashSet<string> current = new HashSet<string>();
		static HashSet<string> previous = new HashSet<string>();

		internal static void Clear()
		{
			Held.Clear();
			Axes.Clear();
			current.Clear();
			previous.Clear();
		}

		internal static void BeginFrame()
		{
			previous = current;
			current = new HashSet<string>(Held);
		}

		static bool Down(string name) { return current.Contains(name) && !previous.Contains(name); }

		public static bool GetKey(KeyCode key) { return current.Contains(key.ToString()); }
		public static bool GetKeyDown(KeyCode key) { return Down(key.ToString()); }
		public static bool GetButton(string name) { return current.Contains(name); }
		public static bool GetMouseButtonDown(int button) { return Down("Mouse" + button); }

		public static float GetAxis(string name)
		{
			float v;
			return Axes.TryGetValue(name, out v) ? v : 0;
		}
	}
}

namespace UnityStandardAssets.CrossPlatformInput
{
	// Replacement for the Standard Assets' CrossPlatformInputManager: virtual buttons and axes that
	// on-screen controls set. A press or release counts in the frame that follows the call.
	public static class CrossPlatformInputManager
	{
		static Dictionary<string, int> pressedFrame = new Dictionary<string, int>();
		static Dictionary<string, int> releasedFrame = new Dictionary<string, int>();
		static HashSet<string> held = new HashSet<string>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		internal static void Clear()
		{
			pressedFrame.Clear();
			releasedFrame.Clear();
			held.Clear();
			axes.Clear();
		}

		public static void SetButtonDown(string name)
		{
			held.Add(name);
			pressedFrame[name] = UnityEngine.Time.frameCount + 1;
		}

		public static void SetButtonUp(string name)
		{
			held.Remove(name);
			releasedFrame[name] = UnityEngine.Time.frameCount + 1;
		}

		public static void SetAxis(string name, float value)
		{
			axes[name] = value;
		}

		public static bool GetButton(string name) { return held.Contains(name); }
		public static bool GetButtonDown(string name) { return InFrame(pressedFrame, name); }
		public static bool GetButtonUp(string name) { return InFrame(releasedFrame, name); }

		static bool InFrame(Dictionary<string, int> frames, string name)
		{
			int f;
			return frames.TryGetValue(name, out f) && f == UnityEngine.Time.frameCount;
		}

		public static float GetAxis(string name)
		{
			float v;
			return axes.TryGetValue(name, out v) ? v : 0;
		}
	}
}
