// Stand-in for the Exploder mesh-cutting library (namespaces Exploder, Exploder.Core, Exploder.Core.Math): the
// cutters never cut. MeshCutter2 answers no output (UnitDebris then keeps the whole mesh); MeshCutter3, which runs on a
// worker thread that reads its list, answers the one uncut piece with the original mesh, as UnitDebris's own uncut path does.
using System.Collections.Generic;
using UnityEngine;

namespace Exploder
{
	// A mesh's data copied out for use off the main thread.
	public class ExploderMesh
	{
		public Vector3[] vertices;
		public int[] triangles;
		public int subMeshCount;
		internal Mesh source;

		public ExploderMesh(Mesh mesh)
		{
			source = mesh;
			vertices = mesh.vertices ?? new Vector3[0];
			triangles = mesh.triangles ?? new int[0];
			subMeshCount = mesh.subMeshCount;
		}

		// The whole triangle list is kept as submesh 0 (totals over all submeshes stay right).
		public int[] GetTriangles(int submesh) { return submesh == 0 ? triangles : new int[0]; }

		public Mesh ToUnityMesh()
		{
			Mesh m = new Mesh();
			m.vertices = vertices;
			m.triangles = triangles;
			return m;
		}
	}
}

namespace Exploder.Core
{
	public class CutterMesh
	{
		public Mesh mesh;
		public Vector3 centroid;
	}

	public class CutterMesh3
	{
		public Exploder.ExploderMesh mesh;
		public Mesh unityMesh;
		public Vector3 centroid;
	}

	public class MeshCutter2
	{
		public int crossSectionSubmesh = -1;

		// Returns the time taken in ms; meshes is null: no cut made.
		public float Cut(Mesh mesh, Transform meshTransform, Exploder.Core.Math.Plane plane, bool triangulateHoles, bool allowOpenMesh, out List<CutterMesh> meshes)
		{
			meshes = null;
			return 0f;
		}
	}

	public class MeshCutter3
	{
		public int crossSectionSubmesh = -1;

		public float Cut(Exploder.ExploderMesh mesh, Transform meshTransform, Exploder.Core.Math.Plane plane, bool triangulateHoles, bool allowOpenMesh, out List<CutterMesh3> meshes)
		{
			meshes = new List<CutterMesh3> { new CutterMesh3 { mesh = mesh, unityMesh = mesh.source, centroid = Vector3.zero } };
			return 0f;
		}
	}
}

namespace Exploder.Core.Math
{
	public class Plane
	{
		public Vector3 normal, point;

		public Plane(Vector3 normal, Vector3 point)
		{
			this.normal = normal.normalized;
			this.point = point;
		}

		// Moves the plane from world space into the transform's local space.
		public void InverseTransform(Transform t)
		{
			Quaternion r = t.rotation;
			Quaternion inv = new Quaternion(-r.x, -r.y, -r.z, r.w);
			Vector3 s = t.lossyScale;
			Vector3 p = inv * (point - t.position);
			point = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
			Vector3 n = inv * normal;
			normal = new Vector3(n.x * s.x, n.y * s.y, n.z * s.z).normalized;
		}
	}
}
