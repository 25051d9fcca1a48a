/*
 * Gives a unit an attached "Wall" child whose Wall component receives this unit's team and its
 * wallUnit, wallUtil and wallAA settings. For capsule-shaped units the child also gets a capsule
 * at 90% of the unit's own, with collisions between the two ignored. The component starts
 * disabled; SetupWall enables it only when the wall affects units, and Update then runs the wall's
 * path scan each frame.
 */
using UnityEngine;

public class UnitWall : MonoBehaviour {

	[HideInInspector]
	public GameObject wallOb;
	[HideInInspector]
	public Transform wallTrans;

	[HideInInspector]
	public Unit unitScript;
	
	[HideInInspector]
	public Wall wallScript;

	[HideInInspector]
	private CapsuleCollider mycapsule;
	[HideInInspector]
	private CapsuleCollider parentCapsule;

	public int wallAA;

	public int wallUnit;
	public int wallUtil;
	
	
	
	// Use this for initialization
	void Awake() {
		unitScript = base.gameObject.GetComponent<Unit>();

		this.enabled = false;

	}
	

	void Update () {
		wallScript.CheckPathScan();
	}
	
	public void SetupWallTrans() {
		// The child and its Wall component are created once and reused.
		if( wallOb != null ) { return; }

		wallOb = new GameObject();
		wallOb.name = "Wall";
		wallTrans = wallOb.transform;
		
		wallTrans.parent = transform;
		wallTrans.localPosition = Vector3.zero;
		wallTrans.localRotation = Quaternion.identity;
		
		wallScript = wallOb.AddComponent<Wall>();


	}

	
	
	public void SetupWall() {

		// With neither flag set, the wall is hidden and the component stays off.
		if( (wallUnit == 0) && (wallUtil == 0) ) {
			if( wallOb != null ) { wallOb.active = false;}
			this.enabled = false; return;
		}
		SetupWallTrans();
		wallOb.active = true;
		
		//Setup Unit Collider
		if( unitScript.colliderShape == 3 ) {
			
			parentCapsule = transform.GetComponent<CapsuleCollider>();
			// A capsule from an earlier setup is destroyed before a new one is added.
			if( mycapsule != null ) { Destroy( mycapsule ); }
			if( parentCapsule != null ) {
				mycapsule = wallOb.AddComponent<CapsuleCollider>();
				mycapsule.center = parentCapsule.center;
				mycapsule.height = parentCapsule.height*0.9f;
				mycapsule.radius = parentCapsule.radius*0.9f;
				mycapsule.direction = parentCapsule.direction;
			}
			
			if( (parentCapsule != null) && (mycapsule != null) ) { Physics.IgnoreCollision(parentCapsule, mycapsule, true); }

			
			
		}
		
		//If aa turret give detection for utils
		if( wallAA == 0 ) {
			// Without wallAA, the "aa" util type is switched off for this wall.
			wallScript.affUtilTypes["aa"] = 0;

		}
		
		//ALLOW VIEW
		wallScript.team = unitScript.GetTeamID();
		
		wallScript.affUnit = wallUnit;
		wallScript.affUtil = wallUtil;
		
		wallScript.isUnitWall = 1;



		
		if( wallScript.affUnit > 0 ) {
			this.enabled = true;
		} else {
			this.enabled = false;
		}
		
		
	}
	
	public void OnEnable() {
		// The ignore setting is applied again whenever the component is enabled, as well as after
		// the capsule is made in SetupWall.
		if( (parentCapsule != null) && (mycapsule != null) ) { Physics.IgnoreCollision(parentCapsule, mycapsule, true); }
	}
}
