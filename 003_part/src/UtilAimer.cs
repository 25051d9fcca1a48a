using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Server-side turret aimer for an AI unit: picks a target on a staggered timer, turns toward a
/// lead point and uses the slot when the angle and range checks pass.
/// </summary>
public class UtilAimer : MonoBehaviour {	
	
	[HideInInspector]
	public Utility utilObScript;
	[HideInInspector]
	public UtilSlot utilUtilSlot;
	[HideInInspector]
	public GameObject ownerOb;
	[HideInInspector]
	public Transform ownerTrans;
	[HideInInspector]
	public Unit unitScript;
	[HideInInspector]
	public UnitRotation unitRotation;
	
	public int aimAtEnemy = 1;
	
	// team: priority
	public Dictionary<int,int> teamPriority = new Dictionary<int,int>();
	
	public int aimThroughWall = 0; // take into account if a wall is in the way of the target
	
	public int aimTargetKeep = 1; // continue targeting within keepRadius outside aimRadius
	
	public int aimProjLead = 1;

	LayerMask layerMask;
	
	public GameObject target;
	[HideInInspector]
	public Unit targetUnit;
	[HideInInspector]
	public double targetCheckLast = 0.0; // time last checked for new target

	public int useSlotActivate = 0; // activate owner's slot when aimed
	
	public int fire = 1; // whether to fire at target or not
	public float fireAngle = 30; // the delta angle of the turret before shooting
	public float fireRadius = -1; // the distance from the target before shooting, -1 for no limit
	
	public float aimProx = -1; // within this proximity of the target, the guns are lined up as if on the target
	public float aimRadius = 30; // the aim target radius
	public float targetKeepRadius = 37; // the radius within which to keep aiming at the target
			
	public float projSpeed = 33.3f; // the initial speed of the projectile released
	
	private UtilSlotManager ourSlotManager;
	
	public double targetCheckFreq = 0.45; // seconds until new target check (staggered more at game start, and then random)
	
	public int slotNo = -1; // slot no of this aimer - allow direct access of slot for checking
	
	private UtilSlot slotScript;
	private GameObject utilOb;
	private UtilityProjectile utilProjectile;
	
	private GameObject dbugfab;
	public string slotTypeLabel = string.Empty;

	public int active = 1;
    
