/*
 * Runs an intro scene of torus rings that scroll past a camera target holding the player's unit
 * model. Static Begin creates the scape prefab at scapeElevation plus the target and model, Toggle
 * swaps it with the intro ocean, End starts an exit sequence and Finish destroys everything. Start
 * builds every torus generator from a seed derived from epoch time. Update moves the 48 ring
 * objects through a repeating cycle of loopDur seconds and regenerates one generator whenever the
 * cycle moves onto a new slot. During the exit, Update lowers the target, raises the model and
 * damps camera yaw. UpdateTor reseeds Unity's Random, rebuilds a torus and its sub-tori, and
 * copies the result into its block of scapeTors.
 */
using UnityEngine;

public class IntroScape : MonoBehaviour {
	public double loopDur = 16;
	public float loopGapY = 8;

	public GameObject[] scapeTors;
	public MeshGenTorus[] torGens;
	public MeshGenTorus[] subTorGens;
	public MaterialColorTween[] colorTweens;
	public float debugFloat;


	public static GameObject introScape;
	public static GameObject introSub;
	public static GameObject introCamTarget;

	/// <summary>
	/// Shared timer state: timerDur of -1 disables the automatic end, timerEnded of -1 means no
	/// exit is running, and otherwise timerEnded holds the gameTime at which End ran.
	/// </summary>
	public static double timerElapsed = 0;
	public static double timerDur = -1;
	public static double timerEnded = -1;
	
	public static float scapeElevation = 900f;

	public static void SetTimer (double inc_duration) {
		timerElapsed = 0;
		timerDur = inc_duration;
		timerEnded = -1;
	}

	/// <summary>
	/// Returns 1 when the scape was started, -1 when it was ended, and 0 when connected with
	/// nothing changed.
	/// </summary>
	public static int Toggle () {
		if ( !introScape ) {
			if ( MasterConnect.isConnected ) return 0;
			IntroScape.Begin();
			if ( IntroOcean.instance ) IntroOcean.introOcean.SetActive(false);
			return 1;
		}
		IntroScape.End();
		IntroScape.Finish();
		if ( IntroOcean.instance ) IntroOcean.introOcean.SetActive(true);
		return -1;
	}

	public static void Begin () {
		// Servers never build the scape.
		if ( MasterConnect.isServer ) return;
		timerEnded = -1;
		if ( introScape == null ) {
			introScape = (GameObject)Instantiate(MasterGame.thisScript.introScapeFab);
			introScape.transform.localPosition = new Vector3(0f, scapeElevation, 0f);
		}
		// The camera is reconfigured only when the target is first created.
		if ( introCamTarget == null ) {
			introCamTarget = new GameObject("introCamTarget");
			introCamTarget.transform.parent = introScape.transform;
			introCamTarget.transform.localPosition = new Vector3(0f, 64,0f);
			Viewer.SetTarget(introCamTarget.transform);
			MasterCamera.rotationMode = 0;
			MasterCamera.SetAdjustDistance(0f, 0);
			MasterCamera.DisableThirdPerson();
			MasterCamera.SetZoom(MasterCamera.defaultZoom);
		}
		if ( introSub == null ) {
			string clpref = PlayerPrefs.GetString("set_sel_class");
			if ( clpref == string.Empty || MasterUnits.GetClass(clpref) == null ) clpref = "battlefish";
			introSub = (GameObject)Instantiate(MasterUnits.GetClass(clpref).GetModelFab());
			introSub.transform.parent = introCamTarget.transform;
			introSub.transform.localPosition = Vector3.zero;
		}
	}
	public static void End () {
		timerDur = -1;
		timerElapsed = 0;
		// A positive timerEnded switches Update into the exit branch, and the zeroed timerElapsed
		// then measures time since the exit began.
		timerEnded = MasterTime.gameTime;
	}
	public static void Finish () {
		// The target and model are children of introScape, so they are destroyed with it, and the
		// null checks in Begin rebuild them next time.
		if ( introScape ) {
			MasterCamera.rotationY = 0f;
			MasterCamera.SetAdjustDistance();
			Destroy(introScape);
		}
	}




