// Stand-in for the screen, mouse and keyboard the engine would show and read: the start and tests list the texts showing,
// click them (pointer events as the engine's event system sends them), hover, hold keys and type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine {
	// A component whose text shows on screen (such as the NGUI label stand-in): TextScreen lists it.
	public interface ITextShown { string shownText { get; } }

	public static class TextScreen {
		static readonly Regex tags = new Regex(@"</?(color|b|i|size|material|quad)\b[^>]*>", RegexOptions.IgnoreCase);
		static GameObject hovered;

		internal static string StripTags(string s) { return tags.Replace(s, ""); }

		class Shown { public string text; public GameObject go; public Vector3 pos; }

		static List<Camera> Cameras() {
			return GameObject.AllComponents<Camera>(true).Where(c => c.enabled).OrderByDescending(c => c.depth).ToList();
		}

		// Every text showing now, top to bottom (screen y, through the top camera that draws its layer), then left to right.
		static List<Shown> Scan() {
			List<Camera> cams = Cameras();
			List<Shown> found = new List<Shown>();
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (go == null || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) {
					string t = null;
					if (c is TextMesh tm) {
						MeshRenderer r = go.GetComponent<MeshRenderer>();
						if (r == null || r.enabled) t = tm.richText ? StripTags(tm.text ?? "") : tm.text;
					}
					else if (c is UI.Text ut) { if (ut.enabled) t = StripTags(ut.text ?? ""); }
					else if (c is ITextShown s && (!(c is Behaviour b) || b.enabled)) t = StripTags(s.shownText ?? "");
					if (string.IsNullOrWhiteSpace(t)) continue;
					Camera cam = cams.FirstOrDefault(k => (k.cullingMask & (1 << go.layer)) != 0);
					Vector3 p = go.transform.position;
					found.Add(new Shown { text = t.Trim(), go = go, pos = cam != null ? cam.WorldToScreenPoint(p) : p });
				}
			}
			return found.OrderByDescending(s => s.pos.y).ThenBy(s => s.pos.x).ToList();
		}

		// The texts showing now, each once.
		public static List<string> Texts() { return Scan().Select(s => s.text).Distinct().ToList(); }

		// The live scene objects whose name holds the given text, with where they are: what a player would see drawn.
		public static List<string> Objects(string text) {
			return GameObject.all.Where(g => g != null && g.activeInHierarchy && g.name.Contains(text))
				.Select(g => g.name + " " + g.transform.position).ToList();
		}

		// Clicks the shown text equal to (or else containing) the given text: the mouse goes there, enters, presses and releases
		// (pointer down, up, click) and leaves. An object with no pointer handlers in its line of parents gets "OnClick" (NGUI style).
		public static bool Click(string text, int button = 0) {
			List<Shown> all = Scan();
			List<Shown> hits = all.Where(s => s.text == text).ToList();
			if (hits.Count == 0) hits = all.Where(s => s.text.Contains(text)).ToList();
			if (hits.Count == 0) return false;
			Shown hit = hits.FirstOrDefault(s => Chain(s.go).Any(g => g.components.Any(c => c is IEventSystemHandler)));
			// A text without handlers of its own is clicked where it shows: on its child that takes the pointer (a row's
			// background drawn under it), else what the cameras see at that point.
			GameObject go = hit != null ? hit.go : hits[0].go.GetComponentsInChildren<Transform>().Select(t => t.gameObject)
				.FirstOrDefault(g => g.components.Any(c => c is IEventSystemHandler)) ?? Under(hits[0].pos.x, hits[0].pos.y) ?? hits[0].go;
			hit = hit ?? hits[0];
			Input.mousePosition = new Vector3(hit.pos.x, hit.pos.y, 0f);
			Input.Hold(KeyCode.Mouse0 + button, 0f);
			PointerEventData data = new PointerEventData { button = (PointerEventData.InputButton)button, position = new Vector2(hit.pos.x, hit.pos.y), clickCount = 1 };
			SetHover(go, data);
			bool handled = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
			handled |= Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
			handled |= Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
			if (!handled) foreach (GameObject g in Chain(go)) if (Messages.Send(g, "OnClick", null)) break;
			SetHover(null, data);
			return true;
		}

		// Moves the mouse to a screen point and hovers what the cameras see there (the nearest collider a ray from the
		// top camera hits): pointer exit for what it leaves, pointer enter for what it comes to.
		public static void Hover(float x, float y) {
			Input.mousePosition = new Vector3(x, y, 0f);
			SetHover(Under(x, y), new PointerEventData { position = new Vector2(x, y) });
		}

		static GameObject Under(float x, float y) {
			foreach (Camera cam in Cameras()) {
				Rect r = cam.pixelRect;
				if (x < r.x || y < r.y || x > r.x + r.width || y > r.y + r.height) continue;
				Ray ray = cam.ScreenPointToRay(new Vector3(x, y, 0f));
				RaycastHit[] rh = Physics.RaycastAll(ray.origin, ray.direction, cam.farClipPlane, cam.cullingMask);
				if (rh.Length > 0) return rh.OrderBy(h => h.distance).First().collider.gameObject;
			}
			return null;
		}
		public static void MouseMove(float x, float y) { Hover(x, y); }

		// Holds a key (the engine's key names, e.g. "space", "left shift", "up", or KeyCode names) from the next frame for the seconds given.
		public static void KeyHold(string keyName, float seconds) { Input.Hold(Input.Key(keyName), seconds); }

		// Types text into Input.inputString over the next frames ("\n" ends a frame's piece and presses Return).
		public static void Type(string text) { Input.Type(text); }

		static List<GameObject> Chain(GameObject go) {
			List<GameObject> list = new List<GameObject>();
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
			return list;
		}

		// As the engine's event system: the object or its nearest parent with handlers of this kind gets the event on each of them.
		static bool Send<T>(GameObject go, Action<T> call) where T : class {
			foreach (GameObject g in Chain(go)) {
				List<T> hs = g.components.Where(c => c is T && (!(c is Behaviour b) || b.enabled)).Cast<T>().ToList();
				if (hs.Count == 0) continue;
				foreach (T h in hs) Call(call, h);
				return true;
			}
			return false;
		}

		// Enter and exit go to every object along the line of parents that the pointer comes to or leaves.
		static void SetHover(GameObject go, PointerEventData data) {
			if (hovered == go) return;
			List<GameObject> from = Chain(hovered), to = Chain(go);
			foreach (GameObject g in from.Except(to)) Send1<IPointerExitHandler>(g, h => h.OnPointerExit(data));
			hovered = go;
			foreach (GameObject g in to.Except(from)) Send1<IPointerEnterHandler>(g, h => h.OnPointerEnter(data));
		}
		static void Send1<T>(GameObject g, Action<T> call) where T : class {
			foreach (Component c in g.components.ToArray()) if (c is T h && (!(c is Behaviour b) || b.enabled)) Call(call, h);
		}
		// A handler's exception is logged and the event goes on, as in the engine.
		static void Call<T>(Action<T> call, T h) { try { call(h); } catch (Exception e) { Debug.LogError(e); } }
	}
}
