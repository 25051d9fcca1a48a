// Stand-in for the engine's Time (UnityEngine): game time advanced by EngineLoop.RunFrame.
using System.Diagnostics;

namespace UnityEngine;

public static class Time
{
	internal static double now, fixedNow;
	internal static float delta;
	internal static bool inFixed;	// during FixedUpdate, time and deltaTime are the fixed step's
	static readonly Stopwatch clock = Stopwatch.StartNew();

	internal static double timeD => inFixed ? fixedNow : now;
	public static float time => (float)timeD;
	public static float deltaTime => inFixed ? fixedDeltaTime : delta;
	public static float fixedDeltaTime { get; set; } = 0.02f;
	public static float timeScale { get; set; } = 1f;
	public static int frameCount { get; internal set; }
	public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
}
