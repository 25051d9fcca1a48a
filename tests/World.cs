using System.Collections.Generic;
using System.Diagnostics;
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

	// Loads a zone as the Host Server menu does and hands back its script.
	public static T Load<T>(string inc_zone) where T : Component
	{
		MasterGame.mapID = inc_zone;
		MasterGame.ServerSetupZone();
		Run(0.2f);
		return MasterGame.zoneObject.GetComponent<T>();
	}

	static int clients;

	// A second process of the game joining the hosted one as a user would: its own settings folder, the commands on its
	// input; the lines it prints go into inc_out.
	public static Process Client(string inc_commands, List<string> inc_out)
	{
		var info = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Start.dll") + " connect-localhost:" + HostedGame.port) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		info.Environment["GAME_PREFS_DIR"] = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests-client-" + System.Environment.ProcessId + "-" + clients++)).FullName;
		Process p = Process.Start(info);
		p.OutputDataReceived += (o, e) => { if (e.Data != null) lock (inc_out) inc_out.Add(e.Data); };
		p.ErrorDataReceived += delegate { };
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		p.StandardInput.Write(inc_commands);
		p.StandardInput.Flush();
		return p;
	}

	public static string Out(List<string> inc_out) { lock (inc_out) return string.Join("\n", inc_out) + "\n"; }

	public static List<string> Screen() { return TextScreen.Texts(); }

	public static void Click(string text)
	{
		Assert.True(TextScreen.Click(text), "no text on screen: " + text);
		Run(0.1f);
	}
}
