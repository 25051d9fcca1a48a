/*
 * On start, reports this object's position to the zone object's AddSpawnLocation handler.
 */
using UnityEngine;

public class zone_otopia_spawnpoint : MonoBehaviour
{
	
	void Start ()
	{
		MasterGame.zoneObject.SendMessage("AddSpawnLocation",this.transform.position);
	}
	
}
