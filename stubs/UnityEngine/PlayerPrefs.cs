// Stand-in for the engine's PlayerPrefs (UnityEngine): settings kept in <folder>/prefs.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
	// Folder of prefs.json: set before first use, else env GAME_PREFS_DIR, else <app folder>/prefs.
	public static string folder;
	static Dictionary<string, string> prefs;	// key -> "i:5", "f:0.5", "s:text"

	static Dictionary<string, string> Prefs
	{
		get {
			if (prefs != null) return prefs;
			folder ??= Environment.GetEnvironmentVariable("GAME_PREFS_DIR") ?? Path.Combine(AppContext.BaseDirectory, "prefs");
			string file = Path.Combine(folder, "prefs.json");
			prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
			return prefs;
		}
	}

	static string Get(string key, char kind) => Prefs.TryGetValue(key, out var v) && v[0] == kind ? v.Substring(2) : null;

	public static string GetString(string key) => GetString(key, "");
	public static string GetString(string key, string defaultValue) => Get(key, 's') ?? defaultValue;
	public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
	public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
	public static void SetString(string key, string value) => Prefs[key] = "s:" + value;
	public static void SetInt(string key, int value) => Prefs[key] = "i:" + value.ToString(CultureInfo.InvariantCulture);
	public static void SetFloat(string key, float value) => Prefs[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture);
	public static bool HasKey(string key) => Prefs.ContainsKey(key);
	public static void DeleteKey(string key) => Prefs.Remove(key);

	public static void Save()
	{
		if (prefs == null) return;
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "prefs.json"), JsonSerializer.Serialize(prefs));
	}
}
