/*
 * Builds and animates a flat-shaded water surface on a grid mesh, either on this object's
 * MeshFilter or shared to the filters of the meshObs objects. Each UpdateMesh call spawns at most
 * one new wave into a free slot of the waves array, then ages and moves the live waves and pushes
 * nearby grid vertices with them. It also records which vertices touch each buoy and springs every
 * vertex back toward a slowly drifting rest spot. Buoys then take the mean height and a tilt from
 * the vertices they touch, and the mesh is rebuilt with one vertex per triangle corner.
 * InitComponents must run first, since UpdateMesh writes into the thisMesh and waves array it
 * creates.
 */
using UnityEngine;

public class MeshGenPlaneWaves : MonoBehaviour
{
		/// <summary>
		/// Any value above zero makes Start build the mesh once; Update still rebuilds it on its
		/// own schedule either way.
		/// </summary>
		public int generateOnStart = 1;	

		public int widthSegments = 2;
		public int lengthSegments = 2;	
		public float width = 1.0f;
		public float length = 1.0f;
		
		[HideInInspector]public Mesh thisMesh;
		[HideInInspector]public MeshFilter thisMeshFilt;
		[HideInInspector]public MeshRenderer thisMeshRend;
		
		/// <summary>
		/// When empty, the mesh goes on this object's own MeshFilter; otherwise it is handed to
		/// each listed object that has a MeshFilter, and objects without one are skipped.
		/// </summary>
		public GameObject[] meshObs = new GameObject[0];
		/// <summary>
		/// Zero rebuilds regardless of visibility; any other value skips rebuilds while Viewer
		/// reports this object's position as off screen.
		/// </summary>
		public int screenOnly =0;
		
		public float randomRadius = 0.0f;
		public Vector3 randomAxisRatio = new Vector3(1,1,1);
		/// <summary>
		/// Current displaced position of each grid vertex, stored row by row along x.
		/// </summary>
		private Vector3[] vertices = new Vector3[0];
		/// <summary>
		/// Rest position of each vertex, set whenever the vertex is found at exactly the origin.
		/// </summary>
		private Vector3[] verticesOrig = new Vector3[0];
		/// <summary>
		/// Per-vertex angle in radians that wanders randomly and moves the vertex's rest target
		/// around a small ellipse.
		/// </summary>
		private float[] verticesDriftRad = new float[0];
		private int[] triangles = new int[0];
		
		/// <summary>
		/// Minimum seconds of game time between rebuilds; animatedPrev is the game time of the last
		/// rebuild and the base for deltaTime.
		/// </summary>
		public double animateFreq = 0; public double animatedPrev;
		
		/// <summary>
		/// Seconds between wave spawns; a value of -1 or less turns spawning off.
		/// </summary>
		public double waveFreq = -1;
		public Vector3 waveSize = new Vector3(1,1,1);
		public Vector3 waveForce = new Vector3(0,1,1);
		public Vector3 waveForceRandAdd = new Vector3(0,0,0);
		public Vector3 waveVelocity = Vector3.forward;
		public Vector3 waveVelocityRandAdd = new Vector3(0,0,1);
		
		/// <summary>
		/// Sets the size of the waves array made in InitComponents, and so the cap on live waves; a
		/// later change only applies once InitComponents runs again.
		/// </summary>
		public int maxWaves = 64;
		public MeshGenPlaneWave[] waves = new MeshGenPlaneWave[0];
		public double wavePrev;
		
		public MeshGenPlaneWaveBuoy[] buoys = new MeshGenPlaneWaveBuoy[0];
		
		/// <summary>
		/// Per-axis spring rate back toward rest, applied as gap times rate times deltaTime; a rate
		/// of 0.5 with a 0.1 second step closes 5% of the gap.
		/// </summary>
		public Vector3 rubberband = new Vector3(0.5f,2.0f,0.5f);
		
		
		public void Awake()
		{
				this.InitComponents();
		}
		
		public void Start()
		{
			if(this.generateOnStart > 0) {
				this.UpdateMesh();	
			}
		}
		
