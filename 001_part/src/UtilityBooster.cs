/*
 * Gives the owning unit a single push when the utility starts. On the server or the owning client
 * it subtracts thrustEnergyDrain from the owner's energy and applies a force of thrustBonus along
 * the unit's current move direction. InitReferences fills in any references not set in the editor
 * from the Utility and its owner.
 */
using UnityEngine;

[System.Serializable]
public class UtilityBooster : MonoBehaviour 
{
	public Utility utilObScript;
	public UtilSlot utilUtilSlot;
	UnitMovement unitMovement;
	UnitEnergy unitEn;
	
	public float thrustBonus;
	public float thrustMult = 1.0f;
	
	public AudioClip fireAudio;
	public float fireVolume = 0.9f;
	
	public float thrustEnergyDrain; 
	
	public void Start()
	{
		InitReferences();
		
		// Both the server and the owner's client run this, so each applies the same push locally.
		if( Network.isServer || utilObScript.IsMyUtil() > 0 )
		{
			//Remove health from firing unit
			if( unitEn != null ){ unitEn.ApplyCharge( -thrustEnergyDrain ); }
			if( unitMovement != null ){
				unitMovement.ApplyForce( unitMovement.GetMoveDirectionVector() * thrustBonus, Vector3.zero );
			}
		}
	}
	
	
	
	
	
	
	//checks all needed components for utility
	public void InitReferences()
	{
		if( utilObScript == null ){
			utilObScript = (Utility)GetComponent( typeof( Utility ));
		}
		if( utilUtilSlot == null ){
			utilUtilSlot = utilObScript.slotScript;
		}

		if( unitMovement == null && utilObScript.ownerOb != null ){
			unitMovement = (UnitMovement)utilObScript.ownerOb.GetComponent( typeof( UnitMovement ));
		}
		if( unitEn == null && utilObScript.ownerOb != null ){
			unitEn = (UnitEnergy)utilObScript.ownerOb.GetComponent( typeof( UnitEnergy ));
		}
	}
	
	public void Main(){}
	
};
