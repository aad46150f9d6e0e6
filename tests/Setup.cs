using System;
using System.IO;
using System.Runtime.CompilerServices;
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
}
