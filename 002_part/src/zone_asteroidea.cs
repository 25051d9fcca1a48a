/*
 * Runs the asteroid zone of a networked Unity match. The server builds the teams and a set of
 * timed unit spawners, respawns players, and turns unit deaths into splitting rocks, item drops
 * and tokens, while every peer rebuilds the same walls and scenery from one shared seed. Awake
 * hooks the zone's SubZone callbacks. Start has the server prepare a round, which clears units and
 * utils and then picks a seed; ServerCreateObstacles applies that seed locally and sends it to the
 * other peers by RPC, and OnNewPlayer resends it to late joiners. OnMapLoaded defines the tuned
 * NPC classes before InitServer places the spawners that use them, and OpenZoneMenu rebuilds the
 * zone's info and team menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class zone_asteroidea : MonoBehaviour 
{
	/// <summary>
	/// Sand-like base tint, which Awake sets again to the same value. InitScenery copies it onto
	/// the terrain material when it has to create one, and the NPC class labels in the menu are
	/// drawn in it.
	/// </summary>
	[HideInInspector]
	public Color color = new Color(0.94f, 0.89f, 0.682f, 1.0f);

	/// <summary>
	/// All three teams are filled at runtime. On the server, InitServer creates Rock and Stars and
	/// makes teamClams the same object as teamRocks; clients only look up Rock and Stars by name.
	/// </summary>
	public SubTeam teamClams;
	public SubTeam teamStars;
	public SubTeam teamRocks; // npc asteroids

	/// <summary>
	/// Fetched in Awake from the same GameObject. Its callbacks are wired there, and its title,
	/// description, colour and auto-join team feed the menu.
	/// </summary>
	public SubZone subZone;

	/// <summary>
	/// fogfab is the prefab that InitScenery instances. fogob holds the live instance, parented to
	/// the viewer transform, and OnUnitDestroy recolours its particles when a star_penta dies.
	/// </summary>
	public GameObject fogfab;
	public GameObject fogob;
	[HideInInspector]
	public GameObject sceneOb;
	/// <summary>
	/// Prefab used for every visible pillar chunk, boulder, floor rock, top rock and boundary
	/// block; crystalFabs supplies one randomly chosen crystal per floor grid cell.
	/// </summary>
	public GameObject wallFab;
	public GameObject[] crystalFabs;
	[HideInInspector]
	public GameObject areasOb;
	[HideInInspector]
	public Transform areasTrans;

	/// <summary>
	/// Set by CreateObstacles before any random draw there, so passing this value back into
	/// CreateObstacles rebuilds the same layout.
	/// </summary>
	[HideInInspector]
	public int seedOrig = -1; // seed shared with all clients to sync obstacles
	[HideInInspector]
	public float mapScale = 1.0f;
	[HideInInspector]
	public float roundScoreWin = 555.0f;
	/// <summary>
	/// Re-entry guard for PrepareRound: 1 while it is clearing and rebuilding, 0 otherwise.
	/// </summary>
	[HideInInspector]
	public int roundPreparing = 0;
	/// <summary>
	/// Game time at which the current round was prepared; it is sent with the seed in every
	/// CreateObstacles RPC so clients store the same value.
	/// </summary>
	[HideInInspector]
	public double roundStartTime = -1;
	/// <summary>
	/// Game time a dead player waits before Update creates a new primary unit; with dieTime 100.0
	/// the respawn becomes possible once gameTime passes 105.01.
	/// </summary>
	private double spawnDelay = 5.01;
	public Material terrainMat;

	public UIMenuFrame menuFrame;

	/// <summary>
	/// Maps a team ID to the player ID of the teammate last chosen as a spawn anchor by
	/// GetPlayerSpawnPoint. This lets consecutive respawns on one team avoid picking the same
	/// teammate twice in a row when another is available.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, int> teamPlayerLastSpawned = new System.Collections.Generic.Dictionary<int, int>();

	/// <summary>
	/// The single star_penta spawner made in InitServer, kept here so the quad destructors can move
	/// it and call TrySpawn.
	/// </summary>
	public MapUnitSpawn bigStarSpawner;

	/// <summary>
	/// Runs before Start: resets the colour and hooks the SubZone callbacks, so menu requests
	/// reopen this zone's menu and each new player object reaches OnNewPlayer as its SubPlayer.
	/// </summary>
	public void Awake()
	{
		color = new Color(0.94f, 0.89f, 0.682f, 1.0f);
		
		subZone = gameObject.GetComponent<SubZone>();
		subZone.openZoneMenu = (inc_ob) => {
			OpenZoneMenu();
		};
		subZone.callbackNewPlayer = (inc_ob) => {
			OnNewPlayer(inc_ob.GetComponent<SubPlayer>());
		};
	}

	/// <summary>
	/// Only the server prepares a round, which also sends the obstacle seed to clients; every peer,
	/// server included, opens the zone menu.
	/// </summary>
	public void Start()
	{
		if(Network.isServer) {
			PrepareRound();
		}
		OpenZoneMenu();
	}

	public void Update()
	{
		if(Network.isServer && Time.frameCount % 59 == 0) { // check for new player spawns infrequently
			// A player gets a new primary unit only when they have none, are on a real team (ID
			// above 0) and their death time plus spawnDelay is in the past. The position comes
			// from GetPlayerSpawnPoint.
			foreach(SubPlayer spPlayer in MasterPlayers.GetPlayersListReal()) {
				if(!spPlayer.unitScript && spPlayer.teamID > 0 && spPlayer.dieTime + spawnDelay < MasterTime.gameTime) {
					MasterUnits.CreateUnitPrimary(spPlayer.playerID, GetPlayerSpawnPoint(spPlayer.playerID));
				}
			}
		}
	}

	/// <summary>
	/// Runs on every peer so each has the same NPC class definitions. Each block copies a playable
	/// class under an _npc name, makes it unselectable, scales down thrustRating, sets a 0.2 zyna
	/// resistance and renames it. All but the vagyr copy also get a fixed hull. The spawners in
	/// InitServer refer to these names, so this must run before InitServer.
	/// </summary>
	public void OnMapLoaded()
	{
		UnitClass flemingClass = MasterUnits.CreateUnitClassCopy("fleming_npc", "fleming");
		flemingClass.SetSelectable(0);
		flemingClass.thrustRating = flemingClass.thrustRating * 0.7f;
		flemingClass.resistances["zyna"] = 0.2f;
		flemingClass.maxHull = 40.0f;
		flemingClass.SetName("Demgon Fleming");
		// Gives the fleming copy an ai_1 util with a JSON parameter block naming the sword slot
		// and a 2.62 trigger range.
		flemingClass.AddUtil("ai_1", "{\"ParamTrig\":{\"SlotTrigLabel\":\"sword\",\"SlotTrigRange\":2.62}}");
		UnitClass crymClass = MasterUnits.CreateUnitClassCopy("crymzyn_npc", "crymzyn");
		crymClass.SetSelectable(0);
		crymClass.thrustRating = crymClass.thrustRating * 0.75f;
		// The crymzyn, demolith, waspring and vagyr copies also charge faster, at 1.5x, 1.5x, 1.8x
		// and 1.8x of the base chargeRate.
		crymClass.chargeRate = crymClass.chargeRate * 1.5f;
		crymClass.resistances["zyna"] = 0.2f;
		crymClass.maxHull = 75.0f;
		crymClass.SetName("Demgon Crymzyn");
		UnitClass demClass = MasterUnits.CreateUnitClassCopy("demolith_npc", "demolith");
		demClass.SetSelectable(0);
		demClass.thrustRating = demClass.thrustRating * 0.62f;
		demClass.chargeRate = demClass.chargeRate * 1.5f;
		demClass.resistances["zyna"] = 0.2f;
		demClass.maxHull = 85.0f;
		demClass.SetName("Demgon Demolith");
		UnitClass wsClass = MasterUnits.CreateUnitClassCopy("waspring_npc", "waspring");
		wsClass.SetSelectable(0);
		wsClass.thrustRating = wsClass.thrustRating * 0.9f;
		wsClass.chargeRate = wsClass.chargeRate * 1.8f;
		wsClass.resistances["zyna"] = 0.2f;
		wsClass.SetName("Demgon Waspring");
		wsClass.maxHull = 125.0f;
		UnitClass vaClass = MasterUnits.CreateUnitClassCopy("vagyr_npc", "vagyr");
		vaClass.SetSelectable(0);
		vaClass.thrustRating = vaClass.thrustRating * 0.8f;
		vaClass.chargeRate = vaClass.chargeRate * 1.8f;
		vaClass.resistances["zyna"] = 0.2f;
		// The vagyr copy drops its inherited utils and gets only the two patches and ai_healer;
		// its hull stays at the base class value.
		vaClass.ClearUtils();
		vaClass.AddUtil("patch_rib");
		vaClass.AddUtil("patch_burst");
		vaClass.AddUtil("ai_healer");
		vaClass.SetName("Vagyr Demgon");

		// The server creates teams and spawners; clients only need references to the two teams,
		// found by the names InitServer gives them.
		if(Network.isServer) {
			InitServer();
		} else { // client
			teamRocks = MasterPlayers.GetTeam("Rock");
			teamStars = MasterPlayers.GetTeam("Stars");
		}
	}

	/// <summary>
	/// Handles any unit's death. On the server it splits medium rocks and mother lodes into new
	/// units, then drops class-specific pickups and awards tokens unless the killer is on the
	/// Rock/Clams or Stars team. On every peer, a star_penta death recolours the fog particles.
	/// </summary>
	public void OnUnitDestroy(GameObject inc_ob)
	{
		Unit incUnit = inc_ob.GetComponent<Unit>();
		if(Network.isServer) {
			// Yaw in degrees. Angles are turned into planar directions as (cos a, 0, sin a), so 0
			// gives +X and 90 gives +Z.
			float destEuY = incUnit.transform.eulerAngles.y;
			if(incUnit.GetClassID() == "zynasteroid_m") {
				// A zynanthium util is thrown at yaw + 120 with speed 2, plus twice the rock's
				// velocity; a rock at yaw 0 standing still sends it along (cos 120, 0, sin 120) *
				// 2 = (-1, 0, 1.73).
				Transform newUtilTrans = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("zynanthium"), -1, -1, incUnit.GetID(), inc_ob.transform.position, destEuY + 120.0f, new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 120.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 120.0f))) * 2.0f + incUnit.GetVelocity() * 2.0f);
				// Points at yaw + 180. The replacement small rock is pushed along it at 5 and the
				// second new unit the opposite way, so the fragments separate.
				Vector3 destUnitPushDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
				// replace destroyed zynM unit with a small one
				GameObject newUnitM = MasterUnits.CreateUnit(teamRocks.GetID(), -1, "zynasteroid_s", inc_ob.transform.position, destEuY);
				newUnitM.GetComponent<UnitMovement>().ApplyVelocity(destUnitPushDir * 5.0f);
				// chance to spawn star unit
				if(Random.Range(0, 5 + teamStars.GetUnitCountClass("zynasteroid_g")) < 2) {
					// Integer Random.Range excludes its upper bound, so this branch runs with
					// chance 2 in (5 + existing stars): 40% with no zynasteroid_g alive, 20% with
					// five. New stars get rarer as they accumulate.
					GameObject newUnit2 = MasterUnits.CreateUnit(teamStars.GetID(), -1, "zynasteroid_g", inc_ob.transform.position, destEuY + 120.0f);
					newUnit2.GetComponent<UnitMovement>().ApplyVelocity(-destUnitPushDir * 2.618f);
				} else {
					GameObject newUnit2 = MasterUnits.CreateUnit(teamRocks.GetID(), -1, "zynasteroid_s", inc_ob.transform.position, destEuY + 120.0f);
					newUnit2.GetComponent<UnitMovement>().ApplyVelocity(-destUnitPushDir * 4.0f);
				}
				// util pickup spawn
				if(Random.Range(0, 4) == 0) {
					// Reached on a 1 in 4 roll. Each later check overwrites the earlier choice, so
					// the last items win whenever their roll hits, and patch_cube remains only if
					// every roll misses.
					string utilPickChoice = "patch_cube";
					if(Random.Range(0, 4) > 2) { utilPickChoice = "zynanthium"; }
					if(Random.Range(0, 12) == 4) { utilPickChoice = "patch_cell"; }
					if(Random.Range(0, 5) == 2) { utilPickChoice = "zyna_bomb"; }
					if(Random.Range(0, 6) == 1) { utilPickChoice = "star_seed"; }
					if(Random.Range(0, 6) == 1) { utilPickChoice = "fission_charger"; }
					if(Random.Range(0, 6) == 1) { utilPickChoice = "fission_battery"; }
					if(Random.Range(0, 8) == 1) { utilPickChoice = "vortex"; }
					if(Random.Range(0, 14) == 1) { utilPickChoice = "mine"; }
					if(Random.Range(0, 19) == 1) { utilPickChoice = "bar_sph"; }
					// The pickup is credited to the destroyer unit ID with -1 in the team
					// argument, and drifts at 0.582 of the rock's velocity.
					Transform newPU2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), -1, -1, incUnit.GetDestroyerUnitID(), inc_ob.transform.position, destEuY - 40.0f, incUnit.GetVelocity() * 0.582f, utilPickChoice);
				}
			}
			if(incUnit.GetClassID() == "zynasteroid_ml") {
				// Ten zynanthium utils fanned out every 36 degrees, starting 2.6 units from the
				// centre and moving outward at 4.
				for(int i = 10, n = 0; n < i; n++) {
					float arcAng = n * (360.0f / i);
					Vector3 arcDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + arcAng)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + arcAng)));
					Transform newUtilTrans = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("zynanthium"), -1, -1, incUnit.GetID(), inc_ob.transform.position + arcDir * 2.6f, destEuY + arcAng, arcDir * 4.0f);
				}
				// replace destroyed mother lode unit
				Vector3 destUnitPushDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
				GameObject newUnitM = MasterUnits.CreateUnit(teamRocks.GetID(), -1, "zynasteroid_s", inc_ob.transform.position, destEuY);
				newUnitM.GetComponent<UnitMovement>().ApplyVelocity(destUnitPushDir * 5.0f);
				// Unlike the medium rock, a mother lode always adds a star rock while fewer than
				// 15 exist.
				if(teamStars.GetUnitCountClass("zynasteroid_g") < 15) {
					GameObject newUnit2 = MasterUnits.CreateUnit(teamStars.GetID(), -1, "zynasteroid_g", inc_ob.transform.position, destEuY + 120.0f);
					newUnit2.GetComponent<UnitMovement>().ApplyVelocity(-destUnitPushDir * 0.618f);
				}
				// util pickup spawn
				string utilPickChoice = "{\"PickType\":\"patch_cube\",\"Qty\":4}";
				// The default set just above is four patch cubes as a JSON pick description. Each
				// roll below may overwrite it; some later choices are plain names and some are
				// JSON with a Qty.
				if(Random.Range(0, 15) < 2) { utilPickChoice = "zyna_spear"; }
				if(Random.Range(0, 15) < 2) { utilPickChoice = "zyna_spike"; }
				if(Random.Range(0, 15) < 2) { utilPickChoice = "zyna_shells"; }
				if(Random.Range(0, 15) < 2) { utilPickChoice = "zyna_spray"; }
				if(Random.Range(0, 15) < 2) { utilPickChoice = "zyna_syringe"; }
				if(Random.Range(0, 8) == 2) { utilPickChoice = "alloy_plating"; }
				if(Random.Range(0, 6) == 2) { utilPickChoice = "patch_synth"; }
				if(Random.Range(0, 9) == 2) { utilPickChoice = "patch_burst"; }
				if(Random.Range(0, 5) == 4) { utilPickChoice = "patch_cell"; }
				if(Random.Range(0, 9) == 4) { utilPickChoice = "mexibeam"; }
				// This 2 in 5 roll for two bombs sits late in the chain, so it overrides every
				// earlier choice whenever it hits.
				if(Random.Range(0, 5) > 2) { utilPickChoice = "{\"PickType\":\"zyna_bomb\",\"Qty\":2}"; }
				if(Random.Range(0, 6) == 1) { utilPickChoice = "{\"PickType\":\"star_seed\",\"Qty\":2}"; }
				if(Random.Range(0, 6) == 1) { utilPickChoice = "fission_charger"; }
				if(Random.Range(0, 6) == 1) { utilPickChoice = "{\"PickType\":\"fission_battery\",\"Qty\":2}"; }
				if(Random.Range(0, 9) == 1) { utilPickChoice = "spacial_anchor"; }
				// The drop appears within 1 unit of the centre on X and Z.
				Transform newPU3 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), -1, -1, incUnit.GetDestroyerUnitID(), inc_ob.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f)), destEuY, incUnit.GetVelocity() * 0.582f, utilPickChoice);
			}			
			// if not destroyed by same team star or clama
			if(incUnit.GetDestroyerTeamID() != teamClams.GetID() && incUnit.GetDestroyerTeamID() != teamStars.GetID()) {
				// InitServer makes teamClams the same team as teamRocks, so kills by Rock units or
				// Stars units skip this whole block: no drops and no tokens.
				if(incUnit.GetClassID() == "zynasteroid_s") {
					// Small rocks always leave zynanthium moving at 1.618x the rock's velocity,
					// plus a 1 in 4 chance of a pickup.
					Transform newUtilTrans = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("zynanthium"), -1, -1, incUnit.GetID(), inc_ob.transform.position, destEuY + 120.0f, incUnit.GetVelocity() * 1.618f);
					if(Random.Range(0, 4) == 0) {
						string utilPickChoice = "patch_cube";
						if(Random.Range(0, 8) == 4) { utilPickChoice = "patch_cell"; } //uncommon
						if(Random.Range(0, 9) == 1) { utilPickChoice = "fission_charger"; } //uncommon
						if(Random.Range(0, 6) == 1) { utilPickChoice = "fission_battery"; } //uncommon
						if(Random.Range(0, 21) == 1) { utilPickChoice = "vortex"; } //rare
						if(Random.Range(0, 18) == 1) { utilPickChoice = "mine"; } //rare
						if(Random.Range(0, 55) == 1) { utilPickChoice = "star_seed"; } //rare
						// Unlike the medium-rock pickup, this one is given the destroyer's team
						// and moves against the rock's velocity.
						Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetDestroyerUnitID(), inc_ob.transform.position, destEuY - 10.0f, incUnit.GetVelocity() * -0.582f, utilPickChoice);
					}
				}
				if(incUnit.GetClassID() == "zynasteroid_g") { // star rocks
					string utilPickChoice = "zynanthium";
					// The first three rolls hit most of the time (4/5, 15/16, 4/5), so without a
					// rarer hit later the result is usually zyna_bomb; zynanthium survives only if
					// all three miss.
					if(Random.Range(0, 5) > 0) { utilPickChoice = "patch_cube"; } //common
					if(Random.Range(0, 16) > 0) { utilPickChoice = "patch_cell"; } //common
					if(Random.Range(0, 5) > 0) { utilPickChoice = "zyna_bomb"; } //common
					if(Random.Range(0, 6) == 1) { utilPickChoice = "star_seed"; } //uncommon
					if(Random.Range(0, 6) == 1) { utilPickChoice = "gnat_kit"; } //rare
					if(Random.Range(0, 66) == 1) { utilPickChoice = "sting_6"; } //rare
					if(Random.Range(0, 77) == 1) { utilPickChoice = "battle_rocket"; } //rare
					if(Random.Range(0, 9) == 1) { utilPickChoice = "vortex"; } //rare
					if(Random.Range(0, 32) == 1) { utilPickChoice = "longbow_8"; } //rare
					if(Random.Range(0, 14) == 1) { utilPickChoice = "mine"; } //rare
					if(Random.Range(0, 19) == 1) { utilPickChoice = "bar_tac"; } //rare
					if(Random.Range(0, 19) == 1) { utilPickChoice = "repulse_wave"; } //rare
					if(Random.Range(0, 80) == 1) { utilPickChoice = "cloak"; } //rare
					if(Random.Range(0, 24) == 1) { utilPickChoice = "patch_synth"; } //rare
					if(Random.Range(0, 39) == 1) { utilPickChoice = "patch_rib"; } //rare
					if(Random.Range(0, 45) == 1) { utilPickChoice = "patch_burst"; } //rare
					if(Random.Range(0, 25) == 1) { utilPickChoice = "star_seed_petal"; } //rare
					if(Random.Range(0, 25) == 1) { utilPickChoice = "mexibeam"; } //rare
					// A star rock always yields one pickup and one zynanthium, thrown in opposite
					// senses along its velocity (0.382 and -0.62).
					Transform newPU2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetDestroyerUnitID(), inc_ob.transform.position, destEuY, incUnit.GetVelocity() * 0.382f, utilPickChoice);
					Transform newUtilTrans = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("zynanthium"), incUnit.GetDestroyerTeamID(), -1, -1, inc_ob.transform.position, destEuY, incUnit.GetVelocity() * -0.62f);
				}
				if(incUnit.GetClassID() == "star_quad") { // octos
					// Quads default to two bombs, but patch_cell then hits 15/16 and patch_synth
					// 3/5, so patch_synth is the most common result.
					string utilPickChoice = "{\"PickType\":\"zyna_bomb\",\"Qty\":2}";
					if(Random.Range(0, 16) > 0) { utilPickChoice = "patch_cell"; } //common
					if(Random.Range(0, 5) > 1) { utilPickChoice = "patch_synth"; } //common
					if(Random.Range(0, 9) == 1) { utilPickChoice = "{\"PickType\":\"star_seed\",\"Qty\":5}"; } //uncommon
					if(Random.Range(0, 19) == 1) { utilPickChoice = "repulse_wave"; } //rare
					if(Random.Range(0, 77) == 1) { utilPickChoice = "cloak"; } //rare
					if(Random.Range(0, 24) == 1) { utilPickChoice = "patch_synth"; } //rare
					if(Random.Range(0, 45) == 1) { utilPickChoice = "patch_burst"; } //rare
					if(Random.Range(0, 25) == 1) { utilPickChoice = "star_seed_petal"; } //rare
					if(Random.Range(0, 25) == 1) { utilPickChoice = "ferro_oxidizer"; } //rare
					if(Random.Range(0, 16) == 1) { utilPickChoice = "turreta"; } //rare
					if(Random.Range(0, 20) == 1) { utilPickChoice = "{\"PickType\":\"bar_tac\",\"Qty\":3}"; } //rare
					Transform newPU2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetDestroyerUnitID(), inc_ob.transform.position, destEuY, incUnit.GetVelocity() * 0.382f, utilPickChoice);
					// Besides the rolled pickup, a quad always drops an aramid_liner moving
					// against its velocity.
					Transform newPU3 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetDestroyerUnitID(), inc_ob.transform.position, destEuY, incUnit.GetVelocity() * -0.622f, "aramid_liner");
				}
				if(incUnit.GetClassID() == "clamo") { // npc clamo
					// A 1 in 15 spike; otherwise a patch cube plus a 1 in 50 chance of a pearl.
					if(Random.Range(0, 15) == 1) {
						Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetID(), incUnit.transform.position, Random.Range(0.0f, 360.0f), incUnit.GetVelocity() * 0.8f, "zyna_spike");
					} else {
						Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetID(), incUnit.transform.position, Random.Range(0.0f, 360.0f), incUnit.GetVelocity() * 0.8f, "patch_cube");
						if(Random.Range(0, 50) == 1) {
							Transform newPU2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), incUnit.GetDestroyerTeamID(), -1, incUnit.GetID(), incUnit.transform.position, Random.Range(0.0f, 360.0f), incUnit.GetVelocity() * 0.8f, "pearl");
						}
					}
				}
				// attribute tokens:
				if(MasterConnect.connectOfficial == 1) {
					// Only runs when MasterConnect.connectOfficial is 1. Killing another team's
					// primary unit earns alpha 1 for the destroying player, and only when a player
					// ID is known (above -1).
					if(incUnit.IsPrimary() > 0 && incUnit.GetDestroyerTeamID() != incUnit.teamID && incUnit.GetDestroyerPlayerID() > -1) {
						MasterLogin.AwardToken(incUnit.GetDestroyerPlayerID(), "alpha", 1, incUnit.GetPosition()); // Alpha 1
					}
					if(incUnit.GetClassID() == "crymzyn_npc" || incUnit.GetClassID() == "demolith_npc") {
						MasterLogin.AwardToken(incUnit.GetDestroyerPlayerID(), "dem", 1, incUnit.GetPosition()); // Dem 1
					}
					// A star_penta matches both this check and the one below, so it earns dem 2
					// and alpha 1.
					if(incUnit.GetClassID() == "star_penta" || incUnit.GetClassID() == "waspring_npc") {
						MasterLogin.AwardToken(incUnit.GetDestroyerPlayerID(), "dem", 2, incUnit.GetPosition()); // Dem 2
					}
					if(incUnit.GetClassID() == "star_quad" || incUnit.GetClassID() == "star_penta") {
						MasterLogin.AwardToken(incUnit.GetDestroyerPlayerID(), "alpha", 1, incUnit.GetPosition()); // Alpha 1
					}
				}
			}
		}
		// fogob is set by InitScenery, which returns early on a pure server, so this recolouring
		// happens where scenery was built.
		if(incUnit.GetClassID() == "star_penta" && fogob != null) {
			// this should change fog color slightly
			foreach(ParticleSystem newOb in fogob.GetComponentsInChildren<ParticleSystem>()) {
				// GetParticles copies at most the array's length and returns how many it copied;
				// only that many are recoloured and written back with SetParticles.
				ParticleSystem.Particle[] newParticles = new ParticleSystem.Particle[newOb.particleCount + 1];
				int length = newOb.GetParticles(newParticles);
				int i = 0;
				for(int n = 0; n < length; n++) {
					newParticles[n].startColor = (Color32)new Color(Random.Range(1.0f, 0.9f), 0.0f, Random.Range(0.1f, 0.9f), 0.9f);
				}
				newOb.SetParticles(newParticles, length);
			}
		}
	}

	/// <summary>
	/// Server-only setup called from OnMapLoaded. It scans paths, creates the Rock and Stars teams,
	/// then places child GameObjects carrying MapUnitSpawn components for each unit kind, each with
	/// a type, team, respawn time, range and cap. Most also get a spawn callback that attaches an
	/// ObjectDelegator holding the destruction drops and, for NPCs, an AI util. Many also get a
	/// spawn check that returns 0 once a count passes a cap and 1 otherwise.
	/// </summary>
	public void InitServer()
	{
		MasterGame.PathScan();
		// The Vector3 is the team colour, the same RGB as this zone's colour for Rock.
		teamRocks = MasterPlayers.ServerCreateTeam(-2, "Rock", new Vector3(0.94f, 0.89f, 0.682f));
		// Every NPC spawner below uses teamClams.GetID(), so all NPCs land on the Rock team.
		teamClams = teamRocks; // squad 1 is the same as rock team for this zone
		teamStars = MasterPlayers.ServerCreateTeam(-2, "Stars", new Vector3(0.99f, 0.03f, 0.382f));

		// spawn rocks
		int zynanthiumID = MasterUtils.GetUtilID("zynanthium");
		// The grid of large-rock spawners runs from -4 to 4 on both axes: 9 x 9 = 81 spawners, 60
		// apart on X and 50 on Z, each jittered by up to 18.
		int spnUnits = 4;
		for(int r = -spnUnits; r < spnUnits + 1; r++) {
			for(int t = -spnUnits; t < spnUnits + 1; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				// Odd columns shift by 30 on Z to stagger the grid. C# % keeps the sign, so column
				// r = -1 shifts by -30 and r = 1 by +30.
				newSpawnOb.transform.position = new Vector3(r * 60.0f + Random.Range(-18.0f, 18.0f), 10.0f, t * 50.0f + (r % 2) * 30.0f + Random.Range(-18.0f, 18.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "zynasteroid spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "zynasteroid_l";
				newUnitSpawner.spawnTeam = teamRocks.GetID();
				newUnitSpawner.spawnTime = 60.0f;
				newUnitSpawner.spawnAvoid = 1;
				newUnitSpawner.spawnAvoidRadius = 5.0f;
				newUnitSpawner.wallCompensateMax = 75.0f;
				newUnitSpawner.spawnRange = new Vector3(15.0f, 0.0f, 15.0f);
				newUnitSpawner.maxUnits = 1;
				// Random first delays between 2 and 12 keep the 81 spawners from all firing
				// together.
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(2.0f, 12.0f);
				newUnitSpawner.lastTimeSpawned = 1.0f;
				// All 81 spawners share one cap: none spawns once the Rock team holds more than
				// 100 units, and that count includes the NPCs on the same team.
				IntDelegateGameObject spawnCheck = (inc_ob) => {
					if(teamRocks.GetUnitCount() > 100) {
						return 0;
					}
					return 1;
				};
				newUnitSpawner.callbackSpawnCheck = spawnCheck;
				// On each spawn, attaches an ObjectDelegator whose callback splits the large rock
				// when it is destroyed.
				newUnitSpawner.callback = (inc_ob) => {
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit destUnitAsUnit = inc_asob.GetComponent<Unit>();
						float destEuY = inc_asob.transform.eulerAngles.y;
						// The split axis is the rock's yaw, jittered by up to 30 degrees either
						// way.
						float newEuY = destEuY + Random.Range(-30.0f, 30.0f);
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY)));
						// This direction is (sin, 0, -cos), a quarter turn from the (cos, 0, sin)
						// form used for destFD; at angle 0 it is (0, 0, -1) while destFD is (1, 0,
						// 0).
						Vector3 newFD = new Vector3(Mathf.Sin(Mathf.Deg2Rad * newEuY), 0.0f, -Mathf.Cos(Mathf.Deg2Rad * (newEuY)));
						Transform newUtilTrans1 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), destUnitAsUnit.GetDestroyerTeamID(), -1, destUnitAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 1.4f);
						Transform newUtilTrans2 = MasterUtils.CreateUtil(MasterTime.frameNo, zynanthiumID, -1, -1, destUnitAsUnit.GetID(), inc_asob.transform.position, destEuY, -destFD * 1.0f);
						// A medium and a small rock appear one unit either side along newFD and
						// are pushed apart at 4. Destroying a large rock therefore yields m + s,
						// and OnUnitDestroy later breaks the m further.
						GameObject newUnit1 = MasterUnits.CreateUnit(teamRocks.GetID(), -1, "zynasteroid_m", inc_asob.transform.position - newFD, inc_asob.transform.eulerAngles.y);
						GameObject newUnit2 = MasterUnits.CreateUnit(teamRocks.GetID(), -1, "zynasteroid_s", inc_asob.transform.position + newFD, inc_asob.transform.eulerAngles.y + 120.0f);
						newUnit1.GetComponent<UnitMovement>().ApplyVelocity(-newFD * 4.0f);
						newUnit2.GetComponent<UnitMovement>().ApplyVelocity(newFD * 4.0f);
						// A 1 in 25 chance of a clamo with its own ai_1 aimer; this clamo gets no
						// destruction callback here, so its drops come only from OnUnitDestroy.
						if(Random.Range(0, 25) < 1) {
							GameObject newUnitClamo = MasterUnits.CreateUnit(teamRocks.GetID(), -1, "clamo", inc_asob.transform.position + newFD, inc_asob.transform.eulerAngles.y + 180.0f);
							Unit clamoAsUnit = newUnitClamo.GetComponent<Unit>();
							Transform newUtilAi1 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_1"), clamoAsUnit.GetTeamID(), -1, clamoAsUnit.GetID(), clamoAsUnit.transform.position, 0.0f);
							UtilAimer newUtilAimer = newUtilAi1.GetComponent<UtilAimer>();
							if(newUtilAimer != null) {
								// The aimer gives the Stars team priority 3, a 35 radius and
								// aiming through walls; the clama, clamo and NPC AI setups below
								// repeat this pattern with their own values.
								newUtilAimer.teamPriority[teamStars.teamID] = 3;
								newUtilAimer.aimRadius = 35.0f;
								newUtilAimer.aimThroughWall = 1;
								newUtilAimer.aimProjLead = 1;
							}
						}
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
				};
			}
		}
		// spawn zyna mother lodes
		for(int r = 0; r < 1; r++) {
			// A single mother-lode spawner (the 1 x 1 loop), placed within 38 of the origin on
			// each axis and spawning within a 115 range; its lastTimeSpawned of -55 differs from
			// the 1.0 used elsewhere.
			for(int t = 0; t < 1; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 10.0f + Random.Range(-38.0f, 38.0f), 10.0f, t * 1.0f + (r % 2) * 1.0f + Random.Range(-38.0f, 38.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "zyna mother lode spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "zynasteroid_ml";
				newUnitSpawner.spawnTeam = teamRocks.GetID();
				newUnitSpawner.spawnTime = 60.0f;
				newUnitSpawner.spawnAvoid = 1;
				newUnitSpawner.spawnAvoidRadius = 5.0f;
				newUnitSpawner.wallCompensateMax = 75.0f;
				newUnitSpawner.spawnRange = new Vector3(115.0f, 0.0f, 115.0f);
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(2.0f, 12.0f);
				newUnitSpawner.lastTimeSpawned = -55.0f;
			}
		}
		// spawn clama
		for(int r = -4; r < 5; r += 2) {
			// r takes -4, -2, 0, 2, 4 and t takes -2 to 1, giving 5 x 4 = 20 clama spawners about
			// 150 apart on X and 70 on Z.
			for(int t = -2; t < 2; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 75.0f - Random.Range(0.0f, 25.0f), 10.0f, t * 70.0f + Random.Range(15.0f, -13.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "clama spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "clama";
				newUnitSpawner.spawnTeam = teamClams.GetID();
				newUnitSpawner.spawnTime = 120.0f;
				newUnitSpawner.spawnRange = new Vector3(25.0f, 0.0f, 15.0f);
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.flagDefendPos = 1;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(3.0f, 120.0f);
				newUnitSpawner.lastTimeSpawned = 1.0f;
				// For each spawned clama, adds a destruction callback and an ai_1 util whose JSON
				// sets AimerProx to 7.5.
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit ffUnit = inc_ob.GetComponent<Unit>();
						// The bomb count is half the zynanthium held, capped at 3, and zero when
						// the slot is missing or a Stars unit made the kill: 7 held gives 3 bombs,
						// 5 gives 2, 1 gives 0.
						int utilQty = 0;
						int utilSlotPos = ffUnit.slotMan.FindSlotType("zynanthium");
						if(utilSlotPos > -1 && ffUnit.GetDestroyerTeamID() != teamStars.GetID()) { utilQty = Mathf.Min(ffUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 3); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							// The pickup string here is the zyna_bomb util ID turned into text,
							// not the name used by most other drops.
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetDestroyerUnitID(), inc_asob.transform.position, utilAngle, utilDir * 5.0f, "" + MasterUtils.GetUtilID("zyna_bomb") + "");
						}
						// A 1 in 85 pearl is possible only when no bombs dropped.
						if(utilQty == 0 && Random.Range(0, 85) == 1) {
							Transform newPU2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.8f, "pearl");
						}
						float destEuY = inc_asob.transform.eulerAngles.y;
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						// Every clama death also throws a patch cube backwards from its yaw at
						// speed 2.
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					Transform newUtilAi1 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_1"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f, Vector3.zero, "{\"AimerProx\":7.5}");
					UtilAimer newUtilAimer = newUtilAi1.GetComponent<UtilAimer>();
					if(newUtilAimer != null) {
						newUtilAimer.teamPriority[teamStars.teamID] = 3;
						newUtilAimer.aimRadius = 35.0f;
						newUtilAimer.aimThroughWall = 1;
						newUtilAimer.aimProjLead = 0;
					}
				};

				// No new clama while the Rock team already has more than 24.
				IntDelegateGameObject spawnCheck = (inc_ob) => {
					if(teamRocks.GetUnitCountClass("clama") > 24) {
						return 0;
					}
					return 1;
				};
				newUnitSpawner.callbackSpawnCheck = spawnCheck;
			}
		}
		// spawn clamo
		for(int r = -2; r < 2; r++) {
			// r from -2 to 1 and t from 2 to 3 give 8 clamo spawners on the positive-Z side; they
			// are blocked once the Rock team has more than 5 clamos.
			for(int t = 2; t < 4; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 111.0f - Random.Range(0.0f, 25.0f), 10.0f, t * 75.0f + Random.Range(15.0f, -20.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "clamo spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "clamo";
				newUnitSpawner.spawnTeam = teamClams.GetID();
				newUnitSpawner.spawnTime = 155.0f;
				newUnitSpawner.spawnRange = new Vector3(15.0f, 0.0f, 15.0f);
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.flagDefendPos = 1;
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(3.0f, 120.0f);
				newUnitSpawner.lastTimeSpawned = 1.0f;
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					// Same bomb drop as the clama, but with no pearl roll.
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit ffUnit = inc_ob.GetComponent<Unit>();
						int utilQty = 0;
						int utilSlotPos = ffUnit.slotMan.FindSlotType("zynanthium");
						if(utilSlotPos > -1 && ffUnit.GetDestroyerTeamID() != teamStars.GetID()) { utilQty = Mathf.Min(ffUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 3); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetDestroyerUnitID(), inc_asob.transform.position, utilAngle, utilDir * 5.0f, "" + MasterUtils.GetUtilID("zyna_bomb") + "");
						}
						float destEuY = inc_asob.transform.eulerAngles.y;
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					Transform newUtilAi1 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_1"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f);
					UtilAimer newUtilAimer = newUtilAi1.GetComponent<UtilAimer>();
					if(newUtilAimer != null) {
						newUtilAimer.teamPriority[teamStars.teamID] = 3;
						newUtilAimer.aimRadius = 35.0f;
						newUtilAimer.aimThroughWall = 1;
					}
				};
				IntDelegateGameObject spawnCheck = (inc_ob) => {
					if(teamRocks.GetUnitCountClass("clamo") > 5) {
						return 0;
					}
					return 1;
				};
				newUnitSpawner.callbackSpawnCheck = spawnCheck;
			}
		}
		// spawn npc fleming
		for(int r = -2; r < 2; r++) {
			// t takes -2 and -1, placing 8 fleming_npc spawners on the negative-Z side, using the
			// fleming copy from OnMapLoaded.
			for(int t = -2; t < 0; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 111.0f - Random.Range(0.0f, 25.0f), 10.0f, t * 75.0f + Random.Range(15.0f, -20.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "flem spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "fleming_npc";
				newUnitSpawner.spawnTeam = teamClams.GetID();
				newUnitSpawner.spawnTime = 155.0f;
				newUnitSpawner.spawnRange = new Vector3(20.0f, 0.0f, 20.0f);
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.flagDefendPos = 1;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(3.0f, 120.0f);
				newUnitSpawner.lastTimeSpawned = 1.0f;
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					// drop zynanthium bombs and sometimes a syringe or sword on destroy
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = (inc_asob) => {
						Unit ffUnit = inc_ob.GetComponent<Unit>();
						int utilQty = 0;
						int utilSlotPos = ffUnit.slotMan.FindSlotType("zynanthium");
						if(utilSlotPos > -1 && ffUnit.GetDestroyerTeamID() != teamStars.GetID()) { utilQty = Mathf.Min(ffUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 3); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetDestroyerUnitID(), inc_asob.transform.position, utilAngle, utilDir * 5.0f, "" + MasterUtils.GetUtilID("zyna_bomb") + "");
						}
						// A syringe at 1 in 9; only if that misses, a sword at 1 in 15.
						if(Random.Range(0, 9) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "zyna_syringe");
						} else if(Random.Range(0, 15) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "sword");
						}
						float destEuY = inc_asob.transform.eulerAngles.y;
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
					};
					newObjectDelegator.invokeOnDestroy = 2;
				};
				newUnitSpawner.callbackSpawnCheck = (inc_ob) => {
					if(teamRocks.GetUnitCountClass("fleming_npc") > 5) {
						return 0;
					}
					return 1;
				};
			}
		}
		// spawn npc crimzyn
		for(int r = -1; r < 2; r += 2) {
			// r and t each take -1 and 1, giving four crymzyn spawners near (±125, ±100).
			for(int t = -1; t < 2; t += 2) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 125.0f - Random.Range(-25.0f, 25.0f), 10.0f, t * 100.0f + Random.Range(25.0f, -25.0f));
				newSpawnOb.transform.rotation = Trans.QuatY(Random.Range(0.0f, 360.0f));
				newSpawnOb.name = "crymzyn spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "crymzyn_npc";
				newUnitSpawner.spawnTeam = teamClams.GetID();
				newUnitSpawner.spawnTime = 220.0f;
				newUnitSpawner.spawnRange = new Vector3(25.0f, 0.0f, 25.0f);
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.flagDefendPos = 1;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(25.0f, 1.0f);
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.lastTimeSpawned = 1.0f;
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					// Enables zynanthium pickup for this unit; the destruction callback reads the
					// zynanthium slot quantity.
					newAsUnit.SetCanPickupUtil("zynanthium", 1);
					// drop swords and zynanthium bombs on destroy, and sometimes a spear
					DelegateGameObject destructorCB = (inc_asob) => {
						// No drops at all when the destroyer team ID is below 3.
						if(newAsUnit.GetDestroyerTeamID() < 3) { return; }
						Unit ffUnit = inc_ob.GetComponent<Unit>();
						int utilQty = 0;
						int utilSlotPos = ffUnit.slotMan.FindSlotType("zynanthium");
						if(utilSlotPos > -1) { utilQty = Mathf.Min(ffUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 3); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							// Inside the bomb loop, so each bomb also rolls 1 in 9 for a sword;
							// with 3 bombs, up to 3 swords can drop.
							if(Random.Range(0, 9) == 1) {
								Transform newPUsword = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.5f, "sword");
							}
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetDestroyerUnitID(), inc_asob.transform.position, utilAngle, utilDir * 5.0f, "zyna_bomb");
						}
						if(Random.Range(0, 9) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "zyna_spear");
						}
						float destEuY = inc_asob.transform.eulerAngles.y;
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					// An ai_2 util with JSON naming ferro_oxidizer as slot trigger and AimerProx
					// 1.62. A UtilSlotTriggerer for the sword is added beside it with a 2.6 target
					// range.
					Transform newUtilAi2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_2"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f, Vector3.zero, "{\"SlotTrigLabel\":\"ferro_oxidizer\", \"AimerProx\":1.62}");
					UtilAimer newUtilAimer2 = newUtilAi2.GetComponent<UtilAimer>();
					if(newUtilAimer2 != null) {
						newUtilAimer2.teamPriority[teamStars.teamID] = 3;
						newUtilAimer2.aimRadius = 40.0f;
						newUtilAimer2.aimThroughWall = 1;
					}
					UtilSlotTriggerer newUtilSlotTri = newUtilAi2.gameObject.AddComponent<UtilSlotTriggerer>();
					newUtilSlotTri.slotTypeLabel = "sword";
					newUtilSlotTri.triggerIfTargetRange = 2.6f;
					newUtilSlotTri.triggerFrequency = 2.0f;
				};
			}
		}
		// spawn npc demolith
		for(int r = -1; r < 2; r += 2) {
			// r takes -1 and 1 while t takes only -1 (the loop stops before 1), so there are two
			// demolith spawners near (±125, -100).
			for(int t = -1; t < 1; t += 2) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 125.0f - Random.Range(-25.0f, 25.0f), 10.0f, t * 100.0f + Random.Range(25.0f, -25.0f));
				newSpawnOb.transform.rotation = Trans.QuatY(Random.Range(0.0f, 360.0f));
				newSpawnOb.name = "demolith spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "demolith_npc";
				newUnitSpawner.spawnTeam = teamClams.GetID();
				newUnitSpawner.spawnTime = 250.0f;
				newUnitSpawner.spawnRange = new Vector3(25.0f, 0.0f, 25.0f);
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(25.0f, 225.0f);
				newUnitSpawner.lastTimeSpawned = 1.0f;
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					newAsUnit.SetCanPickupUtil("zynanthium", 1);
					// drop zynanthium bombs on destroy, and sometimes shells
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit ffUnit = inc_ob.GetComponent<Unit>();
						int utilQty = 0;
						int utilSlotPos = ffUnit.slotMan.FindSlotType("zynanthium");
						if(utilSlotPos > -1) { utilQty = Mathf.Min(ffUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 3); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetDestroyerUnitID(), inc_asob.transform.position, utilAngle, utilDir * 5.0f, "zyna_bomb");
						}
						if(Random.Range(0, 9) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "zyna_shells");
						}
						float destEuY = inc_asob.transform.eulerAngles.y;
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					// The spike is both named in the ai_2 JSON and given its own UtilSlotTriggerer
					// with a frequency of 6.
					Transform newUtilAi2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_2"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f, Vector3.zero, "{\"SlotTrigLabel\":\"zyna_spike\",\"AimerProx\":8.5}");
					UtilAimer newUtilAimer2 = newUtilAi2.GetComponent<UtilAimer>();
					if(newUtilAimer2 != null) {
						newUtilAimer2.teamPriority[teamStars.teamID] = 3;
						newUtilAimer2.aimRadius = 35.0f;
						newUtilAimer2.aimThroughWall = 1;
					}
					UtilSlotTriggerer newUtilSlotTri = newUtilAi2.gameObject.AddComponent<UtilSlotTriggerer>();
					newUtilSlotTri.slotTypeLabel = "zyna_spike";
					newUtilSlotTri.triggerFrequency = 6.0f;
				};
				newUnitSpawner.callbackSpawnCheck = (inc_ob) => {
					if(teamRocks.GetUnitCountClass("demolith") > 4) {
						return 0;
					}
					return 1;
				};
			}
		}
		// spawn npc waspring
		for(int r = 0; r < 2; r += 2) {
			// Both loops run once with 0, so there is a single waspring spawner near the origin
			// with a 125 spawn range.
			for(int t = 0; t < 2; t += 2) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(r * 125.0f - Random.Range(-25.0f, 25.0f), 10.0f, t * 100.0f + Random.Range(25.0f, -25.0f));
				newSpawnOb.transform.rotation = Trans.QuatY(Random.Range(0.0f, 360.0f));
				newSpawnOb.name = "waspring spawner " + r + "-" + t;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "waspring_npc";
				newUnitSpawner.spawnTeam = teamClams.GetID();
				newUnitSpawner.spawnTime = 220.0f;
				newUnitSpawner.spawnRange = new Vector3(125.0f, 0.0f, 125.0f);
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(25.0f, 225.0f);
				newUnitSpawner.lastTimeSpawned = 1.0f;
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					newAsUnit.SetCanPickupUtil("zynanthium", 1);
					// drop zynanthium bombs on destroy, and sometimes spray, healing syringe or spear
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit ffUnit = inc_ob.GetComponent<Unit>();
						int utilQty = 0;
						int utilSlotPos = ffUnit.slotMan.FindSlotType("zynanthium");
						if(utilSlotPos > -1) { utilQty = Mathf.Min(ffUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 3); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetDestroyerUnitID(), inc_asob.transform.position, utilAngle, utilDir * 5.0f, "zyna_bomb");
						}
						// Chained rolls: spray at 1/9, else syringe at 1/5, else spear at 1/5; at
						// most one of the three drops.
						if(Random.Range(0, 9) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "zyna_spray");
						} else if(Random.Range(0, 5) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "zyna_syringe");
						} else if(Random.Range(0, 5) == 1) {
							Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), ffUnit.GetVelocity() * 0.6f, "zyna_spear");
						}
						float destEuY = inc_asob.transform.eulerAngles.y;
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					// Unlike the other NPC aimers, no team priority is set here.
					Transform newUtilAi2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_2"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f, Vector3.zero, "{\"SlotTrigLabel\":\"zyna_spray\"}");
					UtilAimer newUtilAimer2 = newUtilAi2.GetComponent<UtilAimer>();
					if(newUtilAimer2 != null) {
						newUtilAimer2.aimRadius = 35.0f;
						newUtilAimer2.aimThroughWall = 1;
						newUtilAimer2.aimProjLead = 0;
					}
					// Two triggerers sit on the AI object: cloak on a 25 cycle with
					// triggerIfTarget -1, and the syringe on a 0.8 cycle.
					UtilSlotTriggerer newUtilSlotTri = newUtilAi2.gameObject.AddComponent<UtilSlotTriggerer>();
					newUtilSlotTri.slotTypeLabel = "cloak";
					newUtilSlotTri.triggerFrequency = 25.0f;
					newUtilSlotTri.triggerIfTarget = -1;
					UtilSlotTriggerer newUtilSlotTri2 = newUtilAi2.gameObject.AddComponent<UtilSlotTriggerer>();
					newUtilSlotTri2.slotTypeLabel = "zyna_syringe";
					newUtilSlotTri2.triggerFrequency = 0.8f;
				};
			}
		}
		// big star octo
		for(int r = 0; r < 1; r++) {
			// One star_penta spawner with spawnTime -1 and a first delay of 5 to 12; the quad
			// destructors later move it and call TrySpawn.
			for(int t = 0; t < 1; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(Random.Range(-55.0f, 55.0f), 10.0f, Random.Range(-17.0f, 12.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "octo spawner " + r + "-" + t;
				bigStarSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				bigStarSpawner.unitType = "star_penta";
				bigStarSpawner.spawnTeam = teamStars.teamID;
				bigStarSpawner.spawnTime = -1;
				bigStarSpawner.maxUnits = 1;
				bigStarSpawner.wallCompensateMax = 35.0f;
				bigStarSpawner.timeUntilFirstSpawn = Random.Range(5.0f, 12.0f);
				bigStarSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					UtilSlotManager newAsSlotMan = newAsUnit.GetSlotManager();
					// add zyna pickups on octo destroy
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit destUnitAsUnit = inc_asob.GetComponent<Unit>();
						float destEuY = inc_asob.transform.eulerAngles.y;
						int utilQty = 0;
						int utilSlotPos = destUnitAsUnit.slotMan.FindSlotType("zynanthium");
						// The cap is 5 here rather than 3. Each round drops four pickups (three
						// star seeds, vortex, mexibeam, aramid liner) plus one rolled extra, so 10
						// zynanthium gives 5 rounds and 25 pickups.
						if(utilSlotPos > -1) { utilQty = Mathf.Min(destUnitAsUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 5); }
						for(int i = 0; i < utilQty; i++) {
							float utilAngle = Random.Range(0.0f, 360.0f);
							Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
							Transform newPUstarseed = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), utilDir * 4.6f, "{\"PickType\":\"star_seed\",\"Qty\":3}");
							Transform newPUvortex = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), utilDir * -0.62f, "{\"PickType\":\"vortex\",\"Qty\":1}");
							// The mexibeam and aramid directions are rotated by the unit's
							// rotation; the other drops use utilDir as is.
							Transform newPUmexibeam = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), inc_asob.transform.rotation * utilDir * -0.92f, "{\"PickType\":\"mexibeam\",\"Qty\":1}");
							Transform newPUaramid = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), inc_asob.transform.rotation * utilDir * 1.62f, "{\"PickType\":\"aramid_liner\",\"Qty\":1}");
							// Two in three rounds give a star_seed_petal; otherwise spray at 1/5,
							// else spear at 1/5, else spike.
							if(Random.Range(0, 3) == 1) {
								if(Random.Range(0, 5) == 1) {
									Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), utilDir * 0.6f, "zyna_spray");
								} else if(Random.Range(0, 5) == 1) {
									Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), utilDir * 1.5f, "zyna_spear");
								} else {
									Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, Random.Range(0.0f, 360.0f), utilDir * 2.7f, "zyna_spike");
								}
							} else {
								Transform newPU = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, utilAngle, utilDir * 3.0f, "star_seed_petal");
							}
						}
						Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
						Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY + 120.0f, destFD * 2.0f);
						Transform newUtilPatchCube2 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), newAsUnit.GetDestroyerTeamID(), -1, newAsUnit.GetID(), inc_asob.transform.position, destEuY, destFD * -2.0f);
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					Transform newUtilAi1 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_1"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f);
					UtilAimer newUtilAimer = newUtilAi1.GetComponent<UtilAimer>();
					if(newUtilAimer != null) {
						// The Rock team gets priority -1 on the big star's aimer, against the 3
						// that the NPC aimers give to Stars.
						newUtilAimer.teamPriority[teamRocks.teamID] = -1;
						newUtilAimer.aimRadius = 60.0f;
						newUtilAimer.targetKeepRadius = 100.0f;
						newUtilAimer.aimThroughWall = 1;
						newUtilAimer.aimProjLead = 0;
						// fireAngle 361 exceeds a full turn.
						newUtilAimer.fireAngle = 361.0f;
					}
					UtilUnitMover newUtilUnitMover = newUtilAi1.GetComponent<UtilUnitMover>();
					if(newUtilUnitMover != null) {
						newUtilUnitMover.travelToProx = 7.0f;
					}
					UtilSlotTriggerer newUtilSlotTri = newUtilAi1.gameObject.AddComponent<UtilSlotTriggerer>();
					newUtilSlotTri.slotTypeLabel = "star_seed";
					newUtilSlotTri.triggerFrequency = 11.0f;
					newUtilSlotTri.triggerIfTarget = 1;
					UtilSlotTriggerer newUtilSlotTri2 = newUtilAi1.gameObject.AddComponent<UtilSlotTriggerer>();
					newUtilSlotTri2.slotTypeLabel = "mexibeam";
					newUtilSlotTri2.triggerFrequency = 11.0f;
					newUtilSlotTri.triggerIfTarget = 1;
					// send message
					Dictionary<string, object> packetSend = new Dictionary<string, object>();
					// Announces the spawn through the server console. The text gives the position
					// divided by 10 and rounded by {0:0}, so x = 123.4, z = -56.0 reads (12,-6).
					packetSend.Add("i", MasterTime.realTime);
					string newName = newAsUnit.GetName();
					packetSend["t"] = "The " + newName + " has emerged at (" + string.Format("{0:0}", inc_ob.transform.position.x / 10.0f) + "," + string.Format("{0:0}", inc_ob.transform.position.z / 10.0f) + ")";
					// "The " is four characters long, so key 4 is where the name starts in the
					// text and key name length + 4 is where it ends; the first key carries the
					// team colour as hex.
					packetSend["c"] = new Dictionary<string, object>(){{"4", MaterialHelper.ColorToHex(newAsUnit.GetTeam().GetColor())},{"" + (newName.Length + 4) + "", "0"}};
					packetSend["unit"] = new Dictionary<string, object>(){{"5", new Dictionary<string, object>(){{"id", newAsUnit.GetID()},{"c", newName.Length}}}};
					MasterConsole.ServerSendMessage(packetSend);
				};
			}
		}
		// spawn resource octos - quat - square
		for(int r = 0; r < 2; r++) {
			// 2 x 2 = 4 star_quad spawners near (-200 + 300r, -125 + 200t). Each checks only every
			// 800 frames and is blocked while more than one quad exists.
			for(int t = 0; t < 2; t++) {
				GameObject newSpawnOb = new GameObject();
				newSpawnOb.transform.parent = transform;
				newSpawnOb.transform.position = new Vector3(Random.Range(-225.0f, -175.0f) + (r * 300.0f), 10.0f, Random.Range(-175.0f, -75.0f) + (t * 200.0f));
				Quaternion newSpawnQuat = Quaternion.identity;
				newSpawnQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				newSpawnOb.transform.rotation = newSpawnQuat;
				newSpawnOb.name = "octo spawner " + r;
				MapUnitSpawn newUnitSpawner = newSpawnOb.AddComponent<MapUnitSpawn>();
				newUnitSpawner.unitType = "star_quad";
				newUnitSpawner.spawnTeam = teamStars.teamID;
				newUnitSpawner.spawnTime = 130.0f;
				newUnitSpawner.framesPerCheck = 800;
				newUnitSpawner.maxUnits = 1;
				newUnitSpawner.wallCompensateMax = 35.0f;
				newUnitSpawner.spawnRange = new Vector3(15.0f, 0.0f, 15.0f);
				newUnitSpawner.timeUntilFirstSpawn = Random.Range(25.0f, 120.0f);
				IntDelegateGameObject spawnCheck = (inc_ob) => {
					if(teamStars.GetUnitCountClass("star_quad") > 1) {
						return 0;
					}
					return 1;
				};
				newUnitSpawner.callbackSpawnCheck = spawnCheck;
				newUnitSpawner.callback = (inc_ob) => {
					Unit newAsUnit = inc_ob.GetComponent<Unit>();
					DelegateGameObject destructorCB = (inc_asob) => {
						Unit destUnitAsUnit = inc_asob.GetComponent<Unit>();
						float destEuY = destUnitAsUnit.transform.eulerAngles.y;
						if(destUnitAsUnit.GetDestroyerTeamID() != teamRocks.teamID) { // if not octo destructed
							// Each round drops a patch cube and a vortex 30 degrees apart; the
							// number of rounds is half the zynanthium held, capped at 5.
							int utilQty = 0;
							int utilSlotPos = destUnitAsUnit.slotMan.FindSlotType("zynanthium");
							if(utilSlotPos > -1) { utilQty = Mathf.Min(destUnitAsUnit.slotMan.GetSlot(utilSlotPos).GetQty() / 2, 5); }
							for(int i = 0; i < utilQty; i++) {
								float utilAngle = Random.Range(0.0f, 360.0f);
								Vector3 utilDir = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle)));
								Vector3 utilDir1 = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (utilAngle + 30.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (utilAngle + 30.0f)));
								Transform newPUpatch = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), destUnitAsUnit.GetDestroyerTeamID(), -1, destUnitAsUnit.GetID(), destUnitAsUnit.transform.position, utilAngle, utilDir1 * 3.0f, "patch_cube");
								Transform newPUvortex = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("util_pickup"), destUnitAsUnit.GetDestroyerTeamID(), -1, destUnitAsUnit.GetID(), destUnitAsUnit.transform.position, utilAngle, utilDir * 3.0f, "vortex");
							}
							Vector3 destFD = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (destEuY + 180.0f)), 0.0f, Mathf.Sin(Mathf.Deg2Rad * (destEuY + 180.0f)));
							Transform newUtilPatchCube = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("patch_cube"), destUnitAsUnit.GetDestroyerTeamID(), -1, destUnitAsUnit.GetID(), destUnitAsUnit.transform.position, destEuY + 120.0f, destFD * 2.0f);
							// Moves the shared big-star spawner relative to where this quad died
							// and asks it to spawn there, so a quad kill by a non-Rock team is
							// what calls the big star.
							bigStarSpawner.transform.position = destUnitAsUnit.transform.position + new Vector3(r * 60.0f + Random.Range(-15.0f, 15.0f), 0.0f, Random.Range(-15.0f, 15.0f));
							bigStarSpawner.TrySpawn();
						}
					};
					ObjectDelegator newObjectDelegator = inc_ob.AddComponent<ObjectDelegator>();
					newObjectDelegator.callback = destructorCB;
					newObjectDelegator.invokeOnDestroy = 2;
					Transform newUtilAi1 = MasterUtils.CreateUtil(MasterTime.frameNo, MasterUtils.GetUtilID("ai_1"), newAsUnit.GetTeamID(), -1, newAsUnit.GetID(), inc_ob.transform.position, 0.0f);
					UtilAimer newUtilAimer = newUtilAi1.GetComponent<UtilAimer>();
					if(newUtilAimer != null) {
						newUtilAimer.teamPriority[teamRocks.teamID] = -1;
						// Quads fire within 10.5, aim within 66 and keep targets within 20,
						// whereas the big star uses aimRadius 60 and targetKeepRadius 100.
						newUtilAimer.fireRadius = 10.5f;
						newUtilAimer.fireAngle = 361.0f;
						newUtilAimer.aimRadius = 66.0f;
						newUtilAimer.targetKeepRadius = 20.0f;
						newUtilAimer.aimThroughWall = 1;
						newUtilAimer.aimProjLead = 0;
					}
					UtilUnitMover newUtilUnitMover = newUtilAi1.GetComponent<UtilUnitMover>();
					if(newUtilUnitMover != null) {
						newUtilUnitMover.travelToProx = 6.0f;
					}
				};
			}
		}
	}


	/// <summary>
	/// Server entry point for a fresh round. It records the start time, removes all units and
	/// utils, then builds obstacles with a new seed, which also sends them to clients.
	/// </summary>
	public void PrepareRound()
	{
		// The flag is set before the clearing calls, so any call back into PrepareRound from
		// inside them returns at once.
		if(roundPreparing > 0) {
			return;
		}
		roundPreparing = 1;
		roundStartTime = MasterTime.gameTime;
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		ServerCreateObstacles();
		roundPreparing = 0;
	}

	
	/// <summary>
	/// Starts from a random point within ±112 on X and Z. A player on a team with other players is
	/// moved to a teammate's primary unit instead, and then up to ten jittered positions are tested
	/// for a warpable destination.
	/// </summary>
	public Vector3 GetPlayerSpawnPoint(int inc_player_id)
	{
		Vector3 spawnPoint = new Vector3(Random.Range(-112.0f, 112.0f), 10.0f, Random.Range(-112.0f, 112.0f));
		SubPlayer spPlayer = MasterPlayers.GetPlayer(inc_player_id);
		if(spPlayer != null && spPlayer.teamID > 0) {
			SubTeam spTeam = MasterPlayers.GetTeam(spPlayer.teamID);
			if(spTeam != null && spTeam.GetPlayerCount() > 1) {
				foreach(SubPlayer sp in spTeam.GetPlayers()) {
					// Only real (non-virtual) teammates with a live primary unit count. spawnPoint
					// follows the last such teammate seen, and the loop stops at the first one
					// that is not the team's stored anchor: with teammates A and B and A stored,
					// it passes A, picks B and stores B.
					if(sp.isVirtual < 1 && sp.GetPrimaryUnit() != null && sp.playerID != spPlayer.playerID) {
						spawnPoint = sp.GetPrimaryUnit().transform.position;
						if(!teamPlayerLastSpawned.ContainsKey(spPlayer.teamID) || sp.playerID != teamPlayerLastSpawned[spPlayer.teamID]) {
							teamPlayerLastSpawned[spPlayer.teamID] = sp.playerID;
							break;
						}
					}
				}
			}
			// longFlag counts down from 0 and the loop ends at -10, giving ten tries; setting it
			// to 1 ends the search early.
			int longFlag = 0;
			while(longFlag < 1 && longFlag > -10) {
				longFlag--;
				// Each try is offset by up to 10 from the last accepted point, so accepted results
				// can drift further than 10 from the teammate.
				Vector3 spawnPointTest = spawnPoint + new Vector3(Random.Range(-10.0f, 10.0f), 0, Random.Range(-10f, 10.0f));
				int warpableResult = UnitMovement.CheckWarpableDestination(spawnPointTest, -2);
				if(warpableResult == 0 || warpableResult == 2) { // if not warpable or no metric space
					continue;
				} else { // else move on
					spawnPoint = spawnPointTest;
					// Other results that are not rejected are kept, but the search continues from
					// them; only 1 stops it.
					if(warpableResult == 1) {
						longFlag = 1;
					}
				}
			}
			return spawnPoint;
		}
		return spawnPoint; // starting new player position
	}

	/// <summary>
	/// Sends the current seed and round start time only to the new player's connection, so a late
	/// joiner builds the same obstacles; disconnected players are skipped.
	/// </summary>
	public void OnNewPlayer(SubPlayer player)
	{
		if(!player.IsConnected()) { return; }
		gameObject.GetComponent<NetworkView>().RPC("CreateObstacles", player.netPlayer, seedOrig, (float)roundStartTime);
	}


	/// <summary>
	/// -1 means pick a new seed from 0 to 99998. The server builds locally first, then sends the
	/// same seed and start time to all other peers.
	/// </summary>
	public void ServerCreateObstacles(int inc_seed = -1) 
	{
		if(inc_seed == -1) {
			inc_seed = Random.Range(0, 99999);
		}
		CreateObstacles(inc_seed, (float)roundStartTime);
		gameObject.GetComponent<NetworkView>().RPC("CreateObstacles", RPCMode.Others, inc_seed, (float)roundStartTime);
	}

	[RPC] // areas feed into wall gens and terrain gens
	public void CreateObstacles(int inc_seed, float inc_start_time)
	{
		// Runs on the server and, by RPC, on clients. Everything random below comes from Unity's
		// global Random after it is seeded, so peers given the same seed build identical walls and
		// scenery, provided nothing else draws from Random in between.
		roundStartTime = inc_start_time;
		if(areasOb != null) { Destroy(areasOb); }

		// areas
		seedOrig = inc_seed;
		// Reseeding here, again per pillar, and again before the boundary makes each stage start
		// from a value derived only from the seed.
		Random.seed = seedOrig;
		areasOb = new GameObject("areas");
		areasTrans = areasOb.transform;
		areasTrans.parent = transform;
		// pillars - sector walls
		int numSectWalls = 7; // number of sectors
		// The ring offset and the starting pillar distance come from the first seed; later pillars
		// change the distance cumulatively.
		float ringDegSeed = Random.Range(0.0f, 360.0f);
		float pillarDist = Random.Range(80.0f, 270.0f);
		for(int i = 0; i < numSectWalls; i++) {
			// Per-pillar reseed at seed + 15i; for example, seed 1000 gives 1000, 1015, up to 1090
			// for the seven pillars.
			Random.seed = seedOrig + 15 * i;
			// Range(0, 4) gives 0 to 3, so pillar scales are 25, 30, 35 or 40.
			float wallScale = 25.0f + Random.Range(0, 4) * 5.0f;
			float wallScaleY = wallScale;
			float wallToScaleY = 31.0f;
			// Seven sectors 360/7 ≈ 51.4 degrees apart, each jittered by ±15.
			float pillarDeg = ringDegSeed + i * (360.0f / numSectWalls) + Random.Range(-15.0f, 15.0f);
			pillarDist += Random.Range(-120.0f, 120.0f);
			// The distance wanders by up to ±120 per pillar and is pulled back into range: below
			// 85 it jumps to 190–270, above 270 to 110–210.
			if(pillarDist < 85.0f)
				pillarDist = Random.Range(190.0f, 270.0f);
			if(pillarDist > 270.0f)
				pillarDist = Random.Range(110.0f, 210.0f);
			GameObject pillarOb = new GameObject("wall pillar" + i);
			pillarOb.Localize(areasTrans);
			pillarOb.transform.localRotation = Trans.QuatY(Random.Range(0.0f, 360.0f));
			// The position uses (sin, cos) of the angle, so 0 degrees sits on +Z.
			pillarOb.transform.localPosition = new Vector3(pillarDist * Mathf.Sin(pillarDeg * Mathf.Deg2Rad), 10.0f, pillarDist * Mathf.Cos(pillarDeg * Mathf.Deg2Rad));
			pillarOb.transform.localScale = new Vector3(wallScale, wallScaleY, wallScale);
			// A unit-radius sphere scaled by the uniform pillar scale, so its world radius equals
			// wallScale.
			SphereCollider pillarOb_collider = pillarOb.AddComponent<SphereCollider>();
			pillarOb_collider.radius = 1.0f;
			pillarOb.AddComponent<Wall>();
			// Dedicated servers skip the visual chunks and keep only the collider and Wall.
			if(MasterConnect.isDedicatedServer < 1) {
				// Four stacked chunks for j = -2 to 1, each offset in local units by 31 j /
				// wallScale; at scale 25 that puts them 31 world units apart.
				for(int j = -2; j < 2; j++) {
					GameObject pillarVis = (GameObject)Instantiate(wallFab);
					pillarVis.Localize(pillarOb);
					pillarVis.transform.localPosition = new Vector3(0, wallToScaleY * j / wallScaleY, 0);
					pillarVis.transform.localRotation = Trans.QuatEul(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f));
					// Chunks above the centre (j = 1) shrink more: at scale 25 that is (25 -
					// 2.6)/25 * 0.8 ≈ 0.72, minus 0.2–0.3, against (25 + 5.2)/25 * 0.88 ≈ 1.06 for
					// j = -2.
					if(j > 0)
						pillarVis.transform.localScale = new Vector3((wallScale - j * 2.6f) / wallScale, (wallScale - j * 2.6f) / wallScale, (wallScale - j * 2.6f) / wallScale) * 0.8f - new Vector3(Random.Range(0.2f, 0.3f), Random.Range(0.2f, 0.3f), Random.Range(0.2f, 0.3f));
					else
						pillarVis.transform.localScale = new Vector3((wallScale - j * 2.6f) / wallScale, (wallScale - j * 2.6f) / wallScale, (wallScale - j * 2.6f) / wallScale) * 0.88f;
				}
			}
		}
		// double boundary
		Random.seed = seedOrig + 5;
		// Five sectors at 18 + 72n degrees (18, 90, 162, 234, 306) form a pentagon, each holding
		// walls 333 units out from the centre and 666 long.
		float boundWideScale = 666.0f;
		for(int n = 0; n < 5; n++) {
			GameObject sectorOb = new GameObject("wall" + n); // each wall number changes the general area
			sectorOb.Localize(areasTrans);
			sectorOb.transform.localRotation = Trans.QuatY(18.0f + 72.0f * n);
			for(int i = 1; i < 3; i++) { // 2 walls each side
				GameObject boundOb = new GameObject("wall left");
				boundOb.Localize(sectorOb);
				boundOb.transform.localPosition = new Vector3(-boundWideScale * 0.5f, 10.0f, 0);
				boundOb.transform.localScale = new Vector3(10.0f, 3.0f, boundWideScale);
				BoxCollider boundOb_collider = boundOb.AddComponent<BoxCollider>();
				boundOb.AddComponent<Wall>();
			}
		}
		
		// Scenery continues from the random state left after the boundary seed, so its layout
		// follows the same seed.
		InitScenery();
	}
	
	
	
	/// <summary>
	/// Builds visual-only scenery under sceneOb inside areasOb, so the next CreateObstacles removes
	/// it; pure servers skip it. With scenRingSeed = 2, boulders, floor boulders and crystals use 5
	/// x 5 grids, and top rocks and terrain use 3 x 3.
	/// </summary>
	public void InitScenery() 
	{
		if(MasterConnect.IsPureServer() > 0) { return; }
		// Replaces any previous fog and parents the new instance to the viewer transform at zero
		// offset.
		if(fogob != null) { Destroy(fogob); }
		fogob = (GameObject)Instantiate(fogfab);
		fogob.transform.parent = Viewer.viewerTrans;
		fogob.transform.localPosition = Vector3.zero;
		
		sceneOb = new GameObject("scenery");
		Transform scenTrans = sceneOb.transform;
		sceneOb.transform.parent = areasOb.transform;
		GameObject bouldFab = wallFab;
		GameObject zynmFab = MasterUnits.GetModelFab("zynasteroid_m");
		GameObject zynsFab = MasterUnits.GetModelFab("zynasteroid_s");
		int scenRingSeed = 2;
		for(int r = -scenRingSeed; r <= scenRingSeed; r++) {
			for(int t = -scenRingSeed; t <= scenRingSeed; t++) {
				GameObject scenOb;
				scenOb = (GameObject)Instantiate(bouldFab);
				if(scenOb == null) {
					scenOb = (GameObject)Instantiate(zynmFab);
				}
				scenOb.name = "boulder " + r + "-" + t;
				Transform scenTrans1 = scenOb.transform;
				scenTrans1.parent = sceneOb.transform;
				// Boulders sit below the play plane, at y between -24 and -55, on a 60 grid with
				// odd columns shifted by 60 on Z.
				scenTrans1.position = new Vector3(r * 60.0f + Random.Range(-10.0f, 10.0f), Random.Range(-24.0f, -55.0f), t * 60.0f + (r % 2) * 60.0f + Random.Range(-10.0f, 10.0f));
				Quaternion scenQuat = Quaternion.identity;
				scenQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				scenTrans1.rotation = scenQuat;
			}
		}
		for(int r = -scenRingSeed; r <= scenRingSeed; r++) {
			for(int t = -scenRingSeed; t <= scenRingSeed; t++) {
				GameObject spawnOb;
				spawnOb = (GameObject)Instantiate(bouldFab);
				spawnOb.name = "floor bould " + r + "-" + t;
				Transform scenTrans1 = spawnOb.transform;
				scenTrans1.parent = sceneOb.transform;
				// Floor boulders spread on a 75 grid at a depth of -55 to -65, with random
				// non-uniform scale from 5 to 10.
				scenTrans1.position = new Vector3(r * 75.0f + Random.Range(-25.0f, 25.0f), Random.Range(-65.0f, -55.0f), t * 75.0f + (r % 2) * 60.0f + Random.Range(-25.0f, 25.0f));
				scenTrans1.localScale = new Vector3(Random.Range(5.0f, 10.0f), Random.Range(8.0f, 10.0f), Random.Range(5.0f, 10.0f));
				scenTrans1.localRotation = Trans.QuatEul(Random.Range(-180.0f, 180.0f), Random.Range(-180.0f, 180.0f), Random.Range(-180.0f, 180.0f));
			}
		}
		for(int r = -scenRingSeed; r <= scenRingSeed; r++) {
			for(int t = -scenRingSeed; t <= scenRingSeed; t++) {
				GameObject spawnOb;
				// Random index from 0 to Length - 1, since integer Range excludes the top.
				spawnOb = (GameObject)Instantiate(crystalFabs[Random.Range(0, crystalFabs.Length)]);
				spawnOb.name = "floor crys " + r + "-" + t;
				Transform scenTrans1 = spawnOb.transform;
				scenTrans1.parent = sceneOb.transform;
				scenTrans1.position = new Vector3(r * 75.0f + Random.Range(-45.0f, 45.0f), Random.Range(-65.0f, -55.0f), t * 75.0f + (r % 2) * 60.0f + Random.Range(-25.0f, 25.0f));
				scenTrans1.localScale = new Vector3(Random.Range(5.0f, 4.0f), Random.Range(4.0f, 5.0f), Random.Range(5.0f, 4.0f)) * Random.Range(2.0f, 4.0f);
				scenTrans1.localRotation = Trans.QuatEul(Random.Range(-180.0f, 180.0f), Random.Range(-180.0f, 180.0f), Random.Range(-180.0f, 180.0f));
			}
		}
		for(int r = -(scenRingSeed - 1); r <= (scenRingSeed - 1); r++) {
			for(int t = -(scenRingSeed - 1); t <= (scenRingSeed - 1); t++) {
				GameObject scenOb;
				scenOb = (GameObject)Instantiate(bouldFab);
				scenOb.name = "top rocks " + r + "-" + t;
				Transform scenTrans1 = scenOb.transform;
				scenTrans1.parent = sceneOb.transform;
				// Top rocks float above the play plane at 50–65 on a 90 grid.
				scenTrans1.position = new Vector3(r * 90.0f + Random.Range(-20.0f, 20.0f), Random.Range(50.0f, 65.0f), t * 90.0f + (r % 2) * 90.0f + Random.Range(-20.0f, 20.0f));
				Quaternion scenQuat = Quaternion.identity;
				scenQuat.eulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
				scenTrans1.rotation = scenQuat;
				scenTrans1.localScale = new Vector3(Random.Range(0.62f, 0.5f), Random.Range(0.62f, 0.5f), Random.Range(0.62f, 0.5f));
			}
		}
		float boundWideScale = 666.0f;
		float boundHighScale = 15.0f;
		float boundWallScale = 5.0f;
		float boundHighWallScale = 3.0f;
		// Block spacing is 666/30 = 22.2, and ceil(666/37.5) = 18 blocks per side, so j runs from
		// -18 to 17: 36 blocks per sector, covering -399.6 to 377.4 along the edge.
		float boundWallNum = boundWideScale / (boundHighScale * 2.0f);
		int boundWallNum2 = (int)Mathf.Ceil(boundWideScale / (boundHighScale * 2.5f));
		for(int n = 0; n < 5; n++) {
			GameObject sectorOb = new GameObject("wall" + n); // each wall number changes the general area
			sectorOb.Localize(scenTrans);
			sectorOb.transform.localRotation = Trans.QuatY(18.0f + 72.0f * n);
			for(int j = -boundWallNum2; j < boundWallNum2; j++) { // main wall
				GameObject boundOb = (GameObject)Instantiate(bouldFab);
				boundOb.Localize(sectorOb);
				boundOb.transform.localPosition = new Vector3(-boundWideScale / 2.0f, 8.0f, j * boundWallNum);
				boundOb.transform.localScale = new Vector3(boundWallScale, boundHighWallScale, boundHighScale);
				// i takes -3, -1 and 1: three support blocks 16 further out at heights -48, -16
				// and 16, scaled (32,24,32), (24,20,24) and (16,16,16).
				for(int i = -3; i < 2; i += 2) { // main wall
					GameObject boundOb2 = (GameObject)Instantiate(bouldFab);
					boundOb2.Localize(sectorOb);
					boundOb2.transform.localPosition = new Vector3(-boundWideScale / 2.0f - 16.0f, i * 16.0f, j * boundWallNum);
					boundOb2.transform.localScale = new Vector3(20 - i * 4, 18 - i * 2, 20 - i * 4);
				}
			}
		}
		
		// terrain
		if(terrainMat == null) {
			// A dull material tinted with the zone colour is created once and kept in terrainMat
			// for later rounds.
			terrainMat = MaterialHelper.CreateMaterialDull();
			terrainMat.color = color;
		}
		for(int r = -(scenRingSeed - 1); r <= (scenRingSeed - 1); r++) {
			for(int t = -(scenRingSeed - 1); t <= (scenRingSeed - 1); t++) {
				GameObject terrainOb = new GameObject("terrain_plane");
				terrainOb.transform.parent = sceneOb.transform;
				// Nine hex-mesh planes 255 apart at y -55, each 285 to 335 across, so neighbours
				// overlap by 30 to 80.
				terrainOb.transform.position = new Vector3(r * 255, -55, t * 255);
				terrainOb.transform.rotation = Trans.QuatY(Random.Range(-18.0f, 18.0f)); 
				MeshGenPlaneHex terrainGen = terrainOb.AddComponent<MeshGenPlaneHex>();
				terrainGen.widthSegments = 10;
				terrainGen.width = Random.Range(285.0f, 335.0f);
				terrainGen.lengthSegments = 10;
				terrainGen.length = Random.Range(285.0f, 335.0f);
				terrainGen.randomRadius = 5.0f;
				terrainGen.randomAxisRatio = new Vector3(3.0f, 8.0f, 3.0f);
				// Each plane gets its own material copy, darkened 20–40% toward black, so the
				// planes differ in shade.
				terrainOb.GetComponent<MeshRenderer>().material = new Material(terrainMat);
				terrainOb.GetComponent<MeshRenderer>().material.CopyPropertiesFromMaterial(terrainMat);
				terrainOb.GetComponent<MeshRenderer>().material.color = Color.Lerp(terrainMat.color, Color.black, Random.Range(0.2f, 0.4f));
			}
		}
	}

	/// <summary>
	/// Rebuilds the zone menu from scratch: title and description, a row of star classes beside a
	/// util column, a row of NPC classes, an optional Auto Join button, team and submarine buttons,
	/// and Close. Items placed with AddItemBottom start a new row; the others copy the previous
	/// item's gridY and join that row through SetMenuFrame.
	/// </summary>
	public void OpenZoneMenu()
	{
		// Closes any existing menu first, so repeated calls from SubZone do not stack frames.
		if(menuFrame != null) { menuFrame.Close(); }
		
		menuFrame = UIMenuFrame.CreateFrame("MenuZoneAsteroidea", 1);
		// Doubles the frame's default grid width.
		menuFrame.gridWidth = menuFrame.gridWidth * 2;

		UIMenuItem titleItem = menuFrame.CreateMenuItem();
		titleItem.SetSelected(-2);
		titleItem.createBg = 0;
		titleItem.gridHeight = 1;
		titleItem.SetText(subZone.title);
		titleItem.SetTextColor(subZone.color);
		menuFrame.AddItemBottom(titleItem);

		UIMenuItem descItem = menuFrame.CreateMenuItem();
		descItem.SetSelected(-2);
		descItem.createBg = 0;
		descItem.gridHeight = 2.5f;
		menuFrame.AddItemBottom(descItem);
		descItem.SetText(subZone.description);
		
		// options - star class menus
		List<string> classes = new List<string>(){"star_quad", "star_penta"};
		int i = -1;
		UIMenuItem prevMenu = null;
		foreach(string classKey in classes) {
			i++;
			UnitClass gotClass = MasterUnits.GetClass(classKey);
			UIMenuItem menuItem = menuFrame.CreateMenuItem();
			menuItem.gridHeight = 3;
			// Each star item is a third wide, at x = 0 and 1/3; the last third is left for the
			// util column.
			menuItem.gridWidth = 1.0f / 3.0f;
			menuItem.gridX = i * 0.3333333f;
			string className = gotClass.GetName();
			menuItem.SetText(className);
			menuItem.SetTextAnchor(TextAnchor.LowerCenter);
			menuItem.SetTextColor(teamStars.GetColor());
			menuItem.callbackPress = (object inc_obj) => {
				MenuClass.OpenClass(gotClass, teamStars.GetID());
			};
			menuItem.bgColors[0] = new Color(0.1f, 0.1f, 0.1f, 0.0f);
			if(i == 0) {
				menuFrame.AddItemBottom(menuItem);
			} else {
				menuItem.gridY = prevMenu.gridY;
				menuItem.SetMenuFrame(menuFrame);
			}
			GameObject modelFab = gotClass.GetModelFab();
			if(modelFab != null) {
				GameObject previewOb = (GameObject)GameObject.Instantiate(modelFab);
				previewOb.SendMessage("SetTeam", teamStars.GetID(), SendMessageOptions.DontRequireReceiver);
				menuItem.AddContent(previewOb);
				previewOb.transform.localPosition = menuItem.GetLocalCenter() + new Vector3(0.0f, 1.7f, -1.0f);
				// The first preview (star_quad) is drawn at scale 0.8, the second (star_penta) at
				// 0.2.
				if(i == 0) {
					previewOb.transform.localScale = Vector3.one * 0.8f;
				} else {
					previewOb.transform.localScale = Vector3.one * 0.2f;
				}
				previewOb.transform.localRotation = Trans.QuatEul(270.0f, 0.0f, 0.0f);
			}
			prevMenu = menuItem;
		}
		
		
		// options - npc master class
		List<string> masterClassesReq = new List<string>(){"zynanthium", "zyna_bomb"};
		i = -1;
		foreach(string utilKey in masterClassesReq) {
			i++;
			Utility gotUtil = MasterUtils.GetUtilFab(utilKey).GetComponent<Utility>();
			UIMenuItem menuItem = menuFrame.CreateMenuItem();
			menuItem.gridHeight = 1.5f;
			menuItem.bgPadding *= 2;
			menuItem.gridWidth = 1.0f / 3.0f;
			// prevMenu is the last star item here, so the two util items sit at its gridY and
			// gridY + 1.5 in the right third; two items of height 1.5 fill the star row's height
			// of 3.
			menuItem.gridY = prevMenu.gridY + (i * 1.5f);
			menuItem.gridX = 0.66666f;
			menuItem.SetText(gotUtil.title);
			menuItem.SetTextAnchor(TextAnchor.MiddleRight);
			menuItem.callbackPress = (object inc_obj) => {
				MenuUtil.Open(gotUtil.gameObject, -2);
			};
			menuItem.bgColors[0] = new Color(0.1f, 0.1f, 0.1f, 0.0f);
			menuItem.SetMenuFrame(menuFrame);
			if(gotUtil != null) {
				GameObject utilModel = gotUtil.GetIcon();
				menuItem.AddContent(utilModel);
				utilModel.transform.localPosition = menuItem.GetLocalCenter() + new Vector3(-8.5f, 0.0f, -1.0f);
				utilModel.transform.localScale = Vector3.one * 2.62f;
				utilModel.transform.localRotation = Trans.QuatEul(270.0f, 0.0f, 0.0f);
			}
		}

		// options - npc class menus
		List<string> npcClasses = new List<string>(){"zynasteroid_m", "clama", "crymzyn_npc", "fleming_npc"};
		i = -1;
		foreach(string classKey in npcClasses) {
			i++;
			UnitClass gotClass = MasterUnits.GetClass(classKey);
			UIMenuItem menuItem = menuFrame.CreateMenuItem();
			menuItem.gridHeight = 2;
			// Four NPC items, each a quarter wide, at x = 0, 0.25, 0.5 and 0.75, with previews in
			// Rock team colours.
			menuItem.gridWidth = 0.25f;
			menuItem.gridX = i * 0.25f;
			string className = gotClass.GetName();
			menuItem.SetText(className);
			menuItem.SetTextAnchor(TextAnchor.LowerCenter);
			menuItem.SetTextColor(color);
			menuItem.callbackPress = (object inc_obj) => {
				MenuClass.OpenClass(gotClass, teamRocks.GetID());
			};
			menuItem.bgColors[0] = new Color(0.1f, 0.1f, 0.1f, 0.0f);
			if(i == 0) {
				menuFrame.AddItemBottom(menuItem);
			} else {
				menuItem.gridY = prevMenu.gridY;
				menuItem.SetMenuFrame(menuFrame);
			}
			GameObject modelFab = gotClass.GetModelFab();
			if(modelFab != null) {
				GameObject previewOb = (GameObject)GameObject.Instantiate(modelFab);
				previewOb.SendMessage("SetTeam", teamRocks.GetID(), SendMessageOptions.DontRequireReceiver);
				menuItem.AddContent(previewOb);
				previewOb.transform.localPosition = menuItem.GetLocalCenter() + new Vector3(0.0f, 1.3f, -1.0f);
				previewOb.transform.localScale = new Vector3(1.38f, 1.38f, 1.38f);
				previewOb.transform.localRotation = Trans.QuatEul(270.0f, 0.0f, 0.0f);
			}
			prevMenu = menuItem;
		}

		SubTeam friendTeam = MasterPlayers.GetMyTeam();
		// A player without a team (null or ID below 1) gets an Auto Join button coloured after the
		// zone's auto-join team and selected by default.
		if(friendTeam == null || friendTeam.GetID() < 1) {
			friendTeam = MasterPlayers.GetTeam(subZone.GetAutoJoinTeam());
			UIMenuItem autoJoinButton = menuFrame.CreateMenuItem();
			autoJoinButton.bgColors[0] = Color.Lerp(friendTeam.GetColor(), Color.grey, 0.38f);
			autoJoinButton.bgColors[1] = friendTeam.GetColor();
			autoJoinButton.SetText("Auto Join");
			autoJoinButton.callbackPress = (object inc_obj) => {
				MasterPlayers.MakeTeamRequestAuto();
				menuFrame.Close();
			};
			menuFrame.AddItemBottom(autoJoinButton);
			menuFrame.SetSelectedItem(autoJoinButton);
		}

		// options - menu
		UIMenuItem teamsMenuItem = menuFrame.CreateMenuItem();
		teamsMenuItem.gridWidth = 0.5f;
		teamsMenuItem.SetText("Choose Team");
		teamsMenuItem.callbackPress = (object inc_obj) => {
			MenuTeam.Open();
		};
		menuFrame.AddItemBottom(teamsMenuItem);

		// options - menu
		UnitClass playerClass = MasterPlayers.GetMyClass();
		UIMenuItem submarineMenuItem = menuFrame.CreateMenuItem();
		submarineMenuItem.gridWidth = 0.5f;
		submarineMenuItem.gridX = 0.5f;
		// Shares the Choose Team row, taking the right half.
		submarineMenuItem.gridY = teamsMenuItem.gridY;
		submarineMenuItem.SetText("Choose Submarine");
		submarineMenuItem.SetTextColor(Color.Lerp(friendTeam.GetColor(), Color.white, 0.38f));
		submarineMenuItem.callbackPress = (object inc_obj) => {
			// The server opens the class menu without a team argument; clients open it for the
			// zone's auto-join team.
			if(MasterConnect.IsServer()) {
				MenuClass.Open();
			} else {
				MenuClass.Open(subZone.GetAutoJoinTeam());
			}
		};
		submarineMenuItem.Refresh();
		if(playerClass != null && playerClass.GetModelFab() != null) {
			GameObject previewOb = (GameObject)GameObject.Instantiate(playerClass.GetModelFab());
			previewOb.SendMessage("SetTeam", MasterPlayers.GetMyTeamID(), SendMessageOptions.DontRequireReceiver);
			submarineMenuItem.AddContent(previewOb);
			// The preview's x offset is 5% of the item width minus 2.4, measured from the item's
			// centre.
			previewOb.transform.localPosition = submarineMenuItem.GetLocalCenter() + new Vector3((submarineMenuItem.GetWidth() * 0.05f) - 2.4f, 0.0f, -1.0f);
			previewOb.transform.localScale = Vector3.one;
			previewOb.transform.localRotation = Trans.QuatEul(270.0f, 0.0f, 0.0f);
		}

		// option - close menu
		UIMenuItem closeMenuItem = menuFrame.CreateMenuItem();
		closeMenuItem.SetText("Close Menu");
		closeMenuItem.callbackPress = (object inc_obj) => {
			menuFrame.Close();
		};
		closeMenuItem.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(closeMenuItem);

	}
}
