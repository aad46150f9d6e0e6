// Stands in for the Unity engine: input that the host or a test sets, and the screen size.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		/// <summary>
		/// A is 0 in this stub, unlike Unity, where KeyCode.None is 0 and KeyCode.A is 97.
		/// </summary>
		A,
		G,
		S,
		Delete,
		Insert,
		LeftShift,
		RightShift
	}

	public struct Touch
	{
		public Vector2 position;
	}

	/// <summary>
	/// Down and up edges compare the state with the one at the end of the previous frame.
	/// </summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
		private static readonly bool[] buttons = new bool[3];
		private static readonly bool[] previousButtons = new bool[3];

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				keys.Add(key);
			else
				keys.Remove(key);
		}

		public static void SetMouseButton(int button, bool down)
		{
			buttons[button] = down;
		}

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !previousKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && previousKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttons[button] && !previousButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return !buttons[button] && previousButtons[button]; }

		internal static void EndFrame()
		{
			previousKeys.Clear();
			previousKeys.UnionWith(keys);
			buttons.CopyTo(previousButtons, 0);
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;

		/// <summary>
		/// The size changes at once in this stub, unlike Unity, which applies a new resolution only
		/// when the current frame has finished.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}
}
