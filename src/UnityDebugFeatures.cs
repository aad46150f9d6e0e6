/*
 * MonoBehaviour that only declares a supported-languages array and a paused flag.
 */
using UnityEngine;

public class UnityDebugFeatures : MonoBehaviour {
	
	private string[] supportedLanguages;
	private bool paused = false;

}
