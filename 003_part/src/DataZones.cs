/*
 * Builds a static lookup from zone id to zone prefab when the component wakes, and answers lookups
 * against it. Awake loads a fixed list of Resources paths and keys each prefab by the id of its
 * SubZone component, skipping prefabs without one. GetSubZone and IsZoneLoaded only read that
 * dictionary, so they report nothing until some instance's Awake has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataZones : MonoBehaviour {

	public static Dictionary<string,GameObject> zoneObjects = new Dictionary<string,GameObject>();

	void Awake () {
		List<string> resourcePaths = new List<string> ();

		resourcePaths.Add ("zone/asteroidea/zone_asteroidea");
		resourcePaths.Add ("zone/atrium/zone_atrium");
		resourcePaths.Add ("zone/bando_bomb/zone_bando");
		resourcePaths.Add ("zone/airship/zone_airship");
		resourcePaths.Add ("zone/dueling_ring/zone_dueling_ring");
		resourcePaths.Add ("zone/eden/eden");
		resourcePaths.Add ("zone/carrier_assault/zone_floral_assault");
		resourcePaths.Add ("zone/gnat/zone_gnat");
		resourcePaths.Add ("zone/hyper_threaders/zone_hyper_threaders");
		resourcePaths.Add ("zone/oragami/map_oragami");

		foreach (string inc_resource_path in resourcePaths) {
			GameObject zoneObject = Resources.Load (inc_resource_path) as GameObject;

			SubZone subZone = zoneObject.GetComponent<SubZone> ();
			if (subZone == null) {
				MasterConsole.Log ("zone missing SubZone script", 1, 0);
				continue;
			}

			// Indexer assignment, so two prefabs with the same id do not throw: the one later in
			// the list replaces the earlier.
			zoneObjects [subZone.id] = zoneObject;
		}
	}

	public static SubZone GetSubZone( string inc_id )
	{
		if (zoneObjects.ContainsKey (inc_id)) {
			SubZone subZone = zoneObjects [inc_id].GetComponent<SubZone> ();

			return subZone;
		}
		
		return null;
	}

	/// <summary>
	/// Returns 1 or 0 rather than a bool. 1 only means the id was registered in Awake.
	/// </summary>
	public static int IsZoneLoaded( string inc_zone_id )
	{
		if (zoneObjects.ContainsKey (inc_zone_id)) {
			return 1;
		}
		return 0;
	}

	void Start () 
	{

	}

	void Update () 
	{

	}
}
