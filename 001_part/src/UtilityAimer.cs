/*
 * Turns an owner unit toward the nearest valid unit within aimRadius and, when fire is set, uses
 * the slot on every frame that a target is held. Start collects references from the Utility, its
 * owner and the slot manager, then disables updates on every peer except the server. Update
 * searches for a target only while none is held, and only on every framesPerTargetCheck-th frame
 * since the utility started, so a found target is kept until it becomes null. With projectile lead
 * on, the aim point comes from intercept, which uses quad to solve for the shot's flight time in
 * the XZ plane.
 */
using UnityEngine;
using System;

[System.Serializable]
public class UtilityAimer : MonoBehaviour 
{
	public Utility utilObScript;
	public UtilSlot utilUtilSlot;
	public GameObject ownerOb;
	public UnitRotation unitRotation;
		
	public int aimAtEnemy = 1;
	public int aimTargetKeep = 1;
	public int aimThroughWall;
	public int aimProjLead = 1;
	public int fire = 1;
	public float aimRadius = 15;
	LayerMask layerMask;
	public GameObject target;
	public int framesPerTargetCheck = 13;
	
	public int useSlotActivate = 1;
	public int slotNo;
	
	UtilSlotManager ourSlotManager;
	UtilSlot slotScript;
	GameObject utilOb;
	UtilityProjectile utilProjectile;
	public float projSpeed = 33.3f;
	
	public float active;
		
	public GameObject dbugfab;
	
	public void Start()
	{
		// Only the server keeps running Update, but the rest of Start still runs, so references
		// are filled on every peer.
		if( Network.isServer != true ){ enabled = false; }
			
		if( !utilObScript ){
			utilObScript = (Utility)GetComponent( typeof(Utility ));
		}
		if( !utilUtilSlot && utilObScript ){
			utilUtilSlot = utilObScript.slotScript;
		}
		if( !ownerOb && utilObScript ){
			ownerOb = utilObScript.ownerOb;
		}
		
		if( !unitRotation ){
			unitRotation = (UnitRotation)ownerOb.GetComponent( typeof( UnitRotation ));
		}
		
		if( !ourSlotManager ){
			ourSlotManager = (UtilSlotManager)ownerOb.GetComponent( typeof( UtilSlotManager ));
		}
		if( !slotScript ){
			slotScript = ourSlotManager.GetSlot( slotNo );
		}
		
		if( !utilOb && slotScript ){
			// This is the utility prefab for the slot's utilID; it is read only to find its
			// projectile speed.
			utilOb = MasterUtils.util_fabs[ slotScript.utilID ];		
		}
		if( !utilProjectile && utilOb ){
			utilProjectile = (UtilityProjectile)utilOb.GetComponent( typeof( UtilityProjectile ));
		}
		
		
		if( framesPerTargetCheck > 7 ){
			// Random.Range with ints excludes the upper bound, so the interval shifts by -2 to +1
			// frames (13 becomes 11 to 14); settings of 7 or less stay fixed.
			framesPerTargetCheck += UnityEngine.Random.Range( -2, 2 );
		}
		
		layerMask = LayerMask.GetMask( "unit" );
		
		dbugfab = (GameObject) Resources.Load( "1prefabs/zmisc/debugcube" );
	}
	
