using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the main scene's root objects and runs the engine stand-in's loop in real time, taking
/// commands on standard input: screen, objects TEXT, click TEXT, key NAME [SECONDS], type TEXT (\\n Return, \\b Backspace), mouse X Y,
/// wait SECONDS, quit.
/// The master service's address comes from the launch parameter master=URL or the environment variable MASTER_URL.
/// </summary>
public static class Program
{
	const float frameTime = 1f / 60f;

	public static int Main(string[] args)
	{
		string master = Environment.GetEnvironmentVariable("MASTER_URL");
		foreach (string a in args) if (a.StartsWith("master=")) master = a.Substring(7);
		Scene.Build(master);

		var commands = new BlockingCollection<string>();
		var reader = new Thread(() => { string l; while ((l = Console.ReadLine()) != null) commands.Add(l); }) { IsBackground = true };
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double next = 0, waitUntil = 0;
		while (true)
		{
			while (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryTake(out string line))
			{
				string[] words = line.Trim().Split(' ', 2);
				string rest = words.Length > 1 ? words[1] : "";
				try
				{
					switch (words[0])
					{
						case "": break;
						case "screen": foreach (string t in TextScreen.Texts()) Console.WriteLine(t); Console.WriteLine("--"); break;
						case "objects": foreach (string o in TextScreen.Objects(rest)) Console.WriteLine(o); Console.WriteLine("--"); break;
						case "click": if (!TextScreen.Click(rest)) Console.WriteLine("no such text: " + rest); break;
						case "key": { string[] k = rest.Split(' '); TextScreen.KeyHold(k[0], k.Length > 1 ? Num(k[1]) : 0.1f); } break;
						case "type": TextScreen.Type(rest.Replace("\\n", "\n").Replace("\\b", "\b")); break;
						case "mouse": { string[] m = rest.Split(' '); TextScreen.MouseMove(Num(m[0]), Num(m[1])); } break;
						case "wait": waitUntil = clock.Elapsed.TotalSeconds + Num(rest); break;
						case "quit": PlayerPrefs.Save(); return 0;
						default: Console.WriteLine("unknown command: " + words[0]); break;
					}
				}
				catch (Exception e) { Console.WriteLine("error: " + e.Message); }
				Console.Out.Flush();
			}
			double now = clock.Elapsed.TotalSeconds;
			if (now < next) { Thread.Sleep(Math.Max(0, (int)((next - now) * 1000))); continue; }
			next = Math.Max(next + frameTime, now);
			EngineLoop.RunFrame(frameTime);
		}
	}

	static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
