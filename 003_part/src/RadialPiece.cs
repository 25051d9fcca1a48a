/*
 * Builds a procedural wedge mesh spanning arcAngle degrees from offsetAngle. Its outer ridge lies
 * at radius on the middle plane; its inner edges lie at innerRadius, height/2 above and below. The
 * six corners are copied once per triangle, so each face gets its own vertices and flat normals.
 * Refresh rebuilds after parameter changes, and OnDestroy releases the mesh.
 */
using UnityEngine;

public class RadialPiece : MonoBehaviour {

	Mesh thisMesh;
	MeshFilter thisMeshFilt;
	MeshRenderer thisMeshRend;

	public float arcAngle = 10.909f;
	public float offsetAngle;
	public float radius = 2.17f;
	public float innerRadius = 1.137f;
	public float height = 0.618f;

	public int adjustME = 0;

	/// <summary>
	/// Corner indices, three per triangle, for the wedge's 8 faces.
	/// </summary>
	public static int[] origTris = {
		2,1,0,
		1,4,0,
		0,5,2,
		3,0,4,
		0,3,5,
		3,4,5,
		1,2,4,
		2,5,4
	};
	/// <summary>
	/// Sequential indices 0 to 23, one per entry of origTris, since every triangle has its own
	/// vertices.
	/// </summary>
	public static int[] setTris = {
		0,1,2,3,
		4,5,6,7,
		8,9,10,11,
		12,13,14,15,
		16,17,18,19,
		20,21,22,23,
	};

	void Awake(){
		thisMeshFilt = gameObject.GetComponent<MeshFilter>();
		if(thisMeshFilt == null){
			thisMeshFilt = gameObject.AddComponent<MeshFilter>();
		}
		thisMeshRend = gameObject.GetComponent<MeshRenderer>();
		if(thisMeshRend == null){
			thisMeshRend = gameObject.AddComponent<MeshRenderer>();
		}
	}

	// Use this for initialization
	void Start () {
		CreateMesh();
	}
	
	void CreateMesh(){
		thisMesh = new Mesh();
		Vector3[] thisVerts = new Vector3[6];
		// Corners 0 and 3 are the outer ridge, 1 and 2 the inner top and bottom at the start
		// angle, 4 and 5 the same at the end angle.
		thisVerts[0] = new Vector3(radius * Mathf.Cos(offsetAngle * Mathf.Deg2Rad), 0, radius * Mathf.Sin(offsetAngle * Mathf.Deg2Rad));
		thisVerts[1] = new Vector3(innerRadius * Mathf.Cos(offsetAngle * Mathf.Deg2Rad), height/2, innerRadius * Mathf.Sin(offsetAngle * Mathf.Deg2Rad));
		thisVerts[2] = new Vector3(innerRadius * Mathf.Cos(offsetAngle * Mathf.Deg2Rad), -height/2, innerRadius * Mathf.Sin(offsetAngle * Mathf.Deg2Rad));
		thisVerts[3] = new Vector3(radius * Mathf.Cos((offsetAngle + arcAngle) * Mathf.Deg2Rad), 0, radius * Mathf.Sin((offsetAngle + arcAngle) * Mathf.Deg2Rad));
		thisVerts[4] = new Vector3(innerRadius * Mathf.Cos((offsetAngle + arcAngle) * Mathf.Deg2Rad), height/2, innerRadius * Mathf.Sin((offsetAngle + arcAngle) * Mathf.Deg2Rad));
		thisVerts[5] = new Vector3(innerRadius * Mathf.Cos((offsetAngle + arcAngle) * Mathf.Deg2Rad), -height/2, innerRadius * Mathf.Sin((offsetAngle + arcAngle) * Mathf.Deg2Rad));
		// Unshared vertices make RecalculateNormals give each face a flat normal.
		Vector3[] setVerts = new Vector3[origTris.Length];
		for(int i = 0; i < origTris.Length; i++){
			setVerts[i] = thisVerts[origTris[i]];
		}
		thisMesh.vertices = setVerts;
		thisMesh.triangles = setTris;
		thisMesh.RecalculateNormals();
		thisMeshFilt.mesh = thisMesh;
	}


	public void Refresh(){
		// Frees the old mesh immediately before building a new one.
		DestroyImmediate(thisMesh, true);
		CreateMesh();
	}

	public void OnDestroy(){
		if(thisMesh != null){
			Destroy(thisMesh);
		}
	}
}
