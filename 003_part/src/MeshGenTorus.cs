/*
 * Builds a torus mesh split into one or more submeshes and animates its shape. GenerateVerts
 * places bandFaces rings of bands vertices, and GenerateTris joins them into one quad per vertex,
 * wrapping in both directions and handing quads to submeshes in turn. GenerateMesh and
 * RefreshVerts then give each triangle corner its own vertex, so normals come out flat. Update
 * grows the radius, band width and both rotations by their deltas and rebuilds only the vertex
 * positions, relying on the triangle layout from the last GenerateMesh or RefreshMesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshGenTorus : MonoBehaviour
{	
		public Mesh thisMesh;
		public MeshFilter thisMeshFilt;
		public MeshRenderer thisMeshRend;
		
		public float radius = 2.0f;
		public int bands = 8;
		public int bandFaces = 8;
		public float bandWidth = 1.0f;
		public int submeshes = 1;
		
		/// <summary>
		/// Triangles as indices into the shared grid from GenerateVerts; tris holds the same layout
		/// renumbered to the separate per-corner vertices.
		/// </summary>
		private int[][] origTris;
		private int[][] tris;
		
		public float radiusDelta = 0.0f;
		public float bandWidthDelta = 0.0f;
		
		public float bandRot = 0.0f;
		public float bandRotDelta = 0.0f;
		
		public float yRot = 0;
		public float yRotDelta = 0;
		
		public int insideOut = 0;
		
		/// <summary>
		/// Counters for IncBandSub and IncFaceSub, reset at the start of each GenerateTris.
		/// </summary>
		private int altBandInc = -1;
		private int altFaceInc = -1;
		/// <summary>
		/// The submesh advances after this many quads (alternateBands) or face rows
		/// (alternateFaces); zero stops that kind of step from changing it.
		/// </summary>
		public int alternateBands;
		public int alternateFaces;
		
		public int generateOnStart = 1;
		
		private int totalVerts;
		public int screenOnly = 0;
		
		private int intited = 0;
		
		/// <summary>
		/// When set, supplies each vertex in place of the built-in torus formula.
		/// </summary>
		public MeshGenTorusVertCalc vertFilter;
		
		public void Awake()
		{
			// A value of 2 builds the mesh here and again in Start, since Start builds for any
			// value above zero.
			if(this.generateOnStart == 2) {
				this.InitComponents();
				this.GenerateMesh();
			}
				
				// Disabling the component here also keeps Start and Update from running on a
				// dedicated server.
				if(MasterConnect.isDedicatedServer > 0) {
					enabled = false;
					return;
				}
		}
		
		public void Start()
		{
				if(this.generateOnStart > 0) {
					this.InitComponents();
					this.GenerateMesh();
				}
				// Without a delta nothing changes over time, so Update is switched off.
				if(this.bandRotDelta == 0 && this.bandWidthDelta == 0 && this.radiusDelta == 0 && this.yRotDelta == 0) {
						this.enabled = false;	
				}
		}
		
        public void InitComponents()
        {
                if(thisMeshFilt == null) {
                        thisMeshFilt = this.gameObject.GetComponent("MeshFilter") as MeshFilter;
                        if(thisMeshFilt == null) {
                                thisMeshFilt = this.gameObject.AddComponent<MeshFilter>();        
                        }
                }
                if(thisMeshRend == null) {
                        thisMeshRend = this.gameObject.GetComponent("MeshRenderer") as MeshRenderer;
                        if(thisMeshRend == null) {
                                thisMeshRend = this.gameObject.AddComponent<MeshRenderer>();        
                        }
                }
				// Gives one material slot per submesh; the new slots are left empty.
				if(thisMeshRend.sharedMaterials.Length != submeshes) {
						thisMeshRend.materials = new Material[submeshes];
				}
        }
		
		public void Update()
		{
				if(this.screenOnly < 1 || Viewer.IsPositionOnScreen(transform.position) > 0) {
						this.radius += this.radiusDelta*Time.deltaTime;
						this.bandWidth += this.bandWidthDelta*Time.deltaTime;
						this.bandRot += this.bandRotDelta*Time.deltaTime;
						this.yRot += this.yRotDelta*Time.deltaTime;
						// Wraps bandRot by one turn when it passes ±360.
						if(bandRot > 360.0f) bandRot += -360.0f;
						if(bandRot < -360.0f) bandRot += 360.0f;
						this.RefreshVerts();								
				}
		}
		
        public void OnDestroy()
        {
                if(this.thisMesh != null) {
                        Destroy(this.thisMesh);
                }
        }

		public Vector3[] GenerateVerts()
		{
				// Each vertex's index is bandC*bands + bandI: rings of bands vertices around the
				// main circle, one ring per step around the tube.
				Vector3[] newVerts = new Vector3[this.bands*this.bandFaces];
				
				int newVertsI = 0;

				float angBetweenBand = 360.0f/this.bands;

				for(int bandC = 0; bandC < this.bandFaces; bandC++)
				{
						float newBandAngle = bandC*(360.0f/this.bandFaces) + this.bandRot;
						// Tube cross-section: at tube angle 0 the ring has radius radius+bandWidth
						// at height 0, and at 90 it has radius radius at height bandWidth; with
						// radius 2 and bandWidth 1 that is 3 at height 0, then 2 at height 1.
						float newBandRad = this.radius + this.bandWidth*Mathf.Cos(newBandAngle*Mathf.Deg2Rad);
						float newBandOff = this.bandWidth*Mathf.Sin(newBandAngle*Mathf.Deg2Rad);

						for(int bandI = 0; bandI < this.bands; bandI++)
						{
								if(vertFilter != null) {
										// The filter gets the vertex index, the tube and ring
										// steps, the tube angle including bandRot, and the ring
										// angle without yRot.
										newVerts[newVertsI] = vertFilter(newVertsI,bandC,bandI,newBandAngle,angBetweenBand*bandI);
								} else {
										newVerts[newVertsI].x = Mathf.Cos((bandI*angBetweenBand + this.yRot)*Mathf.Deg2Rad)*newBandRad;
										newVerts[newVertsI].y = newBandOff;
										newVerts[newVertsI].z = Mathf.Sin((bandI*angBetweenBand + this.yRot)*Mathf.Deg2Rad)*newBandRad;
								}	
								newVertsI++;
						}
				}
				
				return newVerts;
		}
		
		public int[][] GenerateTris()
		{
				// Each submesh collects its triangles in a list; insideOut reverses them at the
				// end.
				int[][] newTris = new int[this.submeshes][];
				altBandInc = 0;
				altFaceInc = 0;
				int submeshCur = 0;
				
				List<int>[] newTrisTemp = new List<int>[this.submeshes];
				for(int subI = 0; subI < this.submeshes; subI++) {
						newTrisTemp[subI] = new List<int>();
				}
				
				int newTrisTotal = 0;
				// Main body: quads between each ring and the next, plus one closing quad per ring
				// between its last and first vertex.
				for(int faceI = 0; faceI < this.bandFaces - 1; faceI++)
				{
					submeshCur = this.IncFaceSub(submeshCur);
					
					for(int bandI = 0; bandI < this.bands - 1; bandI++)
					{
						// IncBandSub runs before each quad, so with alternateBands 1 and two or
						// more submeshes the very first quad already lands on submesh 1.
						submeshCur = this.IncBandSub(submeshCur);
						
						// Quad corners: v and v+1 in this ring, and v+bands and v+bands+1 in the
						// next.
						int newBase = this.bands*faceI + bandI;
						newTrisTemp[submeshCur].Add(newBase + this.bands);
						newTrisTemp[submeshCur].Add(newBase + 1);
						newTrisTemp[submeshCur].Add(newBase);
						
						newTrisTemp[submeshCur].Add(newBase + this.bands + 1);
						newTrisTemp[submeshCur].Add(newBase + 1);
						newTrisTemp[submeshCur].Add(newBase + this.bands);
						newTrisTotal+=6;
						
					}
						
					submeshCur = this.IncBandSub(submeshCur);
					// Closes the ring by joining its last vertex, newLastRow, back to its first,
					// newLastBase.
					int newLastBase = this.bands*faceI;
					int newLastRow = (newLastBase + this.bands)-1;
					
					newTrisTemp[submeshCur].Add(newLastRow + this.bands);
					newTrisTemp[submeshCur].Add(newLastBase);
					newTrisTemp[submeshCur].Add(newLastRow);
					
					newTrisTemp[submeshCur].Add(newLastBase + this.bands);
					newTrisTemp[submeshCur].Add(newLastBase);
					newTrisTemp[submeshCur].Add(newLastRow + this.bands);
					newTrisTotal+=6;
					
				}	
				
				// Joins the last ring back to the first one, bands*(bandFaces-1) indices earlier,
				// closing the loop around the tube.
				submeshCur = this.IncFaceSub(submeshCur);
				for(int bandI = 0; bandI < this.bands - 1; bandI++)
				{
						submeshCur = this.IncBandSub(submeshCur);
						int newLastBase = bandI + this.bands*(this.bandFaces-1);
						newTrisTemp[submeshCur].Add(newLastBase);
						newTrisTemp[submeshCur].Add(newLastBase - (this.bands*(this.bandFaces-1)));
						newTrisTemp[submeshCur].Add(newLastBase + 1);
						
						newTrisTemp[submeshCur].Add(newLastBase - (this.bands*(this.bandFaces-1)));
						newTrisTemp[submeshCur].Add(newLastBase + 1 - (this.bands*(this.bandFaces-1)));
						newTrisTemp[submeshCur].Add(newLastBase + 1);
						newTrisTotal+=6;
				}
				submeshCur = this.IncBandSub(submeshCur);
				// Corner quad that joins the last and first vertices of the last ring to those of
				// the first ring.
				int newWrapLastBase = (this.bandFaces*this.bands)-1;
				newTrisTemp[submeshCur].Add(newWrapLastBase);
				newTrisTemp[submeshCur].Add(0);
				newTrisTemp[submeshCur].Add(newWrapLastBase - (this.bands-1));
				
				newTrisTemp[submeshCur].Add(newWrapLastBase);
				newTrisTemp[submeshCur].Add(this.bands-1);
				newTrisTemp[submeshCur].Add(0);
				// Quads total (bandFaces-1)(bands-1) + (bandFaces-1) + (bands-1) + 1 =
				// bands*bandFaces, so there are 6*bands*bandFaces indices; 8 by 8 gives 384.
				newTrisTotal+=6;
				
				
				for(int subI = 0; subI < this.submeshes; subI++) {
						// Reversing the whole list also reverses each triangle's corner order,
						// which flips the winding so that faces point inward.
						if(this.insideOut == 1)
								newTrisTemp[subI].Reverse();
						newTris[subI] = newTrisTemp[subI].ToArray();			
				}
				
				return newTris;
		}
		
		private int IncSub(int curInc)
		{			
				// Wraps back to submesh 0 after the last one.
				if(curInc + 1 >= this.submeshes) return 0;
				return curInc+1;
		}
		private int IncBandSub(int curInc)
		{
				if(this.alternateBands == 0) return curInc;
				this.altBandInc++;
				if(this.altBandInc < this.alternateBands) return curInc;
				this.altBandInc = 0;
				return this.IncSub(curInc);
		}
		private int IncFaceSub(int curInc)
		{
				if(this.alternateFaces == 0) return curInc;
				this.altFaceInc++;
				if(this.altFaceInc < this.alternateFaces) return curInc;
				this.altFaceInc = 0;
				return this.IncSub(curInc);
		}

        public Mesh GenerateMesh()
        {	
				Mesh newMesh = new Mesh();
				newMesh.subMeshCount = this.submeshes;
				Vector3[] newVertices = GenerateVerts();

				int newTrisC = 0;
				
				this.origTris = this.GenerateTris();
				this.tris = new int[this.submeshes][];
				// Sized for every index across all submeshes, matching the count worked out in
				// GenerateTris.
				Vector3[] newVerticesTris = new Vector3[this.bands*this.bandFaces*6];
				for(int meshI = 0; meshI < this.submeshes; meshI++) {
						this.tris[meshI] = new int[this.origTris[meshI].Length];
						for(int i = 0; i < this.origTris[meshI].Length; i++) {
							// Corners are numbered in submesh order, so each submesh owns one
							// consecutive block of vertices.
							newVerticesTris[newTrisC] = newVertices[this.origTris[meshI][i]];
							this.tris[meshI][i] = newTrisC;
							newTrisC++;
						}
				}

				newMesh.vertices = newVerticesTris;
				for(int meshI = 0; meshI < this.submeshes; meshI++) {
						newMesh.SetTriangles(this.tris[meshI],meshI);
				}
				
				newMesh.RecalculateNormals();
			
        		this.thisMesh = newMesh;
				this.thisMeshFilt.sharedMesh = this.thisMesh;
				return newMesh;
        }
		
		public Mesh RefreshMesh()
		{
				// Falls back to a full build when no mesh exists yet.
				if(this.thisMesh == null) {
					return GenerateMesh();
				}
				// Clear drops the old triangles so the new vertex array can be set without index
				// range errors; the vertices must be in place before RefreshTris sets the
				// triangles.
				this.thisMesh.Clear();
				
				this.origTris = this.GenerateTris();
				this.RefreshVerts();
				this.RefreshTris();	
				this.thisMesh.RecalculateNormals();
				return this.thisMesh;
		}
		
		public void RefreshTris()
		{
				// Uses the same numbering as GenerateMesh: consecutive indices per submesh, in
				// submesh order.
				this.tris = new int[this.submeshes][];
				int newTrisC = 0;
				for(int meshI = 0; meshI < this.submeshes; meshI++) {
						this.tris[meshI] = new int[this.origTris[meshI].Length];
						for(int i = 0; i < this.origTris[meshI].Length; i++) {
							this.tris[meshI][i] = newTrisC;
							newTrisC++;
						}
				}
				for(int meshI = 0; meshI < this.submeshes; meshI++) {
						this.thisMesh.SetTriangles(this.tris[meshI],meshI);
				}	
		}
		
		public void RefreshVerts()
		{
				// Relies on origTris from the last GenerateMesh or RefreshMesh; after bands or
				// bandFaces change, RefreshMesh has to run first so that the layout and the array
				// size match.
				Vector3[] newVertices = GenerateVerts();
				Vector3[] newVerticesTris = new Vector3[this.bands*this.bandFaces*6];
				int newVertTris = 0;
				for(int meshI = 0; meshI < this.submeshes; meshI++) {
						for(int i = 0; i < this.origTris[meshI].Length; i++) {
							newVerticesTris[newVertTris] = newVertices[this.origTris[meshI][i]];
							newVertTris++;
						}
				}
				// Triangles are kept as they are, so the vertex count must stay the same as when
				// they were set.
				this.thisMesh.vertices = newVerticesTris;
				this.thisMesh.RecalculateNormals();
		}
}	