	public void Update()
	{
		// With useSlotActivate set, the slot's activated flag gates aiming; otherwise the aimer's
		// own active value does.
		if(( useSlotActivate != 0 && utilUtilSlot.activated == 0 ) || ( useSlotActivate == 0 && active == 0 )){ 
			return; 
		}
		
		if( target == null && ( MasterTime.frameNo - utilObScript.utilStartFrame ) % framesPerTargetCheck == 0 ){
			Collider[] hits = Physics.OverlapSphere( transform.position, aimRadius, layerMask );
			GameObject closest = null;
			Collider closestCol = null;
			for( int i = 0; i < hits.Length; i ++ ){
				Unit unit = (Unit)hits[i].transform.GetComponent( typeof( Unit ));
				if( unit == null || ownerOb == null ){ continue; }
				
				if( unit.GetID() == ((Unit)ownerOb.GetComponent( typeof( Unit ))).GetID() ){
					continue;
				}
				// An aimAtEnemy of 1 keeps only other teams, and any other value keeps only the
				// utility's own team.
				if( aimAtEnemy == 1 && unit.GetTeamID() == utilObScript.teamID ){ continue; }
				if( aimAtEnemy != 1 && unit.GetTeamID() != utilObScript.teamID ){ continue; }
				
				if( aimThroughWall != 1 ){
					RaycastHit hit = new RaycastHit(); 
					Physics.Raycast( transform.position, hits[i].transform.position - transform.position, out hit );
					// Only the first collider on the ray counts, so a wall anywhere before the
					// unit rejects that unit.
					if( hit.collider && (WallScript)hit.collider.transform.GetComponent( typeof( WallScript ))){
						continue; 
					}
				}
				
				var vec = transform.position - hits[i].transform.position;
				//compare distance to closest target so far
				if( closest != null && vec.sqrMagnitude >= ( transform.position - closest.transform.position ).sqrMagnitude ){
					continue;
				}
				
				closest = hits[i].gameObject;
				closestCol = hits[i];
				
				target = closest;
			}
			
		}
		
		//break if no target
		if( target == null ){ return; }
		
		Vector3 aimPos = target.transform.position;
			
		if( aimProjLead != 0 && utilProjectile != null )
		{
			projSpeed = utilProjectile.projSpeed;
			
			Vector3 targetPrevVelocity = new Vector3( 0, 0, 0 );
			UnitMovement tunitMovement = (UnitMovement)target.GetComponent( "UnitMovement" );
			// A unit without UnitMovement gets zero velocity, so intercept returns its current
			// position.
			if( tunitMovement != null ){ targetPrevVelocity = tunitMovement.GetVelocity(); }
				
			aimPos = intercept( transform.position, target.transform.position, targetPrevVelocity, projSpeed );
			
		}

		Vector3 diff = aimPos	- transform.position;
		Quaternion torec = Quaternion.LookRotation( diff ); 
		unitRotation.RotateToQuat( torec );
		
		// This fires on every frame that a target exists, and any rate limit is left to the slot.
		if( fire != 0 ){ slotScript.Use(); }
		
	}
	
	
	public Vector3 intercept( Vector3 src, Vector3 ene, Vector3 enev, float projSpeed ) 
	{
		
		//EnemyToSpritevector
		float qx = ene.x - src.x;
		float qy = ene.z - src.z;
		
		var enemy_velocity_x = enev.x;
		var enemy_velocity_y = enev.z;
        // This solves |q + v t| = projSpeed t in XZ as (v·v − s²)t² + 2(v·q)t + q·q = 0. For
        // example, an enemy 10 ahead on x, moving 5 along z, with speed 10 gives a = −75, b = 0, c
        // = 100.
        float a = enemy_velocity_x*enemy_velocity_x + enemy_velocity_y*enemy_velocity_y - projSpeed*projSpeed;
        float b = 2*(enemy_velocity_x*qx + enemy_velocity_y*qy);
        float c = qx*qx + qy*qy;

		Vector3 t = quad( a, b, c );
		// A zero result from quad means no usable time, so the shot aims at the current position;
		// Y always stays that of ene.
		if( t == new Vector3( 0, 0, 0 )){ return ene; }	
		
		var ir = ene;
		// The smaller root is preferred, falling back to the larger when it is negative. In the
		// example the roots are ±1.155, so sec = 1.155 and the aim point moves 5.77 along z.
		var sec = Mathf.Min( t.x, t.y );
		if( sec < 0 ){ sec = Mathf.Max( t.x, t.y ); }

		if( sec > 0 ){
			ir.x = ene.x + enev.x * sec;
			ir.z = ene.z + enev.z * sec;
		}
		return ir;
	}
	
	public Vector3 quad(float a, float b, float c)
	{
  		Vector3 toret = new Vector3( 0, 0, 0);
		// A near-zero a means target speed equals projectile speed, which leaves bt + c = 0; its
		// single root is copied into both slots.
		if(Mathf.Abs(a) < 0.000001f){
			if(Mathf.Abs(b) < 0.000001f){
    			toret = new Vector3( 0, 0, 0);
			}else{
				toret.x = -c/b;
				toret.y = -c/b;
			}
		}else{
			float disc = b*b-4*a*c;
			
			// A negative discriminant means the shot can never catch the target, so the zero
			// result is returned.
			if(disc >= 0){
			  	disc = Mathf.Sqrt(disc);
			  	a = 2*a;
			  	toret.x = (-b-disc)/a;
			  	toret.y = (-b+disc)/a;
			}
		}
		return toret;
	}
	
	public void Main(){}
	
};