	public float loopRotDelta;
	public int loopGenned = 0;
	public static int loopSeed;
	void Start () {
		scapeTors = new GameObject[48];
		// The seed changes once per 86400 units of epoch time, and each UpdateTor call advances
		// loopSeed, so the generators get consecutive seeds.
		loopSeed = Mathf.FloorToInt((float)(MasterTime.GetEpochTime()/86400));
		for ( int i = 0; i < torGens.Length; i++ ) {
			UpdateTor(i, loopSeed);
		}
		// These draws follow the reseeding done by UpdateTor, so the gap and duration are fixed
		// for a given seed.
		loopGapY = Random.Range(4f,6f);
		loopDur = Random.Range(5f,7f);
	}
	void Update () {
		timerElapsed += Time.deltaTime;
		// The automatic end fires only when a duration is set, has passed, and no exit is already
		// running.
		if ( timerDur > 0 && timerElapsed > timerDur && timerEnded < 0 ) {
			End();
		}
		if ( timerEnded > 0 ) {
			if ( introCamTarget.transform.position.y > 10 ) {
				// Lowers the target by 1.1*scapeElevation/loopDur per second; with 900 and a
				// loopDur of 6 that is 165 units per second, following the viewer target's x and
				// z.
				introCamTarget.transform.position = new Vector3(Viewer.GetTarget().position.x, introCamTarget.transform.position.y + Time.deltaTime*1.1f*scapeElevation/(float)-loopDur, Viewer.GetTarget().position.z);
			}
			if ( introCamTarget.transform.position.y < 620f ) {
				// Below 620 the model climbs 80 units per second relative to the target.
				introSub.transform.localPosition += new Vector3(0f, Time.deltaTime*80f, 0f);
			}
			// Yaw decays toward zero, and within ±4 degrees an extra 2% per frame is removed.
			MasterCamera.rotationY += -MasterCamera.rotationY*Time.deltaTime;
			if ( MasterCamera.rotationY > -4 && MasterCamera.rotationY < 4 ) {
				MasterCamera.rotationY += -MasterCamera.rotationY*0.02f;
			}
			// Because End zeroed timerElapsed, Finish runs loopDur seconds after the exit began.
			if ( timerElapsed > loopDur ) {
				IntroScape.Finish();
			}
		} else {
			// Outside the exit, yaw spins at loopRotDelta degrees per second, a value set by the
			// latest UpdateTor.
			MasterCamera.rotationY += loopRotDelta * Time.deltaTime;
		}

		int loopI = Mathf.FloorToInt((float)(MasterTime.gameTime/loopDur));
		double timeStart = loopI * loopDur;
		// loopFrac is the position within the current cycle, from 0 up to 1; gameTime 20 with a
		// loopDur of 6 gives loopI 3, start 18 and frac 0.333.
		double loopFrac = (MasterTime.gameTime-timeStart)/loopDur;

		// Maps the cycle position in reverse onto a generator index; with 4 generators, a frac of
		// 0.333 gives floor(2.67) = 2. The clamps keep the index in range when frac is 0 or very
		// near 1.
		int loopGenI = Mathf.FloorToInt((1f - (float)loopFrac) * torGens.Length);
		loopGenI = Mathf.Min(loopGenI, torGens.Length-1);
		loopGenI = Mathf.Max(loopGenI, 0);
		if ( loopGenI != loopGenned && timerEnded < 0 ) {
			loopGenned = loopGenI;
			UpdateTor(loopGenned, loopSeed);
		}

		// Each ring sits at i*gap plus the cycle offset and wraps when above the total height; a
		// gap of 5 gives a height of 240, and at frac 0.5 ring 30 moves from 270 to 30.
		float scapeHeight = (loopGapY * scapeTors.Length);
		float scapeOff = (float)loopFrac*loopGapY * scapeTors.Length;
		for ( int i = 0; i < scapeTors.Length; i++ ) {
			float torElev = scapeOff + (loopGapY * i);
			if ( torElev > scapeHeight ) {
				torElev += -scapeHeight;
			}
			scapeTors[i].transform.localPosition = new Vector3(0f, torElev, 0f);
		}
	}

