// Stand-in for cInput (the key-rebinding input manager): named keys (primary/secondary KeyCode names) and axes
// read through the engine's Input; ChangeKey scans for the next key pressed; bindings kept in PlayerPrefs ("cInput_<name>").
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	class Binding { public string name, prim, sec, defPrim, defSec; }

	static readonly List<Binding> keys = new List<Binding>();
	static readonly Dictionary<string, Binding> byName = new Dictionary<string, Binding>();
	static readonly Dictionary<string, string[]> axes = new Dictionary<string, string[]>();
	static Binding scanTarget;
	static int scanSlot;
	static bool armed;
	static cInputScanner scanner;	// made with the first key, so its Update runs before the menus' (which see the scan end)

	// True from ChangeKey until the next key press is bound (Escape cancels).
	public static bool scanning { get; private set; }

	// Defines a key with its default bindings; a binding saved earlier wins over the defaults.
	public static void SetKey(string name, string primary, string secondary = "")
	{
		Binding b;
		if (scanner == null) scanner = new GameObject("cInput").AddComponent<cInputScanner>();
		if (!byName.TryGetValue(name, out b)) {
			b = new Binding { name = name };
			keys.Add(b);
			byName[name] = b;
		}
		b.defPrim = b.prim = primary ?? string.Empty;
		b.defSec = b.sec = secondary ?? string.Empty;
		string saved = PlayerPrefs.GetString("cInput_" + name);
		int bar = saved.IndexOf('|');
		if (bar >= 0) {
			b.prim = saved.Substring(0, bar);
			b.sec = saved.Substring(bar + 1);
		}
	}

	// An axis reads -1 while the negative key is held, +1 for the positive one (both named keys set with SetKey).
	public static void SetAxis(string name, string negative, string positive)
	{
		axes[name] = new string[] { negative, positive };
	}

	public static bool GetKey(string name) { return Read(name, false); }
	public static bool GetKeyDown(string name) { return Read(name, true); }

	public static float GetAxisRaw(string name)
	{
		string[] a;
		if (!axes.TryGetValue(name, out a)) return 0f;
		return (GetKey(a[1]) ? 1f : 0f) - (GetKey(a[0]) ? 1f : 0f);
	}

	// input 0 is the key's name, 1 the primary binding, 2 the secondary one.
	public static string GetText(string name, int input = 1)
	{
		Binding b;
		return byName.TryGetValue(name, out b) ? Text(b, input) : string.Empty;
	}

	public static string GetText(int index, int input)
	{
		return index >= 0 && index < keys.Count ? Text(keys[index], input) : string.Empty;
	}

	public static void ChangeKey(int index, int input)
	{
		if (index < 0 || index >= keys.Count || (input != 1 && input != 2)) return;
		scanTarget = keys[index];
		scanSlot = input;
		armed = false;
		scanning = true;
	}

	public static void ResetInputs()
	{
		foreach (Binding b in keys) {
			b.prim = b.defPrim;
			b.sec = b.defSec;
			Save(b);
		}
		PlayerPrefs.Save();
	}

	static string Text(Binding b, int input)
	{
		string s = input == 0 ? b.name : input == 2 ? b.sec : b.prim;
		return s == string.Empty ? "None" : s;
	}

	static bool Read(string name, bool down)
	{
		Binding b;
		if (scanning || !byName.TryGetValue(name, out b)) return false;
		return Held(b.prim, down) || Held(b.sec, down);
	}

	static bool Held(string keyName, bool down)
	{
		KeyCode k;
		if (string.IsNullOrEmpty(keyName) || !Enum.TryParse(keyName, out k) || k == KeyCode.None) return false;
		return down ? Input.GetKeyDown(k) : Input.GetKey(k);
	}

	static void Save(Binding b)
	{
		PlayerPrefs.SetString("cInput_" + b.name, b.prim + "|" + b.sec);
	}

	// Runs each frame while scanning: once every key is up (so the click that asked is not bound), the next key pressed is.
	internal static void Scan()
	{
		if (!scanning) return;
		if (!armed) {
			armed = true;
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) if (k != KeyCode.None && Input.GetKey(k)) armed = false;
			return;
		}
		foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) {
			if (k == KeyCode.None || !Input.GetKeyDown(k)) continue;
			if (k != KeyCode.Escape) {
				if (scanSlot == 2) scanTarget.sec = k.ToString(); else scanTarget.prim = k.ToString();
				Save(scanTarget);
				PlayerPrefs.Save();
			}
			scanning = false;
			return;
		}
	}
}

internal class cInputScanner : MonoBehaviour
{
	void Update() { cInput.Scan(); }
}
