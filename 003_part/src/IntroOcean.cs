/*
 * Builds and runs an intro ocean scene. Start randomizes the water colors, sets up the
 * third-person camera, tiles copies of the wave prefab around the original, spawns the player's
 * chosen unit model and scatters cloud clusters. Each frame Update eases the model toward the wave
 * generator's first buoy, and LateUpdate moves the third camera by the model's position and sets
 * the background color from the water material. Static Begin and End create and destroy the whole
 * scene through introOcean, while Awake publishes this component as instance.
 */
using UnityEngine;

public class IntroOcean : MonoBehaviour {
	public static IntroOcean instance;

	public static GameObject introOcean;
	public GameObject wavefab;
	public GameObject[] cloudFabs;
	public GameObject[] waveobs;
	public GameObject[] buoyobs;
	public Material waterMat;
	public MaterialColorTween tweenColor;
	public MaterialColorTween tweenEmission;
	public Color colorSpecular;
	public MeshGenPlaneWaves waver;
	void Awake () {
		instance = this;
		// Randomized in Awake so the color already exists when Start copies it into tweenColor.
		colorSpecular = new Color(Random.value,Random.value,Random.value,1f);
	}
	void Start () {
		SetCameraTarget();
		waterMat = wavefab.GetComponent<MeshRenderer>().materials[0];
		tweenColor.color = colorSpecular;
		tweenColor.colorfin = new Color(Random.value,Random.value,Random.value,1f);
		tweenEmission.color = Color.Lerp(new Color(Random.value,Random.value,Random.value,1f), Color.black, 0.1f);


		MasterCamera.rotationMode = -2;
		MasterCamera.EnableThirdPerson();
		MasterCamera.SetZoom(0.45f);
		MasterCamera.rotationElev = 24;
		MasterCamera.rotationY = Random.Range(131f, 184f);

		// The grid loop fills indices 1 to 24 (a 5x5 grid minus the center) and the ring loop
		// fills 25 to 36, so 37 of the 64 slots are used.
		waveobs = new GameObject[64];
		waveobs[0] = wavefab;
		int ii = 0;
		for ( int k = -2; k < 3; k++ ) {
			for ( int l = -2; l < 3; l++ ) {
				if ( k == 0 && l == 0 ) {
					continue;
				}
				ii++;
				waveobs[ii] = (GameObject)Instantiate(wavefab);
				waveobs[ii].transform.parent = this.gameObject.transform;
				// mag is the tile's distance from the center in grid cells, so outer tiles sit
				// farther out, lower and larger; k=1,l=0 gives x=43, y=-3.5, scale 1.6, while
				// k=2,l=2 (mag about 2.83) gives x about 188.
				float mag = Mathf.Sqrt(k*k + l*l);
				waveobs[ii].transform.position = new Vector3(k * (15 + mag*28), mag * -3.5f, l * (15 + mag*28));
				waveobs[ii].transform.localScale = new Vector3(mag*1.6f, mag*1.1f, mag*1.6f);
				// Yaw is a random quarter turn (integer Range 0 to 3 times 90) plus up to 15 extra
				// degrees.
				waveobs[ii].transform.rotation = Trans.QuatY(Random.value*15f + 90*Random.Range(0,4));
			}
		}
		int outerYs = 11;
		for ( int k = 0; k < outerYs+1; k++ ) {
			ii++;
			waveobs[ii] = (GameObject)Instantiate(wavefab);
			waveobs[ii].transform.parent = this.gameObject.transform;
			// Converts degrees to radians; the 12 ring tiles step 360/11 degrees (about 32.7)
			// around a circle of radius 355.
			float ang = 0.017453292f * k * (360f / (outerYs));
			waveobs[ii].transform.position = new Vector3(Mathf.Cos(ang)*355, -8.2f, Mathf.Sin(ang)*355);
			waveobs[ii].transform.localScale = new Vector3(6.4f, 3.4f, 6.4f);
			waveobs[ii].transform.rotation = Trans.QuatY(-ang*Mathf.Rad2Deg + 90*Random.Range(0,4));
		}

		waver.buoys = new MeshGenPlaneWaveBuoy[1];
		waver.buoys[0] = new MeshGenPlaneWaveBuoy();
		waver.buoys[0].radius = 1.4f;
		buoyobs = new GameObject[1];
		string clpref = MasterPlayers.GetClassPref();
		// Falls back to "battlefish" when no class is stored or the stored class is unknown.
		if ( clpref == string.Empty || MasterUnits.GetClass(clpref) == null ) clpref = "battlefish";
		buoyobs[0] = (GameObject)Instantiate(MasterUnits.GetClass(clpref).GetModelFab());
		buoyobs[0].transform.parent = this.transform;
		// Starts 333 units up; Update then eases it down onto the buoy.
		buoyobs[0].transform.localPosition = Vector3.up * 333;
		
		for ( int i = 0; i < 10; i++ ) {
			GenerateCloudAt(new Vector3(Random.Range(-210f, 210f), Random.Range(30f,60f), Random.Range(-210f, 210f)));
		}
	}
	
