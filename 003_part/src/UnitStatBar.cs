/*
 * Draws a unit's hull and energy as rings of separate arc pieces under a child "statBar"
 * transform, and each frame turns pieces on or off according to who may see each bar. SetupObs
 * builds the parent transform, a transparent material per bar and the inactive RadialPiece
 * objects; LateUpdate and the Activate methods use these, so it has to run first. LateUpdate
 * decides whether each bar is shown and redraws only when the value differs from the cached
 * lastHull or lastEner. RefreshBars shifts those cached values to force a redraw. On a dedicated
 * server the component turns itself off.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitStatBar : MonoBehaviour {

	
	public int showEnergyToEnemy = 0;
	public int showEnergyToTeam = 0;
	/// <summary>
	/// Seconds after DamageNotice during which the hull bar is shown whatever the other rules say.
	/// </summary>
	public float showHullWhenDamaged = 3.7f;
	public int showHullToTeam = 1;
	
	/// <summary>
	/// 1 rotates each energy piece by 180° so the energy ring fills from the opposite side to the
	/// hull ring.
	/// </summary>
	public int flipEnerY = 1;
	
	/// <summary>
	/// 1 shifts each piece back by half its slot so piece 0 is centred on -90° instead of starting
	/// there.
	/// </summary>
	public int dualRadial = 1;
	
	public float statbarRadius = 1.0f;
	
	[HideInInspector]
	private float radiusHull;
	
	[HideInInspector]
	private float depthHull = 0.373f;
	
	[HideInInspector]
	private float radiusEner = 0.42f;
	[HideInInspector]
	private float depthEner = 0.22f;
	
	public float spacerDegrees = 4;
	
	public Material hullMat;
	public Material enerMat;
	
	public GameObject hullPiece;
	public GameObject energyPiece;
	public GameObject bgPiece;
	public GameObject endPiece;
	
	/// <summary>
	/// The piece count is ceil(barArch/pieceAngle), but each slot is 360/count wide: barArch 90 and
	/// pieceAngle 12 give 8 pieces in 45° slots, each 41° wide with a 4° spacer.
	/// </summary>
	public float pieceAngle;
	public float barArch;
	public float barYAdjust;
	
	public int alignToCamera = 0;
	public int testz = 0;
	
	private double showTime = 0;

	private int noPiecesHull;
	private int noPiecesEner;
	
	private Dictionary<int, GameObject> hullObs = new Dictionary<int, GameObject>();
	private Dictionary<int, GameObject> enerObs = new Dictionary<int, GameObject>();
	
	/// <summary>
	/// The last values drawn; NaN compares unequal to everything, so it forces the next redraw.
	/// </summary>
	private float lastHull;
	private float lastEner;
	
	private Transform parentTrans;
	private Unit unitScript;
	private UnitHull unitHull;
	private UnitEnergy unitEnergy;
	
	public void Awake() {
		unitHull = transform.GetComponent<UnitHull>();
		unitEnergy = transform.GetComponent<UnitEnergy>();
		unitScript = transform.GetComponent<Unit>();
	}
	
	public void Start() {
		if( MasterConnect.isDedicatedServer > 0 ) { this.enabled = false; }
	}
	
	
	
	public void SetupHullMaterial() {
		// Mode 3 alone does not reconfigure the Standard shader from code, so premultiplied
		// blending, no depth writes and the transparent queue 3000 are set by hand.
		hullMat = new Material( Shader.Find("Standard") );
		
		hullMat.SetFloat("_Mode", 3);
		hullMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
		hullMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		hullMat.SetInt("_ZWrite", 0);
		hullMat.SetFloat("_Glossiness", 0);
		
		hullMat.DisableKeyword("_ALPHATEST_ON");
	    hullMat.DisableKeyword("_ALPHABLEND_ON");
	    hullMat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
	    hullMat.renderQueue = 3000;
		
		SetHullColor( unitHull.GetHullColor() );
	}
	public void SetupEnerMaterial() {
		enerMat = new Material( Shader.Find("Standard") );
		
		enerMat.SetFloat("_Mode", 3);
		enerMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
		enerMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		enerMat.SetInt("_ZWrite", 0);
		enerMat.SetFloat("_Glossiness", 0);
		
		enerMat.DisableKeyword("_ALPHATEST_ON");
	    enerMat.DisableKeyword("_ALPHABLEND_ON");
	    enerMat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
	    enerMat.renderQueue = 3000;

		Color enerColor = unitEnergy.energy_color;
		enerColor.a = 0.667f;
		SetEnerColor( enerColor );
	}
	
	
	/// <summary>
	/// This can be called again, for example by SetRadius. Hull and energy pieces with the same
	/// index are destroyed and rebuilt.
	/// </summary>
	public void SetupObs() {

		if( MasterConnect.isDedicatedServer > 0 ) { return; }

		// The parent transform is made once and reused on rebuilds, placed 1.62 below the collider
		// centre.
		if( parentTrans == null ) {
			
			GameObject go = new GameObject();
			go.name = "statBar";
			parentTrans = go.transform;
			
			parentTrans.position = this.transform.position;
			parentTrans.rotation = this.transform.rotation;
			parentTrans.parent = this.transform;
			
			parentTrans.localPosition = unitScript.colliderCenter + new Vector3(0f,(-1.62f), 0f);
			parentTrans.localScale = Vector3.one;



		}

		
		SetupHullMaterial();
		
		noPiecesHull = (int) Mathf.Ceil(barArch/pieceAngle);
		
		float xyAngle = 360f / noPiecesHull;
		
		float z_x_ratio = unitScript.colliderHeight / (statbarRadius*2f);
		

		// The ellipse's second semi-axis is the larger of half the collider height and
		// statbarRadius.
		float differenceAdjust = unitScript.colliderHeight/2f;
		float raddif = statbarRadius;
		if( raddif > differenceAdjust ) { differenceAdjust = raddif; }

		float rotHeight = Mathf.Max(unitScript.colliderHeight/2 - statbarRadius, 0);
		

		
		for(int i = 0; i < noPiecesHull; i++) {

			if( hullObs.ContainsKey(i) ) { GameObject.Destroy(hullObs[i]); }

			GameObject os = new GameObject("hullpiece "+i);
			os.transform.parent = parentTrans;
			os.transform.localPosition = default(Vector3);
			os.transform.localRotation = Quaternion.identity; 
			os.transform.localScale = Vector3.one;

			RadialPiece piece = os.AddComponent<RadialPiece>();
			piece.arcAngle = xyAngle-spacerDegrees;

			// Piece i is centred at -(i*slot)-90°; with 8 pieces, piece 0 is at -90° and piece 1
			// at -135°.
			float xyAngleAdjust = -(i*xyAngle)-90f;
			piece.offsetAngle = xyAngleAdjust+(spacerDegrees/2);

			if( dualRadial == 1 ) {
				piece.offsetAngle += -(xyAngle/2f);
			}


			//Ellipse z's and  correct the radius for UnitStatBar Z x Y Rotation offset
			
			float sinr = Mathf.Sin( xyAngleAdjust * Mathf.Deg2Rad );
			float cosr = Mathf.Cos( xyAngleAdjust * Mathf.Deg2Rad );
			
			// Polar radius of an ellipse with statbarRadius at 0° and differenceAdjust at ±90°:
			// with radius 1 and collider height 3, piece 0 at -90° gets 1.5 and a piece at 0° gets
			// 1.
			float mathrad = (float) ( (statbarRadius*differenceAdjust) / Mathf.Sqrt( (statbarRadius*statbarRadius) * (sinr*sinr) + (differenceAdjust*differenceAdjust) * (cosr*cosr) ) );	

			piece.innerRadius = this.radiusHull + mathrad;
			piece.radius = this.depthHull + piece.innerRadius;

			piece.height = 0.337f;
			
			
			MeshRenderer r = os.GetComponent<MeshRenderer>();
			
			r.material= hullMat;	
			
			
			// Pieces start hidden; only the Activate methods show them.
			os.SetActive( false );
			
			hullObs[i] = os;
		}
		
		
		

		SetupEnerMaterial();

		noPiecesEner = (int) Mathf.Ceil(barArch/pieceAngle);
		xyAngle = 360f / noPiecesEner;
		for(int i = 0; i < noPiecesEner; i++) {

			if( enerObs.ContainsKey(i) ) { GameObject.Destroy(enerObs[i]); }

			GameObject os = new GameObject("enerpiece "+i);
			os.transform.parent = parentTrans;
			// The energy ring sits 0.16 below the hull ring.
			os.transform.localPosition = new Vector3( 0,-0.16f,0);
			os.transform.localScale = Vector3.one;
			os.transform.localRotation = Quaternion.identity; 
			
			RadialPiece piece = os.AddComponent<RadialPiece>();
			piece.arcAngle = xyAngle-spacerDegrees;

			float xyAngleAdjust = -(i*xyAngle)-90f;
			piece.offsetAngle = xyAngleAdjust+(spacerDegrees/2);

			if( dualRadial == 1 ) {
				piece.offsetAngle += -(xyAngle/2f);
			}
			if( flipEnerY == 1 ) {
				piece.offsetAngle += 180f;
			}


			//Ellipse z's and  correct the radius for UnitStatBar Z x Y Rotation offset

			float sinr = Mathf.Sin( xyAngleAdjust * Mathf.Deg2Rad );
			float cosr = Mathf.Cos( xyAngleAdjust * Mathf.Deg2Rad );
			
			float mathrad = (float) ( (statbarRadius*differenceAdjust) / Mathf.Sqrt( (statbarRadius*statbarRadius) * (sinr*sinr) + (differenceAdjust*differenceAdjust) * (cosr*cosr) ) );	
			
			piece.innerRadius = mathrad + this.radiusEner;
			piece.radius = piece.innerRadius + this.depthEner;
			piece.height = 0.337f;

			
			
			MeshRenderer r = os.GetComponent<MeshRenderer>();
			
			r.material= enerMat;	
			
			
			os.SetActive( false );
			
			enerObs[i] = os;
		}
		
	
	}
	public void LateUpdate() {
		
		//Hide if not near screen
		if( unitScript.IsOnScreen() < 1 ) { parentTrans.gameObject.SetActive(false); return; } else { if( !parentTrans.gameObject.active )  parentTrans.gameObject.SetActive(true); }
		
		int showHull = 0;
		
		//Show if it is mine
		if( showHullToTeam == 1 ) {
			if( MasterPlayers.myTeam == unitScript.GetTeamID() ) { showHull = 1; }
			
		}
		
		//Special if is controlled
		if( MasterUnits.GetMyUnitID() == unitScript.GetController() ) { showHull= 1; }
		if( (showTime+showHullWhenDamaged) > MasterTime.gameTime ) { showHull = 1; }
		
		if( statbarRadius < 0f ) { showHull = 0; }

		// Redraw only when the hull changed; hiding resets lastHull to NaN so the bar redraws when
		// shown again.
		if( (showHull == 1) && (unitHull != null) && ( unitHull.hull != lastHull ) ) ActivateHullPieces();
		else if (showHull < 1) { DeactivateHullPieces(); lastHull = float.NaN; }

		
		int showEnergy = 0; 
		// Energy shows to the controlling player, and also to enemies or to the team when the
		// matching flag is set.
		if( MasterUnits.GetMyUnitID() == unitScript.GetController() ) { showEnergy = 1; }
		if( (showEnergyToEnemy == 1) && (MasterPlayers.myTeam != unitScript.GetTeamID()) ) { showEnergy = 1; }
		if( (showEnergyToTeam == 1) && (MasterPlayers.myTeam == unitScript.GetTeamID()) ) { showEnergy = 1; }
		if( (unitEnergy != null) && ( unitEnergy.energy != lastEner ) && (showEnergy == 1) ) ActivateEnergyPieces();
		else if (showEnergy < 1 ) { DeactivateEnergyPieces(); lastEner = float.NaN; }
	}
	
	public void ActivateHullPieces() {
		
		int i = 0; int noPieces = noPiecesHull;
		// Full bars round down: 60% of 8 pieces gives 4. Below 33% the colour becomes nearly
		// opaque.
		float percent = Mathf.Min( 1f, unitHull.GetHullPercent() );
		int ceilbars = (int) Mathf.Floor(percent*noPiecesHull);
		
		Color hullColor = unitHull.GetHullColor();
		
		if( percent > 0.33f ) {
			hullColor.a = 0.618f;
		} else if( percent <= 0.33f ) {
			hullColor.a = 0.999f;
		}
		SetHullColor(hullColor);
		
		int[] adding = new int[noPiecesHull];
		
		if( percent > 0 ) {
			hullObs[0].SetActive(true);
			adding[0] = 1;
		}

		
		// Piece 0 is the centre. Bars then fill outward on alternate sides, odd counts going to
		// index i/2 and even counts to the piece count minus i/2, which mirrors them.
		i = 2;
		// With 8 pieces and 4 bars, i=2 lights piece 7, i=3 piece 1 and i=4 piece 6, so together
		// with piece 0 the bar grows evenly both ways.
		for( ; i <= ceilbars; i++) {

			if( IsOdd(i) ) {
				hullObs[i/2].SetActive( true );
				adding[i/2] = 1;

			} else {
				hullObs[noPieces-(i/2)].SetActive( true );
				adding[noPieces-(i/2)] = 1;
			}
				
		}
		// Any piece not lit this pass is hidden, so the bar shrinks as the value drops.
		for( int j = 0; j < adding.Length; j++) {
			if( adding[j] != 1 ) { hullObs[j].SetActive(false); }
		}
		
		lastHull = unitHull.hull;
	
	}
	public void DeactivateHullPieces() {
		
		foreach(KeyValuePair<int, GameObject> itr in hullObs) {
			GameObject ob = itr.Value;

			ob.SetActive( false );

		}
		
	}
	
	public void SetHullColor( Color incColor ) {
		hullMat.SetColor("_Color", incColor);
	}
	
	
	
	public void ActivateEnergyPieces() {

		int i = 0; int noPieces = noPiecesEner;
		float percent = Mathf.Min( 1f, unitEnergy.energy/unitEnergy.GetMaxEnergy() );
		// Energy rounds up, unlike hull: 60% of 8 gives 5 bars (pieces 0, 7, 1, 6, 2), and any
		// positive energy lights at least piece 0.
		int ceilbars = (int) Mathf.Ceil(percent*(float)noPiecesEner);
		
		Color enerColor = unitEnergy.energy_color;
		enerColor.a = 0.667f;
		
		int[] adding = new int[noPieces];
		
		if( ceilbars > 0 ) {
			enerObs[0].SetActive( true );
			adding[0] = 1;
		}

		

		i = 2;
		for( ; i <= ceilbars; i++) {

			if( IsOdd(i) ) {
				enerObs[i/2].SetActive( true );
				adding[i/2] = 1;
			} else {
				enerObs[noPieces-(i/2)].SetActive( true );
				adding[noPieces-(i/2)] = 1;
			}
				
		}
		for( int j = 0; j < adding.Length; j++) {
			if( adding[j] != 1 ) { enerObs[j].SetActive(false); }
		}
		
		lastEner = unitEnergy.energy;
	}
	
	public void DeactivateEnergyPieces() {
		
		foreach(KeyValuePair<int, GameObject> itr in enerObs) {
			GameObject ob = itr.Value;

			ob.SetActive( false );

		}
		
	}
	
	public void SetEnerColor( Color incColor ) {
		enerMat.SetColor("_Color", incColor);
	}
	
	
	
	
	public void DisableBar() { parentTrans.gameObject.SetActive(false); this.enabled = false; RefreshBars(); }
	public void EnableBar() { parentTrans.gameObject.SetActive(true); this.enabled = true; RefreshBars(); }
	
	/// <summary>
	/// Changing the radius rebuilds all pieces and forces a redraw.
	/// </summary>
	public void SetRadius( float inc_rad ) { statbarRadius = inc_rad; SetupObs(); RefreshBars(); }
	
	public void RefreshBars() {
		// Shifting the cached values makes them differ from the current ones, so the next
		// LateUpdate redraws any bar that is shown.
		lastHull -= 0.2f;
		lastEner -= 0.2f;
	}
	
	
	public void DamageNotice() {
		// Starts the showHullWhenDamaged window checked in LateUpdate.
		showTime = MasterTime.gameTime;
	}
	
	public void OnTeamSet(int inc_int) { RefreshBars(); }
	
	public static bool IsOdd(int value)
	{
	    return !(value % 2 == 0);
	}
	
	
}
