/*
 * Runs a team game mode in which each team's carrier travels a circular path and the last team
 * with a carrier left wins the round. The server starts each round in PrepareRound, which clears
 * units and utilities, then picks a seed and sends it through the CreateObstacles RPC to every
 * peer. Each peer then builds the same arena, carriers, pickup sites and decoration from that
 * seed. Update respawns dead players and refreshes pickups on the server. Carrier generator deaths
 * lead to ServerDestroyCarrier, which broadcasts the DestroyCarrier RPC and schedules the next
 * round when fewer than two carriers remain. SubZone hooks set in Awake open the zone menu and
 * sync the layout to players who join mid-round.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class zone_floral_harbor : MonoBehaviour {
	
	[HideInInspector]
	public string description = "Diplomacy between factions has been ruptured, unleashing an all-out war at Floral Harbor. Defend your team's carrier as it escapes the Venn diagram of destruction.";
	[HideInInspector]
	public int seedOrig = -1;
	[HideInInspector]
	public float mapScale = 1;
	
	public GameObject carrierFab;
	public GameObject carrierExploFab;
	public GameObject carrierIcoFab;
	public GameObject fogfab;
	[HideInInspector]
	public GameObject fogob;
	[HideInInspector]
	public GameObject areasOb;
	[HideInInspector]
	public Transform areasTrans;
	
	[HideInInspector]
	public double roundStartTime = -1;
	[HideInInspector]
	public double spawnDuration = 5;

	/// <summary>
	/// Team respawn points keyed by team id, set in CreateObstacles just outside each carrier's
	/// path.
	/// </summary>
	public Dictionary<int,Vector3> spawnPositions = new Dictionary<int,Vector3>();
	/// <summary>
	/// Pickup site centres keyed by +team and -team, one on each side of a team's carrier; Update
	/// turns a negative key back into a positive id.
	/// </summary>
	public Dictionary<int,Vector3> powerupPositions = new Dictionary<int,Vector3>();
	
	/// <summary>
	/// Pickups from the previous refresh, destroyed silently before the next batch is created.
	/// </summary>
	List<Utility>powerupsSpawned = new List<Utility>();
	double powerupPreviousSpawn;
	/// <summary>
	/// Seconds between pickup refreshes; CreateObstacles recomputes it from the team count.
	/// </summary>
	double powerupFrequency = 1;
	
	[HideInInspector]
	public int roundCheckNextFrame;
	[HideInInspector]
	public int roundPreparing;
	[HideInInspector]
	public int roundTeams;
	[HideInInspector]
	public SubZone subZone;
	zone_floral_harbor thisScript;
	
	
	
	
	void Awake () {
		
		thisScript = this;
		// SubZone must already be on this GameObject, because the callbacks below are assigned on
		// it right away.
		subZone = gameObject.GetComponent<SubZone>();
		
		// The hooks ignore the GameObject passed in, except that the new-player hook reads the
		// SubPlayer from it.
		subZone.openZoneMenu = delegate(GameObject inc_ob) {
			OpenZoneMenu();
		};
		subZone.callbackNewPlayer = delegate(GameObject inc_ob) {
			OnNewPlayer(inc_ob.GetComponent<SubPlayer>());
		};
		
	}
	void Start () {
		
		// Overrides the field default, so the wait before a respawn is 7 seconds in this mode.
		spawnDuration = 7;
		seedOrig = -1;
		mapScale = 1;
		
		// Any fog left from an earlier start is destroyed so only one fog object remains under the
		// effects root.
		if (fogob!=null) {
			Destroy(fogob);
		}
		fogob = (GameObject)Instantiate(fogfab);
		fogob.transform.parent = MasterGame.effectsTrans;
		fogob.transform.localPosition = new Vector3(0,-3,0);
		Viewer.SetSpectateMode(1);
		
		// Only the server starts a round; clients receive their layout through the CreateObstacles
		// RPC instead.
		if (Network.isServer) {
			PrepareRound();
		}
		OpenZoneMenu();
		
		
	}
	void Update () {
		
		// Runs on the server every 19th update, and only while no round is being prepared.
		if (Network.isServer && MasterTime.updates%19==0 && roundPreparing<1 ) {
			
			foreach (SubPlayer subNet8 in MasterPlayers.GetPlayersListReal ()) {
				SubPlayer subp = subNet8;
				// A player is respawned only when they have no unit, belong to a real team (id
				// above 0) and have been dead longer than spawnDuration.
				if (subp.unitScript == null && subp.teamID>0 && subp.dieTime+spawnDuration<MasterTime.gameTime) {
					Vector3 spawnPos = Vector3.zero;
					// With no spawn point for the team, the unit is created at the world origin.
					if (spawnPositions.ContainsKey(subp.teamID)) {
						spawnPos = UnitMovement.GetWarpableDestination(spawnPositions[subp.teamID], subp.teamID, 6, 1.5f);
					}
					GameObject unitOb = MasterUnits.CreateUnitPrimary(subp.playerID, spawnPos,0);
				}
			}
			
			// Pickups are refreshed once powerupFrequency seconds have passed since the last
			// refresh; PrepareRound resets the timer to the round start.
			if (MasterTime.gameTime>powerupPreviousSpawn+powerupFrequency) {
				foreach (Utility subUtil1 in powerupsSpawned) {
					if (subUtil1!=null) {
						subUtil1.DestroyMe("silent");
					}
				}
				
				// Each roll below is tried in order and any success replaces the earlier pick, so
				// later rolls win. For example, if both the 1-in-9 mine roll and the 1-in-21 cloak
				// roll succeed, the pick is cloak. When no roll succeeds, longbow_8 stays.
				string pickType = "longbow_8";
				if (UnityEngine.Random.Range(0, 5)==1) {
					pickType = "zyna_bomb";
				}
				if (UnityEngine.Random.Range(0, 9)==1) {
					pickType = "mine";
				}
				if (UnityEngine.Random.Range(0, 9)==1) {
					pickType = "battle_rocket";
				}
				if (UnityEngine.Random.Range(0, 6)==1) {
					pickType = "gnat_kit";
				}
				if (UnityEngine.Random.Range(0, 24)==1) {
					pickType = "sting_6";
				}
				if (UnityEngine.Random.Range(0, 25)==1) {
					pickType = "zyna_spray";
				}
				if (UnityEngine.Random.Range(0, 21)==1) {
					pickType = "cloak";
				}
				if (UnityEngine.Random.Range(0, 21)==1) {
					pickType = "patch_burst";
				}
				if (UnityEngine.Random.Range(0, 18)==1) {
					pickType = "patch_rib";
				}
				if (UnityEngine.Random.Range(0, 20)==1) {
					pickType = "turreta";
				}
				if (UnityEngine.Random.Range(0, 12)==1) {
					pickType = "patch_rib";
				}
				if (UnityEngine.Random.Range(0, 33)==1) {
					pickType = "spacial_anchor";
				}
				
				// The side pickups use a second, separate roll: patch_cube by default, replaced by
				// bar_tac on a 1-in-4 roll and then by bar_sph on a 1-in-3 roll.
				string sqrType = "{\"PickType\":\"patch_cube\"}";
				if (UnityEngine.Random.Range(0, 4)==1) {
					sqrType = "{\"PickType\":\"bar_tac\"}";
				}
				if (UnityEngine.Random.Range(0, 3)==1) {
					sqrType = "{\"PickType\":\"bar_sph\"}";
				}
				
				// Each site gets five pickups in a plus shape. The rolled pick sits in the middle,
				// sqrType sits 2.6 units to each side (the cross product of the site's direction
				// with up), and patch_cube sits 2.6 units outward and inward along the site's
				// direction. The site vector has y 0, so every offset is horizontal.
				foreach (KeyValuePair<int, Vector3> subKVP1 in powerupPositions) {
					int putid = subKVP1.Key;
					if (putid<0) {
						putid = -putid;
					}
					Vector3 putpos = new Vector3(subKVP1.Value.x, 10, subKVP1.Value.z);
					Transform subUtilTr1 = MasterUtils.CreateUtil("util_pickup",putid,-1,-1, putpos,0,Vector3.zero, "{\"PickType\":\""+pickType+"\"}");
					Transform subUtilTr2 = MasterUtils.CreateUtil("util_pickup",putid,-1,-1, putpos+Vector3.ClampMagnitude(Vector3.Cross(subKVP1.Value, Vector3.up),2.6f),0,Vector3.zero, sqrType);
					Transform subUtilTr3 = MasterUtils.CreateUtil("util_pickup",putid,-1,-1, putpos+Vector3.ClampMagnitude(subKVP1.Value,2.6f),0,Vector3.zero, "{\"PickType\":\"patch_cube\"}");
					Transform subUtilTr4 = MasterUtils.CreateUtil("util_pickup",putid,-1,-1, putpos+Vector3.ClampMagnitude(Vector3.Cross(-subKVP1.Value, Vector3.up),2.6f),0,Vector3.zero, sqrType);
					Transform subUtilTr5 = MasterUtils.CreateUtil("util_pickup",putid,-1,-1, putpos+Vector3.ClampMagnitude(-subKVP1.Value,2.6f),0,Vector3.zero, "{\"PickType\":\"patch_cube\"}");
					
					powerupsSpawned.Add(subUtilTr1.GetComponent<Utility>());
					powerupsSpawned.Add(subUtilTr2.GetComponent<Utility>());
					powerupsSpawned.Add(subUtilTr3.GetComponent<Utility>());
					powerupsSpawned.Add(subUtilTr4.GetComponent<Utility>());
					powerupsSpawned.Add(subUtilTr5.GetComponent<Utility>());
				}
				
				// The timer is taken from the refresh time rather than advanced by
				// powerupFrequency, so a late Update does not cause a quick double refresh.
				powerupPreviousSpawn = MasterTime.gameTime;
			}
		}
	}
	
	public void OnMapLoaded () {
		// Registers two unit classes. gen_carrier is the generator that carries a patch_burst
		// utility. can_carrier is the enterable cannon armed with torcan, repulse_wave, 56
		// longbow_8, rip_gun and ai_turret. Both are kinematic, and both take a quarter of the
		// damage from "aa".
		UnitClass subUnitClass = MasterUnits.CreateUnitClass("gen_carrier");
		subUnitClass.SetName("Generator");
		subUnitClass.SetModelID("gen_carrier");
		subUnitClass.chargeRate *= 2;
		subUnitClass.colliderRadius = 3.5f;
		subUnitClass.kinematic = 1;
		subUnitClass.mass = 5;
		subUnitClass.maxHull = 420;
		subUnitClass.AddUtil("patch_burst");
		subUnitClass.resistances["aa"] = 0.25f;
		
		UnitClass subUnitClass2 = MasterUnits.CreateUnitClass("can_carrier");
		subUnitClass2.SetName("Carrier Cannon");
		subUnitClass2.SetModelID("mturret_4");
		subUnitClass2.rotationRating *= 0.75f;
		subUnitClass2.colliderHeight = 7.5f;
		subUnitClass2.colliderRadius = 2.5f;
		subUnitClass2.colliderCenter = Vector3.forward*0.62f;
		subUnitClass2.statbarRadius = 3.4f;
		subUnitClass2.kinematic = 1;
		subUnitClass2.mass = 5;
		subUnitClass2.maxHull = 417;
		subUnitClass2.SetEnterable(1);
		subUnitClass2.AddUtil("torcan");
		subUnitClass2.AddUtil("repulse_wave");
		subUnitClass2.AddUtil("longbow_8", "{\"Qty\":56}");
		subUnitClass2.AddUtil("rip_gun");
		subUnitClass2.AddUtil("ai_turret");
		subUnitClass2.resistances["aa"] = 0.25f;
	}
	
	public void OnUnitSpawn(GameObject incOb) {
		
		Unit unit = incOb.GetComponent<Unit>();
		
		// Only the server gives generators a UtilSlotTriggerer. It fires their patch_burst slot on
		// a fixed frequency of 4, and with triggerIfTarget 0 it is not tied to a target.
		if (unit.GetClassID() == "gen_carrier" && Network.isServer) {
			UtilSlotTriggerer utilTrigger = incOb.AddComponent<UtilSlotTriggerer>();
			utilTrigger.ownerOb = incOb;
			utilTrigger.slotTypeLabel = "patch_burst";
			utilTrigger.triggerFrequency = 4;
			utilTrigger.triggerIfTarget = 0;
		}
		
	}
	public void OnUnitDestroy(GameObject inc_ob) {
		
		Unit unit = inc_ob.GetComponent<Unit>();
		// Units removed silently, such as cleared pickups or units cleared between rounds, drop no
		// effects and no loot.
		if (unit==null || unit.destroyMode=="silent") {
			return;
		}
		
		float unitrot = unit.GetYRot();
		
		// The explosion effect is made on every peer so that everyone sees it; the loot below is
		// made only on the server.
		if (unit.GetClassID() == "gen_carrier" || unit.GetClassID() == "can_carrier") {
			GameObject footExplo = ((GameObject)UnityEngine.Object.Instantiate(carrierExploFab, inc_ob.transform.position, inc_ob.transform.rotation));
			footExplo.transform.parent = MasterGame.effectsTrans;
			footExplo.SendMessage("SetTeam",unit.GetTeamID(), SendMessageOptions.DontRequireReceiver);
		}
		
		if (MasterConnect.isServer) {
			if (unit.GetClassID() == "gen_carrier" || unit.GetClassID() == "can_carrier") {
				// Three aramid_liner pickups are spread 120 degrees apart starting at the unit's
				// yaw. For a yaw of 30 they leave toward 30, 150 and 270 degrees, starting 2.6
				// units out and moving outward at speed 4.
				int stokens = 3;
				for (int i=0; i<stokens; i++) {
					Vector3 xyzDir = new Vector3(Mathf.Cos((unitrot + (360f/stokens) * i)*Mathf.Deg2Rad), 0, Mathf.Sin((unitrot + (360f/stokens) * i)*Mathf.Deg2Rad));
					Transform subUtilTr = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), -1, -1, unit.GetID(), inc_ob.transform.position+xyzDir*2.6f, unitrot + (360f/stokens) * i, xyzDir*4, "aramid_liner");
				}
			}
			// In one case out of three the unit drops spare_parts that carry its velocity.
			// Otherwise it drops scrap_alloy thrown slightly backward (-0.3 times its velocity).
			// Both get up to 2 units of random horizontal jitter and belong to the destroyer's
			// team.
			if (UnityEngine.Random.Range(0, 3)==0) {
				Transform subUtilTr2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("spare_parts"), unit.GetDestroyerTeamID(), -1, unit.GetID(), inc_ob.transform.position, unit.transform.eulerAngles.y, unit.GetVelocity()+new Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f)));
			}else{
				Transform subUtilTr2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("scrap_alloy"), unit.GetDestroyerTeamID(), -1, unit.GetID(), inc_ob.transform.position, unit.transform.eulerAngles.y, -unit.GetVelocity()*0.3f+new Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f)));
			}
			
			// A token is awarded only on an official connection, only for a player's primary unit,
			// and only when a player from another team destroyed it.
			if (MasterConnect.connectOfficial==1 && unit.IsPrimary()>0 && unit.GetDestroyerTeamID()!=unit.teamID && unit.GetDestroyerPlayerID()>=(0)) {
				MasterLogin.AwardToken(unit.GetDestroyerPlayerID(), "alpha", 1, unit.GetPosition());
				
			}
		}
		
		
	}
	public void OnNewPlayer(SubPlayer player) {
		if (!Network.isServer) {
			return;
		}
		
		// Sends the layout only to the new player: seed, start time, team count and the list of
		// carriers still alive, so that destroyed carriers are not rebuilt for them.
		gameObject.GetComponent<NetworkView>().RPC ("CreateObstacles", player.netPlayer, seedOrig, (float)roundStartTime, roundTeams, GetRemainCarriers());
	}
	
	public void PrepareRound () {
		
		// Guard against overlapping setups, for example a second round-end delegate firing while a
		// round is still being prepared.
		if (!Network.isServer || roundPreparing>0) {
			return;
		}
		
		roundPreparing = 1;
		
		roundStartTime = MasterTime.gameTime;
		
		powerupPreviousSpawn = roundStartTime;
		
		// Units and utilities are cleared before the new layout is built, so nothing from the last
		// round is left on the new one.
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		
		ServerCreateObstacles();
		
		// Runs 0.381 seconds later. Each player is placed on their team's carrier, shifted by up
		// to 8 units along its forward axis, at height 10, and facing the carrier's yaw. Players
		// whose team has no carrier are skipped.
		DelegateGameObject carrierDelegate = delegate(GameObject inc_asob) {
			
			foreach (SubPlayer subPlayer in MasterPlayers.GetPlayersListReal()) {
				SubPlayer subp = subPlayer;
				GameObject gOb = NetOb.GetNetOb("carrier_"+subp.teamID);
				if (!gOb) {
					continue;
				}
				
				Vector3 spawnPos = gOb.transform.position;
				spawnPos += gOb.transform.rotation*new Vector3(0, 0, UnityEngine.Random.Range(-8f,8f));
				spawnPos.y = 10;
				GameObject unitOb = MasterUnits.CreateUnitPrimary(subp.playerID, spawnPos,gOb.transform.eulerAngles.y);
			}
			
			// Only here does setup end, which lets Update start respawning players again.
			roundPreparing = 0;
		};
		ObjectDelegator.DelegateDelay(carrierDelegate, 0.381f);
		
		Dictionary<string, object> chat = new Dictionary<string, object> {
			{"i",MasterTime.realTime},
			{"t","Round started. Defend your team's carrier!"}
		};
		MasterConsole.ServerSendMessage(chat, -2);
		
	}
	
	public void ServerCreateObstacles (int inc_seed = -1) {
		
		if (inc_seed==-1) {
			// A seed from 0 to 9998 is picked when the caller passes none.
			inc_seed = UnityEngine.Random.Range(0, 9999);
		}
		
		roundTeams = MasterPlayers.GetNumTeams();
		
		// The others get the RPC first and the server then builds the same layout locally. "0"
		// tells CreateObstacles to build every team's carrier.
		gameObject.GetComponent<NetworkView>().RPC ("CreateObstacles", RPCMode.Others, inc_seed, (float)roundStartTime, roundTeams, "0");
		CreateObstacles(inc_seed, (float)roundStartTime, roundTeams, "0");
	}
	
	[RPC]
	public void CreateObstacles (int inc_seed, float inc_start_time, int inc_teams, string carrierRemainList) {
		
		// Also set on clients, so roundPreparing reads as busy on every peer while the layout is
		// rebuilt.
		roundPreparing = 1;
		
		roundStartTime = inc_start_time;
		
		// A list such as "2,4" splits into team ids. An empty list splits into one empty entry,
		// which makes no carrier match, so none is built.
		string[] remainCarriers = carrierRemainList.Split(',');
		
		
		seedOrig = inc_seed;
		// Seeding Unity's global random generator with the shared seed makes each peer draw the
		// same values here. An even seed sets leftright to -1, which reverses the carriers' travel
		// direction and turns them 180 degrees.
		UnityEngine.Random.seed = seedOrig;
		
		int leftright = 1;
		if (seedOrig%2==0) {
			leftright = -1;
		}
		
		int rb = 1;
		
		// Local offsets on the carrier for the two generators (A and B) and for the cannon.
		Vector3 zpwA = new Vector3(-5,0,-9);
		Vector3 zpwB = new Vector3(-5,0,-15);
		Vector3 zpw = new Vector3(-4.4f,0,1);
		
		float innerride = 26;
		
		// Base layout for up to three teams: 8 path points per team, so 16 for 2 teams. innerride
		// is the radius at which carriers are placed, ringwidth is the radius of each carrier's
		// path, and duration is the length of the tween in seconds. Each later line overrides the
		// earlier ones for larger team counts.
		int numane = inc_teams*8;
		float ringwidth = 44;
		
		float duration = 128;
		
		if (inc_teams>3) { innerride = 32; ringwidth = 47; duration = 140;}
		if (inc_teams>4) { innerride = 58; ringwidth = 50; duration = 160;}
		if (inc_teams>5) { innerride = 40; ringwidth = 58; duration = 180;}
		if (inc_teams>6) { innerride = 55; ringwidth = 55; duration = 180;}
		if (inc_teams>7) { innerride = 26; ringwidth = 65; duration = 195;}
		if (inc_teams>8) { innerride = 45.5f; ringwidth = 62.5f; duration = 190;}
		
		// Time between pickup refreshes is the tween duration shared among the teams, halved at
		// most twice while it is above 38. For 2 teams it is 128/2 = 64, then 32. For 4 teams it
		// is 140/4 = 35 and stays.
		powerupFrequency = duration/inc_teams;
		if (powerupFrequency>38) {
			powerupFrequency /= 2;
		}
		if (powerupFrequency>38) {
			powerupFrequency /= 2;
		}
		
		if (UnityEngine.Random.Range(0, 1)==1) {
			innerride = -1*innerride;
		}
		
		if (areasOb!=null) {
			Destroy(areasOb);
		}
		// Everything built below is parented to this new "areas" object 10 units up, so destroying
		// it on the next call removes the whole layout.
		areasOb = new GameObject("areas");
		areasTrans = areasOb.transform;
		areasTrans.parent = transform;
		areasTrans.localPosition = new Vector3(0,10,0);
		areasTrans.localScale = Vector3.one*mapScale;
		// Radius of the outer boundary ring, for example 44 × 2.8 = 123.2 for two or three teams.
		float outsideRadius = ringwidth*2.8f;
		
		for (int ri=1; ri<2; ri++) {
			int numsq = numane;
			
			GameObject wallsOb = new GameObject("outter_decor");
			Trans.Localize(wallsOb, areasOb);
			wallsOb.transform.localPosition = new Vector3(0, 6,0);
			
			MeshGenTorus wallsMesh = wallsOb.AddComponent<MeshGenTorus>();
			wallsMesh.bands = numsq;
			wallsMesh.bandFaces = 4;
			wallsMesh.bandWidth = 6.12f;
			wallsMesh.radius = outsideRadius;
			wallsMesh.submeshes = 1;
			wallsMesh.InitComponents();
			
			MaterialHelper.SetObjectColor(wallsOb, new Color(0.62f,0.62f,0.62f,1f),0);
			
			// Each box wall is centred between two torus bands, at half a band step. Its distance
			// from the centre is the length of the midpoint between the half-step unit direction
			// and the x axis, times outsideRadius, and then pulled in by 10/(numsq-8).
			Vector3 kfk = Vector3.Lerp(new Vector3(Mathf.Cos(180f/numsq*Mathf.Deg2Rad),0,Mathf.Sin(180f/numsq*Mathf.Deg2Rad)), new Vector3(1,0,0), 0.5f);
			float zfc = kfk.magnitude*outsideRadius;
			
			float zft = 2.1f;
			zfc += (-10f / (numsq - 8f));
			
			
			for (int i=0; i<numsq; i++) {
				float wallAng = i*(360f/numsq)+(180f/numsq);
				
				GameObject bWallOb = new GameObject("wall_"+i);
				bWallOb.transform.parent = areasTrans.transform;
				bWallOb.transform.localPosition = new Vector3(Mathf.Cos(wallAng*Mathf.Deg2Rad),0,Mathf.Sin(wallAng*Mathf.Deg2Rad))*zfc;
				bWallOb.transform.localRotation = Trans.QuatY(-wallAng);
				// Walls are 15 units high, as deep as outsideRadius and 2.1 band widths wide, so
				// neighbouring walls overlap and close the ring.
				bWallOb.transform.localScale = new Vector3(wallsMesh.bandWidth*zft, 15, 1*outsideRadius);
				BoxCollider bCol = bWallOb.AddComponent<BoxCollider>();
				
				Wall newWall = bWallOb.AddComponent<Wall>();
				
			}
			
		}
		
		for (int ri=1; ri<2; ri++) {
			// A dedicated server skips purely visual meshes; colliders and walls above are still
			// built on it.
			if (MasterConnect.isDedicatedServer>0) {
				continue;
			}
			
			int numsq = numane;
			
			GameObject osupOb = new GameObject("outter_decor_under");
			Trans.Localize(osupOb, areasOb);
			osupOb.transform.localPosition = new Vector3(0, -48,0);
			osupOb.transform.localScale = new Vector3(1, 8, 1);
			
			MeshGenTorus osupMesh = osupOb.AddComponent<MeshGenTorus>();
			osupMesh.bands = numsq;
			osupMesh.bandFaces = 9;
			osupMesh.bandWidth = 6.12f;
			osupMesh.radius = outsideRadius;
			osupMesh.submeshes = 1;
			osupMesh.InitComponents();
			
			MaterialHelper.SetObjectColor(osupOb, new Color(0.92f,0.92f,0.92f,1f),0);
			
			
		}
		
		
		GameObject powerRingFab = new GameObject("powerRingFab");
		powerRingFab.Localize(areasOb);
		powerRingFab.transform.localPosition = new Vector3(0, -75, 0);
		
		// The torus component is added to areasOb, but its renderer and filter are on
		// powerRingFab. powerRingFab later serves as the template that is cloned at each pickup
		// site.
		MeshGenTorus powerRingFabMesh = areasOb.AddComponent<MeshGenTorus>();
		powerRingFabMesh.bands = numane/2;
		powerRingFabMesh.bandFaces = 6;
		powerRingFabMesh.bandWidth = 0.18f;
		powerRingFabMesh.radius = 5;
		powerRingFabMesh.submeshes = 2;
		powerRingFabMesh.alternateFaces = 1;
		powerRingFabMesh.bandRotDelta = 60;
		powerRingFabMesh.thisMeshRend = (powerRingFab.AddComponent<MeshRenderer>() as MeshRenderer);
		powerRingFabMesh.thisMeshFilt = powerRingFab.AddComponent<MeshFilter>();
		powerRingFabMesh.InitComponents();
		powerRingFabMesh.GenerateMesh();
		
		MaterialHelper.SetObjectColor(powerRingFab, Color.grey, 0);
		
		// Each team gets an equal slice of the circle. Team ids start at 2, so with 2 teams team 2
		// sits at 0 degrees and team 3 at 180 degrees, each innerride units from the centre.
		float carrierWidth = 360f/inc_teams;
		for (int teami=2+0; teami<2+inc_teams; teami++) {
			int cteam = teami;
			SubTeam newTeam = MasterPlayers.GetTeam(cteam);
			
			
			float zpa = (teami-2+0)*carrierWidth+0;
			
			Vector3 zpad = new Vector3(Mathf.Cos(zpa*Mathf.Deg2Rad),0,Mathf.Sin(zpa*Mathf.Deg2Rad)) * innerride;
			
			// With "0" every carrier is built. Otherwise only teams named in the list are built,
			// which keeps destroyed carriers gone for late joiners.
			if (carrierRemainList == "0" || remainCarriers.Contains(teami+"")) {
				GameObject genob = (GameObject)Instantiate(carrierFab);
				// Any old carrier registered under this team's name is removed before the new one
				// takes the name.
				NetOb.DestroyNetOb("carrier_"+cteam);
				NetOb.SetNetOb("carrier_"+cteam, genob);
				genob.name = "carrier_"+cteam;
				genob.transform.parent = areasTrans;
				Trans.Localize(genob);
				
				genob.transform.localPosition = zpad;
				// The respawn point lies on the same ray as the carrier, 1.21 ring widths further
				// out. For 2 teams that is 26 + 53.24 = 79.24 units from the centre.
				spawnPositions[teami] = zpad.normalized*(zpad.magnitude+ringwidth*1.21f);
				
				float carob = zpa*-1;
				if (leftright==-1) {
					carob += 180f;
				}
				genob.transform.localRotation = Trans.QuatY(carob);
				
				genob.SendMessage("OnTeamSet", cteam, SendMessageOptions.DontRequireReceiver);
				
				// Walls and utility spawners inside the carrier prefab take the team, so they can
				// act by team. Only the server sets up the spawners.
				Wall[] genWalls = genob.GetComponentsInChildren<Wall>();
				foreach (Wall subWall in genWalls) {
					subWall.team = cteam;
				}
				
				if (Network.isServer) {
					MapUtilSpawner[] utilSpawns = genob.GetComponentsInChildren<MapUtilSpawner>();
					foreach (MapUtilSpawner subSpawn in utilSpawns) {
						subSpawn.spawnTeam = cteam;
					}
					
					// Two generators and a cannon are created as units and attached to the
					// carrier's network object at zpwA, zpwB and zpw, so they ride with it.
					GameObject gen1 = MasterUnits.CreateUnit (cteam, -1,"gen_carrier", genob.transform.position, zpa+90,0);
					Unit genUnit1 = gen1.GetComponent<Unit>();
					MasterUnits.ServerSetParentOb (genUnit1.GetID(), "carrier_" + cteam, 2, zpwA, 1, -90);
					GameObject gen2 = MasterUnits.CreateUnit (cteam, -1,"gen_carrier", genob.transform.position, zpa+90,0);
					Unit genUnit2 = gen2.GetComponent<Unit>();
					MasterUnits.ServerSetParentOb (genUnit2.GetID(), "carrier_" + cteam, 2, zpwB, 1, -90);
					GameObject canu = MasterUnits.CreateUnit (cteam, -1,"can_carrier", genob.transform.position, zpa+(carrierWidth*(inc_teams-1)),0);
					Unit canUnit1 = canu.GetComponent<Unit>();
					MasterUnits.ServerSetParentOb (canUnit1.GetID(), "carrier_" + cteam, 2, zpw,0,0);
					
					// Runs when either generator is destroyed, on the server. Only when both
					// generators are gone or at zero hull is the cannon removed and the carrier
					// destroyed.
					DelegateGameObject dog = delegate(GameObject inc_asob) {
						Unit ytuUnit = inc_asob.GetComponent<Unit>();
						float unitrot = ytuUnit.transform.eulerAngles.y;
						
						if (genUnit2==null || genUnit2.hullScript.hull<=0) {
							if (genUnit1==null || genUnit1.hullScript.hull<=0) {
								if (canUnit1!=null && canUnit1.enabled) {
									canUnit1.DestroyMe();
								}
								ServerDestroyCarrier(cteam, inc_asob);
							}
						}
					};
					ObjectDelegator dod1 = gen1.AddComponent<ObjectDelegator>();
					dod1.callback = dog;
					dod1.invokeOnDestroy = 1;
					ObjectDelegator dod2 = gen2.AddComponent<ObjectDelegator>();
					dod2.callback = dog;
					dod2.invokeOnDestroy = 1;
					
				}
				
				TransTween carrierTT = genob.AddComponent<TransTween>();
				carrierTT.autoplay = 1;
				carrierTT.screenOnly = 0;
				// Carriers start at different points of their tween, offset by one share of
				// duration per team id. The sign follows leftright.
				carrierTT.tweenFirstStart = leftright*-cteam*(duration/inc_teams);
				carrierTT.updateOn = 2;
				carrierTT.tweenDuration = duration;
				Vector3[] positions = new Vector3[numane];
				Vector3[] rotations = new Vector3[numane];
				
				// Builds numane points on a circle of radius ringwidth around the carrier's slot.
				// The points start at the slot's angle and step 360/numane degrees, for example
				// 22.5 degrees for 16 points, in the direction given by leftright. The yaw turns
				// with the angle.
				for (int mu=0; mu<numane; mu++) {
					float weee = (360f/numane)*(mu*leftright);
					positions[mu] = (new Vector3(Mathf.Cos((zpa+weee)*Mathf.Deg2Rad),0,Mathf.Sin((zpa+weee)*Mathf.Deg2Rad))*ringwidth);
					rotations[mu] = new Vector3(0,-weee,0);
					if (rb==2) {
						weee = (360f/numane)*(mu);
						positions[mu] = (new Vector3(Mathf.Sin((leftright*zpa+weee)*Mathf.Deg2Rad),0,Mathf.Cos((leftright*zpa+weee)*Mathf.Deg2Rad))*ringwidth);
						rotations[mu] = new Vector3(0,(90-weee),0)*leftright;
					}
				}
				carrierTT.positions = positions;
				carrierTT.rotations = rotations;
				
			}
			
			float oDist = 5f;
			// Two pickup sites per team, at i = -1 and 1, a third of the team's slice to each side
			// of its carrier angle. They sit innerride + 1.3 ring widths from the centre, for
			// example 26 + 57.2 = 83.2 units for 2 teams.
			for (int i=-1; i<2; i+=2) {
				GameObject pOb = new GameObject(cteam+"_powerup_"+i);
				pOb.transform.parent = areasTrans;
				powerupPositions[cteam*i] = new Vector3(Mathf.Cos((zpa+(i*carrierWidth)/3)*Mathf.Deg2Rad),0,Mathf.Sin((zpa+(i*carrierWidth)/3)*Mathf.Deg2Rad))*(innerride+ringwidth*1.3f);
				pOb.transform.localPosition = powerupPositions[cteam*i];
				pOb.transform.localRotation = Trans.QuatEul(new Vector3(0, zpa, 0));
				pOb.transform.localScale = new Vector3(1,1,1);
				
				// Each site is a 5-unit sphere with a Wall of the team. affUnit and affUtil are
				// both set to 2.
				SphereCollider oCol = pOb.AddComponent<SphereCollider>();
				oCol.radius = oDist;
				
				Wall pwall = pOb.AddComponent<Wall>();
				pwall.affUnit = 2;
				pwall.affUtil = 2;
				pwall.team = cteam;
				
				// Eight stacked rings per site, from 48 units up down to -64 in steps of 16, each
				// wider than the one above. A copy of powerRingFab is placed 8 units above each
				// ring.
				for (int oi=0; oi<7+1; oi++) {
					if (MasterConnect.isDedicatedServer>0) {
						continue;
					}
					
					GameObject powOb = new GameObject(cteam+"powerup_decor");
					Trans.Localize(powOb, pOb);
					powOb.transform.localPosition = Vector3.up*48 + Vector3.down*oi*16;
					
					MeshGenTorus adjMesh = powOb.AddComponent<MeshGenTorus>();
					adjMesh.bands = numane/2;
					adjMesh.bandFaces = 6;
					adjMesh.bandWidth = 0.18f+oi*0.18f;
					adjMesh.radius = oDist-0.21f;
					adjMesh.submeshes = 2;
					adjMesh.alternateFaces = 1;
					adjMesh.InitComponents();
					
					GameObject powfOb = (GameObject)Instantiate(powerRingFab);
					powfOb.Localize(pOb);
					powfOb.transform.localPosition = Vector3.up*8 + Vector3.up*48 + Vector3.down*oi*16;
					
					// The bottom ring goes on the "map" layer and is tinted close to the team
					// colour. The other rings are almost grey.
					if (oi==7) { // bottom
						powOb.SetLayer("map");
						MaterialHelper.SetObjectColor(powOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.11f),0);
						MaterialHelper.SetObjectColor(powfOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.11f),0);
					}else{
						MaterialHelper.SetObjectColor(powfOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.98f),0);
						MaterialHelper.SetObjectColor(powOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.98f),0);
					}
					MaterialHelper.SetObjectColor(powfOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.612f),1);
					MaterialHelper.SetObjectColor(powOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.612f),1);
				}
			}
			
			// From here on the per-team objects are decoration only, so a dedicated server moves
			// on to the next team.
			if (MasterConnect.isDedicatedServer>0) {
				continue;
			}
			
			// Decoration group placed 40 units below the carrier's starting slot and turned to the
			// slot's angle; the meshes below are sized from ringwidth.
			GameObject setOb = new GameObject(cteam+"_decor_ring");
			setOb.transform.parent = areasTrans;
			setOb.transform.localPosition = zpad+new Vector3(0f,-40,0);
			setOb.transform.localRotation = Trans.QuatEul(new Vector3(0, zpa, 0));
			setOb.transform.localScale = new Vector3(1,1,1);
			
			for (int i=1; i<2; i++) {
				GameObject gswabOb = new GameObject(cteam+"_decor");
				Trans.Localize(gswabOb, setOb);
				
				MeshGenTorus gswabMesh = gswabOb.AddComponent<MeshGenTorus>();
				gswabMesh.bands = numane;
				gswabMesh.bandFaces = 7;
				gswabMesh.bandWidth = ringwidth*0.182f;
				gswabMesh.radius = ringwidth;
				gswabMesh.submeshes = 2;
				gswabMesh.alternateFaces = 1;
				gswabMesh.InitComponents();
				
				MaterialHelper.SetObjectColor(gswabOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.98f),0);
				MaterialHelper.SetObjectColor(gswabOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.612f),1);
				
			}
			
			for (int i=1; i<2; i++) {
				GameObject jswOb = new GameObject(cteam+"_decor");
				Trans.Localize(jswOb, setOb);
				jswOb.transform.localPosition = new Vector3(0,-20,0);
				
				MeshGenTorus jswMesh = jswOb.AddComponent<MeshGenTorus>();
				jswMesh.bands = numane/2;
				jswMesh.bandFaces = 6;
				jswMesh.bandWidth = ringwidth*0.112f;
				jswMesh.radius = ringwidth*0.6182f;
				jswMesh.submeshes = 2;
				jswMesh.bandRotDelta = 4;
				jswMesh.alternateBands = 2;
				jswMesh.alternateFaces = 2;
				jswMesh.InitComponents();
				
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.38184f),0);
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.black,0.61284f),1);
				
			}
			
			
			for (int i=1; i<2; i++) {
				GameObject jswOb = new GameObject(cteam+"_decor");
				Trans.Localize(jswOb, setOb);
				jswOb.transform.localPosition = new Vector3(0,-37,0);
				jswOb.transform.localScale = new Vector3(1,0.5f,1);
				
				MeshGenTorus jswMesh = jswOb.AddComponent<MeshGenTorus>();
				jswMesh.bands = numane/2;
				jswMesh.bandFaces = 16;
				jswMesh.bandWidth = ringwidth*1.318f;
				jswMesh.radius = ringwidth*1.38f;
				jswMesh.submeshes = 4;
				jswMesh.insideOut = 1;
				jswMesh.alternateFaces = 1;
				jswMesh.InitComponents();
				
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.94f),0);
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.black,0.918f),1);
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.9182f),2);
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),new Color(0.62f,0.62f,0.62f,1f),0.908f),3);
				
			}
			
			
			for (int i=1; i<2; i++) {
				GameObject jswOb = new GameObject(cteam+"_decor");
				Trans.Localize(jswOb, setOb);
				jswOb.transform.localPosition = new Vector3(0,-30,0);
				jswOb.transform.localScale = new Vector3(1,6,1);
				
				MeshGenTorus jswMesh = jswOb.AddComponent<MeshGenTorus>();
				jswMesh.bands = numane/2;
				jswMesh.bandFaces = 16/3;
				jswMesh.bandWidth = 2;
				jswMesh.radius = ringwidth*0.1f;
				jswMesh.submeshes = 1;
				jswMesh.InitComponents();
				
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.9184f),0);
				
			}
			
			for (int i=1; i<2; i++) {
				GameObject jswOb = new GameObject(cteam+"_decor");
				Trans.Localize(jswOb, setOb);
				jswOb.transform.localPosition = new Vector3(0,-28,0);
				
				MeshGenTorus jswMesh = jswOb.AddComponent<MeshGenTorus>();
				jswMesh.bands = numane/2;
				jswMesh.bandFaces = 16/4;
				jswMesh.bandWidth = ringwidth*0.112f;
				jswMesh.radius = ringwidth*2.618f;
				jswMesh.submeshes = 1;
				jswMesh.InitComponents();
				
				MaterialHelper.SetObjectColor(jswOb, Color.Lerp(newTeam.GetColor(),Color.grey,0.94f),0);
				
			}
			
		}
	}
	
	public int CountRemainCarriers () {
		int remainCarriers = 0;
		
		
		// Counts the teams from 2 to 2+roundTeams-1 whose carrier network object still exists.
		for (int carrierID=2; carrierID<2+roundTeams; carrierID++) {
			GameObject genob = NetOb.GetNetOb("carrier_"+carrierID);
			if (genob==null) {
				continue;
			}
			remainCarriers++;
		}
		
		return remainCarriers;
	}
	public string GetRemainCarriers () {
		string remainCarrierStr = "";
		
		// Builds a comma list of surviving carrier team ids for OnNewPlayer. For example, if teams
		// 2 and 4 remain it returns "2,4". If none remain it returns "".
		for (int carrierID=2; carrierID<2+roundTeams; carrierID++) {
			GameObject genob = NetOb.GetNetOb("carrier_"+carrierID);
			if (genob==null || !gameObject.activeInHierarchy) {
				continue;
			}
			if (remainCarrierStr!="") {
				remainCarrierStr+=",";
			}
			remainCarrierStr+=carrierID;
		}
		
		return remainCarrierStr;
	}
	public void ServerDestroyCarrier (int inc_team, GameObject destroyedGen) {
		
		
		Dictionary<string, object> chat = new Dictionary<string, object> {
			{"i",MasterTime.realTime},
		};
		SubTeam gotTeam = MasterPlayers.GetTeam(inc_team);
		// The "c" map is keyed by "0" and by the team name's length, and holds the team's colour
		// under "0".
		chat["t"] = gotTeam.GetName()+" carrier has been destroyed.";
		chat["c"] = new Dictionary<string, object> {
			{"0",MaterialHelper.ColorToHex(gotTeam.GetColor())},
			{gotTeam.GetName().Length.ToString(), "0"}
		};
		MasterConsole.ServerSendMessage(chat, -2);
		
		// Every peer runs DestroyCarrier. The local call uses DestroyImmediate, so the count just
		// below already sees this carrier as gone.
		gameObject.GetComponent<NetworkView>().RPC ("DestroyCarrier", RPCMode.Others, inc_team, 0);
		DestroyCarrier(inc_team, 0);
		
		
		// When at most one carrier is left, each remaining carrier's team is announced and
		// credited one point; if none is left, no one scores. A new round is prepared 41 seconds
		// later.
		if (CountRemainCarriers()<2) {
			for (int i = 2; i < 2+roundTeams; i++) {
				GameObject genob = NetOb.GetNetOb("carrier_"+i);
				if (genob!=null) {
					SubTeam winTeam = MasterPlayers.GetTeam(i);
					chat["t"] = winTeam.GetName()+" won the round with the last remaining carrier.";
					chat["c"] = new Dictionary<string, object> {
						{"0",MaterialHelper.ColorToHex(winTeam.GetColor())},
						{winTeam.GetName().Length.ToString(), "0"}
					};
					MasterConsole.ServerSendMessage(chat, -2);
					winTeam.CreditScorePoints(1);
					
				}
			}
			
			DelegateGameObject subDelegate1 = delegate(GameObject inc_ob) {
				PrepareRound();
			};
			ObjectDelegator.DelegateDelay(subDelegate1, 41);
		}
		
	}
	
	//for remote
	[RPC]
	public void DestroyCarrier (int inc_team, int inc_silent) {
		GameObject genob = NetOb.GetNetOb("carrier_"+inc_team);
		if (genob==null) {
			return;
		}
		
		// A non-silent destruction cuts the carrier into debris and schedules explosions.
		if (inc_silent<1) {
			Rigidbody genr = genob.GetComponent<Rigidbody>();
			
			// Positions and yaw are copied into locals first, because the carrier is destroyed
			// before the delayed effects run. The offsets come from TransformDirection, so they
			// are rotated but not moved, and are added to the carrier position.
			Vector3 carobPos = genob.transform.position;
			Vector3 carobPosBack = genob.transform.TransformDirection(-0.1f, 3, -7.4f);
			Vector3 carobPosFront = genob.transform.TransformDirection(0.2f, 3.3f, 9);
			Vector3 carobPosLeft = genob.transform.TransformDirection(1f, 0, 0);
			float carobY = genob.transform.eulerAngles.y;
			
			UnitDebris.CutObject(genob, genr.velocity);
			
			// At 3.281 seconds, explosions appear at the back and front. On the server, five
			// repulse_wave utilities of the team are also created along the hull.
			DelegateGameObject subDelegate1 = delegate (GameObject inc_ob) {
				GameObject fooExplo1 = ((GameObject)UnityEngine.Object.Instantiate(carrierExploFab, carobPos+carobPosBack, Trans.QuatY(carobY)));
				GameObject fooExplo2 = ((GameObject)UnityEngine.Object.Instantiate(carrierExploFab, carobPos+carobPosFront, Trans.QuatY(carobY)));
				fooExplo1.SendMessage("SetTeam",inc_team, SendMessageOptions.DontRequireReceiver);
				fooExplo2.SendMessage("SetTeam",inc_team, SendMessageOptions.DontRequireReceiver);
				
				if (Network.isServer) {
					Transform subUtil1 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosFront, carobY);
					Transform subUtil2 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosBack, carobY);
					Transform subUtil3 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosBack*0.2f, carobY);
					Transform subUtil4 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosBack*0.6f+carobPosLeft*3, carobY);
					Transform subUtil5 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosBack*-0.2f+carobPosLeft*-3, carobY);
				}
			};
			ObjectDelegator.DelegateDelay(subDelegate1, 3.281f);
			
			// At 1.618 seconds, before the first delegate, a centre explosion appears; the server
			// adds three repulse_wave utilities at the centre and beyond the front and back
			// points.
			DelegateGameObject subDelegate2 = delegate (GameObject inc_ob) {
				GameObject fooExplo3 = ((GameObject)UnityEngine.Object.Instantiate(carrierExploFab, carobPos, Trans.QuatY(carobY)));
				fooExplo3.SendMessage("SetTeam",inc_team, SendMessageOptions.DontRequireReceiver);
				
				if (Network.isServer) {
					Transform subUtil1 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos, carobY);
					Transform subUtil2 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosBack*1.618f, carobY);
					Transform subUtil3 = MasterUtils.CreateUtil(MasterTime.frameNo, "repulse_wave", inc_team, -1, -1, carobPos+carobPosFront*1.618f, carobY);
				}
			};
			ObjectDelegator.DelegateDelay(subDelegate2, 1.618f);
			
			
		}
		
		// Immediate destruction makes GetNetOb see the carrier as gone within the same call.
		UnityEngine.Object.DestroyImmediate(genob);
		
	}
	
	
	public void OpenZoneMenu () {
		
		// The frame is named by the zone id and made 120 wider than its default grid width.
		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame("MenuZone"+subZone.id);
		menuFrame.gridWidth = menuFrame.gridWidth+120;
		
		UIMenuItem titleItem = menuFrame.CreateMenuItem();
		titleItem.SetSelected(-2);
		titleItem.createBg = 0;
		titleItem.gridHeight = 1;
		titleItem.SetText(subZone.title);
		titleItem.SetTextColor(subZone.color);
		menuFrame.AddItemBottom(titleItem);
		
		UIMenuItem descriptionItem = menuFrame.CreateMenuItem();
		descriptionItem.SetSelected(-2);
		descriptionItem.createBg = 0;
		descriptionItem.gridHeight = 2;
		menuFrame.AddItemBottom(descriptionItem);
		
		descriptionItem.SetText(subZone.description);
		
		
		SubTeam myTeam = MasterPlayers.GetMyTeam();
		// With no team, or a team id below 1, the menu uses the zone's auto-join team for colours
		// and the icon.
		if (myTeam==null || myTeam.GetID()<1) {
			myTeam = MasterPlayers.GetTeam(subZone.GetAutoJoinTeam());
		}
		UIMenuItem iconItem = menuFrame.CreateMenuItem();
		iconItem.gridHeight = 4;
		iconItem.createBg = 0;
		GameObject iconOb = GameObject.Instantiate(carrierIcoFab);
		menuFrame.AddItemBottom(iconItem);
		iconItem.AddContent(iconOb);
		iconOb.transform.localPosition = iconItem.GetLocalCenter()+new Vector3(0,-6.4f,-14);
		// Picks 1 or -1 at random, which sets which side the carrier icon is turned toward and
		// which way it spins.
		int rsideri = 1+UnityEngine.Random.Range(0,2)*-2;
		iconOb.transform.localRotation = Trans.QuatEul(10,180-rsideri*30,0);
		iconOb.transform.localScale = Vector3.one*2;
		TransSpinner iconSpinner = iconOb.AddComponent<TransSpinner>();
		iconSpinner.useStartTime = 1;
		iconSpinner.rotSpeed = new Vector3(0,20*rsideri,0);
		iconOb.SendMessage("SetTeam", myTeam.GetID(), SendMessageOptions.DontRequireReceiver);
		
		UIMenuItem titlePups = menuFrame.CreateMenuItem();
		titlePups.SetSelected(-2);
		titlePups.createBg = 0;
		titlePups.gridHeight = 0.6f;
		menuFrame.AddItemBottom(titlePups);
		titlePups.SetText("Pickups:");
		titlePups.SetTextColor(MenuMain.colorClose);
		
		
		int pIndex = 0;
		
		UIMenuItem lastItem = null;
		lastItem = descriptionItem;
		// Two listed pickups shown two per row. At pIndex 0 an item starts a new row at x 0. At
		// pIndex 1 it copies that row's gridY and sits at x 0.5. pIndex goes back to 0 after ncc
		// items.
		List<string> powerupList = new List<string>(new string[] {"longbow_8","battle_rocket"});
		
		pIndex = 0;
		int ncc = 2;
		foreach (string skID in powerupList) {
			Utility gotUtil = MasterUtils.GetUtilFab(skID).GetComponent<Utility>();
		
			UIMenuItem utilItem = menuFrame.CreateMenuItem();
			utilItem.gridHeight = 1;
			utilItem.gridWidth = 1f/2;
			utilItem.gridX = pIndex*(float)1f/2;
			if (pIndex>0) {
				utilItem.gridY = lastItem.gridY;
				utilItem.SetMenuFrame(menuFrame);
			}else{
				lastItem = utilItem;
				menuFrame.AddItemBottom(utilItem);
			}
			utilItem.SetText(gotUtil.title);
			utilItem.SetTextAnchor(TextAnchor.MiddleRight);
			utilItem.callbackPress = delegate(object inc_obj) {
				MenuUtil.Open(gotUtil.gameObject);
			};
			utilItem.bgColors[0] = new Color(0.1f,0.1f,0.1f,0f);
			
			if (gotUtil!=null) {
				GameObject suOb = gotUtil.GetIcon();
				utilItem.AddContent(suOb);
				suOb.transform.localPosition = utilItem.GetLocalCenter()+new Vector3(-8.5f, 0,-1);
				suOb.transform.localScale = Vector3.one*2.62f;
				suOb.transform.localRotation = Trans.QuatEul(270,0,0);
			}
			
			lastItem = utilItem;
			pIndex++;
			if (pIndex>=ncc) {
				pIndex = 0;
			}
			
		}
		
		// Auto Join is offered only while the player has no real team, and it is selected by
		// default.
		if (MasterPlayers.GetMyTeam().GetID()<1) {
			UIMenuItem joinItem = menuFrame.CreateMenuItem();
			joinItem.bgColors[0] = Color.Lerp(myTeam.GetColor(), Color.grey, 0.38f);
			joinItem.bgColors[1] = myTeam.GetColor();
			joinItem.SetText("Auto Join");
			joinItem.callbackPress = delegate(object inc_obj) {
				MasterPlayers.MakeTeamRequestAuto();
				menuFrame.Close();
			};
			menuFrame.AddItemBottom(joinItem);
			menuFrame.SetSelectedItem(joinItem, 1);
		}
		// Choose Team and Choose Submarine share a row at widths of half, the second placed at x
		// 0.5 with the first one's gridY.
		UIMenuItem joinItem2 = menuFrame.CreateMenuItem();
		joinItem2.gridWidth = 0.5f;
		joinItem2.SetText("Choose Team");
		joinItem2.callbackPress = delegate(object inc_obj) {
			MenuTeam.Open();
		};
		menuFrame.AddItemBottom(joinItem2);
		
		
		UnitClass gotClass = MasterPlayers.GetMyClass();
		UIMenuItem subClassItem = menuFrame.CreateMenuItem();
		subClassItem.gridWidth = 0.5f;
		subClassItem.gridX = 0.5f;
		subClassItem.gridY = joinItem2.gridY;
		subClassItem.SetText("Choose Submarine");
		subClassItem.SetTextColor(Color.Lerp(myTeam.GetColor(), Color.white, 0.38f));
		subClassItem.callbackPress = delegate (object inc_obj) {
			// The server opens the class menu without a team, while clients open it for the zone's
			// auto-join team.
			if (MasterConnect.IsServer()) {
				MenuClass.Open();
			}else{
				MenuClass.Open(subZone.GetAutoJoinTeam());
			}
		};
		subClassItem.Refresh();
		// A preview of the player's current class model, tinted to their team, is shown only when
		// a class and its model prefab exist.
		if (gotClass!=null && gotClass.GetModelFab()!=null) {
			GameObject iuGob = GameObject.Instantiate(gotClass.GetModelFab());
			iuGob.SendMessage("SetTeam", MasterPlayers.GetMyTeamID(), SendMessageOptions.DontRequireReceiver);
			subClassItem.AddContent(iuGob);
			iuGob.transform.localPosition = subClassItem.GetLocalCenter()+new Vector3(0.05f*subClassItem.GetWidth()-2.4f, 0,-1);
			iuGob.transform.localScale = Vector3.one*1;
			iuGob.transform.localRotation = Trans.QuatEul(270,0,0);
		}
		
		UIMenuItem closeItem = menuFrame.CreateMenuItem();
		closeItem.SetText("Close Menu");
		closeItem.callbackPress = delegate(object inc_obj) {
			menuFrame.Close();
		};
		closeItem.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(closeItem);
		
	}
	
}