    void Start() {
		// Targeting and firing run only on the server; clients get the rotation and shots from it.
		if (!Network.isServer) {
			enabled = false;
			return;
		}
		
		if (!utilObScript) { utilObScript = transform.GetComponent<Utility>(); }
		if (!utilUtilSlot && utilObScript) { utilUtilSlot = utilObScript.slotScript; }
		if (!ownerOb && utilObScript) { 
			ownerOb = utilObScript.ownerOb; 
			// Without an owner there is nothing to rotate or fire from, so the component switches
			// itself off.
			if (!ownerOb) { enabled = false; return; }
			ownerTrans = ownerOb.transform;
			unitScript = ownerOb.GetComponent<Unit>();
		}
		if (ownerOb != null) { ownerTrans = ownerOb.transform; }

		if (!unitRotation) { unitRotation = ownerOb.GetComponent<UnitRotation>(); }
		
		if (!ourSlotManager) { ourSlotManager = ownerOb.GetComponent<UtilSlotManager>(); }

		int tempSN = 0;
		// When no slot number is given, the slot is found by its type label; if several slots
		// match, the last one in the list wins.
		if (slotNo == -1 && slotTypeLabel != string.Empty) {
			int slotUToHave = MasterUtils.GetUtilID(slotTypeLabel);
			foreach (UtilSlot tempSlotScript in ourSlotManager.slotScripts) {
				if (tempSlotScript == null) { continue; }
				
				tempSN++;
				if (tempSlotScript.GetType() == slotUToHave) {
					slotNo = tempSlotScript.slotNo;
				}
			}
		}

		if (slotNo > -1 && !slotScript) {	
			slotScript = ourSlotManager.GetSlot(slotNo);
		}
		// A missing slot only logs here; FrameAim still rotates, but it never fires while
		// slotScript is null.
		if (slotScript == null) { 
			Debug.Log(gameObject);
			Debug.Log("couldnt get slotscript "+slotNo+" lab:"+slotTypeLabel+" ownerob:"+ownerOb.name+" slotsi:"+tempSN);
		}
		
		if (!utilOb && slotScript) { utilOb = MasterUtils.util_fabs[slotScript.utilID]; }
		if (!utilProjectile && utilOb) { utilProjectile = utilOb.GetComponent<UtilityProjectile>(); }
		
		// check parameters and use them to overwrite
		if (utilObScript != null) {
			if (utilObScript.HasParameter("AimerRadius")) {
				double decTemp = utilObScript.GetParameterDouble("AimerRadius");
				if (!double.IsNaN(decTemp)) {
					aimRadius = (float)decTemp;
				}
			}
		}
		if (utilObScript != null) {
			if (utilObScript.HasParameter("AimerWall")) { aimThroughWall = utilObScript.GetParameterInt("AimerWall"); }
			if (utilObScript.HasParameter("AimerDis") && utilObScript.GetParameterInt("AimerDis") == 1 ) { enabled = false; }
			
			// A NaN result means the parameter is absent, so the inspector value stays.
			if (!double.IsNaN(utilObScript.GetParameterDouble("AimerProx"))) { aimProx = (float)utilObScript.GetParameterDouble("AimerProx"); }
			if (!double.IsNaN(utilObScript.GetParameterDouble("AimerAngle"))) { fireAngle = (float)utilObScript.GetParameterDouble("AimerAngle"); }
			
			if (utilObScript.HasParameter("AimerAtEnemy")) { aimAtEnemy = utilObScript.GetParameterInt("AimerAtEnemy"); }
		}
		
		// -1 means unset and falls back to 0.5.
		if (aimProx == -1) { aimProx = 0.5f; }

		// Jitter of ±0.04 s keeps many aimers from scanning on the same frame, e.g. 0.45 becomes
		// anywhere from 0.41 to 0.49. Values of 0.35 or less stay fixed.
		if (targetCheckFreq > 0.35) { // too low to be random
			targetCheckFreq += UnityEngine.Random.Range(-0.04f, 0.04f);
		}
		
		layerMask = MasterGame.GetLayerMask("unit");
	}
	
	void Update() {
		// Only units with controlledBy below zero are aimed for, so a unit with a controller keeps
		// its own aim.
		if (unitScript != null && unitScript.controlledBy < 0) {
			if (MasterTime.gameTime > targetCheckLast+targetCheckFreq) {
				TargetCheck();
			}
			
			FrameAim();
		}
	}
	
	private void FrameAim() {
		if (ownerTrans == null) {
			enabled = false;
			return;
		}

		if (active > 0 && target != null) {
			Vector3 predictTarget = target.transform.position;
			// The projectile speed is read from the util prefab each frame, so projSpeed as set in
			// the inspector is overwritten whenever a projectile prefab is found.
			if (aimProjLead == 1 && utilProjectile != null) {
				
				projSpeed = utilProjectile.projSpeed;
				
				Vector3 tv = new Vector3(0,0,0);
				UnitMovement tempUM = target.GetComponent<UnitMovement>();
				if (tempUM != null) { tv = tempUM.GetVelocity(); }
				
				predictTarget = intercept(ownerTrans.position,target.transform.position,tv, projSpeed);
			}
			
			Vector3 relative = predictTarget - ownerTrans.position;
			// Atan2(x, z) gives the yaw in degrees with 0 along +Z, e.g. relative (1,0,1) gives
			// 45.
			float angle = Mathf.Rad2Deg * Mathf.Atan2(relative.x,relative.z);
			unitRotation.RotateToAngle(angle);
				
			if (fire > 0 && slotScript != null && slotScript.CheckCooldown()) { // slotScript should be on
				// The shot goes only once the turret is within fireAngle of the desired yaw.
				// DeltaAngle wraps the difference, so 350 and 10 count as 20 apart.
				if (Mathf.Abs (Mathf.DeltaAngle(unitRotation.GetYRot(), angle)) < fireAngle) {
					// Comparing squared distances avoids a square root; a fireRadius of 0 or less
					// means no range limit.
					if (fireRadius <= 0 || (target.transform.position - ownerTrans.position).sqrMagnitude < fireRadius*fireRadius) {
						slotScript.Use();
					}
				}
			}
		}		
	}
	
