// Stands in for the Unity player: runs a scene's frames at 60 per second and takes typed input,
// one command a line; `show` prints what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public class Commands
{
	/// <summary>
	/// Frames always last 1/60 s here, where the Unity player's Time.deltaTime follows the real
	/// time each frame took.
	/// </summary>
	public const float FrameTime = 1f / 60f;

	public readonly GameObject Scene;
	private readonly TextWriter output;

	public Commands(GameObject scene, TextWriter output)
	{
		Scene = scene;
		this.output = output;
	}

	public void Frame()
	{
		Engine.Step(FrameTime);
	}

	public void Wait(float seconds)
	{
		// Time moves only in whole frames: wait 0.5 runs 30 frames, while wait 0.005 gives 0.3,
		// which rounds to no frame at all.
		for (int i = 0; i < (int)Math.Round(seconds / FrameTime); i++)
			Frame();
	}

	private static float number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Runs one command; every input command runs a frame, so that the scripts see its edge.
	/// </summary>
	public void Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2);
		string[] args = words.Length > 1 ? words[1].Split(' ') : new string[0];
		switch (words[0])
		{
			case "":
			case "#":
				return;
			case "wait":
				Wait(number(args[0]));
				return;
			case "click":
			case "rightclick":
				int button = words[0] == "click" ? 0 : 1;
				Input.mousePosition = new Vector3(number(args[0]), number(args[1]), 0);
				Input.SetMouseButton(button, true);
				Frame();
				Input.SetMouseButton(button, false);
				break;
			case "move":
				Input.mousePosition = new Vector3(number(args[0]), number(args[1]), 0);
				break;
			case "down":
				Input.mousePosition = new Vector3(number(args[0]), number(args[1]), 0);
				Input.SetMouseButton(0, true);
				break;
			case "up":
				Input.SetMouseButton(0, false);
				break;
			case "press":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0]), true);
				break;
			case "release":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0]), false);
				break;
			case "tap":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0]), true);
				Frame();
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0]), false);
				break;
			case "touch":
				Input.touches = new[] { new Touch { position = new Vector2(number(args[0]), number(args[1])) } };
				break;
			case "untouch":
				Input.touches = new Touch[0];
				break;
			case "screen":
				Screen.SetResolution((int)number(args[0]), (int)number(args[1]), false);
				break;
			case "button":
				GUILayout.Click(words[1]);
				break;
			case "show":
				Show();
				return;
			default:
				output.WriteLine("unknown command: " + line);
				return;
		}
		Frame();
	}

	private static object field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	public void Show()
	{
		GameGuiManager gui = Scene.GetComponent<GameGuiManager>();
		LevelEditorController editor = Scene.GetComponent<LevelEditorController>();
		PlayerLogic player = Scene.GetComponent<PlayerLogic>();
		LevelLogic level = Scene.GetComponent<LevelLogic>();
		LevelRenderer renderer = Scene.GetComponent<LevelRenderer>();
		if (gui != null)
		{
			output.WriteLine("gui: " + gui.State);
			// Reading the private page stands in for looking at the screen.
			showElement((GuiElement)field(gui, "page"), "  ");
		}
		if (editor != null)
		{
			foreach (string drawn in GUI.Drawn)
				output.WriteLine("  " + drawn);
			LevelElement chosen = (LevelElement)field(editor, "selectedElement");
			output.WriteLine("editor: layer " + field(editor, "currentLayer") + ", element " + (chosen == null ? "none" : chosen.name)
				+ ", selection " + field(editor, "selectedStartColumn") + " to " + field(editor, "selectedEndColumn"));
		}
		output.WriteLine(string.Format(CultureInfo.InvariantCulture, "hero: {0} at {1:0.00}, {2:0.00}", player.state, player.position.x, player.position.y));
		output.WriteLine(string.Format(CultureInfo.InvariantCulture, "boulder: {0} at {1:0.00}, scroll {2:0.00}",
			Scene.GetComponent<BoulderLogic>().state, renderer.boulderPosition.x, renderer.scrollX));
		output.WriteLine("level: " + (editor != null ? editor.level : level.LevelId) + ", length " + level.Length + ", goal " + level.Goal);
	}

	/// <summary>
	/// A visible element with a text or a named texture, and where on the screen (in pixels, y up)
	/// its centre lies.
	/// </summary>
	private void showElement(GuiElement element, string indent)
	{
		if (!element.Visible)
			return;
		string what = null;
		TextGuiContent text = element.Content as TextGuiContent;
		TextureGuiContent texture = element.Content as TextureGuiContent;
		if (text != null && !string.IsNullOrEmpty(text.Text))
			what = (element.Name == null ? "" : element.Name + " ") + "\"" + text.Text.Replace("\n", "\\n") + "\"";
		else if (element.Name != null && texture != null && texture.Texture != null)
			what = element.Name + " [" + texture.Texture.name + "]";
		if (what != null)
		{
			Vector3 centre = element.Transform.MultiplyPoint3x4(new Vector3(0.5f, 0.5f, 0));
			output.WriteLine(indent + what + " at " + (int)(centre.x * Screen.width) + " " + (int)(centre.y * Screen.height));
		}
		foreach (GuiElement child in element.Children)
			showElement(child, indent);
	}
}
