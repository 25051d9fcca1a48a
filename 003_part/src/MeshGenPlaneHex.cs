    /*
     * Builds a flat grid mesh on the XZ plane with staggered rows, optional random jitter per
     * point, and unshared vertices for faceted shading. Awake creates the components and mesh;
     * UpdateMesh builds the points, reuses or rebuilds a cached index pattern, then expands
     * indices into one vertex copy per triangle corner.
     */
    using System;
	
	using UnityEngine;
 
	using Random=UnityEngine.Random;

public class MeshGenPlaneHex : MonoBehaviour
{
    [HideInInspector]public Mesh thisMesh;
    [HideInInspector]public MeshFilter thisMeshFilt;
    [HideInInspector]public MeshRenderer thisMeshRend;

    public int screenOnly = 0;

    public int widthSegments = 1;
    public int lengthSegments = 1;
    public float width = 1.0f;
    public float length = 1.0f;

    public float randomRadius = 0;
    public Vector3 randomAxisRatio = Vector3.one;
    public double animateFrequency = 0;
    public double animatedLast = 0;
    
	int[] triangles = new int[0];
	/// <summary>
	/// Together with the array length, this decides when the cached pattern is stale.
	/// </summary>
	int trianglesWidthSegments = 0; // the row width the index pattern was built for
    public int generateOnStart = 1;

	public void Awake()
	{
		InitComponents();
	}
	// Use this for initialization
	public void Start()
	{
        if (generateOnStart > 0)
        {
            UpdateMesh();
        }
	}

	public void InitComponents()
	{
        if (thisMeshFilt == null)
        {
            thisMeshFilt = gameObject.GetComponent<MeshFilter>();
            if (thisMeshFilt == null)
            {
                thisMeshFilt = gameObject.AddComponent<MeshFilter>();
            }
        }
        if (thisMeshRend == null)
        {
            thisMeshRend = gameObject.GetComponent<MeshRenderer>();
            if (thisMeshRend == null)
            {
                thisMeshRend = gameObject.AddComponent<MeshRenderer>();
            }
        }

        if (thisMeshRend.materials.Length == 0 || thisMeshRend.materials[0] == null)
        {
            thisMeshRend.material = new Material(Shader.Find("Standard"));
        }

        thisMesh = new Mesh();
        thisMeshFilt.mesh = thisMesh;
	}

    public void OnDestroy()
    {
        if (thisMesh != null)
        {
            Destroy(thisMesh);
        }
    }

	public void UpdateMesh()
	{
        // Points per row and column are one more than the segment counts.
        int widthSegmentNum = widthSegments + 1;
        int lengthSegmentNum = lengthSegments + 1;
        int trianglesLength = widthSegments * lengthSegments * 6;
        int verticesLength = widthSegmentNum * lengthSegmentNum;
		Vector3[] vertices = new Vector3[verticesLength];
		Vector3 randomPointInCircle = Vector3.zero;
        int useIter = 0;
        float useradWdth = 1.0f/widthSegments;
		float useradLngt = 1.0f/lengthSegments;
        float usewSegWids = width/widthSegments;
        float uselSegLngts = length/lengthSegments;
        
        for (float lti = 0; lti < lengthSegmentNum; lti++){
			for (float wti = 0; wti < widthSegmentNum; wti++){
                if (randomRadius > 0)
                {
                    // Jitter is a random direction times a random length up to randomRadius, then
                    // scaled per axis; with radius zero the grid is exact.
                    randomPointInCircle = Trans.RandomDirection() * UnityEngine.Random.Range(0, randomRadius);
                    randomPointInCircle = new Vector3(randomPointInCircle.x*randomAxisRatio.x, randomPointInCircle.y*randomAxisRatio.y, randomPointInCircle.z*randomAxisRatio.z);
                }
                // -((lti%2)-1) is 1 on even rows and 0 on odd ones, so even rows shift half a cell
                // along X.
                vertices[useIter] = new Vector3((wti*usewSegWids - (width/2)) + randomPointInCircle.x - ((lti%2)-1)*usewSegWids*0.5f, randomPointInCircle.y, (lti*uselSegLngts - (length/2)) + randomPointInCircle.z);
                useIter++;
            }
        }
        // The index pattern is rebuilt only when the segment counts change; jitter is redrawn
        // every call.
        if (triangles.Length != trianglesLength || trianglesWidthSegments != widthSegments){
            triangles = new int[trianglesLength];
            trianglesWidthSegments = widthSegments;
            useIter = 0;
        	for (int lti = 0; lti < lengthSegments; lti++)
        	{
        		// Even rows split each cell along the diagonal to the next row's next point, odd
        		// rows along the other diagonal, following the staggered points.
        		if (lti%2 == 0)
        		{
                    for (int wti = 0; wti < widthSegments; wti++)
                    {
                        triangles[useIter] = (lti*widthSegmentNum) + wti;
                        triangles[useIter + 1] = ((lti + 1)*widthSegmentNum) + wti;
                        triangles[useIter + 2] = ((lti + 1)*widthSegmentNum) + wti + 1;
                        triangles[useIter + 3] = (lti*widthSegmentNum) + wti;
                        triangles[useIter + 4] = ((lti + 1)*widthSegmentNum) + wti + 1;
                        triangles[useIter + 5] = (lti*widthSegmentNum) + wti + 1;
                        useIter += 6;
                    }
                }
                else
                {
                    for (int wti = 0; wti < widthSegments; wti++)
                    {
                        triangles[useIter] = (lti*widthSegmentNum) + wti;
                        triangles[useIter + 1] = ((lti + 1)*widthSegmentNum) + wti;
                        triangles[useIter + 2] = (lti*widthSegmentNum) + wti + 1;
                        triangles[useIter + 3] = ((lti + 1)*widthSegmentNum) + wti;
                        triangles[useIter + 4] = ((lti + 1)*widthSegmentNum) + wti + 1;
                        triangles[useIter + 5] = (lti*widthSegmentNum) + wti + 1;
                        useIter += 6;
                    }
                }
            }
        }
		// Each index gets its own vertex copy, so a 1-by-1 grid gives 4 points and 6 vertices.
		Vector3[] finalVertices = new Vector3[triangles.Length];
		int[] finalTriangles = new int[triangles.Length];
		int iter = -1;
		foreach (int val in triangles)
		{
			iter++;
			finalTriangles[iter] = iter;
			finalVertices[iter] = vertices[val];
		}

        thisMesh.Clear();
		thisMesh.vertices = finalVertices;
        thisMesh.SetTriangles(finalTriangles, 0);
		thisMesh.RecalculateNormals();

        animatedLast = MasterTime.gameTime;
	}
}