	public void UpdateTor (int geni, int torSeed) {
		// Setting Unity's global seed makes the ring depend only on torSeed, and it also sets
		// every later Random draw in the game.
		UnityEngine.Random.seed = torSeed;
		loopSeed = torSeed + 1;
		loopRotDelta = UnityEngine.Random.Range(-18f,18f);
		// Integer Range excludes the maximum, so bands are 3 to 5 times 2 to 3 (6 to 15) and faces
		// are 3 to 4 times 1 to 3 (3 to 12).
		int genBands = UnityEngine.Random.Range(3,6);
		int genBandsMult = UnityEngine.Random.Range(2,4);
		int genFacesBase = UnityEngine.Random.Range(3,5);
		int genFacessMult = UnityEngine.Random.Range(1,4);

		torGens[geni].enabled = true;
		torGens[geni].bands = genBands * genBandsMult;
		torGens[geni].bandFaces = genFacesBase * genFacessMult;
		torGens[geni].bandRotDelta = UnityEngine.Random.Range(-33f,33f);
		torGens[geni].yRotDelta = UnityEngine.Random.Range(-123f,123f);

		torGens[geni].bandWidth = UnityEngine.Random.Range(0.4f,0.9f);
		torGens[geni].radius = UnityEngine.Random.Range(2.62f, 3.62f);
		float genOffBW = UnityEngine.Random.Range(-torGens[geni].bandWidth, 0.4f);
		// Twist step per ring; with 12 bands, 6 faces and a divisor of 2 it is 360/12/12 = 2.5
		// degrees.
		float genOffsetInc = 360f/torGens[geni].bands/(UnityEngine.Random.Range(2,4)*torGens[geni].bandFaces);
		// Places each vertex on a torus, with the ring radius plus width*cos as the distance and
		// width*sin as the height. Rings and bands matching the modulo test get their width
		// changed by genOffBW, and bandAng is twisted by the ring index modulo genFacessMult.
		torGens[geni].vertFilter = delegate (int verti, int ringi, int bandi, float ringAng, float bandAng) {
			float genRad = torGens[geni].radius;
			float genBW = torGens[geni].bandWidth;
			// With genBandsMult at 2, every band passes the band test, so only the ring test
			// selects vertices.
			if ( ringi%genFacesBase < 2 && bandi%genBandsMult < 2 ) {
				genBW += genOffBW;
			}
			bandAng += torGens[geni].yRot + ((float)(ringi%genFacessMult))*genOffsetInc;
			float modifiedRad = genRad + genBW*Mathf.Cos(ringAng*Mathf.Deg2Rad);
			float opRad = genBW*Mathf.Sin(ringAng*Mathf.Deg2Rad);
			return new Vector3(Mathf.Cos(bandAng*Mathf.Deg2Rad)*modifiedRad,opRad,Mathf.Sin(bandAng*Mathf.Deg2Rad)*modifiedRad);
		};
		torGens[geni].RefreshMesh();

		if ( subTorGens[geni] != null ) {
			// Removes earlier sub-torus copies; inactive children are skipped and kept.
			foreach ( Transform childTrn in torGens[geni].thisMeshFilt.transform ) {
				if ( !childTrn.gameObject.active ) continue;
				GameObject.Destroy(childTrn.gameObject);
			}
			int genSubBands = UnityEngine.Random.Range(4,7);
			int genSubBandsMult = UnityEngine.Random.Range(1,3);
			int genSubBandFaces = UnityEngine.Random.Range(3,5);
			int genSubBandFacesM = UnityEngine.Random.Range(1,3);
			subTorGens[geni].enabled = true;
			subTorGens[geni].bands = genSubBands * genSubBandsMult;
			subTorGens[geni].bandFaces = genSubBandFaces * genSubBandFacesM;
			subTorGens[geni].bandRot = UnityEngine.Random.Range(-180f,180f);
			subTorGens[geni].yRot = UnityEngine.Random.Range(-180f,180f);
			// The sub-torus radius is at least the main band width and at most 1.2, and its band
			// width is between 0.2 and 62% of that radius.
			subTorGens[geni].radius = UnityEngine.Random.Range(torGens[geni].bandWidth,1.2f);
			subTorGens[geni].bandWidth = UnityEngine.Random.Range(0.2f,subTorGens[geni].radius*0.62f);
			subTorGens[geni].RefreshMesh();
			SetMaterialColor.SetObjectColor(subTorGens[geni].thisMeshFilt.gameObject, SetMaterialColor.RandomColor(), 0);

			// Between 0 and 9 copies, spread evenly around the main radius and each tipped 90
			// degrees about x.
			int subSub = genBandsMult * UnityEngine.Random.Range(0,4);
			for ( int subSubI = 0; subSubI < subSub; subSubI++ ) {
				GameObject subTorOb = (GameObject)Instantiate(subTorGens[geni].thisMeshFilt.gameObject);
				subTorOb.name = subTorOb.name + subSubI;
				subTorOb.transform.parent = torGens[geni].thisMeshFilt.transform;
				subTorOb.SetActive(true);
				float subAng = 0.017453292f * (360f*subSubI/subSub);
				subTorOb.transform.localPosition = new Vector3(Mathf.Cos(subAng)*torGens[geni].radius, 0f, Mathf.Sin(subAng)*torGens[geni].radius);
				subTorOb.transform.localRotation = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(subAng*Mathf.Rad2Deg, Vector3.forward);
			}
		}

		// Each generator owns a block of 48/torGens.Length consecutive entries; with 4 generators
		// that is 12 each, so generator 2 fills 24 to 35. The first entry is the generator's own
		// mesh object, and the rest are fresh copies that replace the old ones. Copies are yawed
		// by steps of scapeFac/48, where scapeFac is ±540 divided by 1 to genBandsMult.
		int scapeBigI = geni * (scapeTors.Length/torGens.Length);
		float scapeFac = (Random.Range(0,2)*2 - 1) * 540f/Random.Range(1,genBandsMult+1);
		for ( int i = 0; i < scapeTors.Length/torGens.Length; i++ ) {
			if ( i == 0 ) {
				scapeTors[scapeBigI] = torGens[geni].thisMeshFilt.gameObject;
			} else {
				DestroyImmediate(scapeTors[scapeBigI]);
				scapeTors[scapeBigI] = (GameObject)Instantiate(torGens[geni].thisMeshFilt.gameObject);
				scapeTors[scapeBigI].name = scapeTors[scapeBigI].name + geni + "-" + scapeBigI;
			}
			scapeTors[scapeBigI].transform.parent = transform;
			scapeTors[scapeBigI].transform.localRotation = Trans.QuatY(scapeFac*(float)i/scapeTors.Length);
			scapeBigI++;
		}
	}
}
