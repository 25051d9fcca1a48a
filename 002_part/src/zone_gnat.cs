/*
 * Runs a zone where players fight a computer team and trade salvage at wall vendors for gear.
 * Start wires everything up. On the server it creates team 1, lays 16 placer tiles on a grid and
 * replicates them by RPC, adds nine cache spawners and registers a trigger callback for each
 * vendor. On every peer it builds the recipe tables and the four vendor walls, seeds the vendor
 * titles, and builds scenery and the zone menu. Delivered materials are counted per player in
 * vendorCounts on the server and sent to each player, whose MessageHandler rewrites the vendor
 * titles. OnUnitDestroy rolls loot for killed units, and Update respawns dead players.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Unity component that sits next to a SubZone. Awake replaces that SubZone's menu, new-player and
/// message callbacks with this class's methods.
/// </summary>
public class zone_gnat : MonoBehaviour
{
	/// <summary>
	/// Prefab instantiated once per vendor slot in CreateWalls; it must carry UtilAAZoneTrigger and
	/// UtilIcon components.
	/// </summary>
	public GameObject vendFab;
	/// <summary>
	/// Prefab for the fog object that InitScenery parents to the viewer so it moves with the
	/// camera.
	/// </summary>
	public GameObject fogfab;
	[HideInInspector]
	public GameObject fogob;
	/// <summary>
	/// Found in Start if not assigned; carries the SetupPlacer RPCs to clients.
	/// </summary>
	NetworkView thisNetView;
	/// <summary>
	/// On the server Start creates this as team 1; clients look up team 1 instead of creating it.
	/// </summary>
	public SubTeam teamGnat;
	[HideInInspector]
	public SubZone subZone;
	[HideInInspector]
	public UIMenuFrame menuFrame;
	/// <summary>
	/// Seconds a player must stay dead, counted from dieTime, before Update respawns them.
	/// </summary>
	double spawnTime = 5.0;
	/// <summary>
	/// Index 0 is kept for one fixed grid cell; the other cells draw from indices 1 to Length-1.
	/// </summary>
	public GameObject[] placerObjects = new GameObject[1];
	/// <summary>
	/// Wall prefabs, cycled by side: side pIt uses pIt % Length.
	/// </summary>
	public GameObject[] wallObjects = new GameObject[1];
	/// <summary>
	/// Seabed prefabs; InitScenery picks one per column.
	/// </summary>
	public GameObject[] botFab = new GameObject[1];
	/// <summary>
	/// Placer instances keyed by their network label (1 to 16 on the server grid).
	/// </summary>
	public Dictionary<int, GameObject> placers = new Dictionary<int, GameObject>();
	/// <summary>
	/// Prefab index per placer label, kept so OnNewPlayer can make a late joiner rebuild the same
	/// layout.
	/// </summary>
	public Dictionary<int, int> placersFabIDs = new Dictionary<int, int>();
	/// <summary>
	/// Server-only record of prefab indices already used, which the placer rolls try to avoid.
	/// </summary>
	List<int> placerIndSpawned = new List<int>();
	/// <summary>
	/// Team ID mapped to the player ID of the teammate last used as a warp target, so warps rotate
	/// between teammates.
	/// </summary>
	Dictionary<int, int> teamLastWarpedTo = new Dictionary<int, int>();

	/// <summary>
	/// One spawn point shared by every team; it stays at the origin until AddSpawnLocation is
	/// called.
	/// </summary>
	Vector3 playerSpawnLocation = Vector3.zero;
	/// <summary>
	/// Vendor label mapped to a Dictionary of material util label to the integer count required.
	/// </summary>
	public Dictionary<string, object> vendorCosts = new Dictionary<string, object>();
	/// <summary>
	/// Player ID as a string, mapped to (vendor label mapped to (material mapped to count delivered
	/// so far)). On a client, only the local player's entry is filled, from messages.
	/// </summary>
	public Dictionary<string, object> vendorCounts = new Dictionary<string, object>();
	/// <summary>
	/// Vendor label mapped to the util type label of the item that vendor produces.
	/// </summary>
	public Dictionary<string, object> vendorProduct = new Dictionary<string, object>();

	/// <summary>
	/// Requires a SubZone on the same GameObject. Hooking its callbacks in Awake means they are in
	/// place before any Start runs.
	/// </summary>
	void Awake ()
	{
		subZone = gameObject.GetComponent<SubZone>();
		subZone.openZoneMenu = delegate (GameObject inc_ob){
			OpenZoneMenu();
		};
		subZone.callbackNewPlayer = delegate (GameObject inc_ob){
			OnNewPlayer(inc_ob.GetComponent<SubPlayer>());
		};
		subZone.zoneMessageHandler = delegate (string inc_string){
			MessageHandler(inc_string);
		};
	}

	// Use this for initialization
	void Start ()
	{
		// Start. The order matters: recipes and walls must fill vendorCosts before the title
		// seeding and before the server registers the trigger loop.
		if (!thisNetView)
		{
			thisNetView = gameObject.GetComponent<NetworkView>();
		}
		// Only the server decides the random layout; clients receive it through SetupPlacer RPCs.
		if (Network.isServer)
		{
			teamGnat = MasterPlayers.ServerCreateTeam(1, "GNAT Sea-Defense",new Vector3(0.62f,0.62f,0.88f), 0);

			// Counts the cells from 1 to 16; it becomes each placer's network label.
			int posOffset = 0;
			// xx and yy each run from -2 to 1, giving a 4x4 grid.
			for (int xx=-2; xx<2; xx+=1)
			{
				for (int yy=-2; yy<2; yy+=1)
				{
					posOffset++;
					// Integer Random.Range excludes its upper bound, so the roll lands in 1 to
					// Length-1.
					int placerInd = Random.Range(1,placerObjects.Length);
					// At most two rerolls are made if the index was already used. After that a
					// repeat is accepted, so duplicates stay possible.
					if (placerIndSpawned.Contains(placerInd))
					{
						placerInd = Random.Range(1,placerObjects.Length);
					}
					if (placerIndSpawned.Contains(placerInd))
					{
						placerInd = Random.Range(1,placerObjects.Length);
					}
						// Cell (-1,-1) always gets prefab 0, whatever was rolled; its center works
						// out to (-62, 10, -62).
						if (xx == -1 && yy == -1)
						{
							placerInd = 0;
						}

					// Centers are spaced 124 apart and offset by 62, so x and z take the values
					// -186, -62, 62 and 186, symmetric about the origin.
					Vector3 tPos = (new Vector3(62f,0,62f))+(new Vector3(xx*124f,10,yy*124f));
					// Random.Range(0,8) yields 0 to 7, so the yaw is 0 to 630 degrees in 90-degree
					// steps, which is four distinct headings.
					Quaternion tRot = Trans.QuatY(90*Random.Range(0,8));

					// The server builds its copy directly, then sends the same arguments to every
					// other peer so all of them place the same prefab at the same spot and label.
					SetupPlacer(placerInd, tPos, tRot, posOffset);
					placerIndSpawned.Add(placerInd);
					thisNetView.RPC("SetupPlacer",RPCMode.Others,placerInd, tPos, tRot, posOffset);
				}
			}

			// Runs after all placers exist, so the path scan includes them.
			MasterGame.PathScan();

			// Sets up a 3x3 grid of cache spawners 150 apart, each jittered by up to 18 on x and
			// z. The i%2 term shifts z by -1, 0 or +1. For example, i=1 and j=-1 gives roughly
			// (150, 10, -149) before jitter.
			for (int i = -1; i < 2; ++i)
			{
				for (int j = -1; j < 2; ++j)
				{
					GameObject tSpawnObject = new GameObject();
					tSpawnObject.transform.parent = transform;
					tSpawnObject.transform.position = new Vector3((i*150f)+Random.Range(-18f,18f),10,(j*150f)+(i%2*1f)+Random.Range(-18f,18f));
					tSpawnObject.transform.rotation = Trans.QuatY(Random.Range(0f,360f));
					tSpawnObject.name = "cache spawner "+i+"-"+j;
					// Each spawner is configured to spawn "cache_1" units for the GNAT team, with
					// at most one unit per spawner.
					MapUnitSpawn tMapSpawn = tSpawnObject.AddComponent<MapUnitSpawn>();
					tMapSpawn.unitType = "cache_1";
					tMapSpawn.spawnTeam = teamGnat.GetID();
					tMapSpawn.spawnTime  = 162f;
					tMapSpawn.spawnAvoid = 1;
					tMapSpawn.spawnAvoidRadius = 6f;
					tMapSpawn.wallCompensateMax = 25f;
					tMapSpawn.spawnRange = new Vector3(55f,0f, 55f);
					tMapSpawn.maxUnits = 1;
					tMapSpawn.timeUntilFirstSpawn = Random.Range(2f,12f);
					tMapSpawn.lastTimeSpawned = -155f;
				}
			}
		}
		else
		{
			// Clients do not create the team; they read team 1, which the server created.
			teamGnat = MasterPlayers.GetTeam(1);
		}

		// Fixed "vend_" recipes are built on every peer, because MessageHandler needs vendorCosts
		// and vendorProduct to write titles locally. CreateWalls adds the wall vendors after
		// these.
		vendorProduct["vend_gnat_kit"] = ("gnat_kit");
		vendorCosts["vend_gnat_kit"] = new Dictionary<string, object>() { {"scrap_alloy",3}, {"spare_parts",3} };
		vendorProduct["vend_gnatm"] = ("gnatm");
		vendorCosts["vend_gnatm"] = new Dictionary<string, object>() { {"scrap_alloy",10}, {"spare_parts",5} };
		vendorProduct["vend_bfg"] = ("bfg");
		vendorCosts["vend_bfg"] = new Dictionary<string, object>() { {"scrap_alloy",27}, {"spare_parts",17} };
		vendorProduct["vend_mine"] = ("mine");
		vendorCosts["vend_mine"] = new Dictionary<string, object>() { {"scrap_alloy",1}, {"spare_parts",1} };
		vendorProduct["vend_patch_cell"] = ("patch_cell");
		vendorCosts["vend_patch_cell"] = new Dictionary<string, object>() { {"scrap_alloy",4}, {"spare_parts",1} };
		vendorProduct["vend_aramid_liner"] = ("aramid_liner");
		vendorCosts["vend_aramid_liner"] = new Dictionary<string, object>() { {"scrap_alloy",6}, {"spare_parts",6} };
		vendorProduct["vend_bar_tac"] = ("bar_tac");
		vendorCosts["vend_bar_tac"] = new Dictionary<string, object>() { {"scrap_alloy",5}, {"spare_parts",2} };
		vendorProduct["vend_alloy_plating"] = ("alloy_plating");
		vendorCosts["vend_alloy_plating"] = new Dictionary<string, object>() { {"scrap_alloy",8} };
		vendorProduct["vend_longbow_8"] = ("longbow_8");
		vendorCosts["vend_longbow_8"] = new Dictionary<string, object>() { {"scrap_alloy",4}, {"spare_parts",4} };
		vendorProduct["vend_patch_synth"] = ("patch_synth");
		vendorCosts["vend_patch_synth"] = new Dictionary<string, object>() { {"scrap_alloy",4}, {"spare_parts",2} };

		// Must come before the trigger loop below, because CreateWalls adds every wall vendor's
		// recipe to vendorCosts.
		CreateWalls();

		// Feeds MessageHandler an empty count so the local player's entry exists and every vendor
		// title starts at 0 of N.
		MessageHandler(MasterConnect.DictToJson(new Dictionary<string, object>(){
			{"act","vend_count"},
			{"count", new Dictionary<string, object>()}
		}));

		if (MasterConnect.isServer)
		{
			// Registers one trigger callback per vendor label, fixed recipes and wall vendors
			// alike, keyed by the same label the vendor's trigger uses.
			foreach(KeyValuePair<string, object> entryvc in vendorCosts)
			{
				// Runs when something enters that vendor's trigger. Only GameObjects are handled.
				subZone.callbackZoneTriggers[entryvc.Key] = delegate (object inc_ob){
					if (inc_ob is GameObject)
					{
						Utility tUtil = (inc_ob as GameObject).GetComponent<Utility>();
						Dictionary<string, object> cVendorCosts = (Dictionary<string, object>)entryvc.Value;
						// Ignored if the object has no Utility, is not a material in this recipe,
						// or has no owning player (ID below 0).
						if ((!tUtil) || (!cVendorCosts.ContainsKey(tUtil.label)) || (tUtil.GetPlayerID() < 0))
						{
							return;
						}
						// Relies on OnNewPlayer having created this player's entry.
						Dictionary<string, object> tVendorCounts = vendorCounts[tUtil.GetPlayerID().ToString()] as Dictionary<string, object>;
						if (!tVendorCounts.ContainsKey(entryvc.Key))
						{
							tVendorCounts[entryvc.Key] = new Dictionary<string, object>();
						}
						// The per-vendor map of delivered counts, created empty on first use.
						Dictionary<string, object> tVendorCountsMat = tVendorCounts[entryvc.Key] as Dictionary<string, object>;
						int tMatCount = 0;
						if (tVendorCountsMat.ContainsKey(tUtil.label))
						{
							tMatCount = (int)tVendorCountsMat[tUtil.label];
						}

						// Once a material reaches its required count, more of it is refused. The
						// return comes before DestroyMe, so the surplus item is left intact.
						if (tMatCount >= (int)cVendorCosts[tUtil.label])
						{
							return;
						}
						// For example, with the bar_tac recipe (scrap 5, parts 2), a third scrap
						// delivery raises scrap_alloy from 2 to 3.
						tVendorCountsMat[tUtil.label] = (tMatCount+1);
						tVendorCounts[entryvc.Key] = tVendorCountsMat;

						// The vendor label is sent in a message to the delivered util, then the
						// util is destroyed, which consumes the material.
						MasterUtils.SendUtilMessage(tUtil.GetID(), "AppNO", entryvc.Key);
						tUtil.DestroyMe("hit");

						//check if all materials present
						bool tIsFull = true;
						// The recipe is complete only when every material has reached its required
						// count; a missing key counts as not reached.
						foreach(KeyValuePair<string, object> entryc in cVendorCosts)
						{
							if ((!tVendorCountsMat.ContainsKey(entryc.Key)) || ((int)tVendorCountsMat[entryc.Key] < (int)entryc.Value))
							{
								tIsFull = false;
								break;
							}
						}

						// On completion, a util_pickup carrying the product label is spawned at
						// the delivered item's position for its team, and that vendor's counts
						// reset to empty so the recipe can be filled again.
						if (tIsFull)
						{
							Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"),tUtil.GetTeamID(), -1, tUtil.GetUnitID(), tUtil.transform.position, 0f, Vector3.zero, (string)vendorProduct[entryvc.Key]);

							tVendorCounts[entryvc.Key] = new Dictionary<string, object>();
						}

						// Stores the counts, then sends this player's whole vendor map (all
						// vendors, not just this one) to that player only; their MessageHandler
						// rebuilds the titles.
						vendorCounts[tUtil.GetPlayerID().ToString()] = tVendorCounts;

						Dictionary<string, object> countMessage = new Dictionary<string, object>() { {"act","vend_count"}, { "count", tVendorCounts} };
						MasterGame.SendZoneMessage(countMessage, tUtil.GetPlayerID());
					}
				};
			}
		}

		// Scenery is visual only, so a dedicated server skips it.
		if (MasterConnect.isDedicatedServer < 1)
		{
			InitScenery();
		}

		OpenZoneMenu();
	}

	//wait for team players
	void Update()
	{
		// The server checks players every 22nd update, not every frame.
		if ((Network.isServer) && (MasterTime.updates % 22 == 0))
		{
			foreach(SubPlayer bPlayer in MasterPlayers.GetPlayersReal())
			{
				// Respawns real players who have no unit, are on a team above 0, and died more
				// than spawnTime seconds ago. For example, dieTime 100 means respawn once gameTime
				// passes 105.
				if ((!bPlayer.unitScript) && (bPlayer.teamID > 0) && ((bPlayer.dieTime+spawnTime) < MasterTime.gameTime))
				{
					Vector3 spawnLocation = GetSpawnLocation(bPlayer.teamID);
					string spawnUnitType = bPlayer.unitType;
					GameObject tOb = MasterUnits.CreateUnitPrimary(bPlayer.playerID, spawnLocation, 0);
				}
			}
		}
	}

	/// <summary>
	/// Server-only setup of newly spawned units. The class ID picks the extra behaviour.
	/// </summary>
	public void OnUnitSpawn(GameObject inc_ob)
	{
		if (Network.isServer)
		{
			Unit tUnit = inc_ob.GetComponent<Unit>();
			if (tUnit.GetClassID() == "celt"){
				// Gives "celt" units an AI slot and a gnat_kit slot, plus a triggerer that fires
				// the gnat_kit slot with frequency 15 and triggerIfTarget 0.
				tUnit.slotMan.AddUtilSlot("ai_2", "");
				tUnit.slotMan.AddUtilSlot("gnat_kit", "");

				UtilSlotTriggerer slotTrigger = inc_ob.AddComponent<UtilSlotTriggerer>();
				slotTrigger.triggerFrequency = 15;
				slotTrigger.slotTypeLabel = "gnat_kit";
				slotTrigger.triggerIfTarget = 0;
			}
			if (tUnit.GetClassID() == "gnatt"){
				// For "gnatt" units, the triggerer goes on the first "ai_turret" util, not on the
				// unit, and fires javelin_5 with triggerIfTarget 1 within range 7.
				UtilSlotTriggerer slotTrigger = tUnit.GetUtils("ai_turret").First().Value.AddComponent<UtilSlotTriggerer>();
				slotTrigger.triggerIfTarget = 1;
				slotTrigger.triggerIfTargetRange = 7f;
				slotTrigger.triggerFrequency = 5;
				slotTrigger.slotTypeLabel = "javelin_5";
			}
		}
	}

	/// <summary>
	/// Server-only loot and scoring when a unit dies. Destroy mode "silent" yields nothing.
	/// GNAT-team units score points and drop class loot; "cache_1" drops prize bundles; every other
	/// destroy ends with a scrap or parts drop and a possible token.
	/// </summary>
	public void OnUnitDestroy(GameObject inc_ob)
	{
		if (MasterConnect.isServer)
		{
			Unit tUnit = inc_ob.GetComponent<Unit>();
			string tDestroyMode = tUnit.GetDestroyMode();
			if (tDestroyMode == "silent")
			{
				return;
			}
			Utility tDestroyerUtil = tUnit.GetDestroyerUtil();
			// Scoring and class loot apply only to units on the GNAT team.
			if (tUnit.GetTeamID() == teamGnat.teamID)
			{
				if (tDestroyerUtil != null)
				{
					if ((tDestroyerUtil.playerID > -1) && (tDestroyerUtil.GetPlayer() != null))
					{
						tDestroyerUtil.GetPlayer().CreditScorePoints(1);
					}
					// Requires a team ID above 1, which leaves out team 1, the GNAT team created
					// in Start.
					if (tDestroyerUtil.teamID > 1)
					{
						tDestroyerUtil.GetTeam().CreditScorePoints(1);
					}
				}

				// Loot is thrown along and against the unit's velocity so the pieces spread. Drops
				// with team -1 are created without the destroyer's team.
				if (tUnit.GetClassID() == "celt")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity(), "");
					tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity()*0.8f, "");

					tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("fission_battery"), -1, -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity()*0.2f, "");

					// Integer Range(0,33) equals 1 with chance 1 in 33; otherwise the drop is an
					// unowned gnat_kit.
					if (Random.Range(0,33) == 1)
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "stinger_3");
					}
					else
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), -1, -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "gnat_kit");
					}
			}
				if (tUnit.GetClassID() == "gnata")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -0.3f*tUnit.GetVelocity(), "");

					// 1 in 55 chance of a bonus. Range(0,3) != 1 is true for 0 and 2, so that
					// bonus is a gnat_kit two-thirds of the time and a booster one-third.
					if (Random.Range(0,55) == 11)
					{
						if (Random.Range(0,3) != 1)
						{
							tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, 0.62f*tUnit.GetVelocity(), "gnat_kit");
						}
						else
						{
							tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "booster");
						}
					}
				}
				if (tUnit.GetClassID() == "gnatm")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, 0.62f*tUnit.GetVelocity(), "patch_cube");

					// The float Random.Range is used here, so these are probability cuts: a 10%
					// bonus, then 80% patch_cell and 20% patch_synth.
					if (Random.Range(0,1f)<0.1f)
					{
						if (Random.Range(0,1f)<0.8f)
						{
							tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "patch_cell");
						}
						else
						{
							tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "patch_synth");
						}
					}
				}
				if (tUnit.GetClassID() == "gnatg")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity()*0.5f, "");

					// 5% galvos owned by the destroyer's team; otherwise an unowned patch_cube
					// pickup.
					if (Random.Range(0,1f)<0.05f)
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, 0.62f*tUnit.GetVelocity(), "galvos");
					}
					else
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), -1, -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, 0.62f*tUnit.GetVelocity(), "patch_cube");
					}
				}
				if (tUnit.GetClassID() == "gnatr")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), -1, -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity(), "");

					tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), -1, -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "patch_cube");

					// Two independent rolls, 1 in 55 for sting_6 and 1 in 111 for rpg_auto, so
					// both can drop from one kill.
					if (Random.Range(0,55) == 1)
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "sting_6");
					}
					if (Random.Range(0,111) == 1)
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "rpg_auto");
					}
				}
				if (tUnit.GetClassID() == "gnatt")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity(), "");
					tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "patch_cube");

					// 7% chance of javelin_5, thrown backwards.
					if (Random.Range(0f,1f)<0.07f)
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity(), "javelin_5");
					}
				}
				if (tUnit.GetClassID() == "gnatv")
				{
					Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "patch_cube");

					// Always one of the two: 20% ferro_oxidizer, otherwise zyna_bomb.
					if (Random.Range(0f,1f)<0.2f)
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity(), "ferro_oxidizer");
					}
					else
					{
						tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity(), "zyna_bomb");
					}
				}
			}

			// The cache check sits outside the team test, so it applies whichever team owns the
			// cache.
			if (tUnit.GetClassID() == "cache_1")
			{
				//prize
				if (Random.Range(0,4) != 1)
				{
					// Three-quarters of the time a patch_cube pickup drops, and within that case a
					// further three-quarters adds a pickup_trap pickup. The remaining quarter
					// creates a pickup_trap util owned by the cache's own team.
					Transform tPrizeUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity()*2f, "patch_cube");
					if (Random.Range(0,4) != 1)
					{
						tPrizeUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity()*2f, "pickup_trap");
					}
				}
				else
				{
					Transform tPrizeUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("pickup_trap"), tUnit.GetTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity()*2f, "patch_cube");
				}

				// Each roll that succeeds overwrites tBundle, so the last successful roll wins.
				// For example, if both the mine roll and the bfg roll succeed, the bfg is dropped.
				// A bundle is either a plain util label or JSON with PickType and Qty.
				string tBundle = "longbow_8";
				if (Random.Range(0,5) == 1)
				{
					tBundle = "zyna_bomb";
				}
				if (Random.Range(0,11) == 1)
				{
					tBundle = "{\"PickType\":\"star_seed\",\"Qty\":2}";
				}
				if (Random.Range(0,5) == 1)
				{
					tBundle = "{\"PickType\":\"mine\",\"Qty\":4}";
				}
				if (Random.Range(0,5) == 1)
				{
					tBundle = "{\"PickType\":\"bar_tac\",\"Qty\":2}";
				}
				if (Random.Range(0,22) == 1)
				{
					tBundle = "{\"PickType\":\"gnatm\",\"Qty\":1}";
				}
				if (Random.Range(0,25) == 1)
				{
					tBundle = "{\"PickType\":\"mexe_beam\",\"Qty\":1}";
				}
				if (Random.Range(0,56) == 1)
				{
					tBundle = "{\"PickType\":\"spacial_anchor\",\"Qty\":1}";
				}
				if (Random.Range(0,33) == 1)
				{
					tBundle = "{\"PickType\":\"rip_gun\",\"Qty\":1}";
				}
				if (Random.Range(0,36) == 1)
				{
					tBundle = "{\"PickType\":\"sting_3\",\"Qty\":1}";
				}
				if (Random.Range(0,46) == 1)
				{
					tBundle = "{\"PickType\":\"dual_torcan\",\"Qty\":1}";
				}
				// Range(0,107) == 2 gives a 1 in 107 chance.
				if (Random.Range(0,107) == 2)
				{
					tBundle = "{\"PickType\":\"bfg\",\"Qty\":1}";
				}
				// The first bundle is thrown backwards with up to 3.6 of random positive x and z,
				// so it separates from the second bundle.
				Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity()+new Vector3(Random.value*3.6f,0,Random.value*3.6f), tBundle);

				// The second bundle uses the same last-success-wins chain, starting from
				// patch_cell.
				tBundle = "patch_cell";
				if (Random.Range(0,8) == 1)
				{
					tBundle = "{\"PickType\":\"patch_synth\",\"Qty\":1}";
				}
				if (Random.Range(0,5) == 1)
				{
					tBundle = "{\"PickType\":\"mine\",\"Qty\":4}";
				}
				if (Random.Range(0,9) == 1)
				{
					tBundle = "{\"PickType\":\"fission_charger\",\"Qty\":1}";
				}
				if (Random.Range(0,5) == 1)
				{
					tBundle = "{\"PickType\":\"bar_sph\",\"Qty\":1}";
				}
				if (Random.Range(0,10) == 1)
				{
					tBundle = "{\"PickType\":\"gnat_kit\",\"Qty\":1}";
				}
				if (Random.Range(0,25) == 1)
				{
					tBundle = "{\"PickType\":\"mexe_beam\",\"Qty\":1}";
				}
				if (Random.Range(0,56) == 1)
				{
					tBundle = "{\"PickType\":\"ammo_freeze\",\"Qty\":1}";
				}
				if (Random.Range(0,33) == 1)
				{
					tBundle = "{\"PickType\":\"depth_charge\",\"Qty\":1}";
				}
				if (Random.Range(0,35) == 1)
				{
					tBundle = "{\"PickType\":\"cluster_flak\",\"Qty\":1}";
				}
				if (Random.Range(0,80) == 2)
				{
					tBundle = "{\"PickType\":\"timed_grenade\",\"Qty\":1}";
				}
				// Rotated 20 degrees from the first bundle and thrown forwards.
				tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y+20, tUnit.GetVelocity()+new Vector3(Random.value*3.6f,0,Random.value*3.6f), tBundle);

				// 1 in 5 chance of a third drop: aramid_liner, or alloy_plating on a further 1 in
				// 3.
				if (Random.Range(0,5) == 2)
				{
					tBundle = "{\"PickType\":\"aramid_liner\",\"Qty\":1}";
					if (Random.Range(0,3) == 2)
					{
						tBundle = "{\"PickType\":\"alloy_plating\",\"Qty\":1}";
					}
					tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y-33, tUnit.GetVelocity()+new Vector3(Random.value*-3.6f,0,Random.value*3.6f), tBundle);
				}
			}

			//scrap/parts drop
			if (Random.Range(0,3) == 0)
			{
				// One in three kills drops spare_parts along the velocity; the rest drop
				// scrap_alloy thrown back at 0.3 of the velocity. Both get up to 2 of random
				// sideways spread.
				Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("spare_parts"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, tUnit.GetVelocity()+new Vector3(Random.Range(-2f,2f),0,Random.Range(-2f,2f)), "");
			}
			else
			{
				Transform tCreatedUtil = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("scrap_alloy"), tUnit.GetDestroyerTeamID(), -1, tUnit.GetID(), inc_ob.transform.position, tUnit.transform.eulerAngles.y, -tUnit.GetVelocity()*0.3f+new Vector3(Random.Range(-2f,2f),0,Random.Range(-2f,2f)), "");
			}

			// A token goes only on official connections, for a primary unit killed by a player on
			// another team.
			if ((MasterConnect.connectOfficial == 1) && (tUnit.IsPrimary() > 0) && (tUnit.GetDestroyerTeamID() != tUnit.teamID) && (tUnit.GetDestroyerPlayerID() > -1))
			{
				MasterLogin.AwardToken(tUnit.GetDestroyerPlayerID(), "alpha",1,tUnit.GetPosition());
			}
		}
	}

	/// <summary>
	/// Creates or resets the joining player's vendor progress, then replays every placer to that
	/// player only, sending its stored prefab index, current transform and the same label.
	/// </summary>
	public void OnNewPlayer(SubPlayer player)
	{
		vendorCounts[player.playerID.ToString()] = new Dictionary<string, object>();


		foreach(int tKey in placers.Keys)
		{
			Transform cPos = placers[tKey].transform;
			int tIndex = placersFabIDs[tKey];
			thisNetView.RPC("SetupPlacer",player.netPlayer, tIndex, cPos.position, cPos.rotation, tKey);
		}
	}

	/// <summary>
	/// Parses a JSON zone message. Start calls it directly, and the SubZone callback hooked in
	/// Awake calls it for incoming messages. Messages without "act" are logged and dropped.
	/// </summary>
	public void MessageHandler(string inc_string)
	{
		Dictionary<string, object> tMsg = MasterConnect.JsonToDict(inc_string);
		if (!tMsg.ContainsKey("act"))
		{
			MasterConsole.Log("unable to handle zone message" + inc_string, 1, 0);
			return;
		}
		// A "vend_count" message holds the local player's full vendor map. It is stored under the
		// local ID and used to rewrite every vendor's title.
		if (((string)tMsg["act"] == "vend_count") && (tMsg.ContainsKey("count")))
		{
			Dictionary<string, object> tVendorCounts = tMsg["count"] as Dictionary<string, object>;
			vendorCounts[MasterPlayers.myID.ToString()] = tVendorCounts;
			foreach(KeyValuePair<string, object> entryvc in vendorCosts)
			{
				// Vendors missing from the message get an empty map, so their titles show zero
				// progress.
				if (!tVendorCounts.ContainsKey(entryvc.Key))
				{
					tVendorCounts[entryvc.Key] = new Dictionary<string, object>();
				}
				Dictionary<string, object> tVendorCountsMat = tVendorCounts[entryvc.Key] as Dictionary<string, object>;

				// The product's util script supplies the title's heading.
				Utility tUtcUtil = MasterUtils.GetUtilScript((string)vendorProduct[entryvc.Key]);
				string tQueueTitle = "Salvage intake for:\n" + tUtcUtil.GetTitle();
				Dictionary<string, object> tUtcValues = entryvc.Value as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> matEntry in tUtcValues)
				{
					Utility tMatUtil = MasterUtils.GetUtilScript(matEntry.Key);
					int tMatCount = 0;
					if (tVendorCountsMat.ContainsKey(matEntry.Key))
					{
						tMatCount = (int)tVendorCountsMat[matEntry.Key];
					}
					// For example, wall vendor "0_-3" with recipe scrap 1 and parts 2 reads
					// "Salvage intake for:" then the product title, then each material as "title
					// 0/1" and "title 0/2", one per line.
					tQueueTitle += "\n" + tMatUtil.GetTitle() + " " + tMatCount +"/"+ (int)matEntry.Value ;
				}
				// Labels with no registered net object are skipped.
				GameObject tFoundObject = NetOb.GetNetOb(entryvc.Key);
				if (tFoundObject == null)
				{
					continue;
				}
				Utility tUtil = tFoundObject.GetComponent<Utility>();
				tUtil.SetTitle(tQueueTitle);

				// The pickup component is added only once per vendor. It is typed as the product,
				// with all three pickup flags set to 0, and the object is then told it belongs to
				// team 1.
				if (!tFoundObject.GetComponent<UtilSlotPickup>())
				{
					UtilSlotPickup tPickup = tFoundObject.AddComponent<UtilSlotPickup>();
					tPickup.utilTypeName = (string)vendorProduct[entryvc.Key];
					tPickup.pickup_friendly = 0;
					tPickup.pickup_enemy = 0;
					tPickup.pickup_self = 0;
					tFoundObject.SendMessage ("OnTeamSet", 1, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	/// <summary>
	/// Runs on the server directly from Start and on clients through the RPC. The object is
	/// registered in NetOb as "otop_" plus the label, and recorded so OnNewPlayer can replay it.
	/// </summary>
	[RPC]
	public void SetupPlacer(int incObIndex, Vector3 incPos, Quaternion incRot, int incNetLabel)
	{
		GameObject tPlaceOb = (GameObject)Instantiate(placerObjects[incObIndex], incPos, incRot);
		tPlaceOb.transform.parent = transform;
		NetOb.SetNetOb("otop_"+incNetLabel, tPlaceOb);
		placersFabIDs[incNetLabel] = incObIndex;
		placers[incNetLabel] = tPlaceOb;
	}

	/// <summary>
	/// Builds four walls rotated 90 degrees apart, with 15 positions per wall (x from -7 to 7).
	/// Each position holds two wall segments and one vendor, giving 60 vendors, each with its
	/// recipe in vendorCosts.
	/// </summary>
	public void CreateWalls()
	{
		int height = 7;
		float distance = 285f;

		Dictionary<string, object> createableComps = new Dictionary<string, object>() { 
			{"gnat_kit", new Dictionary<string, object>() { {"scrap_alloy",4}, {"spare_parts",2} }},
			{"pickup_trap", new Dictionary<string, object>() { {"scrap_alloy",3} }},
			{"patch_cube", new Dictionary<string, object>() { {"scrap_alloy",2} }},
			{"vortex", new Dictionary<string, object>() { {"scrap_alloy",1}, {"spare_parts",2} }},
			{"gnatm", new Dictionary<string, object>() { {"scrap_alloy",6}, {"spare_parts",4} }},
			{"mine", new Dictionary<string, object>() { {"scrap_alloy",1}, {"spare_parts",1} }},
			{"patch_cell", new Dictionary<string, object>() { {"scrap_alloy",4}, {"spare_parts",1} }},
			{"bar_sph", new Dictionary<string, object>() { {"scrap_alloy",9} }},
		};
		// The eight recipe keys are indexed by |x|, which runs from 0 to 7. Positions mirrored
		// about the wall's center, such as x=3 and x=-3, sell the same item.
		List<string> gCKeys = createableComps.Keys.ToList();
		for (int pIt = 0; pIt < 4; pIt+=1)
		{
			GameObject tWallCont = new GameObject("wallTain"+pIt);
			tWallCont.transform.parent = transform;
			tWallCont.transform.localRotation = Trans.QuatY(pIt*90);
			//wall type
			int wallInd = pIt % wallObjects.Length;
			for (int x = -height; x < height+1; x ++ )
			{
				GameObject wallPart = (GameObject)Instantiate(wallObjects[wallInd]).gameObject;
				wallPart.Localize(tWallCont);
				// Segments sit 38 apart at distance 285; the second row is 19 further out and
				// shifted 19 along. For example, x=-7 puts segments at z=-266 and z=-247, with the
				// vendor at z=-247.
				wallPart.transform.localPosition = new Vector3(-distance, 10f, x*38);
				wallPart = (GameObject)Instantiate(wallObjects[wallInd]).gameObject;
				wallPart.Localize(tWallCont);
				wallPart.transform.localPosition = new Vector3(-distance-19f, 10f, 19f+x*38);

				//vendor for part
				int absInd = Mathf.Abs(x);
				// The label combines side and position, for example "2_-5". The same label keys
				// vendorCosts, vendorProduct, the NetOb registry and the trigger ID, which is how
				// Start's callbacks and MessageHandler find this vendor.
				string vendorLabel = pIt+"_"+x;
				vendorProduct[vendorLabel] = gCKeys[absInd];
				// The recipe dictionary is shared with createableComps rather than copied per
				// vendor.
				vendorCosts[vendorLabel] = (Dictionary<string, object>)createableComps[gCKeys[absInd]];
				GameObject vendPart = (GameObject)Instantiate(vendFab).gameObject;
				vendPart.Localize(tWallCont);
				vendPart.transform.localPosition = new Vector3(-distance, 10f, 19f+x*38);
				NetOb.SetNetOb(vendorLabel, vendPart);
				vendPart.GetComponent<UtilAAZoneTrigger>().triggerID = vendorLabel;
				vendPart.GetComponent<UtilIcon>().utilLabel = gCKeys[absInd];
			}
		}
	}
	
	/// <summary>
	/// Client-side visuals: a fog object that follows the viewer, an 11x11 field of seabed planes,
	/// and a 3x3 patch of generated terrain below them.
	/// </summary>
	public void InitScenery()
	{
		fogob = (GameObject)Instantiate(fogfab);
		fogob.transform.parent = Viewer.viewerTrans;
		fogob.transform.localPosition = Vector3.zero;

		GameObject sceneryWalls = new GameObject("scenery");
		sceneryWalls.transform.parent = transform;

		int area = 5;
		for (int x = -area; x < area+1; x++)
		{
			//bot plane choice
			int botInd = Random.Range(0,botFab.Length);
			// Integer Random.Range(-1,2) yields -1, 0 or 1, so each column sits 8 below, level
			// with, or 8 above the base depth of -88.
			float ypos = 8f*Random.Range(-1,2);
			for (int y = -area; y < area+1; y++)
			{
				GameObject botPlane = (GameObject)Instantiate(botFab[botInd]);
				botPlane.Localize(sceneryWalls.transform);
				botPlane.transform.localPosition = new Vector3(x*62f, -88f+ypos, y*62f);
				// Since y%1 is always 0, this test depends only on x. Even columns turn 45
				// degrees; in odd columns, the planes at y=±4 are flipped upside down and lowered
				// by 16.
				if (y%1 == 0 && x%2 == 0)
				{
					botPlane.transform.localRotation = Trans.QuatY(45);
				}
				else if (y == 4  || y == -4)
				{
					botPlane.transform.localRotation = Trans.QuatEul(180f,0,0);
					botPlane.transform.localPosition += new Vector3(0f,-16f,0f);
				}
				botPlane.transform.localScale = new Vector3(5f,5f,5f);
			}
		}

		Material tMat = MaterialHelper.CreateMaterialDull();
		tMat.color = new Color(0.4f,0.4f,0.5f,1f);
		// Terrain planes sit 255 apart at depth -155, each with random size and yaw. Each gets its
		// own copy of the dull material.
		for (int xx=-1; xx<=1; xx+=1){
			for (int yy=-1; yy<=1; yy+=1){
				GameObject terrainplane = new GameObject("terrain_plane");
				terrainplane.transform.parent = sceneryWalls.transform;
				terrainplane.transform.position = new Vector3(xx*255,-155f,yy*255);
				terrainplane.transform.rotation = Trans.QuatY(Random.Range(-18f,18f));
				MeshGenPlaneHex tmgph = terrainplane.AddComponent<MeshGenPlaneHex>();
				tmgph.widthSegments = 10;
				tmgph.width = Random.Range(285f,335f);
				tmgph.lengthSegments = 10;
				tmgph.length = Random.Range(285f,335f);
				tmgph.randomRadius = 5f;
				tmgph.randomAxisRatio = new Vector3(3,8,3);
				terrainplane.GetComponent<MeshRenderer>().sharedMaterial = new Material(tMat);
			}
		}
	}

	/// <summary>
	/// Holds a single point, so the last call wins.
	/// </summary>
	public void AddSpawnLocation(Vector3 inc_loc)
	{
		playerSpawnLocation = inc_loc;
	}

	/// <summary>
	/// Ignores the team ID; every team spawns at the same point.
	/// </summary>
	public Vector3 GetSpawnLocation(int inc_team_id)
	{
		return playerSpawnLocation;
	}

	/// <summary>
	/// Teleports a unit that has UnitMovement. The target is near a teammate's primary unit if the
	/// team has another player with one, otherwise a random point within ±262.
	/// </summary>
	public void TriggerTeamWarp(GameObject inc_ob)
	{
		Unit tUnit = inc_ob.GetComponent<Unit>();
		UnitMovement tUnitMovement = inc_ob.GetComponent<UnitMovement>();
		if (tUnitMovement != null)
		{
			Vector3 tPos = new Vector3(Random.Range(-262f,262f),0,Random.Range(-262f,262f));
			SubTeam tTeam = tUnit.GetTeam();
			if ((tTeam != null) && (tTeam.GetPlayerCount() > 1))
			{
				// Picks the first eligible teammate who is not the last warp target and records
				// them. For example, with teammates A and B and last target A, B is chosen. If
				// every eligible teammate is the last target, the position of the last one checked
				// is used and the record is left unchanged.
				foreach(SubPlayer tPlay in tTeam.GetPlayers())
				{
					if ((tPlay.isVirtual < 1) && (tPlay.GetPrimaryUnit() != null) && (tPlay.playerID != tUnit.playerID))
					{
						tPos = tPlay.GetPrimaryUnit().transform.position;
						if ((!teamLastWarpedTo.ContainsKey(tUnit.teamID)) || (tPlay.playerID != teamLastWarpedTo[tUnit.teamID]))
						{
							teamLastWarpedTo[tUnit.teamID] = tPlay.playerID;
							break;
						}
					}
				}
			}
			int destState = 0;
			// ii counts down from 0, so up to ten tries are made with ±10 of jitter. Results 0 and
			// 2 keep the current point. Any other result moves the point to the jittered spot, so
			// later tries jitter around it. A result of 1 sets ii to 2, which ends the loop.
			for (int ii=0;ii<1 && ii>-10;ii--)
			{
				Vector3 tDest = tPos + new Vector3(Random.Range(-10f,10f),0,Random.Range(-10f,10f));
				int tIswarpable = tUnitMovement.IsDestinationWarpable(tDest);
				if (tIswarpable == 0 || tIswarpable == 2 )
				{
					//pass
				}
				else
				{
					tPos = tDest;
					if (tIswarpable == 1)
					{
						ii = 2;
					}
				}
			}
			// If no try moved the point, the unit lands on the un-jittered target.
			tUnitMovement.TeleportTo(tPos);
		}
	}

	/// <summary>
	/// Rebuilds the zone menu, closing any open frame first. Rows are added top to bottom: title,
	/// optional Auto Join, team and class buttons, description, then two rows of enemy class
	/// buttons and a close button.
	/// </summary>
	public void OpenZoneMenu()
	{
		if (menuFrame != null)
		{
			menuFrame.Close();
		}

		menuFrame = UIMenuFrame.CreateFrame("MenuZone"+subZone, 1);
		menuFrame.gridWidth += 180f;

		UIMenuItem tTitle = menuFrame.CreateMenuItem(UITypes.CONTROL);
		tTitle.SetSelected(-2);
		tTitle.createBg = 0;
		tTitle.gridHeight = 1f;
		tTitle.SetText(subZone.title);
		tTitle.SetTextColor(subZone.color);
		menuFrame.AddItemBottom(tTitle);

		SubTeam tMyTeam = MasterPlayers.GetMyTeam();
		// With no team or a team ID below 1, the auto-join team replaces tMyTeam, so the colors
		// below use that team.
		if ((tMyTeam == null) || (tMyTeam.GetID() < 1))
		{
			tMyTeam = MasterPlayers.GetTeam(subZone.GetAutoJoinTeam(null));
			UIMenuItem tAutoTeam = menuFrame.CreateMenuItem(UITypes.MENUBUTTON);
			tAutoTeam.bgColors[0] = Color.Lerp(tMyTeam.GetColor(),Color.grey,0.38f);
			tAutoTeam.bgColors[1] = tMyTeam.GetColor();
			tAutoTeam.SetText("Auto Join");
			tAutoTeam.callbackPress = delegate (object inc_str){
				MasterPlayers.MakeTeamRequestAuto();
				UIMenuFrame.CloseFrames();
			};
			menuFrame.AddItemBottom(tAutoTeam);
			menuFrame.SetSelectedItem(tAutoTeam,1);
		}

		//team
		UIMenuItem tChangeTeam = menuFrame.CreateMenuItem(UITypes.MENUBUTTON);
		tChangeTeam.gridWidth = 0.5f;
		tChangeTeam.SetText("Choose Team");
		tChangeTeam.callbackPress = delegate (object inc_str){
			MenuTeam.Open();
		};
		menuFrame.AddItemBottom(tChangeTeam);

		//class
		UnitClass tMyClass = MasterPlayers.GetMyClass();
		UIMenuItem tChangeClass = menuFrame.CreateMenuItem(UITypes.MENUBUTTON);
		tChangeClass.gridWidth = 0.5f;
		tChangeClass.gridX = 0.5f;
		// Shares the team button's row, filling its right half.
		tChangeClass.gridY = tChangeTeam.gridY;
		tChangeClass.SetText("Choose Submarine");
		tChangeClass.SetTextColor(Color.Lerp(tMyTeam.GetColor(),Color.white,0.38f));
		tChangeClass.callbackPress = delegate (object inc_str){
			// The server opens the class menu with -2; clients open it with the auto-join team ID.
			if (MasterConnect.IsServer())
			{
				MenuClass.Open(-2);
			}
			else
			{
				MenuClass.Open(subZone.GetAutoJoinTeam(null));
			}
		};
		tChangeClass.Refresh();
		if ((tMyClass != null) && (tMyClass.GetModelFab() != null))
		{
			GameObject modelFab = (GameObject)Instantiate(tMyClass.GetModelFab());
			modelFab.SendMessage("SetTeam", MasterPlayers.GetMyTeamID(), SendMessageOptions.DontRequireReceiver);

			tChangeClass.AddContent(modelFab);
			// The current class model is placed inside the button, offset by a fraction of the
			// button width.
			modelFab.transform.localPosition = tChangeClass.GetLocalCenter()+new Vector3(0.05f*tChangeClass.GetWidth()-2.4f,0,-1f);
			modelFab.transform.localScale = Vector3.one;
			modelFab.transform.localRotation = Trans.QuatEul(270,0,0);
		}

		UIMenuItem tDescriptionText = menuFrame.CreateMenuItem(UITypes.CONTROL);
		tDescriptionText.SetSelected(-2);
		tDescriptionText.createBg = 0;
		tDescriptionText.gridHeight = 2f;
		menuFrame.AddItemBottom(tDescriptionText);
		tDescriptionText.SetText(subZone.description);

		UIMenuItem tCapturePoints = menuFrame.CreateMenuItem(UITypes.CONTROL);
		tCapturePoints.SetSelected(-2);
		tCapturePoints.createBg = 0;
		tCapturePoints.gridHeight = 0.5f;
		menuFrame.AddItemBottom(tCapturePoints);
		tCapturePoints.SetText("Infected GNAT Enemies:");
		tCapturePoints.SetTextAnchor(TextAnchor.MiddleLeft);
		tCapturePoints.SetTextColor(MenuMain.colorClose);

		int tCounter = -1;
		UIMenuItem tLastMenuItem = null;
		// Each button in a row is a quarter wide. The first button, added with AddItemBottom,
		// starts the row; the others copy its gridY and attach through SetMenuFrame at gridX steps
		// of 0.25.
		List<string> gotclasslist = new List<string>() { "gnata","gnatr","gnatm","gnatg"};
		foreach( string tClassLabel in gotclasslist)
		{
			tCounter++;

			UnitClass gotClass = MasterUnits.GetClass(tClassLabel);
			UIMenuItem tMenuItem = menuFrame.CreateMenuItem(UITypes.MENUBUTTON);
			tMenuItem.gridHeight = 2f;
			tMenuItem.gridWidth = 0.25f;
			tMenuItem.gridX = tCounter*0.25f;
			string tShipName = gotClass.GetName();
			tMenuItem.SetText(tShipName);
			tMenuItem.SetTextAnchor(TextAnchor.LowerCenter);
			tMenuItem.SetTextColor(subZone.color);
			tMenuItem.callbackPress = delegate (object inc_str){
				// Opens the class view under the GNAT team's ID.
				MenuClass.OpenClass(gotClass, teamGnat.GetID(), null);
			};
			tMenuItem.bgColors[0] = new Color(0.1f,0.1f,0.1f,0);

			if (tCounter == 0)
			{
				menuFrame.AddItemBottom(tMenuItem);
			}
			else
			{
				tMenuItem.gridY = tLastMenuItem.gridY;
				tMenuItem.SetMenuFrame(menuFrame);
			}
			GameObject tClassModel = gotClass.GetModelFab();
			if (tClassModel != null)
			{
				GameObject modelFab = (GameObject)Instantiate(tClassModel);
				// Preview models are colored as team 1.
				modelFab.SendMessage("SetTeam", 1, SendMessageOptions.DontRequireReceiver);

				tMenuItem.AddContent(modelFab);
				modelFab.transform.localPosition = tMenuItem.GetLocalCenter()+new Vector3(0f,1.3f,-1f);
				modelFab.transform.localScale = new Vector3(1.38f,1.38f,1.38f);
				modelFab.transform.localRotation = Trans.QuatEul(270,0,0);
			}
			tLastMenuItem = tMenuItem;
		}
		// The second row repeats the same layout for the remaining four classes.
		gotclasslist = new List<string>() { "gnatt","gnatv","celt","cache_1"};
		tCounter = -1;
		foreach( string tClassLabel in gotclasslist)
		{
			tCounter++;

			UnitClass gotClass = MasterUnits.GetClass(tClassLabel);
			UIMenuItem tMenuItem = menuFrame.CreateMenuItem(UITypes.MENUBUTTON);
			tMenuItem.gridHeight = 2f;
			tMenuItem.gridWidth = 0.25f;
			tMenuItem.gridX = tCounter*0.25f;
			string tShipName = gotClass.GetName();
			tMenuItem.SetText(tShipName);
			tMenuItem.SetTextAnchor(TextAnchor.LowerCenter);
			tMenuItem.SetTextColor(subZone.color);
			tMenuItem.callbackPress = delegate (object inc_str){
				MenuClass.OpenClass(gotClass, teamGnat.GetID(), null);
			};
			tMenuItem.bgColors[0] = new Color(0.1f,0.1f,0.1f,0);

			if (tCounter == 0)
			{
				menuFrame.AddItemBottom(tMenuItem);
			}
			else
			{
				tMenuItem.gridY = tLastMenuItem.gridY;
				tMenuItem.SetMenuFrame(menuFrame);
			}
			GameObject tClassModel = gotClass.GetModelFab();
			if (tClassModel != null)
			{
				GameObject modelFab = (GameObject)Instantiate(tClassModel);
				modelFab.SendMessage("SetTeam", 1, SendMessageOptions.DontRequireReceiver);

				tMenuItem.AddContent(modelFab);
				modelFab.transform.localPosition = tMenuItem.GetLocalCenter()+new Vector3(0f,1.3f,-1f);
				modelFab.transform.localScale = new Vector3(1.38f,1.38f,1.38f);
				modelFab.transform.localRotation = Trans.QuatEul(270,0,0);
			}
			tLastMenuItem = tMenuItem;
		}


		UIMenuItem tClose = menuFrame.CreateMenuItem(UITypes.MENUBUTTON);
		tClose.SetText("Close Menu");

		tClose.callbackPress = delegate (object inc_str){
			// Closes whichever frame is currently stored in menuFrame.
			menuFrame.Close();
		};
		tClose.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(tClose);
	}
}
