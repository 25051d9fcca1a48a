using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Server-only timed spawner of utilities for spawnTeam: the first after delayFirstSpawn seconds,
/// then every spawnFrequency seconds once the last one is gone. Each spawn picks one entry at
/// random; utilParams[i] is the parameter of utilLabels[i], so an entry listed twice comes up
/// twice as often.
/// </summary>
public class MapUtilSpawner : MonoBehaviour {

	public List<string> utilLabels = new List<string>();
	public List<string> utilParams = new List<string>();
	public int spawnTeam = -1;
	public float spawnFrequency = 30;
	public float delayFirstSpawn;
	public double nextSpawnTime;
	public GameObject lastSpawned;

	private void Start () {
		if ( !Network.isServer ) {
			this.enabled = false;
			return;
		}
		nextSpawnTime = MasterTime.gameTime + delayFirstSpawn;
	}

	private void Update () {
		if ( !Network.isServer || utilLabels.Count < 1 || MasterTime.gameTime < nextSpawnTime || lastSpawned != null )
			return;
		nextSpawnTime = MasterTime.gameTime + spawnFrequency;
		int pick = Random.Range( 0, utilLabels.Count );
		string param = pick < utilParams.Count ? utilParams[pick] : string.Empty;
		Transform spawned = MasterUtils.CreateUtil( utilLabels[pick], spawnTeam, -1, -1, transform.position, transform.eulerAngles.y, Vector3.zero, param );
		if ( spawned != null )
			lastSpawned = spawned.gameObject;
	}
}