	void Update () {
		// Each frame covers deltaTime*5 of the remaining distance, about 8% at 60 fps, toward the
		// buoy point with its height scaled by 1.178 and raised 0.14.
		buoyobs[0].transform.position = Vector3.Lerp(buoyobs[0].transform.position, waver.transform.position + new Vector3(waver.buoys[0].pos.x, waver.buoys[0].pos.y*1.178f, waver.buoys[0].pos.z) + new Vector3(0f,0.14f,0f), Time.deltaTime*5f);
		Quaternion targetRot = Quaternion.FromToRotation(Vector3.up, waver.buoys[0].normal);
		// Multiplying targetRot by itself doubles the tilt between up and the wave normal.
		buoyobs[0].transform.rotation = Quaternion.Lerp(buoyobs[0].transform.rotation, Quaternion.identity * targetRot * targetRot, Time.deltaTime * 2.3f);

		// Keeps camera elevation within 10 to 170 degrees; LateUpdate repeats the clamp.
		if ( MasterCamera.rotationElev < 10 ) {
			MasterCamera.rotationElev = 10;
		}
		if ( MasterCamera.rotationElev > 170 ) {
			MasterCamera.rotationElev = 170;
		}
	}
	void LateUpdate () {
		Vector3 lpos;
		// Offsets the third camera by 82% of the model's world position.
		Vector3 sbpos = MasterCamera.thirdCamera.transform.localPosition + buoyobs[0].transform.position*0.82f;
		MasterCamera.thirdCamera.transform.localPosition = sbpos;
		lpos = sbpos;

		// While any menu frame is open, the camera shifts 2.1 units along its own left. The main
		// menu is pushed left by 16% of the screen width only while its offset is still zero, so
		// the refresh runs once.
		if ( UIMenuFrame.openFrames.Count > 0 ) {
			lpos = lpos + (MasterCamera.thirdCamera.transform.localRotation * (Vector3.left*2.1f));
			if ( MenuMain.menuFrame != null && MenuMain.menuFrame.offsetX == 0f ) {
				MenuMain.menuFrame.offsetX = MasterUI.pixelsw*-0.16f;
				MenuMain.menuFrame.Refresh(true);
			}
		}
		if ( MasterCamera.rotationElev < 10 ) {
			MasterCamera.rotationElev = 10;
		}
		if ( MasterCamera.rotationElev > 170 ) {
			MasterCamera.rotationElev = 170;
		}
		MasterCamera.thirdCamera.transform.localPosition = lpos;
		// Background is the emission color blended 40% toward the base color.
		MasterCamera.SetBackgroundColor(Color.Lerp(waterMat.GetColor("_EmissionColor"), waterMat.color, 0.4f));
	}

	public void SetCameraTarget () {
		Viewer.SetTarget(transform);
	}

	public GameObject GenerateCloudAt (Vector3 inc_pos) {
		GameObject ob = new GameObject("cloud" + Random.seed);
		ob.transform.parent = transform;
		ob.transform.position = inc_pos;
		// Each cloud is 8 randomly chosen pieces, jittered within about ±5 units, scaled and
		// rotated at random; the whole group is then scaled 1 to 4 times.
		for ( int i = 0; i < 8; i++ ) {
			GameObject subob = (GameObject)Instantiate(cloudFabs[Random.Range(0,cloudFabs.Length)]);
			subob.name = "cloudie";
			Transform subtrn = subob.transform;
			subtrn.parent = ob.transform;
			subtrn.localPosition = new Vector3(Random.Range(-5f, 4.25f), Random.Range(-1f, 0.55f), Random.Range(-5f, 4.25f));
			subtrn.localScale = new Vector3(Random.Range(1f, 2.25f), Random.Range(1f, 1.25f), Random.Range(1f, 2.25f)) * Random.Range(1f, 2f);
			subtrn.localRotation = Trans.QuatEul(new Vector3(Random.Range(-180f,180f),Random.Range(0f,360f),Random.Range(-180f,180f)));
		}
		ob.transform.localScale = Vector3.one*Random.Range(1f,4f);
		return ob;
	}





	public static void Begin () {
		introOcean = (GameObject)GameObject.Instantiate(MasterGame.thisScript.introOceanFab);
	}
	public static void End () {
		// Safe to call when no ocean was started.
		if ( introOcean != null ) {
			GameObject.Destroy(introOcean);
		}
	}
}