	/// <summary>
	/// An unlisted team has priority 1, and team -1 has priority -1 unless it is listed.
	/// </summary>
	public int GetteamPriority (int inc_team) {
		if (teamPriority.ContainsKey(inc_team)) { return teamPriority[inc_team]; }
		else {
			if (inc_team == -1) { return -1; }
			else { return 1; }
		}
	}

    /// <summary>
    ///  gets the "best" target to fire at, replaces existing (maybe) if better    
    /// </summary>
	public void TargetCheck() {
		// The time is stamped first, so the next scan waits a full interval even if this one finds
		// nothing.
		targetCheckLast = MasterTime.gameTime;
		
		// check if current target is within keep radius, if it cant be kept, delete existing target
		if (target != null && aimTargetKeep > 0) {
			if ((target.transform.position - ownerTrans.position).sqrMagnitude > targetKeepRadius*targetKeepRadius) {
				SetTarget(null);
			}
			
		} 
		if (targetUnit != null) {
			// check enemy - if switched between enemy mode
			if (aimAtEnemy == 1 && targetUnit.GetTeamID() == unitScript.GetTeamID()) {
				SetTarget(null);
			}
			// In ally mode (-1), a fully repaired target is dropped so the aimer moves on to the
			// next damaged one.
			if (aimAtEnemy == -1 && targetUnit.hullScript.GetHullPercent() >= 1 && aimTargetKeep == 1) {
				SetTarget(null);
			}
			
			// The visibility check runs only for targets whose visible value is below 1.
			bool inLOSAbs = (targetUnit.visible < 1);
			if (inLOSAbs && targetUnit.IsVisibleTo(unitScript) != 1) {
				SetTarget(null);
			} 
		}
		
		
		
		// explore aimable targets
		if (target == null || aimTargetKeep != 2) { // 0 or 1 
			Collider[] hitColliders = Physics.OverlapSphere(ownerTrans.position, aimRadius, layerMask);
			GameObject closestObject = null;
			Unit closestTargetUnit = null;
			foreach(Collider col in hitColliders) {
				Unit thisUnit = col.transform.GetComponent<Unit>();
				if (thisUnit == null || ownerOb == null) { continue; }
				if (thisUnit.GetID() == unitScript.GetID()) { continue; }
				
				// Enemy mode skips own-team units and units this owner cannot see.
				if (aimAtEnemy == 1 && 
					(thisUnit.GetTeamID() == utilObScript.teamID || thisUnit.IsVisibleTo(unitScript) < 1)
				) { continue; }
				// Ally mode takes only same-team units other than the owner, and skips them at
				// full hull.
				if (aimAtEnemy == -1 && 
					(thisUnit.GetTeamID() != utilObScript.teamID || thisUnit.GetID() == utilObScript.GetOwnerID())
				) { continue; }
				
				if (aimAtEnemy == -1 && thisUnit.hullScript.GetHullPercent() >= 1) { continue; }
				
				// check teampriority
				int thisTP = 1;
				if (teamPriority.ContainsKey(thisUnit.GetTeamID())) {
					thisTP = teamPriority[thisUnit.GetTeamID()];
					// A team priority of 0 excludes that team entirely.
					if (thisTP == 0) { continue; }
				}
				

				// check either distance, hull, or both
				if (target != null && targetUnit != null) {
					int tholdTP = GetteamPriority(targetUnit.GetTeamID());
					// A candidate from a lower-priority team never replaces a held target, even a
					// closer one.
					if (tholdTP > thisTP) { continue; }
				}
				
				if (closestTargetUnit != null) {
					int holdTP = 1;
					if (teamPriority.ContainsKey(closestTargetUnit.GetTeamID())) {
						holdTP = teamPriority[closestTargetUnit.GetTeamID()];
					}
					
					// is higher team-priority
					if (thisTP < holdTP) { continue; } 
					// is not higher hull priority (lower hull), do not take if same hull
					else if (thisUnit.hullScript.GetHull() > closestTargetUnit.hullScript.GetHull()) { continue; }
				}
				
				if (aimThroughWall == 0) {
					Vector3 diff = col.transform.position - ownerTrans.position;
					RaycastHit[] checkWallHits = Physics.RaycastAll(
						ownerTrans.position, diff, diff.magnitude - thisUnit.colliderRadius, MasterGame.GetLayerMask("wall")
					);
					int wallCount = 0;
					for (int j = 0; j < checkWallHits.Length; j++) {
						RaycastHit hit = checkWallHits[j];
						Wall tempWall = hit.transform.GetComponent<Wall>();
						if (tempWall != null && tempWall.isUnitWall == 0) { // has wall
							// affUtil 1 blocks everyone; affUtil 2 blocks only units not on the
							// wall's team.
							if (tempWall.affUtil == 1 || (tempWall.affUtil == 2 && tempWall.team != unitScript.GetTeamID())) {
								// colliding wall
								wallCount++;
							}
						}
					}
					
					if (wallCount > 0) { continue; }
				}
				
				Vector3 difff = ownerTrans.position - col.transform.position;
				if (closestObject) {
					// Distance decides only among candidates that passed the priority and hull
					// checks. SetTarget runs on each improvement, so the last improvement is what
					// is kept.
					if (difff.sqrMagnitude < (ownerTrans.position - closestObject.transform.position).sqrMagnitude) {
						closestObject = col.gameObject;
						closestTargetUnit = thisUnit;
						SetTarget(closestObject);
					}
				} else {
					closestObject = col.gameObject;
					closestTargetUnit = thisUnit;
					SetTarget(closestObject);
				}
			}
		}
	}
	