		public void InitComponents()
		{
			thisMesh = new Mesh();
			// Replaces the waves array, so any waves already alive are dropped.
			waves = new MeshGenPlaneWave[maxWaves];
			
			if(meshObs.Length == 0) {
					
					if(thisMeshFilt == null) {
						thisMeshFilt = this.gameObject.GetComponent("MeshFilter") as MeshFilter;
						if(thisMeshFilt == null) {
							thisMeshFilt = this.gameObject.AddComponent<MeshFilter>();	
						}
						thisMeshFilt.mesh = thisMesh;
					}
					if(thisMeshRend == null) {
						thisMeshRend = this.gameObject.GetComponent("MeshRenderer") as MeshRenderer;
						if(thisMeshRend == null) {
							thisMeshRend = this.gameObject.AddComponent<MeshRenderer>();	
						}
					}
					
					// Reading materials gives per-instance copies in Unity, so the check acts on
					// those copies and the new material is set through the material property.
					if(thisMeshRend.materials.Length == 0 || thisMeshRend.materials[0] == null) {
						thisMeshRend.material = new Material(Shader.Find("Standard"));
					} 
			} else {
					foreach(GameObject freshOb in meshObs) {
						
						MeshFilter freshFilt = freshOb.GetComponent("MeshFilter") as MeshFilter;
						if(freshFilt != null) {
							freshFilt.mesh = thisMesh;
						}
						
					}
			}
		}
		
		public void OnDestroy()
		{
			if(this.thisMesh != null) {
					Destroy(this.thisMesh);
			}
		}
		
		public void Update()
		{
			// Rebuilds once game time passes the last rebuild plus animateFreq; with animateFreq 0
			// that is every frame in which game time has advanced.
			if(MasterTime.gameTime > animateFreq + animatedPrev) {
					if(this.screenOnly == 0 || Viewer.IsPositionOnScreen(transform.position) > 0) 
							this.UpdateMesh();
			}
		}
		
