/*
 * Chooses texture resolutions for tiles and artifacts from the screen's longer side, computing
 * them once on the first read of either property and caching them.
 */
using UnityEngine;

// static Ersatz für Unity Start() Methode, die am ersten Render Frame aufgerufen wird
// (bei Start() versagt die Screen-Resolution...)
public static class ResolutionManager
{
	private static bool initialized;
	private static int tileResolution;
	private static int artifactResolution;
	
	public static int TileResolution {
		get {
			// Runs once, so screen size changes after the first access are not picked up.
			if(!initialized)
				initialize();
			
			return tileResolution;
		}
	}
	
	public static int ArtifactResolution {
		get {
			if(!initialized)
				initialize();
			
			return artifactResolution;
		}
	}
	
	private static void initialize()
	{
		float res = Mathf.Max(Screen.width, Screen.height);
		float tileSize = 1.875f; // Width in game units
		
		float tilesPerScreenWidth = res / tileSize;
		
		Debug.Log ("Available VRAM: " + SystemInfo.graphicsMemorySize + " MB");
		
		// Example: a 1920-pixel side gives 1920 / 1.875 = 1024, above 767, so tiles 1024 and
		// artifacts 512; a 1280-pixel side gives about 683, so 512 and 256.
		if(tilesPerScreenWidth > 767f) {
			Debug.Log ("Using Tiles1024, Artifacts512");
			tileResolution = 1024;
			artifactResolution = 512;
		} else if(tilesPerScreenWidth > 383f) {
			Debug.Log ("Using Tiles512, Artifacts256");
			tileResolution = 512;
			artifactResolution = 256;
		} else {
			Debug.Log ("Using Tiles256, Artifacts128");
			tileResolution = 256;
			artifactResolution = 128;
		}
		
		initialized = true;
	}
}
