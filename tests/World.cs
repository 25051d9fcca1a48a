using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One running game for all the tests: the start's scene, its own prefs folder, frames stepped by hand.
/// </summary>
public static class World
{
	static bool built;

	public static void Ensure()
	{
		if (built) return;
		built = true;
		PlayerPrefs.folder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId);
		Directory.CreateDirectory(PlayerPrefs.folder);
		Scene.Build(null);
		Run(0.5f);
	}

	public static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += 1f / 60f) EngineLoop.RunFrame(1f / 60f);
	}

	// Runs frames (in real time, for replies from other processes) until the condition holds or the time is up.
	public static bool RunUntil(System.Func<bool> inc_done, float inc_seconds = 10f)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!inc_done()) {
			if (clock.Elapsed.TotalSeconds > inc_seconds) return false;
			EngineLoop.RunFrame(1f / 60f);
			System.Threading.Thread.Sleep(5);
		}
		return true;
	}

	public static List<string> Screen() { return TextScreen.Texts(); }

	public static void Click(string text)
	{
		Assert.True(TextScreen.Click(text), "no text on screen: " + text);
		Run(0.1f);
	}
}
