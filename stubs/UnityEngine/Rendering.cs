// Stand-in for the engine's renderers, materials, shaders, meshes, textures and quality settings (UnityEngine): plain data, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		Material[] mats = new Material[0];
		[NonSerialized] bool[] own; // which materials this renderer copied for itself (Renderer.material); a copy of the object copies again
		public bool enabled { get; set; } = true;

		// A renderer without materials (prefab data holds none), or with empty slots, gets plain default materials, as missing art.
		Material[] Mats() {
			if (mats.Length == 0) mats = new Material[1];
			for (int i = 0; i < mats.Length; i++) if (mats[i] == null) mats[i] = new Material(Shader.Find("Standard")) { name = "Default-Material" };
			if (own == null || own.Length != mats.Length) own = new bool[mats.Length];
			return mats;
		}
		public Material sharedMaterial { get { return Mats()[0]; } set { mats = new[] { value }; own = new bool[1]; } }
		public Material[] sharedMaterials { get { return (Material[])Mats().Clone(); } set { mats = (Material[])value.Clone(); own = new bool[mats.Length]; } }
		// Reading material(s) gives this renderer its own copies of the shared ones, as the engine does; setting them sets the shared ones.
		public Material material { get { return Own(0); } set { sharedMaterial = value; } }
		public Material[] materials {
			get { for (int i = 0; i < Mats().Length; i++) Own(i); return (Material[])mats.Clone(); }
			set { sharedMaterials = value; }
		}
		Material Own(int i) {
			Mats();
			if (!own[i] && mats[i] != null) { mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" }; own[i] = true; }
			return mats[i];
		}

		// World bounds: the mesh's bounds (from a MeshFilter beside it) through this object's transform.
		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				Mesh m = f != null ? f.sharedMesh : null;
				if (m == null) return new Bounds(transform.position, Vector3.zero);
				Vector3 c = m.bounds.center, e = m.bounds.extents;
				Bounds w = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					w.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return w;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object {
		static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
		public static Shader Find(string name) {
			lock (known) {
				Shader s;
				if (!known.TryGetValue(name, out s)) known[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	public class Material : Object {
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		readonly HashSet<string> keywords = new HashSet<string>();
		int queue = -1;
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; queue = source.queue; CopyPropertiesFromMaterial(source); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public int renderQueue { get { return queue >= 0 ? queue : 2000; } set { queue = value; } }
		public void SetColor(string name, Color value) { props[name] = value; }
		// A colour never set reads white, the shaders' default tint.
		public Color GetColor(string name) { object v; return props.TryGetValue(name, out v) && v is Color ? (Color)v : new Color(1f, 1f, 1f, 1f); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public void SetInt(string name, int value) { props[name] = (float)value; }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
		public void CopyPropertiesFromMaterial(Material mat) {
			foreach (KeyValuePair<string, object> p in mat.props) props[p.Key] = p.Value;
			keywords.Clear(); keywords.UnionWith(mat.keywords);
		}
	}

	public class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		List<int[]> subs = new List<int[]> { new int[0] };
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return verts.Length; } }
		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
		public int[] triangles {
			get { List<int> all = new List<int>(); foreach (int[] s in subs) all.AddRange(s); return all.ToArray(); }
			set { subs = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; RecalculateBounds(); }
		}
		public int subMeshCount {
			get { return subs.Count; }
			set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
		}
		public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { subs[submesh] = (int[])triangles.Clone(); RecalculateBounds(); }
		public void Clear() {
			verts = new Vector3[0]; subs = new List<int[]> { new int[0] };
			normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; bounds = new Bounds();
		}
		public void RecalculateBounds() {
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
		// Each vertex gets the normalized sum of the normals of the triangles that use it.
		public void RecalculateNormals() {
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] s in subs)
				for (int i = 0; i + 2 < s.Length; i += 3) {
					Vector3 f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]).normalized;
					n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
		public void Optimize() { }
		internal Mesh Copy() {
			Mesh m = new Mesh { name = name + " Instance", verts = verts, bounds = bounds, normals = normals, uv = uv, colors = colors };
			m.subs = new List<int[]>(subs);
			return m;
		}
	}

	public class MeshFilter : Component {
		Mesh m;
		[NonSerialized] bool own; // the mesh is this filter's own (set through .mesh or copied on first read of .mesh)
		public Mesh sharedMesh { get { return m; } set { m = value; own = false; } }
		public Mesh mesh {
			get { if (m == null || !own) { m = m == null ? new Mesh() : m.Copy(); own = true; } return m; }
			set { m = value; own = true; }
		}
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
	public class Texture2D : Texture {
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public class RenderTexture : Texture {
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public static class Graphics {
		public static void DrawTexture(Rect screenRect, Texture texture) { }
	}

	public static class QualitySettings {
		public static int antiAliasing { get; set; }
	}
}

namespace UnityEngine.Rendering {
	public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}
