// Stand-in for the engine's Input (UnityEngine): key and mouse-button state, mouse position and typed text, fed by TextScreen.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, float> holdLeft = new Dictionary<KeyCode, float>(); // seconds each held key has left
		static readonly List<KeyValuePair<KeyCode, float>> pending = new List<KeyValuePair<KeyCode, float>>(); // presses for the next frame
		static readonly Queue<string> typed = new Queue<string>(); // one piece of typed text a frame
		static string chars = "";
		static Vector3 mouse;

		static Input() { EngineLoop.BeforeFrame += Begin; EngineLoop.EndOfFrame += End; }

		public static Vector3 mousePosition { get { return mouse; } internal set { mouse = value; } }
		public static string inputString { get { return chars; } }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Key(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Key(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Key(name)); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		// The engine's key names ("a", "1", "space", "left shift", "up", "right ctrl", "mouse 0") or KeyCode names ("LeftArrow").
		internal static KeyCode Key(string name) {
			string n = name.Trim();
			if (n.Length == 1 && Enum.IsDefined(typeof(KeyCode), (int)char.ToLowerInvariant(n[0]))) return (KeyCode)char.ToLowerInvariant(n[0]);
			n = n.Replace(" ", "").ToLowerInvariant().Replace("ctrl", "control").Replace("cmd", "command");
			if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
			if (n == "enter") n = "return";
			KeyCode k;
			if (Enum.TryParse(n, true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		// Presses a key from the next frame on and keeps it down for the given seconds (at least one frame).
		internal static void Hold(KeyCode key, float seconds) { lock (pending) pending.Add(new KeyValuePair<KeyCode, float>(key, seconds)); }

		// Queues typed text: each piece up to and with a "\n" is one frame's inputString; "\n" also presses Return, "\b" Backspace.
		internal static void Type(string text) {
			lock (pending) {
				int start = 0;
				for (int i = 0; i < text.Length; i++)
					if (text[i] == '\n') { typed.Enqueue(text.Substring(start, i + 1 - start)); start = i + 1; }
				if (start < text.Length) typed.Enqueue(text.Substring(start));
			}
		}

		static void Press(KeyCode key, float seconds) {
			if (!held.Contains(key)) down.Add(key);
			held.Add(key);
			holdLeft[key] = seconds;
		}

		static void Begin() {
			lock (pending) {
				foreach (KeyCode k in new List<KeyCode>(holdLeft.Keys))
					if (holdLeft[k] <= 0f) { holdLeft.Remove(k); held.Remove(k); up.Add(k); }
				foreach (KeyValuePair<KeyCode, float> p in pending) Press(p.Key, p.Value);
				pending.Clear();
				if (typed.Count > 0) {
					chars = typed.Dequeue();
					if (chars.IndexOf('\n') >= 0) Press(KeyCode.Return, 0f);
					if (chars.IndexOf('\b') >= 0) Press(KeyCode.Backspace, 0f);
				}
			}
		}

		static void End() {
			lock (pending) {
				down.Clear(); up.Clear(); chars = "";
				foreach (KeyCode k in new List<KeyCode>(holdLeft.Keys)) holdLeft[k] -= Time.deltaTime;
			}
		}
	}
}
