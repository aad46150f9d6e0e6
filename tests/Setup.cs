using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// Tests share the engine's static state (Time, Input, Screen, PlayerPrefs).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Setup
{
	[ModuleInitializer]
	internal static void Init()
	{
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "tests-playerprefs-" + Guid.NewGuid()));
	}

	/// <summary>
	/// Releases what an earlier test may have held, at 1024x768.
	/// </summary>
	internal static void ResetInput()
	{
		Screen.SetResolution(1024, 768, false);
		foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			Input.SetKey(key, false);
		Input.SetMouseButton(0, false);
		Input.SetMouseButton(1, false);
		Input.touches = new Touch[0];
	}
}
