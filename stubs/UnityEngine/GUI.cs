// Stands in for the Unity engine: the immediate-mode GUI. GUI coordinates have y down from the top
// of the screen. Labels and buttons drawn in a frame are kept, so the host can show them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		private static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		private static readonly Stack<Rect> clips = new Stack<Rect>();

		/// <summary>
		/// "label: text" and "button: text" lines of the current frame.
		/// </summary>
		public static readonly List<string> Drawn = new List<string>();

		internal static void BeginFrame()
		{
			Drawn.Clear();
			offsets.Clear();
			clips.Clear();
		}

		private static Vector2 mouse
		{
			get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
		}

		/// <summary>
		/// The mouse in the coordinates of the open scroll view; false when it lies outside the view.
		/// </summary>
		private static bool localMouse(out Vector2 local)
		{
			local = mouse;
			if (clips.Count == 0)
				return true;
			if (!clips.Peek().Contains(local))
				return false;
			local = local - new Vector2(clips.Peek().x, clips.Peek().y) + offsets.Peek();
			return true;
		}

		/// <summary>
		/// The rect's centre on the screen, in pixels with y up as Input.mousePosition.
		/// </summary>
		private static string at(Rect position)
		{
			Vector2 centre = new Vector2(position.x + position.width / 2, position.y + position.height / 2);
			if (clips.Count > 0)
				centre = centre + new Vector2(clips.Peek().x, clips.Peek().y) - offsets.Peek();
			return " at " + (int)centre.x + " " + (int)(Screen.height - centre.y);
		}

		public static void Label(Rect position, string text)
		{
			Drawn.Add("label: " + text + at(position));
		}

		public static void Box(Rect position, string text)
		{
		}

		/// <summary>
		/// True when a click of this frame lies in the rect.
		/// </summary>
		public static bool Button(Rect position, string text)
		{
			Drawn.Add("button: " + text + at(position));
			Vector2 local;
			return Input.GetMouseButtonDown(0) && localMouse(out local) && position.Contains(local);
		}

		/// <summary>
		/// Follows the mouse while the left button is held inside the rect.
		/// </summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			Vector2 local;
			if (Input.GetMouseButton(0) && localMouse(out local) && position.Contains(local))
				return leftValue + (local.x - position.x) / position.width * (rightValue - leftValue);
			return value;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			clips.Push(position);
			offsets.Push(scrollPosition);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			clips.Pop();
			offsets.Pop();
		}

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
	}

	public class GUILayoutOption
	{
	}

	/// <summary>
	/// Layout is not computed: a button is pressed by its label, through Click.
	/// </summary>
	public static class GUILayout
	{
		internal static string clicked;

		/// <summary>
		/// Presses the button of that label in the next frame.
		/// </summary>
		public static void Click(string label)
		{
			clicked = label;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.Drawn.Add("label: " + text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUI.Drawn.Add("button: " + text);
			if (clicked != text)
				return false;
			clicked = null;
			return true;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
	}
}
