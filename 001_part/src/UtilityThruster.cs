/*
 * Changes the owner unit's thrust and friction for as long as the utility exists, and drains
 * energy while the unit moves. Init applies the modifiers once, and OnDestroy reverses them with
 * the same field values, so those fields must not change in between. Update destroys the utility
 * when the slot is released or energy runs short. The server checks both, the owning client checks
 * energy, and other clients drop their copy after netFadeTime.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UtilityThruster : MonoBehaviour 
{
	public Utility utilObScript;
	public UtilSlot utilUtilSlot;
	
	Unit unit;
	UnitMovement unitMovement;
	UnitEnergy unitEn;
	int init;
	
	public float thrustBonus;
	public float thrustMult = 1.0f;
	public float frictionMult = 1.0f;
	
	public float thrustEnergyDrain; 
	
	public float netFadeTime;
	
	public void Start()
	{
		Init();
	}
	
	public void Init()
	{
		// The init flag guards this method, so repeated calls never stack the modifiers.
		if( init == 1 ){ return; }
		init = 1;
		
		
		if( !utilObScript ){
			utilObScript = (Utility)GetComponent( typeof( Utility ));
		}
		if( !utilUtilSlot ){
			utilUtilSlot = utilObScript.slotScript;
		}
		
			
		if( (Unit)utilObScript.ownerOb.GetComponent(typeof(Unit))){
			unit = (Unit)utilObScript.ownerOb.GetComponent(typeof(Unit));
		}
		if( (UnitMovement)utilObScript.ownerOb.GetComponent( typeof( UnitMovement ))){
			unitMovement = (UnitMovement)utilObScript.ownerOb.GetComponent( typeof( UnitMovement ));
		}
			
		if( unitMovement ){
			unitMovement.ApplyThrustModifier( thrustMult );			
			unitMovement.ApplyThrustBonus( thrustBonus );
			unitMovement.ApplyFrictionModifier( frictionMult );
		}
		
		if( (UnitEnergy)utilObScript.ownerOb.GetComponent( typeof( UnitEnergy ))){
			unitEn = (UnitEnergy)utilObScript.ownerOb.GetComponent( typeof( UnitEnergy ));
		}
	}
	
	public void Update()
	{	
		//silent owner deactivate when it has no charge
		if( Network.isServer )
		{
			if( utilUtilSlot == null
				||	utilUtilSlot.activated == 0 
				||	( unitEn && utilObScript.energyRequired > unitEn.energy ) ){
				
				utilObScript.DestroyMe( "fiz" );

			}
		}else{
			if( utilObScript.GetOwnerID() == MasterUnits.GetMyUnitID()) {
				
				//deactive for my components, net response for others
				if( unitEn && utilObScript.energyRequired > unitEn.energy ){
					utilUtilSlot.Deactivate();
					utilObScript.DestroyMe( "fiz" );
				}
				
			}else{ //net response
			
				// A netFadeTime of 0 means this branch never removes remote copies.
				if( netFadeTime > 0 && utilObScript.utilStartTime + netFadeTime < MasterTime.gameTime ){
					utilObScript.DestroyMe( "fiz" );
				}
				
			}
			
			if( unit.IsControlledByMe() == 1 ){
				if( ( unitEn && utilObScript.energyRequired > unitEn.energy ) ||
					utilUtilSlot.activated == 0 ){
					
					utilUtilSlot.Deactivate();
					utilObScript.DestroyMe( "fiz" );
			
				}			
			}
		}
		
		
		//Constant sound effect when driving, despite all speed
		if( unitMovement && unitMovement.moveDirection != 0 )
		{
			GetComponent<AudioSource>().mute = false;
			
			//Remove health from firing unit
			if( unitEn ){
				// The drain rate is per second, so 10 at 0.02 s per frame removes 0.2 per frame.
				unitEn.ApplyCharge( -thrustEnergyDrain * Time.deltaTime );
			}
		}else{
			GetComponent<AudioSource>().mute = true;
		}
		
	}
	
	public void OnDestroy()
	{
		if( unitMovement != null ){
			
			unitMovement.UnapplyThrustModifier( thrustMult );			
			// The bonus is removed by applying its negative, while the multipliers use their own
			// Unapply calls.
			unitMovement.ApplyThrustBonus( -thrustBonus );
			unitMovement.UnapplyFrictionModifier( frictionMult );

		}
	}		

	public void Main(){}	
	
};