	public void SetTarget(GameObject incOb) {
		// targetUnit is left unchanged when the target is cleared to null.
		target = incOb;
		if (target != null) {
			targetUnit = incOb.GetComponent<Unit>();
		}
	}
	
	// predicts where a target moving at enev will be met by a projectile of projSpeed fired from src
	public static Vector3 intercept(Vector3 src, Vector3 ene, Vector3 enev, float projSpeed) {
		float dx = ene.x - src.x;
		float dz = ene.z - src.z;
		float vx = enev.x;
		float vz = enev.z;
		
		// Solves |d + v t| = s t on the XZ plane: (v·v − s²) t² + 2(v·d) t + d·d = 0. Y is not
		// used.
		float qa = vx*vx + vz*vz - projSpeed*projSpeed;
		float qb = 2f * (vx*dx + vz*dz);
		float qc = dx*dx + dz*dz;
		
		Vector3 times = quad(qa, qb, qc);
		Vector3 result = ene;
		// An all-zero result means no solution, and the target's current position is used.
		if (times != new Vector3(0,0,0)) {
			float t = Mathf.Min(times.x, times.y);
			// The earliest positive time is taken, e.g. roots (-2, 3) give t = 3. If neither is
			// positive, there is no lead.
			if (t < 0) { t = Mathf.Max(times.x, times.y); }
			if (t > 0) {
				result.x = ene.x + enev.x*t;
				result.z = ene.z + enev.z*t;
			}
		}
		return result;
	}
	
	// solves a*t^2 + b*t + c = 0, roots in x and y
	public static Vector3 quad(float a, float b, float c) {
		Vector3 sol = new Vector3(0,0,0);
		// With a near-zero a (target speed equal to projectile speed) the equation is linear. With
		// b also near zero there is no solution.
		if (Mathf.Abs(a) < 1e-6) {
			if (Mathf.Abs(b) < 1e-6) {
				sol = new Vector3(0,0,0);
			} else {
				sol.x = -c/b;
				sol.y = -c/b;
			}
		} else {
			float disc = b*b - 4f*a*c;
			// A negative discriminant means the projectile can never catch the target, and zero is
			// returned.
			if (disc >= 0) {
				disc = Mathf.Sqrt(disc);
				a = 2f*a;
				sol.x = (-b-disc)/a;
				sol.y = (-b+disc)/a;
			}
		}
		return sol;
	}
}
