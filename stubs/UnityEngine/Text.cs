// Stand-in for the engine's text (UnityEngine): TextMesh, Font, the text generator laying characters out plainly, and the clipboard.
using System.Collections.Generic;

namespace UnityEngine {
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public class Font : Object {
		Material mat;
		public Font() { }
		public Font(string name) { this.name = name; }
		public Material material { get { return mat ?? (mat = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" }); } set { mat = value; } }
	}

	public class TextMesh : Component {
		public string text = "";
		public Font font;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public int fontSize;
		public float characterSize = 1f, lineSpacing = 1f;
		public bool richText = true;
		public Color color = new Color(1f, 1f, 1f, 1f);
		public FontStyle fontStyle;
	}

	public struct CharacterInfo {
		public int index, advance, glyphWidth, glyphHeight;
	}

	public struct UIVertex {
		public Vector3 position, normal;
		public Color32 color;
		public Vector2 uv0;
	}

	public struct UILineInfo {
		public int startCharIdx;
		public int height;
		public float topY;
	}

	public struct TextGenerationSettings {
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing, scaleFactor;
		public bool richText;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents, pivot;
	}

	// Lays text out in a fixed-width grid: each character is fontSize/2 wide and a line fontSize high (times lineSpacing),
	// lines wrap at spaces within the extents' width when asked, and each character but line breaks gets a quad of 4 vertices.
	public class TextGenerator {
		readonly List<UIVertex> v = new List<UIVertex>();
		readonly List<UILineInfo> l = new List<UILineInfo>();
		public IList<UIVertex> verts { get { return v; } }
		public IList<UILineInfo> lines { get { return l; } }
		public int vertexCount { get { return v.Count; } }
		public int lineCount { get { return l.Count; } }
		public int characterCount { get; private set; }

		public bool Populate(string str, TextGenerationSettings s) {
			v.Clear(); l.Clear();
			string text = (s.richText ? TextScreen.StripTags(str ?? "") : str ?? "").Replace("\r", "");
			characterCount = text.Length;
			float size = s.fontSize > 0 ? s.fontSize : 14, cw = size * 0.5f, lh = size * (s.lineSpacing > 0f ? s.lineSpacing : 1f);
			int max = s.horizontalOverflow == HorizontalWrapMode.Wrap && s.generationExtents.x >= cw ? (int)(s.generationExtents.x / cw) : int.MaxValue;
			List<KeyValuePair<int, string>> rows = new List<KeyValuePair<int, string>>(); // start index, characters
			int at = 0;
			foreach (string line in text.Split('\n')) {
				string rest = line; int start = at;
				while (rest.Length > max) {
					int cut = rest.LastIndexOf(' ', max);
					if (cut <= 0) cut = max; else cut++;
					rows.Add(new KeyValuePair<int, string>(start, rest.Substring(0, cut)));
					start += cut; rest = rest.Substring(cut);
				}
				rows.Add(new KeyValuePair<int, string>(start, rest));
				at += line.Length + 1;
			}
			int col = (int)s.textAnchor % 3, row = (int)s.textAnchor / 3;
			Vector2 e = s.generationExtents;
			float left = -s.pivot.x * e.x, bottom = -s.pivot.y * e.y, blockH = rows.Count * lh;
			float top = row == 0 ? bottom + e.y : row == 1 ? bottom + (e.y + blockH) / 2f : bottom + blockH;
			Color32 c = s.color;
			foreach (KeyValuePair<int, string> r in rows) {
				float w = r.Value.Length * cw, x = col == 0 ? left : col == 1 ? left + (e.x - w) / 2f : left + e.x - w;
				l.Add(new UILineInfo { startCharIdx = r.Key, height = (int)lh, topY = top });
				for (int i = 0; i < r.Value.Length; i++, x += cw) {
					// Each quad spans the whole texture here (uv 0 to 1), unlike Unity, which maps
					// it to the character's glyph in the font texture.
					v.Add(new UIVertex { position = new Vector3(x, top, 0f), color = c, uv0 = new Vector2(0f, 1f) });
					v.Add(new UIVertex { position = new Vector3(x + cw, top, 0f), color = c, uv0 = new Vector2(1f, 1f) });
					v.Add(new UIVertex { position = new Vector3(x + cw, top - lh, 0f), color = c, uv0 = new Vector2(1f, 0f) });
					v.Add(new UIVertex { position = new Vector3(x, top - lh, 0f), color = c, uv0 = new Vector2(0f, 0f) });
				}
				top -= lh;
			}
			return true;
		}
	}

	public class GUIUtility {
		/// <summary>
		/// Only a string kept in memory here, unlike Unity, where it reads and writes the system
		/// clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}
}