		public void UpdateMesh()
		{
			// Game time since the previous rebuild; all motion below scales by it.
			float deltaTime = (float)(MasterTime.gameTime - animatedPrev);
			// A grid of 2 by 2 segments has 3 by 3 = 9 vertices and 2*2*6 = 24 triangle indices.
			int verticesPerLine = this.widthSegments + 1;
			int verticesPerLength = this.lengthSegments + 1;
			int tris = (this.widthSegments *this.lengthSegments*6);
			int verts = verticesPerLine * verticesPerLength;
			
			// New arrays start at zero, which the vertex loop reads as not yet placed.
			if(this.vertices.Length != verts) {
					this.vertices = new Vector3[verts];
					this.verticesOrig = new Vector3[verts];
					this.verticesDriftRad = new float[verts];
			}
			
			bool tryToInitWaves = false;
			if(waveFreq > -1) {
				// A spawn is due once waveFreq seconds have passed since the last one.
				tryToInitWaves = MasterTime.gameTime > waveFreq + wavePrev;	
			}
			
			for(int waveI = 0; waveI < waves.Length; waveI++)
			{
				if(waves[waveI] == null) {
					if(tryToInitWaves) {
						// Only the first free slot takes a new wave, because the flag is cleared
						// after one spawn.
						waves[waveI] = new MeshGenPlaneWave();
						waves[waveI].rotation = Trans.QuatY(Random.Range(0f,360f));
						// Starts the wave one width behind the centre along its heading, offset
						// sideways at random by up to width/3.2 either way.
						waves[waveI].pos = waves[waveI].rotation * new Vector3((-0.5f + Random.value) * this.width/1.6f,0,-this.width);
						
						// Height lands between -0.2 and 0.1; comparing it with a vertex's height
						// decides the direction of the push.
						waves[waveI].pos.y = -0.2f + Random.value * 0.3f ;
						
						waves[waveI].force = waveForce + new Vector3(Random.value * waveForceRandAdd.x,Random.value * waveForceRandAdd.y,Random.value * waveForceRandAdd.z);
						waves[waveI].size.x = waveSize.x + Random.value * waveSize.x * 0.5f;
						waves[waveI].size.z = waveSize.z + Random.value * 0.6f;
						waves[waveI].sizeDelta = new Vector3(-0.02f,0,-0.01f);
						waves[waveI].velocity = waveVelocity + waveVelocityRandAdd * Random.value;
						// Lives between 33.8 and 45.2 seconds.
						waves[waveI].lifetime = 33.8f + Random.value * 11.4f;
						tryToInitWaves = false;
						wavePrev = MasterTime.gameTime;
					} else continue;
				}
				
				waves[waveI].lifetime -= deltaTime;
				// An expired wave frees its slot for a later spawn.
				if(waves[waveI].lifetime < 0) {
					waves[waveI] = null;
					continue;	
				} else {
					waves[waveI].velocity += waves[waveI].accel * deltaTime;
						
					// Velocity is in the wave's own frame and is turned by its rotation before it
					// moves the wave.
					waves[waveI].pos += waves[waveI].rotation * waves[waveI].velocity * deltaTime;
					
					waves[waveI].size += waves[waveI].sizeDelta * deltaTime;
					// reachl and reachr are the x,z ends of the crest line, size.x to either side
					// of the centre across the heading; the vertex loop measures distances to this
					// segment.
					Vector3 waveDir = waves[waveI].rotation * new Vector3(-waves[waveI].size.x,0,0);
					Vector3 reachL = waves[waveI].pos + waveDir;
					waves[waveI].reachl[0] = reachL.x;
					waves[waveI].reachl[1] = reachL.z;
					Vector3 reachR = waves[waveI].pos - waveDir;
					waves[waveI].reachr[0] = reachR.x;
					waves[waveI].reachr[1] = reachR.z;
					
					waves[waveI].force += waves[waveI].forceDelta * deltaTime;
				}
						
			}
			
			for(int buoyI = 0; buoyI < buoys.Length; buoyI++) {
				if(buoys[buoyI] == null) continue;
				// Contact lists are rebuilt from scratch each call and filled by the vertex loop
				// below, so this reset has to come before it.
				buoys[buoyI].contactVerts = new System.Collections.Generic.List<int>();
				buoys[buoyI].contactVertsDistSqr = new System.Collections.Generic.List<float>();
				buoys[buoyI].radiusSqr = buoys[buoyI].radius * buoys[buoyI].radius;
			}
			
			Vector3 vert = Vector3.zero;
			int vertI = 0;
			
			float newUVRatioX = 1.0f/this.widthSegments;
			float newUVRatioZ = 1.0f/this.lengthSegments;
			// Cell size; a 1 by 1 plane with 2 by 2 segments has 0.5 by 0.5 cells.
			float newLineChartX = this.width/(this.widthSegments);
			float newLineChartZ = this.length/(this.lengthSegments);
			
			for(float z = 0; z < verticesPerLength; z++)
			{
				for(float x = 0; x < verticesPerLine; x++)
				{
					if(this.vertices[vertI] == Vector3.zero) {
						// Even rows (z%2 == 0) shift half a cell along +x and odd rows do not,
						// giving the staggered grid that the triangle layout below follows; the
						// plane is centred on the origin.
						verticesOrig[vertI] = new Vector3(x*newLineChartX - width/2.0f -(z%2 - 1)*newLineChartX*0.5f,0.0f,z*newLineChartZ - length/2.0f);
						vertices[vertI] = verticesOrig[vertI];
						
						verticesDriftRad[vertI] = Random.Range(0,Mathf.PI*2.0f);
					}			
					
					// Random walk of up to 6 radians per second either way.
					verticesDriftRad[vertI] = Trans.ClampRad(verticesDriftRad[vertI] + (-0.5f+Random.value)*12.0f*deltaTime);
					// The target circles the rest spot on an ellipse of 0.18 of a cell, and its
					// height falls by 0.0252 per radian of the angle.
					Vector3 origOffsetDrifted = verticesOrig[vertI] + new Vector3(Mathf.Cos(verticesDriftRad[vertI])*newLineChartX,verticesDriftRad[vertI]*-0.14f,Mathf.Sin(verticesDriftRad[vertI])*newLineChartZ)*0.18f;
					
					foreach(MeshGenPlaneWave wave in waves) {
						if(wave == null) continue;
						// A cheap box test comes first, then a circle of radius size.x; the z box
						// uses size.z, but the circle uses size.x alone.
						float offsetX = vertices[vertI].x - wave.pos.x;
						if(offsetX > wave.size.x || -wave.size.x > offsetX) continue;
						float offsetZ = vertices[vertI].z - wave.pos.z;
						if(offsetZ > wave.size.z || -wave.size.z > offsetZ) continue;
						float offsetSqrMag = offsetX*offsetX + offsetZ*offsetZ;
						float sizeSqrMag = wave.size.x*wave.size.x;
						if(sizeSqrMag < offsetSqrMag) continue;
						
						
						// The sign tells which side of the crest line the vertex lies on.
						float crossDir = CrossProduct(wave.reachl,wave.reachr,new float[2]{vertices[vertI].x,vertices[vertI].z});
						// Distance to the crest segment, scaled so that 1 means size.z away;
						// vertices farther than that are untouched.
						float triDist = this.LineToPointDistance2D(wave.reachl,wave.reachr,new float[2]{vertices[vertI].x,vertices[vertI].z},crossDir)/wave.size.z;
						if(triDist > 1.0f) continue;
						
						// Maps distance to an angle that is pi/2 on the crest and falls to 0 at
						// the edge on the non-positive side or rises to pi on the positive side;
						// at triDist 0.5 that is pi/4 or 3pi/4, so the sine is about 0.707 on both
						// sides while the cosine is +0.707 or -0.707.
						float Rad2 = (0.50f - triDist/2.0f) * Mathf.PI;
						if(crossDir > 0) {
							Rad2 = (triDist/2.0f + 0.5f) * Mathf.PI;
						}
						Vector3 waveDir;
						// The horizontal push follows the heading when the wave sits below the
						// vertex and opposes it otherwise; it is scaled by force.z and is largest
						// on the crest.
						if(wave.pos.y < vertices[vertI].y) {
							waveDir = (wave.rotation * Vector3.forward)*(wave.force.z*Mathf.Sin(Rad2));
						} else {
							waveDir = (wave.rotation * Vector3.back)*(wave.force.z*Mathf.Sin(Rad2));
						}
						// The vertical push lifts vertices on one side of the crest and lowers
						// them on the other, and is zero on the crest itself.
						waveDir.y = wave.force.y*Mathf.Cos(Rad2);
						// Beyond 0.62 of the squared radius, the push falls off inversely with
						// squared distance and meets the full push at that threshold.
						if(offsetSqrMag > sizeSqrMag*0.62f) waveDir = waveDir * (sizeSqrMag*0.62f)/offsetSqrMag;
						// Fades the push out over the wave's last second of life.
						if(wave.lifetime < 1.0f) waveDir *= wave.lifetime;
						vertices[vertI] += waveDir * deltaTime;
					}
					
					for(int freshBuoyI = 0; freshBuoyI < buoys.Length; freshBuoyI++) {
						MeshGenPlaneWaveBuoy freshBuoy = buoys[freshBuoyI];
						if(freshBuoy == null) continue;
						// Contacts use the vertex after the wave push but before the spring back
						// below.
						float offsetX = vertices[vertI].x - freshBuoy.pos.x;
						if(offsetX > buoys[freshBuoyI].radius || -buoys[freshBuoyI].radius > offsetX) continue;
						float offsetZ = vertices[vertI].z - freshBuoy.pos.z;
						if(offsetZ > buoys[freshBuoyI].radius || -buoys[freshBuoyI].radius > offsetZ) continue;
						float offsetSqrMag = offsetX*offsetX + offsetZ*offsetZ;
						if(offsetSqrMag > buoys[freshBuoyI].radiusSqr) continue;
						
						buoys[freshBuoyI].contactVerts.Add(vertI);
						buoys[freshBuoyI].contactVertsDistSqr.Add(offsetSqrMag);
					}
					
					// Springs the vertex back toward its drifting rest target.
					Vector3 offsetOriDif = origOffsetDrifted - vertices[vertI];
					vertices[vertI] += new Vector3(offsetOriDif.x * rubberband.x*deltaTime,offsetOriDif.y * rubberband.y*deltaTime,offsetOriDif.z * rubberband.z*deltaTime);
					
					vertI++;
				}
			}
			// The buoy pass needs the complete contact lists, so it runs after the vertex loop.
			for(int buoyI = 0; buoyI < buoys.Length; buoyI++) {
				MeshGenPlaneWaveBuoy freshBuoy = buoys[buoyI];
				if(freshBuoy == null) continue;
				int nearestVert = -1;
				// Starts above any likely squared distance, so the first contact is taken as
				// nearest.
				float lastNearSqr = 88888888;
				for(int dist = 0; dist < freshBuoy.contactVertsDistSqr.Count; dist++) {
					if(freshBuoy.contactVertsDistSqr[dist] < lastNearSqr) {
						nearestVert = freshBuoy.contactVerts[dist];
						lastNearSqr = freshBuoy.contactVertsDistSqr[dist];	
					}
				} if(freshBuoy.contactVerts.Count > 0) {
					// adjVert starts at the nearest vertex and then adds the others, so dividing
					// by the count gives the mean of all contacts.
					Vector3 adjVert = vertices[nearestVert];
					Vector3 upOuts = Vector3.up;
					
					foreach(int touched in freshBuoy.contactVerts) {
						if(nearestVert == touched) continue;
						adjVert += vertices[touched];
						Vector3 offsetDir = (vertices[touched] - vertices[nearestVert]);
						// For a higher neighbour the horizontal part is flipped to point away from
						// it; for a lower one the height is made positive and the direction kept,
						// so the normal leans away from rises and toward dips.
						if(offsetDir.y > 0) {
							offsetDir.x = -1*offsetDir.x;
							offsetDir.z = -1*offsetDir.z;
						} else {
							offsetDir.y = -offsetDir.y;	
						}
						float sqrMag = offsetDir.sqrMagnitude;
						// The vertical part grows as the height step shrinks relative to the
						// squared distance, so near-flat neighbours barely tilt the normal.
						offsetDir.y = sqrMag/offsetDir.y;
						offsetDir.x = offsetDir.x/sqrMag;
						offsetDir.z = offsetDir.z/sqrMag;
						
						upOuts += offsetDir.normalized;
					}
					
					adjVert *= 1.0f / freshBuoy.contactVerts.Count;
					upOuts = upOuts.normalized;
					
					// Only the height follows the water; x and z move only through the spring
					// below.
					buoys[buoyI].pos.y = adjVert.y;
					buoys[buoyI].normal = upOuts;
				}
				
				// Runs whether or not the buoy had contacts; without any, this spring is the only
				// thing that moves it.
				Vector3 offsetOriDif = freshBuoy.posOrig - freshBuoy.pos;
				// Pulls the buoy toward posOrig at half the vertex spring rate.
				buoys[buoyI].pos += new Vector3(offsetOriDif.x * rubberband.x*deltaTime,offsetOriDif.y * rubberband.y*deltaTime,offsetOriDif.z * rubberband.z*deltaTime)*0.5f;
			}
			
			bool tiReset = false;
			// Triangle indices are rebuilt only when the segment counts change; otherwise the
			// previous layout and mesh triangles are reused.
			if(this.triangles.Length != tris)
			{
				tiReset = true;
				this.triangles = new int[tris];
					
				vertI = 0;
				int triI = 0;
				for( int z = 0; z < lengthSegments ; z++)
				{
					// Even rows cut each cell along the diagonal from (x,z) to (x+1,z+1), and odd
					// rows along the one from (x,z+1) to (x+1,z), following the half-cell stagger
					// of the even rows.
					if(z % 2 == 0) {
					for( int x = 0; x < widthSegments; x++)
					{
						triangles[triI] = (z * verticesPerLine) + x;
						triangles[triI+1] = ((z + 1) * verticesPerLine) + x;
						triangles[triI+2] = ((z+1) * verticesPerLine) + x + 1;
						triangles[triI+3] = (z * verticesPerLine) + x;
						triangles[triI+4] = ((z+1) * verticesPerLine) + x + 1;
						triangles[triI+5] = (z * verticesPerLine) + x + 1;
						triI += 6;
					}
					} else {
					for( int x = 0; x < widthSegments; x++)
					{
						triangles[triI] = (z * verticesPerLine) + x;
						triangles[triI+1] = ((z + 1) * verticesPerLine) + x;
						triangles[triI+2] =  (z * verticesPerLine) + x + 1;
						triangles[triI+3] = ((z + 1) * verticesPerLine) + x;
						triangles[triI+4] = ((z + 1) * verticesPerLine) + x + 1;
						triangles[triI+5] = (z * verticesPerLine) + x + 1;
						triI += 6;
					}
					}
				}
			}
			
			// Each triangle corner gets its own vertex, so shared edges do not smooth together and
			// RecalculateNormals gives flat faces.
			Vector3[] newVertices = new Vector3[this.triangles.Length];
			
			// With an unchanged layout only positions are replaced, so the index list is built
			// only when the triangles were rebuilt.
			int[] newTriI;
			if(tiReset) {
				newTriI = new int[this.triangles.Length];
			} else {
				newTriI = new int[0];	
			}
			
			int newVerticesI = -1;
			foreach(int freshTri in this.triangles) {
				newVerticesI++;
				newVertices[newVerticesI] = this.vertices[freshTri];
					
					// Corner n uses vertex n, so the indices run 0, 1, 2 and so on.
					if(tiReset) newTriI[newVerticesI] = newVerticesI;								
			}

			// Clearing first stops the old triangles from pointing past a possibly shorter new
			// vertex array when the layout changes.
			if(tiReset) thisMesh.Clear();
			thisMesh.vertices = newVertices;
			if(tiReset) thisMesh.SetTriangles(newTriI,0);
			thisMesh.RecalculateNormals();
			
			// Recorded last, so the next call measures deltaTime from this rebuild.
			animatedPrev = MasterTime.gameTime;
		}
	
		
		/// <summary>
		/// Twice the signed area of triangle a, b, c: positive when c is counterclockwise from a
		/// toward b, negative when clockwise, and zero when the points are in line.
		/// </summary>
		public float IsLeftOfSegment(Vector2 a, Vector2 b, Vector2 c)
		{
     return ((b.x - a.x)*(c.y - a.y) - (b.y - a.y)*(c.x - a.x));
		}
		
