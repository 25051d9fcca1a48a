// Stand-in for the engine's Debug (UnityEngine): log lines go to standard error while logger.logEnabled.
using System;

namespace UnityEngine;

public static class Debug
{
	public static Logger logger { get; } = new Logger();
	public static void Log(object message) { if (logger.logEnabled) Console.Error.WriteLine(message); }
	public static void LogWarning(object message) { if (logger.logEnabled) Console.Error.WriteLine("Warning: " + message); }
	public static void LogError(object message) { if (logger.logEnabled) Console.Error.WriteLine("Error: " + message); }
}

public class Logger
{
	public bool logEnabled = true;
}
