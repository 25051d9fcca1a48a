/*
 * Lets a held slot button detonate a utility after a short arming delay, optionally teleporting
 * the owner unit to the utility's position. Update calls TriggerDetonate, which reaches
 * DetonateUtil through a server RPC on clients or a direct call on the server. The server then
 * relays the RPC to the owning player so that machine runs the same teleport. DetonateUtil ends by
 * destroying the utility, and Destroying plays the sound and particle effect when called.
 */
using UnityEngine;

[System.Serializable]
public class UtilityDetonator : MonoBehaviour 
{
	public Utility utilObScript;
	public Transform unitTrans;
	public UnitMovement unitMovement;
	public UtilSlot utilUtilSlot;
	public float timeThresh = 0.333f; 
	
	public int summonUnit;
	
	float heldTime;
	
	public AudioClip summonAudio;
	
	public GameObject destParticle;
	
	UnitEnergy unitEn;
		
	
	public void Start()
	{
		if( !utilObScript ){
			utilObScript = (Utility)GetComponent( typeof( Utility ));
		}
		if( !utilUtilSlot ){
			utilUtilSlot = utilObScript.slotScript;
		}
		
		if( !unitTrans && utilObScript.ownerOb ){
			unitTrans = utilObScript.ownerOb.transform;
		}
		// Updates stay enabled only when an owner exists and this peer is the server or controls
		// the owner unit.
		if( utilObScript.ownerOb == null
			||	( MasterConnect.isServer != true &&
					utilObScript.GetUnit().IsControlledByMe() < 1 ) ){
			enabled = false;
		}
	}
	
	
	public void Update()
	{
		if( utilUtilSlot != null )
		{
			if( utilUtilSlot.beingPressed == 1 )
			{
				heldTime += Time.deltaTime;
				
				// This compares game time since the utility started, not heldTime. With a start at
				// 10.0 and a threshold of 0.333, detonation begins at 10.333 while the button is
				// held.
				if( timeThresh + utilObScript.GetStartTime() < MasterTime.gameTime ){
				
					TriggerDetonate();			
				}
			}
		}else{
			enabled = false;
		}
	}
	
	[RPC]
	public void DetonateUtil( NetworkMessageInfo info )
	{
		if( Network.isServer )
		{
			SubPlayer owner = MasterPlayers.GetPlayer( utilObScript.playerID );
			// The relay goes only to non-virtual players with a positive playerID.
			if( owner != null && owner.isVirtual < 1 && owner.playerID > 0 ){
				GetComponent<NetworkView>().RPC( "DetonateUtil", owner.netPlayer );
			}
		}
		
		Unit unit = utilObScript.GetUnit();
		if( summonUnit != 0 && unit != null ){
			
			if( !unitMovement ){
				unitMovement = (UnitMovement)utilObScript.ownerOb.GetComponent( typeof( UnitMovement ));
			}
			
			// The controlling client moves its own unit and the server moves its copy, so both end
			// at the utility's position.
			if( unit.IsControlledByMe() > 0 )
			{
				MasterCamera.FluctuateTeleport();
				
				unitMovement.TeleportTo( transform.position );
				
			}
			
			if( Network.isServer == true ){
				unitMovement.TeleportTo( transform.position );							
			}
			
		}
		
		utilObScript.DestroyMe( "hit" );
	}
	
	public void Destroying( string inc_param )
	{
				
		if( summonAudio ){
			AudioSource aud = MasterAudio.PlayAt( summonAudio, transform.position, 0.37f, 1.0f, 130 );
		}
		
		//destParticle
		if( destParticle ){
			GameObject particyobj = (GameObject) Instantiate( destParticle, transform.position, transform.rotation );
			particyobj.SetActive( true );			
		}
		
	}

	
	public void TriggerDetonate()
	{	
		if( !Network.isServer ) GetComponent<NetworkView>().RPC( "DetonateUtil", RPCMode.Server );		
		else DetonateUtil(new NetworkMessageInfo());
	}
	
	public void TeleportRigid( Rigidbody otherRigid, Vector3 inc_loc )
	{
		// Collision detection is off during the move and then restored to its previous value.
		bool backupDetect = otherRigid.detectCollisions;
		otherRigid.detectCollisions = false;
		otherRigid.MovePosition( inc_loc );
		otherRigid.detectCollisions = backupDetect;
	}
	
	public void Main(){}
	
};
