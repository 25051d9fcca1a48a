/*
 * Applies chargeToApply once to the owner unit's energy when the utility starts, records that in
 * chargeApplied, then disables itself.
 */
using UnityEngine;

[System.Serializable]
public class UtilitySelfEnergyDrain : MonoBehaviour 
{
	public Utility utilObScript;
	public float chargeToApply;
	public float chargeApplied;
	
	public void Start()
	{
		chargeApplied = 0;
		
		if( !utilObScript ){
			utilObScript = (Utility)GetComponent( typeof( Utility ));
		}
			
		if( utilObScript.ownerOb != null 
			&& 	(UnitEnergy)utilObScript.ownerOb.GetComponent( typeof( UnitEnergy )) ){
			((UnitEnergy)utilObScript.ownerOb.GetComponent( typeof( UnitEnergy ))).ApplyCharge( chargeToApply );
			
			chargeApplied = 1;
		}
		
		enabled = false;
		
	}
	
	public void Main(){}
	
};
