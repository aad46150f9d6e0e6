/*
 * After the camera renders, draws the level and then the GUI on top, each only if its component
 * exists on this GameObject and is enabled.
 */
using UnityEngine;

public class RenderManager : MonoBehaviour
{
	private LevelRenderer levelRenderer;
	private GameGuiManager guiRenderer;
	
	// Use this for initialization
	void Start ()
	{
		levelRenderer = GetComponent<LevelRenderer>();
		guiRenderer = GetComponent<GameGuiManager>();
	}
	
	void OnPostRender()
	{
		if(levelRenderer && levelRenderer.enabled)
			levelRenderer.Render();
		
		if(guiRenderer && guiRenderer.enabled)
			guiRenderer.Render();
	}

}
