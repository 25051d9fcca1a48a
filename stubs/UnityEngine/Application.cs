// Stand-in for the engine's Application (UnityEngine): platform, frame rate settings, quit.
using System;

namespace UnityEngine;

public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13, WebGLPlayer = 17 }

public static class Application
{
	public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
		: OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
	public static bool runInBackground { get; set; }
	public static int targetFrameRate { get; set; } = -1;
	public static void ExternalEval(string script) { }	// browser page script: there is no page
	public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
	public static void Quit() { Messages.Broadcast("OnApplicationQuit"); Environment.Exit(0); }
}
