/*
 * Spawns each player's primary unit near a teammate when it can, and awards a token for certain
 * kills. GetPlayerSpawnPoint starts from a random point within ±80 by ±70. It swaps in a living
 * teammate's position, rotating through teammates with teamPlayerLastSpawned, then nudges the
 * point by random offsets that UnitMovement.CheckWarpableDestination checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class zone_titleport:MonoBehaviour
{

	[HideInInspector]
	public SubZone subZone;
	private Dictionary<int,int> teamPlayerLastSpawned = new Dictionary<int, int>();

	void Awake()
	{
		subZone = this.gameObject.GetComponent<SubZone>();
	}
	
	
	void Start()
	{
		subZone.callbackSpawnPlayer = delegate (object inc_ob)
		{
			SubPlayer incPlayer = (SubPlayer)inc_ob;
			Vector3 spawnPoint = GetPlayerSpawnPoint(incPlayer);
			MasterUnits.CreateUnitPrimary(incPlayer.playerID,spawnPoint);
		};
	}

	
	void Update()
	{
	}
	
	public void OnUnitDestroy(GameObject inc_ob)
	{
		if (MasterConnect.isServer)
		{
			Unit unitScript = inc_ob.GetComponent<Unit>();
			// Applies only on an official connection and only to primary units. The destroyer gets
			// a token when they are on another team and have an ID above -1.
			if (MasterConnect.connectOfficial == 1 && unitScript.IsPrimary() > 0)
			{
				if (unitScript.GetDestroyerTeamID() != unitScript.teamID && unitScript.GetDestroyerPlayerID() > -1) 
				{
					MasterLogin.AwardToken(unitScript.GetDestroyerPlayerID(),"alpha",1,unitScript.GetPosition());
				}
			}
		}
	}
	
	public Vector3 GetPlayerSpawnPoint(SubPlayer inc_player)
	{
		Vector3 spawnPoint = new Vector3(UnityEngine.Random.Range(-80.0f, 80.0f),10,UnityEngine.Random.Range(-70.0f, 70.0f));

		var thisPlayer = inc_player;
		// Players with no team (teamID 0 or less) keep the random point.
		if (thisPlayer == null || thisPlayer.teamID <= 0) { return spawnPoint; }
		
		var useTeam = MasterPlayers.GetTeam(thisPlayer.teamID);
		
		if (useTeam != null && useTeam.GetPlayerCount() > 1)
		{
			foreach (SubPlayer player in useTeam.GetPlayers())
			{
				if (player.isVirtual < 1)
				{
					if (player.GetPrimaryUnit() != null)
					{
						if (player.playerID != thisPlayer.playerID)
						{
							spawnPoint = player.GetPrimaryUnit().transform.position;
							
							// Remembers the teammate used last for each team, so that consecutive
							// spawns move on to the next one. Example: with teammates A and B
							// where A was last, A's position is taken but the loop goes on, and B
							// is chosen and recorded. If the only candidate was the last one used,
							// its position is still kept.
							if (!teamPlayerLastSpawned.ContainsKey(thisPlayer.teamID)|| player.playerID != teamPlayerLastSpawned[thisPlayer.teamID])
							{
								teamPlayerLastSpawned[thisPlayer.teamID] = player.playerID;
								break;
							}
						}		
					}
				}
			}
		}
		// Tries up to eight random offsets of ±8 on x and z. A result other than 0 or 2 moves the
		// point, and offsets add up across tries; a result of 1 also ends the loop.
		for (var ez = 0; ez < 1 && ez > -8; )
		{
			ez--;
			var randSpace = new Vector3(UnityEngine.Random.Range(-8.0f,8.0f),0,UnityEngine.Random.Range(-8.0f,8.0f));
			var tryPath = UnitMovement.CheckWarpableDestination(spawnPoint+randSpace,-2,2);
			if (tryPath != 0 && tryPath != 2)
			{
				spawnPoint += randSpace;
				if (tryPath == 1)
				{
					ez = 1;
				}
			}
		}
		
		return spawnPoint;
	}
}
