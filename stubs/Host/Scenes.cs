// Stands in for the Unity scenes: one game object with the components of a scene and their
// inspector values.
using UnityEngine;

public static class Scenes
{
	public static GameObject Game(bool debugAds)
	{
		Engine.Clear();
		LevelElement.elements.Clear();
		GameObject scene = new GameObject("Game");
		scene.AddComponent<GameController>();
		scene.AddComponent<GameGuiManager>(gui =>
		{
			gui.transparentMaterial = new Material();
			gui.opaqueMaterial = new Material();
			gui.tutorialMaterial = new Material();
			gui.debugAds = debugAds;
		});
		addLevel(scene);
		return scene;
	}

	public static GameObject Editor()
	{
		Engine.Clear();
		LevelElement.elements.Clear();
		GameObject scene = new GameObject("Editor");
		addLevel(scene);
		scene.AddComponent<LevelEditorController>(editor => editor.SelectionBackground = new Texture2D(1, 1, TextureFormat.ARGB32, false));
		return scene;
	}

	/// <summary>
	/// The level, the hero, the boulder and their renderers, as both scenes hold them.
	/// </summary>
	private static void addLevel(GameObject scene)
	{
		scene.AddComponent<LevelLogic>();
		scene.AddComponent<PlayerLogic>(player => player.jumpSounds = new AudioClip[0]);
		scene.AddComponent<BoulderLogic>();
		scene.AddComponent<LevelRenderer>(renderer =>
		{
			renderer.transparentMaterial = new Material();
			renderer.opaqueMaterial = new Material();
			renderer.ForegroundTextureIDs = new[] { 0 };
			renderer.BackgroundTextureIDs = new[] { 0 };
			renderer.ItemTextureIDs = new[] { 0 };
		});
		scene.AddComponent<RenderManager>();
		scene.AddComponent<AudioSource>();
	}
}
