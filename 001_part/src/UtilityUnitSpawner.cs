/*
 * On start, the server creates a unit of unitType at this utility's position and yaw, for the
 * utility's team and player. With spawnOnDestroy set, the object destroys itself right after Start
 * on every peer.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UtilityUnitSpawner : MonoBehaviour {
	public Utility utilObScript;
	
	public int spawnOnStart;
	public int spawnOnDestroy;
	
	public string unitType = "5";
	
	public void Start()
	{
		if( !utilObScript ){
			utilObScript = (Utility)GetComponent( typeof( Utility ));
		}
		
		if( spawnOnStart != 0 && Network.isServer ){
			
			MasterUnits.CreateUnit( 
				utilObScript.GetTeamID(),
				utilObScript.playerScript.playerID,
				unitType,
				transform.position,
				transform.rotation.eulerAngles.y,
				0
				);
		}
		
		if( spawnOnDestroy != 0 ){
			Destroy( gameObject );
		}
	}
	
	public void Update(){
		
	}	
	
	public void Main(){}
	
};
