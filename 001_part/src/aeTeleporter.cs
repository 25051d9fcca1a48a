/*
 * Makes this object a trigger sphere that teleports whatever enters it to one destination:
 * warpOb's position or fixed X/Z coordinates. Start finds the owner unit and sets up the collider.
 * OnTriggerEnter handles units, debris and utility projectiles separately, each under its own
 * flag, and plays sound and particles through CreateDestinationEffect. Unit moves happen only on
 * the server, while the effects play on every peer.
 */
using UnityEngine;
using System;

[System.Serializable]
public class aeTeleporter : MonoBehaviour {

	public float aeRadius = -1;

	public int affectUpdate;
	public int affectTeam;
	public AudioClip affectAudio;
	public float affectAudVolume = 0.9f;
	public int audUnit = 1;
	public int audProj;
	
	public float warpCordX;
	public float warpCordZ;
	public GameObject warpOb;

	public int teleUnit = 1;
	public int teleDebris;
	public int teleUtil;
	public int momentumTransfer;
	public float momentumTransferX;
	public float momentumTransferZ;
	
	public Unit ownerUnit;
	 
	public int layerMask;
	
	public GameObject destParticle;

	public SphereCollider sphereCollide;
	
	
	public void Start () {

		//set our owner
		if( transform.GetComponent<Utility>() && transform.GetComponent<Utility>().ownerOb != null )		
			ownerUnit = transform.GetComponent<Utility>().ownerOb.transform.GetComponent<Unit>();
		
		layerMask = 0;
		layerMask |= 1 << ( LayerMask.NameToLayer("unit") );
		
		CreateCollider();
		
	}//start
	
	public void CreateCollider()
	{
		sphereCollide = GetComponent<SphereCollider>();
		// An existing SphereCollider keeps its own radius; aeRadius is applied only to a collider
		// added here.
		if( sphereCollide == null ){
			sphereCollide = gameObject.AddComponent<SphereCollider>();
			sphereCollide.radius = aeRadius;
		}
		
		gameObject.layer = LayerMask.NameToLayer( "wall" );
		
		sphereCollide.isTrigger = true;	
	}
	
	public void OnTriggerEnter( Collider col ){
		
		Rigidbody colRigid = col.transform.GetComponent<Rigidbody>();
		// This points from the entering object to the teleporter center, using the rigidbody
		// position when there is a rigidbody.
		Vector3 showVector = transform.position - ( colRigid != null ? colRigid.position : col.transform.position );
		Vector3 showVector3 = showVector.normalized;
		
		Unit colUnit = (Unit)(col.transform.GetComponent( typeof( Unit )));
		
		//unit
		if( teleUnit == 1 && colUnit != null  ){
			
			UnitMovement colUnitMove = (UnitMovement)col.transform.GetComponent( typeof( UnitMovement ));

			Vector3 destVec = GetDestinationVec();
			
			if( Network.isServer == true )
			{
 
				if( colUnitMove != null ){
					float momentumMult = 1;
					// The value is passed on as -v*mult: momentumTransfer 0 sends zero, 1 sends
					// the negated velocity, 2 sends the velocity itself, and any other value acts
					// like 1.
					if( momentumTransfer == 0 ){ momentumMult = 0; }
					if( momentumTransfer == 2 ){ momentumMult = -1; }
					
					float vx = -colUnitMove.vx * momentumMult;
					float vz = -colUnitMove.vz * momentumMult;
					
					colUnitMove.ApplyVelocity( vx, vz );
					// The velocity is set before the teleport.
					colUnitMove.TeleportTo( destVec );
				}
					
			}else if( colUnitMove != null && colUnit.IsControlledByMe() > 0 ){
				
			}
				
			CreateDestinationEffect(
				destVec,
				colUnit.transform.rotation
			);			
		}
			
					
		//debris -- teleport to object relative location
		if( teleDebris == 1 && colRigid != null &&
			col.transform.GetComponent<Debris>() != null ){
			
			Vector3 destVec = GetDestinationVec();
			TeleportRigid( colRigid, destVec );
			CreateDestinationEffect( col.transform.position, col.transform.rotation );
			
		}
		
		//util
		if( teleUtil == 1 )
		{			
			UtilityProjectile utilProj = (UtilityProjectile) col.GetComponent( typeof( UtilityProjectile ) );
			if( !utilProj && col.transform.parent != null ){
				utilProj = (UtilityProjectile) col.transform.parent.GetComponent( typeof( UtilityProjectile ) );
			}
			
			if( utilProj != null )
			{
				// Subtracting showVector keeps the projectile's offset from the center. For a
				// teleporter at the origin, a projectile at (2,0,1) and a destination at
				// (50,0,50), the result is (52,0,51).
				utilProj.SetPosition( GetDestinationVec() - showVector, true );
				
				CreateDestinationEffect( col.transform.position, col.transform.rotation );
			}
		}
		
	}//trigger
	
	
	//individual teleporter settings
	public Vector3 GetDestinationVec(){
		
		var destVec = new Vector3( 0,0,0 );
		
		if( warpOb != null ){
			destVec = warpOb.transform.position;
		}else{
			// Without warpOb, the Y value comes from MasterGame.masterTrans.
			destVec = new Vector3( warpCordX, MasterGame.masterTrans.position.y, warpCordZ );
			
		}
		return destVec;
	}
	
	public void CreateDestinationEffect( Vector3 inc_loc, Quaternion inc_rot )
	{
		// The clip plays twice, once at the entrance and once at the destination.
		AudioSource.PlayClipAtPoint( affectAudio, transform.position, affectAudVolume );
		AudioSource.PlayClipAtPoint( affectAudio, inc_loc, affectAudVolume );
		
		if( destParticle != null ){
			GameObject particyobj = (GameObject) Instantiate( destParticle, inc_loc, inc_rot );
			particyobj.SetActive( true );	
		}
	}
	
	//continual teleport set to false, then re-enable
	public void TeleportRigid( Rigidbody otherRigid, Vector3 inc_loc )
	{
		
		bool backupDetect = otherRigid.detectCollisions;
		otherRigid.detectCollisions = false;
		otherRigid.MovePosition( inc_loc );
		otherRigid.detectCollisions = backupDetect;
	
	}
	

	public void Main(){}
	
};