		/// <summary>
		/// Dot product of AB and BC; positive when C lies past B in the direction from A to B.
		/// </summary>
		private float DotProduct(float[] pointA, float[] pointB, float[] pointC)
		{
			float[] AB = new float[2];
			float[] BC = new float[2];
			AB[0] = pointB[0] - pointA[0];
			AB[1] = pointB[1] - pointA[1];
			BC[0] = pointC[0] - pointB[0];
			BC[1] = pointC[1] - pointB[1];
			float dot = AB[0] * BC[0] + AB[1] * BC[1];
			return dot;
		}
		
		/// <summary>
		/// The z part of the cross product of AB and AC, the same sign test as IsLeftOfSegment on
		/// float pairs; its size divided by |AB| is the distance from C to the line.
		/// </summary>
		private float CrossProduct(float[] pointA, float[] pointB, float[] pointC)
		{
			float[] AB = new float[2];
			float[] AC = new float[2];
			AB[0] = pointB[0] - pointA[0];
			AB[1] = pointB[1] - pointA[1];
			AC[0] = pointC[0] - pointA[0];
			AC[1] = pointC[1] - pointA[1];
			float cross = AB[0] * AC[1] - AB[1] * AC[0];
			return cross;
		}
		
		private float Distance(float[] pointA, float[] pointB)
		{
			float d1 = pointA[0] - pointB[0];
			float d2 = pointA[1] - pointB[1];
			return Mathf.Sqrt(d1 * d1 + d2 * d2);
		}
	
		/// <summary>
		/// Distance from C to segment AB: the nearest endpoint's distance when C projects beyond
		/// either end, otherwise |cross|/|AB| to the line; the caller passes in the cross product
		/// it already computed.
		/// </summary>
		private float LineToPointDistance2D(float[] pointA, float[] pointB, float[] pointC, float cross)
		{
			float dist = cross / Distance(pointA, pointB);
			float dot1 = DotProduct(pointA, pointB, pointC);
			
			if (dot1 > 0)return Distance(pointB, pointC);
			float dot2 = DotProduct(pointB, pointA, pointC);
			if (dot2 > 0)return Distance(pointA, pointC);
			return Mathf.Abs(dist);
		}
	
}
