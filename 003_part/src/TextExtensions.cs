using UnityEngine;

public static class TextExtensions {

	/// <summary>
	/// Fills inc_mesh (or a new mesh when it is null) from a populated TextGenerator: its vertices with their uvs and
	/// colours, and two triangles for each quad of four vertices, one quad per character.
	/// </summary>
	public static Mesh GetMesh(this TextGenerator inc_generator, Mesh inc_mesh) {
		Mesh mesh = inc_mesh;
		if (mesh == null) { mesh = new Mesh(); }
		mesh.Clear();
		int count = inc_generator.vertexCount;
		Vector3[] verts = new Vector3[count];
		Vector2[] uvs = new Vector2[count];
		Color[] colors = new Color[count];
		int[] tris = new int[count / 4 * 6];
		for (int i = 0; i < count; i++) {
			UIVertex vert = inc_generator.verts[i];
			verts[i] = vert.position;
			uvs[i] = vert.uv0;
			colors[i] = vert.color;
		}
		for (int q = 0; q < count / 4; q++) {
			tris[q * 6] = q * 4;
			tris[q * 6 + 1] = q * 4 + 1;
			tris[q * 6 + 2] = q * 4 + 2;
			tris[q * 6 + 3] = q * 4;
			tris[q * 6 + 4] = q * 4 + 2;
			tris[q * 6 + 5] = q * 4 + 3;
		}
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.colors = colors;
		mesh.triangles = tris;
		mesh.RecalculateBounds();
		return mesh;
	}
}
