// Stand-in for FlyingText3D (the 3D text-mesh asset: global FlyingText, namespace FlyingText3D): builds GameObjects
// carrying the text in a TextMesh (so the text screen shows it), with one placed object per letter where letters are asked for.
using System.Collections.Generic;
using UnityEngine;

namespace FlyingText3D
{
	public enum Justify { Left, Center, Right }
	public enum ColliderType { None, Box, ConvexHull, Mesh }
}

public static class FlyingText
{
	public static int defaultFont = 0;
	public static float defaultLetterSpacing = 1.0f;
	public static float defaultLineSpacing = 1.0f;
	public static FlyingText3D.Justify defaultJustification = FlyingText3D.Justify.Left;
	public static TextAnchor anchor = TextAnchor.UpperLeft;
	public static FlyingText3D.ColliderType colliderType = FlyingText3D.ColliderType.None;
	public static bool verticalLayout = false;

	// One object holding the whole text.
	public static GameObject GetObject(string text, Material material = null, Material edgeMaterial = null, float size = 1f, float extrudeDepth = 0.25f, int resolution = 5)
	{
		GameObject ob = new GameObject(text);
		TextMesh tm = ob.AddComponent<TextMesh>();
		tm.anchor = anchor;
		tm.text = text;
		ob.AddComponent<MeshFilter>();
		MeshRenderer r = ob.AddComponent<MeshRenderer>();
		if (material != null) r.material = material;
		return ob;
	}

	// A parent holding the text, with one child object per letter.
	public static GameObject GetObjects(string text, Material material = null, Material edgeMaterial = null, float size = 1f, float extrudeDepth = 0.25f, int resolution = 5)
	{
		GameObject parent = new GameObject(text);
		TextMesh tm = parent.AddComponent<TextMesh>();
		tm.anchor = anchor;
		tm.text = text;
		foreach (GameObject letter in Letters(text, material, size, extrudeDepth)) letter.transform.parent = parent.transform;
		return parent;
	}

	// The letters alone; the first carries the whole text so it shows once.
	public static GameObject[] GetObjectsArray(string text, Material material = null, Material edgeMaterial = null, float size = 1f, float extrudeDepth = 0.25f, int resolution = 5)
	{
		GameObject[] letters = Letters(text, material, size, extrudeDepth).ToArray();
		if (letters.Length > 0) {
			TextMesh tm = letters[0].AddComponent<TextMesh>();
			tm.anchor = anchor;
			tm.text = text;
		}
		return letters;
	}

	public static void UpdateObject(GameObject ob, string text)
	{
		if (ob == null) return;
		TextMesh tm = ob.GetComponent<TextMesh>();
		if (tm == null) tm = ob.AddComponent<TextMesh>();
		tm.text = text;
		ob.name = text;
	}

	// Lays the letters out in lines (one letter a line in verticalLayout), justified within the block and the block placed by anchor.
	static List<GameObject> Letters(string text, Material material, float size, float depth)
	{
		List<GameObject> obs = new List<GameObject>();
		if (string.IsNullOrEmpty(text)) return obs;
		List<string> lines = new List<string>();
		foreach (string line in text.Split('\n')) {
			if (verticalLayout) foreach (char c in line) lines.Add(c.ToString());
			else lines.Add(line);
		}
		float advance = size * 0.6f * defaultLetterSpacing, lineHeight = size * defaultLineSpacing;
		float blockWidth = 0f;
		foreach (string line in lines) blockWidth = Mathf.Max(blockWidth, line.Length * advance);
		string an = anchor.ToString();
		float blockX = an.Contains("Center") ? -blockWidth / 2f : an.Contains("Right") ? -blockWidth : 0f;
		float blockY = an.Contains("Middle") ? lines.Count * lineHeight / 2f : an.Contains("Lower") ? lines.Count * lineHeight : 0f;
		for (int i = 0; i < lines.Count; i++) {
			float w = lines[i].Length * advance;
			float x = blockX + (defaultJustification == FlyingText3D.Justify.Center ? (blockWidth - w) / 2f : defaultJustification == FlyingText3D.Justify.Right ? blockWidth - w : 0f);
			for (int j = 0; j < lines[i].Length; j++) {
				char c = lines[i][j];
				if (char.IsWhiteSpace(c)) continue;
				GameObject letter = new GameObject(c.ToString());
				letter.transform.localPosition = new Vector3(x + (j + 0.5f) * advance, blockY - (i + 0.5f) * lineHeight, 0f);
				letter.AddComponent<MeshFilter>();
				MeshRenderer r = letter.AddComponent<MeshRenderer>();
				if (material != null) r.material = material;
				if (colliderType != FlyingText3D.ColliderType.None) letter.AddComponent<BoxCollider>().size = new Vector3(advance, size, depth);
				obs.Add(letter);
			}
		}
		return obs;
	}
}
