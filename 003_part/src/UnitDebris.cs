/*
 * Breaks a unit's meshes into debris pieces. Each renderer's mesh may be split by a random plane
 * through its bounds centre, and each non-null piece becomes a new GameObject. That object gets
 * either a fresh UnitDebris set to cut again on Start, or a Debris component with mass, friction,
 * velocity and force. CutMe does this in one call with a static cutter. CutMT gives each cut to a
 * UnitDebrisWorker thread and queues itself, and HandleCuts then calls CutMTLate to build the
 * pieces whose workers have set cutting to -1. Piece volumes set the mass and decide whether a
 * piece may cut again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class UnitDebris : MonoBehaviour 
{
	/// <summary>
	/// Parent for spawned debris objects, CutMe's tween objects and, after CutMT, the cut object
	/// itself; it is static and assigned outside this class.
	/// </summary>
	public static Transform effectsDebrisTrans;
	/// <summary>
	/// Start runs CutMT only when this is 1, and Destroying cuts only when it is 2; recursive
	/// pieces spawned here get 1.
	/// </summary>
	public int cutOn; // = 1 - done by default else - 0;
	public GameObject forceOb;
	public Material crossSectionMaterial;
	[HideInInspector]
	public Unit debrisUnit;
	public GameObject objectToAttach;
	[HideInInspector]
	public int cutting; // 1 if in the middle of cutting

	//settings
	public int cutMe  = 2; // -1 manual??, 0 no... 1 cut, 2 auto
	public List<UnitDebrisWorker> unitDebrisWorkers = new List<UnitDebrisWorker>();

	//debris itself settings
	public float debrisFriction = 0.3812f;
	public float debrisTimeLimit = 24f;
	public float debrisDecayDuration = 1.370f;
	public Vector3 debrisDriftAdd = Vector3.zero;

	//recursive cutting settings
	public float recurseMinVol = 1f;
	/// <summary>
	/// Used twice: for cutMe 2 it decides whether a mesh is cut, and it decides whether a piece
	/// larger than recurseMinVol cuts again.
	/// </summary>
	public float recurseChance = 0.382f;
	public float recurseVelocity = 0.618f;
	public float recurseForce = 0.8178f;
	public float recurseSpread = 0.137f;

	//forces etc
	public float inheritForce = 0.2f;
	public float inheritVelocity = 0.888f;
	public float forceAmp = 1f;			//force of debris
	public float forceAmpRandom = 1f;	//random offset influence on force
	public float forceMag = 1f;
	public Vector3 forceVec = Vector3.zero;
	public Vector3 velVec = Vector3.zero;

	//debris cross section settings
	public int crossSectionSubmesh = -1;// -2 - auto create, -1 not cross, else submesh number
	public int crossSectionMaterialGenerate = 1; //1 - true, 0 - false
	/// <summary>
	/// Shared by all CutMe calls; its crossSectionSubmesh is overwritten for each renderer just
	/// before that renderer is cut.
	/// </summary>
	public static Exploder.Core.MeshCutter2 cutter = new Exploder.Core.MeshCutter2();
	public GameObject[] objectsToCut = new GameObject[0];//objects that make up the big object in this script

	/// <summary>
	/// Collects every UnitDebris in inc_ob's hierarchy and adds a default one if there is none. It
	/// then cuts each with force 3.137 and the given velocity, and does nothing while debris is
	/// disabled.
	/// </summary>
	public static void CutObject(GameObject inc_ob, Vector3 inc_vel = new Vector3())
	{
		if(!MasterSettings.debrisEnabled)
		{
			return;
		}

		List<UnitDebris> unitDebrisList = new List<UnitDebris>();
		unitDebrisList.AddRange(inc_ob.GetComponentsInChildren<UnitDebris>());
		
		if(unitDebrisList.Count<1)
		{
			UnitDebris newUnitDebris = inc_ob.AddComponent<UnitDebris>();
			unitDebrisList.Add(newUnitDebris);
		}

		foreach( UnitDebris unitDebris in unitDebrisList)
		{
			unitDebris.CutMe(inc_ob, 3.137f, inc_vel);
		}
	}

	/// <summary>
	/// Recursive pieces start cutting on their first frame with the force settings copied from
	/// their parent; forceVec arrives in CutMT as the inherited velocity.
	/// </summary>
	void Start () 
	{
		if(cutOn == 1)
		{
			CutMT(forceOb, forceMag, forceVec);
		}
		
	}

	/// <summary>
	/// Cuts synchronously and spawns all pieces in the same call. It then deactivates the source
	/// object and destroys it after debrisTimeLimit.
	/// </summary>
	public void CutMe(GameObject incOb = null, float incForce = 0f, Vector3 incVel = new Vector3())
	{
		if((cutMe==0)||(!MasterSettings.debrisEnabled))
		{
			return;
		}

		//prepare the variables...
		if(incOb == null)
		{
			incOb = this.gameObject;
		}

		List<MeshRenderer> meshRends = new List<MeshRenderer>();
		
		
		if(objectsToCut.Length>0)
		{
			//get the mesh renderers from these objects. if any of the renderers is a debris child, skip it
			foreach(GameObject objectToCut in objectsToCut)
			{
				if(objectToCut == null)
				{
					continue;
				}
				foreach(MeshRenderer meshRend in objectToCut.GetComponentsInChildren<MeshRenderer>())
				{
					if(meshRend.transform.GetComponent<UnitDebris>())
					{
						continue;
					}
					meshRends.Add( meshRend);
				}
			}
		}
		else
		{
			//get the mesh renderers from our own object...
			foreach(MeshRenderer meshRend in transform.GetComponentsInChildren<MeshRenderer>())
			{
				meshRends.Add( meshRend);
			}
		}

		//check submesh auto, make a tween for the generated cross section material
		if(crossSectionSubmesh==-2 && crossSectionMaterialGenerate==1)
		{
			// Lives under effectsDebrisTrans and is destroyed together with the debris lifetime.
			GameObject matTweenOb = new GameObject("debr tween "+gameObject.name);
			matTweenOb.transform.parent = effectsDebrisTrans;
			MaterialColorTween matColTween =  matTweenOb.AddComponent<MaterialColorTween>();
			crossSectionMaterial = new Material(Shader.Find("Standard"));
			matColTween.theMaterial = crossSectionMaterial;
			matColTween.tweenDuration = 0.004f;
			matColTween.tweenStartAfter = 0f;
			// The tween ends at a quarter of the debris lifetime, for example 24 s gives 6 s.
			matColTween.tweenEndAfter = debrisTimeLimit/4f;
			matColTween.autoplay = 4; // forward backward
			matColTween.flipFlop = 1; // tween back to original after done
			Color generateColor = new Color(0.3f, 0.2f, 0.2f, 1f);
			if(debrisUnit!=null)
			{
				generateColor = debrisUnit.GetColor();
			}

			// Starts from the base colour moved 61.8% toward black, then goes through white and
			// red back to the base colour.
			matColTween.colors = new Color[]
			{
				Color.Lerp(generateColor, Color.black,0.618f),
				Color.white,
				Color.red,
				generateColor
			};
			crossSectionMaterial.color = generateColor;

			Destroy(matTweenOb, debrisTimeLimit);
		}

		//meshRends contains none-debris-child meshRends
		int actualCrossSection = crossSectionSubmesh;
		foreach(MeshRenderer meshRend in meshRends)
		{
			//gen info about object
			Transform meshTrans = meshRend.gameObject.transform;
			MeshFilter meshFilter = meshTrans.GetComponent<MeshFilter>();
			Mesh meshMesh = meshFilter.sharedMesh;

			//check autus
			crossSectionSubmesh = actualCrossSection;
			// Resolving -2 happens only when a material exists to fill the new slot.
			if(crossSectionSubmesh == -2 && crossSectionMaterial!=null)
			{
				crossSectionSubmesh = meshRend.sharedMaterials.Length;
			}
			cutter.crossSectionSubmesh = crossSectionSubmesh;
		
			//gen other stuff
			Vector3 genVec = UnityEngine.Random.insideUnitSphere;

			//cut the mesh in half! or don't
			List<Exploder.Core.CutterMesh> outputMeshes = null;
			if(cutMe == 1 || (cutMe == 2 && Random.value < recurseChance))
			{
				// The normal comes from insideUnitSphere, so the plane has a random orientation
				// and passes through the mesh's bounds centre in world space.
				Exploder.Core.Math.Plane cutPlane = new Exploder.Core.Math.Plane(genVec, transform.TransformPoint(meshMesh.bounds.center));
				float cutMs = cutter.Cut(meshMesh, transform, cutPlane, true, true, out outputMeshes);
				// Cuts over 32 ms are logged only in the editor.
				if(MasterUI.isEditor>0&&cutMs>32)
				{
					MasterConsole.Log("cut took:"+cutMs+"ms on "+incOb.name);
				}
			}
			
			// An uncut mesh, or a cut with no result, becomes one piece: the whole mesh with
			// centroid zero, so it sits at the mesh's own position.
			if(outputMeshes==null) // couldn't get output meshes
			{
				outputMeshes = new List<Exploder.Core.CutterMesh>();
				outputMeshes.Add(new Exploder.Core.CutterMesh{centroid = Vector3.zero, mesh=meshMesh});
			}


			//for each output mesh
			foreach(Exploder.Core.CutterMesh outputMesh in outputMeshes)
			{
				//generate the debris instance
				float myVolume = VolumeOfMesh(outputMesh.mesh)*meshTrans.lossyScale.magnitude;

				GameObject outOb = new GameObject("Debris "+incOb.name);
				outOb.transform.rotation = meshTrans.rotation;
				outOb.transform.localScale = meshTrans.lossyScale;
				outOb.transform.parent = effectsDebrisTrans;


				
				outOb.layer = MasterGame.phys_layers["debris"];
				MeshFilter newMeshFilter = outOb.AddComponent<MeshFilter>();
				MeshRenderer newMeshRend = outOb.AddComponent<MeshRenderer>();
				newMeshFilter.mesh = outputMesh.mesh;


				// Widens the material array to fit the cross-section slot. For example, 2
				// materials and a resolved submesh of 2 give an array of 3 whose last slot is
				// crossSectionMaterial; -1 never passes this test.
				if(crossSectionSubmesh>=meshRend.sharedMaterials.Length)
				{
					Material[] newSharedMaterials = new Material[crossSectionSubmesh+1];
					int j =0;
					for(j=0; j<meshRend.sharedMaterials.Length; j++)
					{
						newSharedMaterials[j] = meshRend.sharedMaterials[j];
					}
					newSharedMaterials[crossSectionSubmesh] = crossSectionMaterial;
					newMeshRend.sharedMaterials = newSharedMaterials;
				}
				else
				{
					newMeshRend.sharedMaterials = meshRend.sharedMaterials;
				}

				// The centroid is in mesh space, so it is scaled and rotated into a world offset
				// from the mesh's position.
				Vector3 debrisPosition = meshTrans.position + meshTrans.rotation *  Vector3.Scale( outputMesh.centroid, meshTrans.lossyScale);

				Vector3 dirVec = incOb.transform.position - debrisPosition;
				outOb.transform.localPosition = debrisPosition;


				//place
				float distMult = Mathf.Max(1f-dirVec.magnitude,0.382f);
				Vector3 forceStart = -distMult*incForce*(dirVec.normalized)*forceAmp;

				//add the extra spread to force
				Vector3 spreadVec = transform.position - debrisPosition;
				// Adds a push of size recurseSpread away from this object's centre; the vertical
				// part is then cut to 38.2% so pieces spread mostly sideways.
				forceStart += -spreadVec.normalized*recurseSpread;
				forceStart.y = forceStart.y*0.382f;


				//see if this is recursive debris or last debris
				if(myVolume>recurseMinVol && Random.Range(0f,1f)<recurseChance && cutMe > 0)
				{
					//cut off
					UnitDebris outUnitDebris = outOb.AddComponent<UnitDebris>();
					//copy the important stuff
					outUnitDebris.debrisFriction = debrisFriction;
					outUnitDebris.debrisTimeLimit = debrisTimeLimit;
					outUnitDebris.debrisDecayDuration = debrisDecayDuration;

					outUnitDebris.recurseMinVol = recurseMinVol;
					outUnitDebris.recurseChance = recurseChance;
					outUnitDebris.recurseSpread = recurseSpread;

					outUnitDebris.inheritVelocity = inheritVelocity;
					outUnitDebris.inheritForce = inheritForce;
					outUnitDebris.recurseForce = recurseForce;
					outUnitDebris.recurseVelocity = recurseVelocity;
					outUnitDebris.forceAmp = forceAmp;
					outUnitDebris.forceAmpRandom = forceAmpRandom;
					outUnitDebris.crossSectionSubmesh = crossSectionSubmesh;
					outUnitDebris.crossSectionMaterial = crossSectionMaterial;
					outUnitDebris.objectToAttach = objectToAttach;

					// The child's Start hands forceVec to CutMT as its velocity. Its force shrinks
					// each generation, for example 3.137 × 0.8178 ≈ 2.565.
					outUnitDebris.forceVec = incVel*recurseVelocity +  inheritForce* forceStart;
					outUnitDebris.forceMag = incForce*recurseForce;
					outUnitDebris.forceOb = incOb;
					outUnitDebris.cutOn = 1;

				}
				else
				{
					Debris outDebris = outOb.AddComponent<Debris>();
					// Adding 1 gives a zero-volume piece a mass of 1.
					outDebris.SetMass(myVolume+1f);
					outDebris.friction = debrisFriction*outDebris.friction;
					outDebris.timeLimit = debrisTimeLimit;
					outDebris.decayDuration = debrisDecayDuration;
					outDebris.driftAdd = debrisDriftAdd;

					outDebris.ApplyVelocity(incVel*inheritVelocity);
					// With forceAmpRandom at its default of 1 the multiplier is exactly 1; larger
					// values widen the random boost.
					outDebris.ApplyForce(forceStart*Random.Range(1f,forceAmpRandom));

					//does the object demand anything to be attached onto it?
					if( objectToAttach != null)
					{
						GameObject attachOb = (GameObject)Object.Instantiate(objectToAttach, outOb.transform.position, outOb.transform.rotation);
						attachOb.Localize(outOb);
						attachOb.SetActive(true);
					}
				}
			}
		}

		//now dissolve it
		transform.gameObject.active = false;
		// The source has just been deactivated and is removed when the debris lifetime ends.
		Destroy(transform.gameObject, debrisTimeLimit);
	}

	/// <summary>
	/// Threaded version of CutMe. It starts one worker per renderer, queues itself, and leaves
	/// piece creation to CutMTLate; the object stays active until all workers are handled.
	/// </summary>
	public void CutMT(GameObject incOb = null, float incForce = 0f, Vector3 incVel = new Vector3())
	{
		if((cutMe==0)||(!MasterSettings.debrisEnabled))
		{
			return;
		}

		if(incOb == null)
		{
			incOb = gameObject;
		}
		// Stored because CutMTLate runs later from HandleCuts and reads these fields instead of
		// the arguments.
		forceMag = incForce;
		velVec = incVel;
		forceOb = incOb;

		//get meshRends
		List<MeshRenderer> meshRends = new List<MeshRenderer>();
		if(objectsToCut.Length>0)
		{
			//get the mesh renderers from these objects. if any of the renderers is a debris child, skip it
			foreach(GameObject objectToCut in objectsToCut)
			{
				if(objectToCut == null)
				{
					continue;
				}
				foreach(MeshRenderer meshRend in objectToCut.GetComponentsInChildren<MeshRenderer>())
				{
					if(meshRend.transform.GetComponent<UnitDebris>())
					{
						continue;
					}
					meshRends.Add( meshRend);
				}
			}
		}
		else
		{
			//get the mesh renderers from our own object...
			foreach(MeshRenderer meshRend in transform.GetComponentsInChildren<MeshRenderer>())
			{
				meshRends.Add( meshRend);
			}
		}

		if(crossSectionSubmesh==-2 && crossSectionMaterialGenerate==1)
		{
			// The tween here is a component on a shared effects object and is destroyed after the
			// debris lifetime.
			MaterialColorTween matColTween =  MasterGame.effectsDebrisOb.AddComponent<MaterialColorTween>();
			Destroy(matColTween, debrisTimeLimit);
			//material is created now...
			crossSectionMaterial = new Material(Shader.Find("Standard"));
			matColTween.theMaterial = crossSectionMaterial;
			matColTween.tweenDuration = 0.004f;
			matColTween.tweenStartAfter = 0f;
			matColTween.tweenEndAfter = debrisTimeLimit/4f;
			matColTween.autoplay = 4; // forward backward
			matColTween.flipFlop = 1; // tween back to original after done
			Color generateColor = new Color(0.3f, 0.2f, 0.2f, 1f);
			if(debrisUnit!=null)
			{
				generateColor = debrisUnit.GetColor();
			}

			matColTween.colors = new Color[]
			{
				Color.Lerp(generateColor, Color.black,0.618f),
				Color.white,
				Color.red,
				generateColor
			};
			crossSectionMaterial.color = generateColor;
		}

		//Do the thing.
		foreach(MeshRenderer meshRend in meshRends)
		{
			UnitDebrisWorker worker = new UnitDebrisWorker();
			worker.meshRend = meshRend;
			worker.meshTrans = meshRend.transform;
			worker.trans = this.transform;
			
			//Worker code stuff
			{
				Transform meshTrans = meshRend.gameObject.transform;
				MeshFilter meshFilter = meshTrans.GetComponent<MeshFilter>();
				Mesh meshMesh = meshFilter.sharedMesh;


				// Resolved into a local, so the configured crossSectionSubmesh field keeps its
				// value for recursive pieces.
				int cutSub = crossSectionSubmesh;
				if(cutSub == -2 && crossSectionMaterial!=null)
				{
					cutSub = meshRend.sharedMaterials.Length;
				}
				worker.crossSectionSubmesh = cutSub;
				Vector3 genVec = UnityEngine.Random.insideUnitSphere;
				worker.cutmeshes = null;
				// Set before the thread starts. The thread sets -1 when finished, and CutMTLate
				// skips any worker still above 0.
				worker.cutting = 1;
				// Built from the Unity mesh before the thread starts; the thread cuts it and
				// measures its volume.
				Exploder.ExploderMesh cutMesh = new Exploder.ExploderMesh( meshMesh);

				if(cutMe == 1 || (cutMe == 2 && Random.value < recurseChance))
				{
					//setup the exploder
					worker.cutter = new Exploder.Core.MeshCutter3();
					worker.cutter.crossSectionSubmesh = cutSub;

					//Cut and prepare the list of cut submeshes properly
					Vector3 cutplPos = genVec;
					// The plane is built in world space through the bounds centre, then moved into
					// the mesh's local space.
					Exploder.Core.Math.Plane cutPl = new Exploder.Core.Math.Plane( cutplPos, meshTrans.TransformPoint(meshMesh.bounds.center));
					cutPl.InverseTransform( meshTrans);
					// The thread stores one volume per output piece, in piece order, adding 0 for
					// a null piece. CutMTLate reads volumes by piece index, so the two lists must
					// stay aligned.
					worker.StartThreadedFunction( delegate() { worker.cutter.Cut(cutMesh, worker.trans, cutPl, true, true, out worker.cutmeshes);

						// If the cut gives nothing, the whole mesh becomes one piece whose volume
						// is that of the uncut copy.
						if(worker.cutmeshes==null) // couldn't get output meshes
						{
							worker.cutmeshes = new List<Exploder.Core.CutterMesh3>{new Exploder.Core.CutterMesh3(){centroid = Vector3.zero, unityMesh = meshMesh} };
							worker.volumes.Add( VolumeOfMesh(cutMesh));
							worker.cutting = -1;
							return;
						}

						for(int i=0; i<worker.cutmeshes.Count; i++)
						{
							Exploder.Core.CutterMesh3 wcm = worker.cutmeshes[i];
							if(wcm==null)
							{
								worker.volumes.Add(0f);
								continue;
							}

							worker.volumes.Add(VolumeOfMesh(wcm.mesh));
						}
						worker.cutting = -1;


					});

				}
				else
				{
					// Without a cut the single piece is the original mesh, and the thread only
					// measures its volume.
					worker.cutmeshes = new List<Exploder.Core.CutterMesh3>{new Exploder.Core.CutterMesh3(){centroid = Vector3.zero, unityMesh = meshMesh} };
					worker.StartThreadedFunction( delegate(){
						worker.volumes.Add( VolumeOfMesh(cutMesh));
						worker.cutting = -1;
					});
				}
			}
			unitDebrisWorkers.Add(worker);
			cutting =1;
		}
		//queue for late cutting
		unitDebrisQueue.Add(this);
		cutting = 1; // make it a part of cutting queue

		// Moved under the debris parent and removed after the debris lifetime, even if workers are
		// still running.
		transform.parent = effectsDebrisTrans;
		Destroy (gameObject, debrisTimeLimit);
	}


	/// <summary>
	/// Objects waiting for their worker threads; HandleCuts walks this list.
	/// </summary>
	public static List<UnitDebris> unitDebrisQueue = new List<UnitDebris>();
	/// <summary>
	/// Builds pieces for each finished worker, just as CutMe does, using the stored forceMag,
	/// velVec and forceOb. Finished workers are then dropped; once none remain, cutting becomes 0
	/// and the object is deactivated. Unfinished workers wait for a later call.
	/// </summary>
	public void CutMTLate()
	{
		if(forceOb==null)
		{
			forceOb = gameObject;
		}
		foreach(UnitDebrisWorker worker in unitDebrisWorkers)
		{
			if(worker.cutting>0)
			{
				continue;
			}

			// The source renderer is hidden only once its pieces are ready to replace it.
			worker.meshRend.enabled = false;
			// A finished worker with no pieces is skipped here but still removed below.
			if(worker.cutmeshes == null)
			{
				Debug.Log("custmeshes are null");
				continue;
			}
			
			Transform meshTrans = worker.meshTrans;
			// Counts null pieces too, so it stays aligned with worker.volumes.
			int cutIndex = -1;
			foreach(Exploder.Core.CutterMesh3 outputMesh in worker.cutmeshes)
			{
				cutIndex++;
				if(outputMesh==null)
				{
					continue;
				}
				//generate the debris instance
				GameObject outOb = new GameObject("Debris "+forceOb.name);
				outOb.transform.rotation = meshTrans.rotation;
				outOb.transform.localScale = meshTrans.lossyScale;
				outOb.transform.parent = effectsDebrisTrans;
				
				outOb.layer = MasterGame.phys_layers["debris"];
				MeshFilter newMeshFilter = outOb.AddComponent<MeshFilter>();
				MeshRenderer newMeshRend = outOb.AddComponent<MeshRenderer>();

				float myVolume = 1;
				//mesh set
				if(outputMesh.unityMesh!=null)
				{
					newMeshFilter.mesh = outputMesh.unityMesh;
				}
				else
				{
					newMeshFilter.mesh = outputMesh.mesh.ToUnityMesh();
					newMeshFilter.mesh.Optimize();
				}

				//volumes
				{
					// Scales the volume by the length of lossyScale; for example, volume 2 at unit
					// scale gives 2 × 1.732 ≈ 3.46.
					myVolume = worker.volumes[cutIndex]*meshTrans.lossyScale.magnitude;
				}
				
				
				//Check cross section
				if(worker.crossSectionSubmesh>=worker.meshRend.sharedMaterials.Length)
				{
					Material[] newSharedMaterials = new Material[worker.crossSectionSubmesh+1];
					int j =0;
					for(j=0; j<worker.meshRend.sharedMaterials.Length; j++)
					{
						newSharedMaterials[j] = worker.meshRend.sharedMaterials[j];
					}
					newSharedMaterials[worker.crossSectionSubmesh] = crossSectionMaterial;
					newMeshRend.sharedMaterials = newSharedMaterials;
				}
				else
				{
					newMeshRend.sharedMaterials = worker.meshRend.sharedMaterials;
				}

				//placement
				Vector3 debrisPosition = meshTrans.position + meshTrans.rotation *  Vector3.Scale( outputMesh.centroid, meshTrans.lossyScale);
				
				Vector3 dirVec = forceOb.transform.position - debrisPosition;
				outOb.transform.localPosition = debrisPosition;

				float distMult = Mathf.Max(1f-dirVec.magnitude,0.382f);
				Vector3 forceStart = -distMult*forceMag*(dirVec.normalized)*forceAmp;
				
				//add the extra spread to force
				Vector3 spreadVec = transform.position - debrisPosition;
				forceStart += -spreadVec.normalized*recurseSpread;
				forceStart.y = forceStart.y*0.382f;
				
				
				//see if this is recursive debris or last debris
				if(myVolume>recurseMinVol && Random.Range(0f,1f)<recurseChance && cutMe > 0)
				{
					//cut off
					UnitDebris outUnitDebris = outOb.AddComponent<UnitDebris>();
					//copy the important stuff
					outUnitDebris.debrisFriction = debrisFriction;
					outUnitDebris.debrisTimeLimit = debrisTimeLimit;
					outUnitDebris.debrisDecayDuration = debrisDecayDuration;
					
					outUnitDebris.recurseMinVol = recurseMinVol;
					outUnitDebris.recurseChance = recurseChance;
					outUnitDebris.recurseSpread = recurseSpread;
					
					outUnitDebris.inheritVelocity = inheritVelocity;
					outUnitDebris.inheritForce = inheritForce;
					outUnitDebris.recurseForce = recurseForce;
					outUnitDebris.recurseVelocity = recurseVelocity;
					outUnitDebris.forceAmp = forceAmp;
					outUnitDebris.forceAmpRandom = forceAmpRandom;
					
					// Copies the configured field rather than the worker's resolved index, so a -2
					// setting resolves again in the child.
					outUnitDebris.crossSectionSubmesh = crossSectionSubmesh;
					outUnitDebris.crossSectionMaterial = crossSectionMaterial;
					outUnitDebris.objectToAttach = objectToAttach;
					
					// velVec is the velocity stored by CutMT.
					outUnitDebris.forceVec = velVec*recurseVelocity +  inheritForce* forceStart;
					outUnitDebris.forceMag = forceMag*recurseForce;
					outUnitDebris.forceOb = forceOb;
					outUnitDebris.cutOn = 1;
					
				}
				else
				{
					Debris outDebris = outOb.AddComponent<Debris>();
					outDebris.SetMass(myVolume+1f);
					outDebris.friction = debrisFriction*outDebris.friction;
					outDebris.timeLimit = debrisTimeLimit;
					outDebris.decayDuration = debrisDecayDuration;
					outDebris.driftAdd = debrisDriftAdd;
					
					outDebris.ApplyVelocity(velVec*inheritVelocity);
					outDebris.ApplyForce(forceStart*Random.Range(1f,forceAmpRandom));
					
					//does the object demand anything to be attached onto it?
					if( objectToAttach != null)
					{
						GameObject attachOb = (GameObject)Object.Instantiate(objectToAttach, outOb.transform.position, outOb.transform.rotation);
						attachOb.Localize(outOb);
						attachOb.SetActive(true);
					}
				}

			}
		}

		// Removes workers whose threads reported done; unfinished ones remain for the next call.
		unitDebrisWorkers.RemoveAll(item=>item.cutting<1);
		if(unitDebrisWorkers.Count==0)
		{
			cutting=0;
			gameObject.active = false;
		}
	}

	/// <summary>
	/// Runs CutMTLate for queued objects still cutting and prunes destroyed entries. Objects whose
	/// cutting fell to 0 stay in the list and are passed over until destroyed.
	/// </summary>
	public static void HandleCuts()
	{
		foreach( UnitDebris unitDebris in unitDebrisQueue)
		{
			if(unitDebris==null)
			{
				continue;
			}
			if(unitDebris.cutting == 1)
			{
				unitDebris.CutMTLate();
			}
		}
		unitDebrisQueue.RemoveAll(item=>item==null);
	}

	/// <summary>
	/// Cuts only when cutOn is 2 and the mode is not "silent". The current rigidbody velocity, if
	/// any, is passed on to the pieces with force 1.
	/// </summary>
	public void Destroying(string inc_mode="")
	{
		if(cutOn!=2||inc_mode=="silent")
		{
			return;
		}
		Vector3 cutvel = Vector3.zero;
		Rigidbody myRigid = GetComponent<Rigidbody>();
		if(myRigid!=null)
		{
			cutvel = myRigid.velocity;
		}

		CutMT(gameObject, 1f, cutvel);
	}

	//from http://answers.unity3d.com/questions/52742/how-to-get-the-correct-volume-of-a-meshcollider.html
	public static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3) {
		
		// Signed volume of the tetrahedron formed by the origin and the triangle, which equals
		// p1·(p2×p3)/6. For example, (1,0,0),(0,1,0),(0,0,1) gives 1/6.
		float v321 = p3.x * p2.y * p1.z;
		float v231 = p2.x * p3.y * p1.z;
		float v312 = p3.x * p1.y * p2.z;
		float v132 = p1.x * p3.y * p2.z;
		float v213 = p2.x * p1.y * p3.z;
		float v123 = p1.x * p2.y * p3.z;
		return (1f/6f) * (-v321 + v231 + v312 - v132 - v213 + v123);
	}
	/// <summary>
	/// Sums the signed tetrahedra of all triangles; for a closed mesh this is the enclosed volume.
	/// Abs removes the sign that comes from winding order.
	/// </summary>
	public static float VolumeOfMesh(Mesh mesh) {
		float vols = 0f;
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		for (int i = 0; i < triangles.Length; i += 3) {
			Vector3 p1 = vertices[triangles[i + 0]];
			Vector3 p2 = vertices[triangles[i + 1]];
			Vector3 p3 = vertices[triangles[i + 2]];
			vols += SignedVolumeOfTriangle(p1, p2, p3);
		}
		return Mathf.Abs(vols);
	}

	/// <summary>
	/// Same sum for the cutter's mesh type, taken across all submeshes.
	/// </summary>
	public static float VolumeOfMesh(Exploder.ExploderMesh mesh) {
		float vols = 0f;
		Vector3[] vertices = mesh.vertices;

		//Mesh can have more than 1 submeshes, need to get triangles per submesh
		int[] triangles = null;
		int subMeshCount = mesh.subMeshCount;
		// With at most one submesh, the flat triangle array is used when present. Otherwise each
		// submesh's triangles are fetched with GetTriangles.
		if(subMeshCount<2)
		{
			if(mesh.triangles!=null)
			{
				triangles = mesh.triangles;
				subMeshCount = 1;
			}
		}

		for(int s=0; s<subMeshCount; s++)
		{
			if(subMeshCount>1 || triangles==null)
			{
				triangles = mesh.GetTriangles(s);
			}
			//Loop through triangles
			for (int i = 0; i < triangles.Length; i += 3) {
				Vector3 p1 = vertices[triangles[i + 0]];
				Vector3 p2 = vertices[triangles[i + 1]];
				Vector3 p3 = vertices[triangles[i + 2]];
				vols += SignedVolumeOfTriangle(p1, p2, p3);
			}
		}
		return Mathf.Abs(vols);
	}
}

//To prevent actually non physical debris from passing throug intact unit instance
public class UnitDebrisCollider : MonoBehaviour
{
	/// <summary>
	/// Cached on first use so the layer lookup happens once.
	/// </summary>
	public static int unitDebrisLayer = -1;
	CapsuleCollider mycapsule;
	private Rigidbody myrigid;
	Transform debrTrans;
	GameObject debrOb;

	/// <summary>
	/// Creates the child in Awake so it already exists when Start adds the rigidbody and collider.
	/// </summary>
	private void Awake()
	{
		SetupDebrTrans();
	}

	// Use this for initialization
	void Start () 
	{
		SetupCollider();
		SetupRigid();
	}

	/// <summary>
	/// Returns early if the child already exists, so repeated calls create only one.
	/// </summary>
	public void SetupDebrTrans()
	{
		if(debrOb!=null)
		{
			return;
		}
		debrOb = new GameObject();
		debrOb.name = "DebrisCollider";
		if(unitDebrisLayer == -1)
		{
			unitDebrisLayer = LayerMask.NameToLayer("only_debris");
		}
		debrOb.layer = unitDebrisLayer;
		debrTrans = debrOb.transform;
		debrTrans.parent = transform;
		debrTrans.localPosition = Vector3.zero;
	}
	/// <summary>
	/// A kinematic, fully frozen body without gravity: the collider blocks debris but is never
	/// moved by physics.
	/// </summary>
	public void SetupRigid()
	{
		if( myrigid == null)
		{
			myrigid = debrOb.AddComponent<Rigidbody>();
		}
		myrigid.useGravity = false;
		myrigid.isKinematic = true;
		myrigid.constraints = RigidbodyConstraints.FreezeAll;
	}

	/// <summary>
	/// Replaces any earlier copy with a fresh one matching this object's capsule; without a
	/// capsule, no collider is added.
	/// </summary>
	public void SetupCollider()
	{
		CapsuleCollider oldCapsule = transform.GetComponent<CapsuleCollider>();

		//erase just in case
		if(mycapsule!=null)
		{
			Destroy(mycapsule);
		}

		if(null!=oldCapsule)
		{
			mycapsule = debrOb.AddComponent<CapsuleCollider>();
			mycapsule.center = oldCapsule.center;
			mycapsule.height = oldCapsule.height;
			mycapsule.radius = oldCapsule.radius;
			mycapsule.material = oldCapsule.material;
			mycapsule.direction = oldCapsule.direction;
		}
	}

	/// <summary>
	/// Toggles the whole child object, so both the collider and the rigidbody switch together.
	/// </summary>
	public void DisableCollider()
	{
		debrTrans.gameObject.SetActive(false);
	}

	public void EnableCollider()
	{
		debrTrans.gameObject.SetActive(true);
	}

}

/// <summary>
/// Holds one renderer's cut state between CutMT and CutMTLate. cutting is volatile because the
/// worker thread writes it while the main thread polls it.
/// </summary>
public class UnitDebrisWorker
{
	public Exploder.Core.MeshCutter3 cutter;
	public Thread thread;
	public Transform trans;
	public Transform meshTrans;
	public MeshRenderer meshRend;
	public volatile int cutting;
	public int crossSectionSubmesh;
	public List<Exploder.Core.CutterMesh3> cutmeshes;
	/// <summary>
	/// Filled by the thread, one entry per piece in cutmeshes order.
	/// </summary>
	public List<float> volumes = new List<float>();
	public GameObject forceOb;

	public void StartThreadedFunction(System.Action someFunctionWithNoParams)
	{
		thread = new Thread( new ThreadStart(someFunctionWithNoParams) );
		thread.Start();
	}

}
