    /*
     * Provides a static factory for a unit square mesh in the XY plane, centered on the origin,
     * made of two triangles with six unshared vertices.
     */
    using System;
	
	using UnityEngine;
 
	using Random=UnityEngine.Random;

public class MeshGenPlane : MonoBehaviour
{
    public MeshGenPlane()
    {
	}

    void Start()
    {
    }

    public static Mesh CreatePlane()
    {
    	Mesh mesh = new Mesh();
		mesh.subMeshCount = 1;

	    // Vertices 2-3 and 1-4 repeat positions so each triangle has its own copies.
	    Vector3[] vertices = 
	    {
	    	new Vector3(-0.5f,+0.5f, 0f),
	    	new Vector3(+0.5f,+0.5f, 0f),
	    	new Vector3(-0.5f,-0.5f, 0f),
	    	new Vector3(-0.5f,-0.5f, 0f),
	    	new Vector3(+0.5f,+0.5f, 0f),
	    	new Vector3(+0.5f,-0.5f, 0f)
	    };
	    int[] tri = {0, 1, 2, 3, 4, 5}; //CW is forward

		mesh.vertices = vertices;
        mesh.SetTriangles(tri, 0);
		mesh.RecalculateNormals();

		return mesh;
	}
}
