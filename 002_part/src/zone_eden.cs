/*
 * Runs one arena zone in which a server-controlled NPC team grows and defends flesh structures
 * while a segmented serpent roams the map. Awake wires the SubZone callbacks on every peer. On the
 * server, Start sets up player spawning, requests the obstacle layout, schedules the first serpent
 * and places the NPC spawners. OnMapLoaded defines the NPC unit classes and sets teamDemgons,
 * which Start's spawner code reads, so OnMapLoaded must run first. Flesh and zynanthium pickups
 * are counted per unit in pickedFlesh and pickedZynan to drive tumor→mound→heap growth and minion
 * spawns, and OnUnitDestroy clears those counts, respawns or splits the serpent and drops loot.
 * Obstacles come from one random seed that the server sends to peers, and each peer's
 * MessageHandler rebuilds the same layout with CreateObstacles.
 */
using UnityEngine;
using System.Collections.Generic;

public class zone_eden : MonoBehaviour {

	/// <summary>
	/// Taken from the same GameObject in Awake. Every zone callback this class uses is registered
	/// on it.
	/// </summary>
	public SubZone subZone;

	/// <summary>
	/// Prefab that InitScenery instantiates once and parents under the viewer.
	/// </summary>
	public GameObject fogfab;
	/// <summary>
	/// The live fog instance made from fogfab, or null on a dedicated server, where InitScenery
	/// returns early.
	/// </summary>
	public GameObject fogob;

	/// <summary>
	/// Prefab cloned for every visual rock piece on pillars and arena walls. It is only
	/// instantiated on peers that are not dedicated servers.
	/// </summary>
	public GameObject wallFab;

	[HideInInspector]
	public int seedOrig = 1;

	[HideInInspector]
	public SubTeam teamDemgons;

	/// <summary>
	/// Side indices (0–3) already used for serpent spawns in the current cycle.
	/// ServerSpawnSerpentine empties it once all four sides have been used.
	/// </summary>
	public List<int> serpSpawnedAt = new List<int>();
	/// <summary>
	/// Entry route for the most recently spawned serpent head. OnUnitSpawn hands it to the head's
	/// mover, and that mover's finish callback overwrites this shared field with
	/// serpMoveToListFinal.
	/// </summary>
	public List<Vector3> serpMoveToList = new List<Vector3>();
	/// <summary>
	/// Square loop that a serpent head repeats, with random mirroring and jitter, after it finishes
	/// its entry route.
	/// </summary>
	public List<Vector3> serpMoveToListFinal = new List<Vector3>();
	/// <summary>
	/// Index into the side arrays of ServerSpawnSerpentine for the last spawn. It stays -1 until
	/// the first spawn.
	/// </summary>
	public int serpAt = -1;

	/// <summary>
	/// Outer key is the ID of the unit that picked up a flesh chunk. Inner key is the chunk's
	/// GetUnitID value and maps to a pickup count. An entry is removed when its unit is destroyed.
	/// </summary>
	public Dictionary<int,Dictionary<int,int>> pickedFlesh = new Dictionary<int, Dictionary<int,int>>();
	/// <summary>
	/// Same layout as pickedFlesh, counting zynanthium pickups.
	/// </summary>
	public Dictionary<int,Dictionary<int,int>> pickedZynan = new Dictionary<int, Dictionary<int,int>>();

	/// <summary>
	/// There is no server check here, so clients also get these callbacks. Server-only work is
	/// gated inside each handler.
	/// </summary>
	protected void Awake(){
		subZone = gameObject.GetComponent<SubZone>();
		// OnNewPlayer only acts on the server, where it sends the current obstacle seed to the new
		// player.
		subZone.callbackNewPlayer = delegate(GameObject inc_ob) {
			OnNewPlayer(inc_ob.GetComponent<SubPlayer>());
		};
		// Receives zone messages, including the CreateObstacles seed broadcast that MessageHandler
		// turns into an obstacle layout.
		subZone.zoneMessageHandler=delegate(string inc_string) {
			MessageHandler(inc_string);
		};
		subZone.openZoneMenu=delegate(GameObject inc_ob) {
			OpenZoneMenu();
		};
	}

	protected void Start(){

		if (MasterConnect.IsServer()){

			// Places each spawning player at a random point with X and Z in −55..55 and a height
			// of 10, so players start near the centre of the 452-wide arena.
			subZone.callbackSpawnPlayer=delegate(object inc_ob) {

				SubPlayer spwan_player = (SubPlayer)inc_ob;

				Vector3 spawn_pos = new Vector3(Random.Range(-55f,55f),10f,Random.Range(-55f,55f));

				MasterUnits.CreateUnitPrimary(spwan_player.playerID,spawn_pos);

			};

			// Clears all units and utilities and broadcasts a fresh random seed. This runs before
			// anything below creates units.
			ServerCreateObstacles();

			MasterGame.PathScan();

			// The first serpent appears 10 seconds after start. Later serpents are spawned from
			// OnUnitDestroy.
			ObjectDelegator.DelegateDelay(delegate(GameObject del_del_ob) {
				ServerSpawnSerpentine();
			},10f);

			// Twelve anchors: the four diagonal corners at ±105, then two rings of cardinal points
			// at 135 and 125 from the centre.
			List<Vector3> spawn_ats = new List<Vector3>();

			spawn_ats.Add(new Vector3(-105f,0f,105f));
			spawn_ats.Add(new Vector3(105f,0f,105f));
			spawn_ats.Add(new Vector3(105f,0f,-105f));
			spawn_ats.Add(new Vector3(-105f,0f,-105f));

			spawn_ats.Add(new Vector3(0f,0f,135f));
			spawn_ats.Add(new Vector3(135,0f,0f));
			spawn_ats.Add(new Vector3(0f,0f,-135));
			spawn_ats.Add(new Vector3(-135,0f,0f));

			spawn_ats.Add(new Vector3(0f,0f,125f));
			spawn_ats.Add(new Vector3(125,0f,0f));
			spawn_ats.Add(new Vector3(0f,0f,-125));
			spawn_ats.Add(new Vector3(-125,0f,0f));

			// One heap spawner per anchor. Each is jittered by ±15 in X and Z, raised to height 10
			// and given a random yaw.
			foreach (Vector3 spawn_at in spawn_ats){

				GameObject ob_spawn = new GameObject();
				ob_spawn.transform.parent=transform;
				ob_spawn.transform.position=new Vector3(spawn_at.x+Random.Range(-15f,15f),10f,spawn_at.z+Random.Range(-15f,15f));
				ob_spawn.transform.rotation=Trans.QuatY(Random.Range(0,360f));
				ob_spawn.name="heap spawner";
				MapUnitSpawn map_spawn = ob_spawn.AddComponent<MapUnitSpawn>();
				map_spawn.unitType="dem_heap";
				map_spawn.spawnTeam=teamDemgons.GetID();
				map_spawn.spawnTime=220f;
				map_spawn.spawnAvoid=1;
				map_spawn.spawnAvoidRadius=5f;
				map_spawn.wallCompensateMax=35f;
				map_spawn.spawnRange=new Vector3(25f,0f,25f);
				map_spawn.maxUnits=1;
				// The spawners keep at most one heap alive each and spawn again at a spawnTime of
				// 220.
				map_spawn.timeUntilFirstSpawn=Random.Range(32f,15f);

				// The spawner gets 0 to block or 1 to allow. Once teamDemgons has more than 85
				// units, all heap and mound spawners stop, because both sets use this same cap.
				map_spawn.callbackSpawnCheck=delegate(GameObject inc_spawner_ob) {
					if (teamDemgons.GetUnitCount()>85){return 0;}
					return 1;
				};

			}

			// Mound spawners reuse the anchors scaled outward by 1.2 with ±25 jitter. For example,
			// anchor (0,0,135) lands near Z = 162 ± 25.
			foreach (Vector3 spawn_at in spawn_ats){

				GameObject ob_spawn = new GameObject();
				ob_spawn.transform.parent=transform;
				ob_spawn.transform.position=new Vector3(spawn_at.x*1.2f+Random.Range(-25f,25f),10f,spawn_at.z*1.2f+Random.Range(-25f,25f));
				ob_spawn.transform.rotation=Trans.QuatY(Random.Range(0,360f));
				ob_spawn.name="mound spawner";
				MapUnitSpawn map_spawn = ob_spawn.AddComponent<MapUnitSpawn>();
				map_spawn.unitType="dem_mound";
				map_spawn.spawnTeam=teamDemgons.GetID();
				map_spawn.spawnTime=150f;
				map_spawn.spawnAvoid=1;
				map_spawn.spawnAvoidRadius=5f;
				map_spawn.wallCompensateMax=35f;
				map_spawn.spawnRange=new Vector3(35f,0f,35f);
				map_spawn.maxUnits=1;
				map_spawn.timeUntilFirstSpawn=Random.Range(22f,15f);

				map_spawn.callbackSpawnCheck=delegate(GameObject inc_spawner_ob) {
					if (teamDemgons.GetUnitCount()>85){return 0;}
					return 1;
				};

			}

			for (int d = 0;d<2;d+=55){
				GameObject ob_spawn = new GameObject();
				ob_spawn.transform.parent=transform;
				ob_spawn.transform.position=new Vector3(Random.Range(-25f,25f),10f,d*100f+Random.Range(25f,-25f));
				ob_spawn.transform.rotation=Trans.QuatY(Random.Range(0,360f));
				ob_spawn.name="waspring spawner";
				MapUnitSpawn map_spawn = ob_spawn.AddComponent<MapUnitSpawn>();
				// Waspring spawners have no callbackSpawnCheck, so the 85-unit cap does not limit
				// them. Their spawnRange of 225 reaches across most of the arena, and they keep up
				// to two alive.
				map_spawn.unitType="waspring_npc";
				map_spawn.spawnTeam=teamDemgons.GetID();
				map_spawn.spawnTime=220f;
				map_spawn.spawnRange=new Vector3(225f,0f,225f);
				map_spawn.maxUnits=2;
				map_spawn.timeUntilFirstSpawn=Random.Range(25f,225f);
				map_spawn.lastTimeSpawned=1f;
				map_spawn.wallCompensateMax=45f;
			}

			// Runs for each utility the server spawns. Only flesh_chunk and zynanthium get an
			// "AppUn" handler, which receives the ID of the unit that took the item as a string.
			subZone.callbackUtilSpawn=delegate(GameObject inc_ob) {
				Utility newUtil = inc_ob.GetComponent<Utility>();

				if (newUtil.label=="flesh_chunk"){
					newUtil.AddUtilMessageDelegate("AppUn",delegate(string inc_unit_id_string) {
						// If parsing fails, int.TryParse writes 0 into nu_id and overrides the −1,
						// so the lookup is then for unit ID 0.
						int nu_id = -1;
						int.TryParse(inc_unit_id_string,out nu_id);
						Unit gotUnit = MasterUnits.GetUnit(nu_id);
						// A pickup counts only when the receiving unit exists and the chunk
						// carries a player ID of 0 or more.
						if (gotUnit!=null && newUtil.GetPlayerID()>-1){

							// Creates the inner dictionary and the per-chunk counter lazily, so
							// the increment below always finds a key.
							if (!pickedFlesh.ContainsKey(nu_id)){
								pickedFlesh[nu_id]=new Dictionary<int, int>();
							}
							if (!pickedFlesh[nu_id].ContainsKey(newUtil.GetUnitID())){
								pickedFlesh[nu_id][newUtil.GetUnitID()]=0;
							}

							pickedFlesh[nu_id][newUtil.GetUnitID()]=pickedFlesh[nu_id][newUtil.GetUnitID()]+1;

							// A tumor grows into a mound once the total across all its chunk
							// counters exceeds 5, so the sixth flesh pickup triggers it. Earlier
							// pickups heal it by 20 through negative damage.
							if (gotUnit.GetClassID()=="dem_tumor"){
								if (MaterialHelper.SumDictionaryInt(pickedFlesh[nu_id])>5){
									GameObject morph = MasterUnits.CreateUnit(gotUnit.GetTeamID(),-1,"dem_mound",gotUnit.GetPosition(),gotUnit.GetYRot());
									// The "silent" mode makes OnUnitDestroy skip loot drops for
									// the replaced unit, though it still clears the unit's
									// counters there.
									MasterUnits.ServerDestroyUnit(nu_id,"silent");
								}
								else {
									gotUnit.hullScript.ApplyDamage(-20f,inc_ob,string.Empty);
								}
							}

							// gotUnit is still the original unit, so a tumor that has just morphed
							// does not also pass this mound check in the same call. A mound needs
							// a total above 10, that is 11 pickups, to become a heap.
							if (gotUnit.GetClassID()=="dem_mound"){
								if (MaterialHelper.SumDictionaryInt(pickedFlesh[nu_id])>10){
									GameObject morph = MasterUnits.CreateUnit(gotUnit.GetTeamID(),-1,"dem_heap",gotUnit.GetPosition(),gotUnit.GetYRot());
									MasterUnits.ServerDestroyUnit(nu_id,"silent");
								}
								else {
									gotUnit.hullScript.ApplyDamage(-20f,inc_ob,string.Empty);
								}
							}

							// A heap is always healed by 20. Unlike the tumor and mound checks,
							// the minion threshold uses a single chunk's counter, not the sum: the
							// tenth pickup under the same chunk ID spawns a crymzyn and resets
							// that counter to 0.
							if (gotUnit.GetClassID()=="dem_heap"){
								gotUnit.hullScript.ApplyDamage(-20f,inc_ob,string.Empty);
								if (pickedFlesh[nu_id][newUtil.GetUnitID()]>9){
									// The crymzyn is controlled by the heap's own controller
									// player. The zynanthium branch instead assigns the chunk's
									// player.
									GameObject dragger = MasterUnits.CreateUnit(gotUnit.GetTeamID(),gotUnit.GetControllerPlayerID(),"crymzyn_npc",gotUnit.GetPosition(),gotUnit.GetYRot());
									Unit draggerPicker = dragger.GetComponent<Unit>();
									// The crymzyn's "ai_2" mover, if present, is set to defend the
									// heap.
									GameObject defenseAi = draggerPicker.GetUtil("ai_2");
									if (defenseAi!=null){
										UtilUnitMover defAiScript = defenseAi.GetComponent<UtilUnitMover>();
										defAiScript.SetDefendee(gotUnit.gameObject);
									}
									pickedFlesh[nu_id][newUtil.GetUnitID()]=0;
								}
							}
						}
					});
				}

				// Zynanthium does not grow units. It only spawns defenders from mounds and heaps,
				// counting per chunk ID.
				if (newUtil.label=="zynanthium"){
					newUtil.AddUtilMessageDelegate("AppUn",delegate(string inc_unit_id_string) {
						int nu_id = -1;
						int.TryParse(inc_unit_id_string,out nu_id);
						Unit gotUnit = MasterUnits.GetUnit(nu_id);
						if (gotUnit!=null && newUtil.GetPlayerID()>-1){

							if (!pickedZynan.ContainsKey(nu_id)){
								pickedZynan[nu_id]=new Dictionary<int, int>();
							}
							if (!pickedZynan[nu_id].ContainsKey(newUtil.GetUnitID())){
								pickedZynan[nu_id][newUtil.GetUnitID()]=0;
							}

							pickedZynan[nu_id][newUtil.GetUnitID()]=pickedZynan[nu_id][newUtil.GetUnitID()]+1;


							// On a mound, the second pickup under one chunk ID (count > 1) resets
							// the counter and spawns a fleming on the mound's team, controlled by
							// the chunk's player, which then defends the mound.
							if (gotUnit.GetClassID()=="dem_mound"){
								if (pickedZynan[nu_id][newUtil.GetUnitID()]>1){
									pickedZynan[nu_id][newUtil.GetUnitID()]=0;

									GameObject morph = MasterUnits.CreateUnit(gotUnit.GetTeamID(),newUtil.GetPlayerID(),"fleming_npc",gotUnit.GetPosition(),gotUnit.GetYRot());
									Unit gotPicker = morph.GetComponent<Unit>();

									GameObject defenseAi = gotPicker.GetUtil("ai_2");
									if (defenseAi!=null){
										UtilUnitMover defAiScript = defenseAi.GetComponent<UtilUnitMover>();
										defAiScript.SetDefendee(gotUnit.gameObject);
									}

								}
							}

							// On a heap, the fifth pickup under one chunk ID (count > 4) resets
							// the counter and spawns a vagyr set to defend the heap.
							if (gotUnit.GetClassID()=="dem_heap"){
								if (pickedZynan[nu_id][newUtil.GetUnitID()]>4){
									pickedZynan[nu_id][newUtil.GetUnitID()]=0;

									GameObject dragger = MasterUnits.CreateUnit(gotUnit.GetTeamID(),newUtil.GetPlayerID(),"vagyr_npc",gotUnit.GetPosition(),gotUnit.GetYRot());
									Unit draggerPicker = dragger.GetComponent<Unit>();

									GameObject defenseAi = draggerPicker.GetUtil("ai_2");
									if (defenseAi!=null){
										UtilUnitMover defAiScript = defenseAi.GetComponent<UtilUnitMover>();
										defAiScript.SetDefendee(gotUnit.gameObject);
									}
								}
							}
						}
					});
				}

			};
		}

		// Both calls run on every peer. InitScenery returns early on a dedicated server.
		InitScenery ();
		OpenZoneMenu ();

	}

	protected void Update(){

	}

	/// <summary>
	/// Registers the zone's NPC classes. Five are tuned copies of existing classes, and three are
	/// new flesh-structure classes. It then creates or finds teamDemgons, which Start and later
	/// callbacks depend on.
	/// </summary>
	public void OnMapLoaded(){

		// Each copy is given a new label ending in _npc. The spawners, morphs and loot code in
		// this class all refer to units by these labels.
		UnitClass fleming = MasterUnits.CreateUnitClassCopy("fleming_npc","fleming");
		fleming.SetSelectable(0);
		fleming.thrustRating=fleming.thrustRating*0.7f;
		// Each copied NPC class here except the crymzyn, and the vagyr below, gets a "zyna"
		// resistance of 0.1.
		fleming.resistances["zyna"]=0.1f;
		fleming.maxHull=35f;
		fleming.SetName("Demgon Fleming");
		// The JSON names the util slot the AI should fire, by its label, and the range at which it
		// fires.
		fleming.AddUtil("ai_2","{\"ParamTrig\":{\"SlotTrigLabel\":\"sword\",\"SlotTrigRange\":2.62}}");

		UnitClass crym = MasterUnits.CreateUnitClassCopy("crymzyn_npc","crymzyn");
		crym.SetSelectable(0);
		crym.thrustRating=crym.thrustRating*0.75f;
		crym.resistances["zyna"]=0.1f;
		crym.maxHull=65f;
		crym.SetName("Demgon Crymzyn");

		UnitClass demolith = MasterUnits.CreateUnitClassCopy("demolith_npc","demolith");
		demolith.SetSelectable(0);
		demolith.thrustRating=demolith.thrustRating*0.62f;
		// Its chargeRate is 1.5 times the base. Heaps produce this class through their spawn_unit
		// util.
		demolith.chargeRate=demolith.chargeRate*1.5f;
		demolith.resistances["zyna"]=0.1f;
		demolith.maxHull=75f;
		demolith.AddUtil("ai_2","{\"ParamTrig\":{\"SlotTrigLabel\":\"zyna_spike\",\"SlotTrigRange\":8.62,\"AimerProx\":8.5}}");
		demolith.SetName("Demgon Demolith");

		UnitClass waspring = MasterUnits.CreateUnitClassCopy("waspring_npc","waspring");
		waspring.SetSelectable(0);
		waspring.thrustRating=waspring.thrustRating*0.9f;
		waspring.chargeRate=waspring.chargeRate*1.8f;
		waspring.resistances["zyna"]=0.1f;
		waspring.SetName("Demgon Waspring");
		waspring.AddUtil("ai_2","{\"ParamTrig\":{\"SlotTrigLabel\":\"zyna_spray\",\"SlotTrigRange\":3.62,\"AimerProx\":1.6}}");
		// Two separate ai_trigger utils fire the cloak and zyna_syringe slots at their own
		// frequency values. The cloak trigger has SlotTrigIfTarg set to 0.
		waspring.AddUtil ("ai_trigger","{\"ParamTrig\":{\"SlotTrigLabel\":\"cloak\",\"SlotTrigIfTarg\":0,\"SlotTrigFreq\":25.1}}");
		waspring.AddUtil ("ai_trigger","{\"ParamTrig\":{\"SlotTrigLabel\":\"zyna_syringe\",\"SlotTrigFreq\":.5}}");
		waspring.maxHull=105f;

		UnitClass vagyr = MasterUnits.CreateUnitClassCopy("vagyr_npc","vagyr");
		vagyr.SetSelectable(0);
		vagyr.thrustRating=vagyr.thrustRating*0.75f;
		vagyr.maxHull=55f;
		vagyr.resistances["zyna"]=0.1f;
		// Clears the inherited loadout so the vagyr carries only the utils added below.
		vagyr.ClearUtils();
		vagyr.AddUtil("patch_rib");
		vagyr.AddUtil("patch_burst");
		vagyr.AddUtil("ai_healer");
		vagyr.AddUtil("zyna_spray");
		vagyr.AddUtil("ai_trigger","{\"ParamTrig\":{\"SlotTrigLabel\":\"zyna_spray\",\"SlotTrigRange\":5.5}}");
		vagyr.SetName("Demgon Vagyr");

		// A new class, not a copy. Because it can pick up flesh_chunk, flesh pickups reach the
		// "AppUn" handler in Start that grows it into a mound.
		UnitClass tumor = MasterUnits.CreateUnitClass("dem_tumor");
		tumor.SetName("Flesh Tumor");
		tumor.description="When fed enough flesh, this turmor will grow into a flesh mound.";
		tumor.SetModelID("dem_tumor");
		tumor.canPickupUtils[MasterUtils.GetUtilID("flesh_chunk")]=1;
		tumor.maxHull=155f;
		// Shrinks the collider by 0.15 in radius and 0.3 in height from the default.
		tumor.colliderRadius=tumor.colliderRadius-0.15f;
		tumor.colliderHeight=tumor.colliderHeight-0.3f;

		UnitClass mound = MasterUnits.CreateUnitClass("dem_mound");
		mound.SetName("Flesh Mound");
		mound.description="When fed enough flesh, the mound will grow into a larger heap.";
		mound.SetModelID("dem_mound");
		mound.AddUtil("ferro_oxidizer");
		// AimerRadius 7.0 applies to the ferro_oxidizer trigger. The heap uses 8.0 for the same
		// trigger.
		mound.AddUtil("ai_1","{\"ParamTrig\":{\"SlotTrigLabel\":\"ferro_oxidizer\",\"SlotTrigRange\":4.62,\"AimerRadius\":7.0}}");
		// With a cooldown of 35.5 and SpawnMax 1, the mound keeps one fleming at a time. The
		// ai_trigger below fires it when a target is within 34.62.
		mound.AddUtil("spawn_unit","{\"CD\":35.5,\"ParamTrig\":{\"Class\":\"fleming_npc\",\"SpawnMax\":1,\"SpawnDef\":1}}");
		mound.AddUtil("ai_trigger","{\"ParamTrig\":{\"SlotTrigLabel\":\"spawn_unit\",\"SlotTrigIfTarg\":1,\"SlotTrigRange\":34.62,\"AimerRadius\":35.0}}");
		mound.canPickupUtils[MasterUtils.GetUtilID("flesh_chunk")]=1;
		mound.canPickupUtils[MasterUtils.GetUtilID("zynanthium")]=1;
		mound.maxHull=225f;
		mound.mass=2.5f;
		mound.colliderRadius=mound.colliderRadius+0.5f;
		mound.colliderHeight=mound.colliderHeight+1f;
		// Movement is cut to 3% thrust and 5% rotation, so the mound is nearly stationary.
		mound.thrustRating=mound.thrustRating*0.03f;
		mound.rotationRating=mound.rotationRating*0.05f;

		UnitClass heap = MasterUnits.CreateUnitClass("dem_heap");
		heap.description="When fed enough flesh, the mound will spawn defending minions.";
		heap.SetName("Flesh Heap");
		heap.SetModelID("dem_heap");
		heap.AddUtil("zyna_spray");
		heap.AddUtil("ferro_oxidizer");
		heap.AddUtil("ai_1","{\"ParamTrig\":{\"SlotTrigLabel\":\"ferro_oxidizer\",\"SlotTrigRange\":4.62,\"AimerRadius\":8.0}}");
		heap.AddUtil ("patch_burst");
		heap.AddUtil ("ai_trigger","{\"ParamTrig\":{\"SlotTrigLabel\":\"patch_burst\",\"SlotTrigIfTarg\":0,\"AimerDis\":1}}");
		// The heap has two spawn_unit utils: demoliths on a 44.5 cooldown and vagyrs on 85.5.
		heap.AddUtil("spawn_unit","{\"CD\":44.5,\"ParamTrig\":{\"Class\":\"demolith_npc\",\"SpawnMax\":1,\"SpawnDef\":1}}");
		heap.AddUtil("ai_trigger","{\"ParamTrig\":{\"SlotTrigLabel\":\"spawn_unit\",\"SlotTrigIfTarg\":1,\"SlotTrigRange\":34.62,\"AimerRadius\":30.0}}");
		heap.AddUtil("spawn_unit","{\"CD\":85.5,\"ParamTrig\":{\"Class\":\"vagyr_npc\",\"SpawnMax\":1,\"SpawnDef\":1}}");
		// Two utils share the spawn_unit label, so this trigger names a slot number. Counting the
		// heap's AddUtil calls from zero, slot 7 is the second spawn_unit, the vagyr spawner.
		heap.AddUtil("ai_trigger","{\"ParamTrig\":{\"SlotTrigNo\":7,\"SlotTrigIfTarg\":1,\"SlotTrigRange\":34.62,\"AimerRadius\":30.0}}");
		heap.canPickupUtils[MasterUtils.GetUtilID("zynanthium")]=1;
		heap.canPickupUtils[MasterUtils.GetUtilID("flesh_chunk")]=1;
		heap.colliderRadius=heap.colliderRadius+2.4f;
		heap.colliderHeight=heap.colliderHeight+4.6f;
		// Mass is 3.5 times and friction 1.7 times the base class values. Combined with 3% thrust,
		// the heap is very hard to push.
		heap.mass=3.5f*heap.mass;
		heap.friction=1.7f*heap.friction;
		heap.thrustRating=heap.thrustRating*0.03f;
		heap.rotationRating=heap.rotationRating*0.05f;
		heap.maxHull=500f;
		heap.maxEnergy=515f;
		heap.wallUnit=2;
		heap.wallUtil=2;

		// Only the server creates the team. Clients find it by the name "Serpentine", so both
		// calls must use the same string.
		if (Network.isServer){
			InitServer();
		}
		else {
			teamDemgons = MasterPlayers.GetTeam("Serpentine");
		}
	}

	public void InitServer (){

		// The colour argument is the team's RGB tint, a dark green.
		teamDemgons = MasterPlayers.ServerCreateTeam(-2,"Serpentine",new Vector3(0.2f,0.62f,0.1f),-1);

	}

	/// <summary>
	/// Runs on every peer for each destroyed unit, but only the server acts. In order, it clears
	/// pickup counters, keeps a serpent alive, splits a serpent whose tail link dies, drops loot
	/// for kills by other teams, and awards tokens on official servers.
	/// </summary>
	public void OnUnitDestroy(GameObject inc_ob){

		if (MasterConnect.isServer){

			Unit curUnit = inc_ob.GetComponent<Unit>();
			// Removes the unit's pickup counts so a later unit cannot inherit them.
			if (pickedFlesh.ContainsKey(curUnit.GetID())){
				pickedFlesh.Remove(curUnit.GetID());
			}
			if (pickedZynan.ContainsKey(curUnit.GetID())){
				pickedZynan.Remove(curUnit.GetID());
			}


			if (curUnit.GetClassID()=="dem_serp"){
				// A new serpent is spawned when the team has fewer than 2 serpent heads and tail
				// links combined.
				if ((teamDemgons.GetUnitCountClass("dem_serp")+teamDemgons.GetUnitCountClass("dem_serp_tail"))<2){
					ServerSpawnSerpentine();
				}
			}

			if (curUnit.GetClassID()=="dem_serp_tail"){

				// When a tail link dies, only its first child is handled. The loop breaks after
				// one pass.
				if (curUnit.children.Count>0){
					foreach (GameObject child in curUnit.children.Values){
						Unit childUnit = child.GetComponent<Unit>();
						// A new head is created at the child's position and rotation. The child's
						// own children are re-parented to it 2.5 behind, and the child is
						// destroyed silently, so the rear part of the chain carries on as its own
						// serpent.
						GameObject serp_head=MasterUnits.CreateUnit(teamDemgons.GetID(),-1,"dem_serp",childUnit.GetPosition(),childUnit.GetYRot());
						Unit head = serp_head.GetComponent<Unit>();
						foreach (GameObject gDown in childUnit.GetChildrenList()){
							Unit childDown = gDown.GetComponent<Unit>();
							MasterUnits.ServerSetParent(childDown.GetID(),head.GetID(),3,new Vector3(0f,0f,-2.5f),3,0f);
						}
						MasterUnits.ServerDestroyUnit(childUnit.GetID(),"silent");
						break;
					}
				}
			}

			// Loot drops only when there is a destroyer and the death was not silent. Morphs and
			// serpent splits use silent destroys, so they never drop items.
			if (curUnit.GetDestroyer()!=null && curUnit.GetDestroyMode()!="silent"){

				// Kills by the NPC team itself, or by a destroyer whose team ID is 0 or below,
				// drop nothing.
				if (curUnit.GetDestroyerTeamID()>0 && curUnit.GetDestroyerTeamID()!=teamDemgons.GetID()){

					if (curUnit.GetClassID()=="dem_serp"){

						SubTeam destroyTeam = MasterPlayers.GetTeam(curUnit.GetDestroyerTeamID());
						// The killer's team gets its own tumor only while it owns fewer than 10
						// heaps, mounds and tumors combined. The tumor keeps the serpent head's
						// velocity.
						if (destroyTeam!=null && 10>(destroyTeam.GetUnitCountClass("dem_heap")+destroyTeam.GetUnitCountClass("dem_mound")+destroyTeam.GetUnitCountClass("dem_tumor"))){
							GameObject tumorFleshOb = MasterUnits.CreateUnit(curUnit.GetDestroyerTeamID(),-1,"dem_tumor",inc_ob.transform.position,curUnit.GetYRot());
							tumorFleshOb.GetComponent<UnitMovement>().ApplyVelocity(curUnit.GetVelocity()*1f);
						}

						// All drops are created for the killer's team and unit. The patch_cube is
						// offset slightly, rotated 222° past the unit's yaw and thrown with a
						// random fraction (−0.2 to 1) of the unit's velocity.
						Transform patchSync = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.2f,1f));

					}

					if (curUnit.GetClassID()=="dem_serp_tail"){
						Transform patchSync = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position,curUnit.GetYRot(),curUnit.GetVelocity()*2f);
						Transform patchSync2 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.2f,0.6f));
					}

					if (curUnit.GetClassID()=="fleming_npc"){
						// Random.Range with int arguments excludes the maximum, so this picks 0, 1
						// or 2 and matches 1 a third of the time.
						if (Random.Range(0,3)==1){
							Transform patchSync = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(-0.1f,0f,-0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.2f,0.8f));
						}
					}

					if (curUnit.GetClassID()=="demolith_npc"){
						Transform patchSync = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position,curUnit.GetYRot(),curUnit.GetVelocity()*1.6f);
						Transform patchSync2 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.2f,1f));
					}

					if (curUnit.GetClassID()=="vagyr_npc"){
						Transform patchSync = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("zynanthium"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position,curUnit.GetYRot(),curUnit.GetVelocity()*1.6f);
						// A util_pickup carries its contents as the JSON PickType string passed
						// last.
						Transform patchSync2 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("util_pickup"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.2f,1f),"{\"PickType\":\"patch_cube\"}");

						// The else-if means at most one extra pickup. patch_burst has a 1-in-20
						// chance, and patch_rib 1 in 14 of the remaining 19/20.
						if (Random.Range(0,20)==1){
							Transform patchSync3 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("util_pickup"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.2f,0.2f),"{\"PickType\":\"patch_burst\"}");
						}
						else if (Random.Range(0,14)==1){
							Transform patchSync3 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("util_pickup"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.GetVelocity()*Random.Range(-0.5f,0.5f),"{\"PickType\":\"patch_rib\"}");
						}
					}

					if (curUnit.GetClassID()=="dem_heap"){
						// Four flesh chunks are thrown outward in the four directions around the
						// heap at speed 2, each one yawed a further 90°.
						Transform patchSync = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0f,0f,1f),curUnit.GetYRot(),curUnit.transform.rotation*Vector3.forward*2f);
						Transform patchSync2 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(-1f,0f,0f),curUnit.GetYRot()+90,curUnit.transform.rotation*Vector3.left*2f);
						Transform patchSync3 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(1f,0f,0f),curUnit.GetYRot()+180,curUnit.transform.rotation*Vector3.right*2f);
						Transform patchSync4 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0f,0f,-1f),curUnit.GetYRot()+270,curUnit.transform.rotation*Vector3.back*2f);

						Transform patchSync5 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("zynanthium"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.4f,0f,1f),curUnit.GetYRot(),curUnit.transform.rotation*Vector3.forward*5f);
						Transform patchSync6 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("zynanthium"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(-0.4f,0f,-1f),curUnit.GetYRot()+270,curUnit.transform.rotation*Vector3.back*4f);
						Transform patchSync7 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(-0.1f,0f,-0.1f),curUnit.GetYRot()+22f,curUnit.transform.rotation*Vector3.back*1f);
						Transform patchSync8 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+122f,curUnit.transform.rotation*Vector3.left*Random.Range(-1f,1f));

						// Each roll is independent and overwrites the previous pick, so the last
						// roll that succeeds wins and patch_cell stays only if every roll fails.
						// For example, if the 1-in-5 and the 1-in-55 rolls both hit, the result is
						// patch_burst. Some values are plain labels and one is a JSON PickType.
						string randPick = "patch_cell";
						if (Random.Range(0,5)==1){
							randPick="{\"PickType\":\"ferro_oxidizer\"}";
						}
						if (Random.Range(0,19)==1){
							randPick="mexibeam";
						}
						if (Random.Range(0,20)==1){
							randPick="zyna_syringe";
						}
						if (Random.Range(0,15)==1){
							randPick="zyna_spray";
						}
						if (Random.Range(0,25)==1){
							randPick="alloy_plating";
						}
						if (Random.Range(0,51)==1){
							randPick="patch_synth";
						}
						if (Random.Range(0,21)==1){
							randPick="zyna_bomb";
						}
						if (Random.Range(0,55)==1){
							randPick="patch_burst";
						}

						Transform patchSync9 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("util_pickup"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(-0.1f,0f,-0.1f),curUnit.GetYRot()+22f,curUnit.GetVelocity()*Random.Range(-0.2f,0.8f),randPick);
					}

					if (curUnit.GetClassID()=="dem_mound"){
						Transform patchSync4 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(1f,0f,0f),curUnit.GetYRot()+180,curUnit.transform.rotation*Vector3.right*2f);
						Transform patchSync6 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("flesh_chunk"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0f,0f,-1f),curUnit.GetYRot()+270,curUnit.transform.rotation*Vector3.back*2f);
						Transform patchSync7 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("zynanthium"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.4f,0f,1f),curUnit.GetYRot(),curUnit.transform.rotation*Vector3.forward*5f);
						Transform patchSync8 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("patch_cube"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(0.1f,0f,0.1f),curUnit.GetYRot()+222f,curUnit.transform.rotation*Vector3.forward*Random.Range(-1f,1f));

						// Same last-roll-wins chain as the heap, with patch_cube as the default.
						string randPick = "patch_cube";
						if (Random.Range(0,15)==1){
							randPick="{\"PickType\":\"vortex\",\"Qty\":3}";
						}
						if (Random.Range(0,15)==1){
							randPick="{\"PickType\":\"ferro_oxidizer\"}";
						}
						if (Random.Range(0,39)==1){
							randPick="mexibeam";
						}
						if (Random.Range(0,25)==1){
							randPick="zyna_spray";
						}
						if (Random.Range(0,15)==1){
							randPick="bar_tac";
						}
						if (Random.Range(0,18)==1){
							randPick="fission_charger";
						}
						if (Random.Range(0,15)==1){
							randPick="zyna_bomb";
						}
						if (Random.Range(0,21)==1){
							randPick="patch_cell";
						}
						if (Random.Range(0,75)==1){
							randPick="booster";
						}
						if (Random.Range(0,65)==1){
							randPick="zyna_shells";
						}


						Transform patchSync9 = MasterUtils.CreateUtil(MasterTime.frameNo,MasterUtils.GetUtilID("util_pickup"),curUnit.GetDestroyerTeamID(),-1,curUnit.GetDestroyerUnitID(),curUnit.transform.position+curUnit.transform.rotation*new Vector3(-0.1f,0f,-0.1f),curUnit.GetYRot()+22f,curUnit.GetVelocity()*Random.Range(-0.2f,0.8f),randPick);
					}

				}

			}

			// Tokens are awarded only when connectOfficial is 1.
			if (MasterConnect.connectOfficial==1){
				// The alpha token needs a primary unit killed by a player on a different team.
				if (curUnit.IsPrimary()>0 && curUnit.GetDestroyerTeamID()!=curUnit.teamID && curUnit.GetDestroyerPlayerID()>-1){
					MasterLogin.AwardToken(curUnit.GetDestroyerPlayerID(),"alpha",1,curUnit.GetPosition());
				}

				// The dem token goes to any player who kills a serpent head or a waspring. No team
				// check is made here.
				if (curUnit.GetDestroyerPlayerID()>-1 && (curUnit.GetClassID()=="dem_serp"||curUnit.GetClassID()=="waspring_npc")){
					MasterLogin.AwardToken(curUnit.GetDestroyerPlayerID(),"dem",1,curUnit.GetPosition());
				}

			}
		}

	}

	/// <summary>
	/// Any spawned object without a Unit component is ignored. Only serpent heads with an "ai_2"
	/// mover get a route.
	/// </summary>
	public void OnUnitSpawn(GameObject inc_ob){
		Unit curUnit = inc_ob.GetComponent<Unit>();
		if (curUnit==null){
			return;
		}

		if (curUnit.GetClassID()=="dem_serp"){

			GameObject defenseAi = curUnit.GetUtil("ai_2");
			if (defenseAi!=null){
				UtilUnitMover defAiScript = defenseAi.GetComponent<UtilUnitMover>();

				// The delegate is declared as null first so its body can pass itself back to
				// MoveToList, which keeps the head looping for as long as the mover keeps calling
				// it.
				DelegateGameObject moveFinDel = null;
				moveFinDel = delegate(GameObject inc_del_ob) {

					// This changes the shared field, so any head created after some serpent has
					// finished its entry route starts on the square loop, until
					// ServerSpawnSerpentine sets a new entry route.
					serpMoveToList = serpMoveToListFinal;
					List<Vector3> ranMoveToList = new List<Vector3>();

					// A coin flip decides whether the whole lap is mirrored through the origin.
					// Each point is then jittered by ±5 in X and Z, so (75,0,75) becomes about
					// (−75,0,−75) ± 5 when flipped.
					int randFlip = Random.Range(0,2);

					foreach (Vector3 moveAt in serpMoveToListFinal){
						Vector3 newMoveAt = moveAt;
						if (randFlip==1){
							newMoveAt = moveAt*-1f;
						}
						newMoveAt.x+=Random.Range(-5f,5f);
						newMoveAt.z+=Random.Range(-5f,5f);
						ranMoveToList.Add(newMoveAt);
					}

					defAiScript.MoveToList(ranMoveToList,moveFinDel);
				};

				defAiScript.MoveToList(serpMoveToList,moveFinDel);
			}
		}
	}

	/// <summary>
	/// Server side: picks an unused map side, builds that side's entry and loop routes, creates the
	/// head, announces it and chains tail links behind it.
	/// </summary>
	public void ServerSpawnSerpentine(){

		string[] sides = new string[]{"north","east","south","west"};

		Vector3[] spawnPosAt = new Vector3[]{
			new Vector3(0f,0f,210f),new Vector3(210f,0f,0f),
			new Vector3(0f,0f,-210f),new Vector3(-210f,0f,0f)
		};

		// The reset happens at the start of a call, so once all four sides are used the next spawn
		// begins a new cycle. That guarantees the search loop below finds a free side.
		if (serpSpawnedAt.Count>=spawnPosAt.Length){
			serpSpawnedAt = new List<int>();
		}

		// Starts at a random side and steps forward with wraparound. For example, with {2,3} used
		// and a roll of 3, it moves to 0.
		serpAt=Random.Range(0,spawnPosAt.Length);
		while (serpSpawnedAt.Contains(serpAt)){
			serpAt++;
			if (serpAt>=spawnPosAt.Length){
				serpAt=0;
			}
		}

		serpSpawnedAt.Add(serpAt);


		float spinner = 1f;

		// Mirrors the X of the entry route at random, so the zigzag starts on either flank.
		if (Random.Range(0,2)==1){
			spinner=-1f;
		}

		serpMoveToList = new List<Vector3>();

		// The entry route zigzags across the spawn side, with Z falling from 175 to 90 toward the
		// centre, in a frame rotated by serpAt × 90° so one set of points serves all four sides.
		serpMoveToList.Add(Trans.QuatY(serpAt*90f)*new Vector3(210f*spinner,0,175));
		serpMoveToList.Add(Trans.QuatY(serpAt*90f)*new Vector3(-210f*spinner,0,150));
		serpMoveToList.Add(Trans.QuatY(serpAt*90f)*new Vector3(210f*spinner,0,120));
		serpMoveToList.Add(Trans.QuatY(serpAt*90f)*new Vector3(0f,0,90));

		serpMoveToListFinal = new List<Vector3>();

		// The loop is a square with corners at ±75, rotated with the same side frame.
		serpMoveToListFinal.Add(Trans.QuatY(serpAt*90f)*new Vector3(75f,0f,75));
		serpMoveToListFinal.Add(Trans.QuatY(serpAt*90f)*new Vector3(-75f,0f,75));
		serpMoveToListFinal.Add(Trans.QuatY(serpAt*90f)*new Vector3(-75f,0,-75));
		serpMoveToListFinal.Add(Trans.QuatY(serpAt*90f)*new Vector3(75f,0,-75));

		// The head's yaw is 90 × (serpAt − 1), for example −90 for the north side (index 0) and 0
		// for east.
		GameObject serp_head=MasterUnits.CreateUnit(teamDemgons.GetID(),-1,"dem_serp",spawnPosAt[serpAt],90f*(serpAt-1));
		Unit head = serp_head.GetComponent<Unit>();

		Dictionary<string,object> msg = new Dictionary<string, object>();
		// "i" is the time, "t" the text, "c" a colour map and "unit" a link to the head.
		msg.Add("i",MasterTime.realTime);
		msg.Add("t","A "+head.GetName()+" has emerged from the "+sides[serpAt]);
		// The name starts at character 2 of the text, after "A ". The keys "2" and name length + 2
		// bracket it, so a 10-letter name gives "2" for the team colour and "12" for "0".
		msg.Add("c",new Dictionary<string,object>{
			{"2",MaterialHelper.ColorToHex(head.GetTeam().GetColor())},{(head.GetName().Length+2).ToString(),"0"}
		});
		msg.Add("unit",new Dictionary<string,object>{
			{"2",new Dictionary<string,object>{
					{"id",head.GetID()},{"c",head.GetName().Length}
				}
			}
		});

		// −2 is the same recipient value ServerCreateObstacles uses for its broadcast.
		MasterConsole.ServerSendMessage(msg,-2);

		// Six links plus three per real player, capped at 33. For example, 4 players give 18
		// links, and 9 or more players hit the cap.
		int serp_length = 6+MasterPlayers.GetPlayersReal().Count*3;
		if (serp_length>33){
			serp_length=33;
		}

		for (int d=0;d<serp_length;d++){
			// Every link is created at the spawn point and then parented 2 behind the previous
			// link. Reassigning head makes the next tail hang off this one, building a chain
			// instead of a fan.
			GameObject serp_ob=MasterUnits.CreateUnit(teamDemgons.GetID(),-1,"dem_serp_tail",spawnPosAt[serpAt],0);
			Unit childUnit = serp_ob.GetComponent<Unit>();
			MasterUnits.ServerSetParent(childUnit.GetID(),head.GetID(),3,new Vector3(0f,0f,-2f),3,0f);
			head=childUnit;
		}

	}

	/// <summary>
	/// Parses a JSON zone message. Without an "act" key it logs and returns. Only CreateObstacles
	/// with a "seed" is handled, and any other act is ignored without a log.
	/// </summary>
	public void MessageHandler(string inc_string){
		Dictionary<string,object> data = MasterConnect.JsonToDict(inc_string);

		if (!data.ContainsKey("act")){
			MasterConsole.Log("unable to handle zone message"+inc_string);
			return;
		}

		if ((string)data["act"]=="CreateObstacles" && data.ContainsKey("seed")){
			CreateObstacles(MaterialHelper.ParseInt(data["seed"]),1f);
			return;
		}


	}

	/// <summary>
	/// Only the server replies, sending the stored seed to the new player alone so that player
	/// builds the same layout as everyone else.
	/// </summary>
	public void OnNewPlayer(SubPlayer player){
		if (MasterConnect.isServer){
			MasterGame.SendZoneMessage("{\"act\":\"CreateObstacles\",\"seed\":"+seedOrig+"}",player.GetID());
		}
	}

	/// <summary>
	/// An argument of −1 means a random seed from 0 to 99998, since the int maximum is excluded.
	/// Units and utilities are cleared before the seed goes out to everyone.
	/// </summary>
	public void ServerCreateObstacles(int inc_seed=-1){
		if (inc_seed==-1){
			inc_seed=Random.Range(0,99999);
		}
		MasterUnits.Clear();
		MasterUtils.Clear();
		MasterGame.SendZoneMessage("{\"act\":\"CreateObstacles\",\"seed\":"+inc_seed+"}",-2);
	}

	/// <summary>
	/// Builds the collidable obstacle layout, plus visual rock pieces on non-dedicated peers, from
	/// one seed so every peer ends up with identical colliders.
	/// </summary>
	public void CreateObstacles(int inc_seed,float inc_start_time){

		seedOrig = inc_seed;
		// This seeds Unity's global Random, so every later Random call anywhere follows the last
		// reseed done in this method.
		Random.seed=seedOrig;

		// The arena is 452 across, so each of the four boundary boxes sits at X = −226 in its
		// side's frame, 452 long and 10 thick.
		float wall_yard = 226f*2f;
		for (int d = 0;d<4;d++){
			GameObject walls = new GameObject("wall"+d);
			walls.Localize(transform);
			walls.transform.localRotation=Trans.QuatY(90*d);
			for (int w = 1;w<3;w++){
				GameObject wallOb = new GameObject("wall left");
				wallOb.Localize(walls);
				wallOb.transform.localPosition=new Vector3(-wall_yard*0.5f,10,0f);
				wallOb.transform.localScale=new Vector3(10f,3f,wall_yard);
				wallOb.AddComponent<BoxCollider>();
				wallOb.AddComponent<Wall>();
			}
		}

		// 21 pillars in a ring, each about 17.14° (360/21) apart with ±15° jitter, at distances of
		// 130–200 from the centre. X uses sine and Z uses cosine of the angle.
		int cyl_ob_count = 5*4+1;
		float degStart = Random.Range(0,360f);

		for (int d = 0;d<cyl_ob_count;d++){

			int extra_heights = 2;
			float cyl_radius = 10f;
			float cyl_height = 16f;
			float cyl_heights = 25f;
			float rand_d = degStart+d*(360f/cyl_ob_count)+Random.Range(-15f,15f);
			float pos_dist = Random.Range(130f,200f);
			GameObject cyl_side = new GameObject("wall pillar"+d);
			cyl_side.Localize(transform);

			cyl_side.transform.localRotation=Trans.QuatY(Random.Range(0,360f));
			cyl_side.transform.localPosition=new Vector3(pos_dist*Mathf.Sin(rand_d*Mathf.Deg2Rad),10f,pos_dist*Mathf.Cos(rand_d*Mathf.Deg2Rad));

			cyl_side.transform.localScale=new Vector3(cyl_radius,cyl_height,cyl_radius);
			// A radius of 1 in local space is scaled by the pillar's transform, so the collider
			// grows with the 10×16×10 scale.
			SphereCollider colly = cyl_side.AddComponent<SphereCollider>();
			colly.radius=1f;
			cyl_side.AddComponent<Wall>();

			// Visual pieces consume extra Random calls only on non-dedicated peers. The reseed at
			// the end of each pillar keeps the next pillar's collider positions identical on
			// dedicated servers and clients.
			if (MasterConnect.isDedicatedServer<1){
				GameObject heightOb;
				// Four pieces for e = −2..1. Each sits at local height 25e/16 and is scaled by (10
				// − e)/10 × 1.4, which is 1.68 at e = −2 and 1.26 at e = 1.
				for (int e = -extra_heights; e<extra_heights;e++){
					heightOb = Instantiate(wallFab) as GameObject;
					heightOb.Localize(cyl_side);
					heightOb.transform.localPosition=new Vector3(0f,cyl_heights*e/cyl_height,0f);
					heightOb.transform.localRotation=Trans.QuatEul(Random.Range(0,360f),Random.Range(0,360f),Random.Range(0,360f));
					heightOb.transform.localScale=new Vector3((cyl_radius-e)/cyl_radius,(cyl_radius-e)/cyl_radius,(cyl_radius-e)/cyl_radius)*1.4f;
				}
			}

			// The reseed step of 33 per pillar makes each pillar's draws depend only on the seed
			// and its index.
			Random.seed=seedOrig+(33*d);
		}

		// A second cluster of 5 larger pillars around (150,0,150). Radii are 18, 20, 22 or 24 from
		// an int roll of 0–3, and distances from the cluster centre are 35–39.
		cyl_ob_count = 5;
		degStart = Random.Range(0,360f);
		Vector3 offSetCyl = new Vector3(150f,0f,150f);

		for (int d = 0;d<cyl_ob_count;d++){

			int extra_heights = 3;
			float cyl_radius = 18f+Random.Range(0,4)*2f;
			float cyl_height = cyl_radius;
			float cyl_heights=22f;
			float rand_d = degStart+d*(360f/cyl_ob_count)+Random.Range(-10f,10f);
			float pos_dist = 35f+Random.Range(0,5);
			GameObject cyl_side = new GameObject("wall pillar"+d);
			cyl_side.Localize(transform);

			cyl_side.transform.localPosition=offSetCyl+new Vector3(pos_dist*Mathf.Cos(rand_d*Mathf.Deg2Rad),10f,pos_dist*Mathf.Sin(rand_d*Mathf.Deg2Rad));

			cyl_side.transform.localScale=new Vector3(cyl_radius,cyl_height,cyl_radius);
			SphereCollider colly = cyl_side.AddComponent<SphereCollider>();
			colly.radius=1f;
			cyl_side.AddComponent<Wall>();

			if (MasterConnect.isDedicatedServer<1){
				GameObject heightOb;
				// Five pieces for e = −3..1. The lower ones (e < 0) are shifted by e × 0.1 times
				// the pillar's offset from the cluster centre, which moves them toward that
				// centre.
				for (int e = -extra_heights; e<2;e++){
					heightOb = Instantiate(wallFab) as GameObject;
					heightOb.Localize(cyl_side);
					if (e>-1){
						heightOb.transform.localPosition=new Vector3(0f,cyl_heights*e/cyl_height,0f);
					}
					else {
						heightOb.transform.localPosition=new Vector3(Random.Range(-e,e)/cyl_radius,cyl_heights*e/cyl_height,Random.Range(-e,e)/cyl_radius)+
							((float)e*0.1f*(cyl_side.transform.localPosition-offSetCyl)/cyl_radius);
					}
					heightOb.transform.localRotation=Trans.QuatEul(Random.Range(0,360f),Random.Range(0,360f),Random.Range(0,360f));
					heightOb.transform.localScale=new Vector3(((cyl_radius-((float)e*1.6f))/cyl_radius),((cyl_radius-((float)e))/cyl_radius),((cyl_radius-((float)e*1.6f))/cyl_radius))*0.85f;
				}
			}

			Random.seed=seedOrig+(88*d);
		}

		// The third cluster of 4 pillars is centred at (150,0,150) × −0.95 = (−142.5,0,−142.5), in
		// the opposite corner.
		cyl_ob_count = 4;
		offSetCyl *= -0.95f;

		for (int d = 0;d<cyl_ob_count;d++){

			int extra_heights = 3;
			float cyl_radius = 20f+Random.Range(0,3)*2f;
			float cyl_height = cyl_radius;
			float cyl_heights=32f;
			// This cluster has no random start angle, so its pillars sit near 0°, 90°, 180° and
			// 270° with ±10° jitter.
			float rand_d = d*(360f/cyl_ob_count)+Random.Range(-10f,10f);
			float pos_dist = 35f+Random.Range(0,5);
			GameObject cyl_side = new GameObject("wall pillar"+d);
			cyl_side.Localize(transform);

			cyl_side.transform.localRotation=Trans.QuatY(Random.Range(0,360f));
			cyl_side.transform.localPosition=offSetCyl+new Vector3(pos_dist*Mathf.Sin(rand_d*Mathf.Deg2Rad),10f,pos_dist*Mathf.Cos(rand_d*Mathf.Deg2Rad));

			cyl_side.transform.localScale=new Vector3(cyl_radius,cyl_height,cyl_radius);
			SphereCollider colly = cyl_side.AddComponent<SphereCollider>();
			colly.radius=1f;
			cyl_side.AddComponent<Wall>();

			if (MasterConnect.isDedicatedServer<1){
				GameObject heightOb;
				for (int e = -extra_heights; e<1;e++){
					heightOb = Instantiate(wallFab) as GameObject;
					heightOb.Localize(cyl_side);
					if (e<0){
						heightOb.transform.localPosition=new Vector3(Random.Range(-e,e)*2f/cyl_radius,cyl_heights*e/cyl_height,Random.Range(-e,e)*2f/cyl_radius);
					}
					else {
						heightOb.transform.localPosition=new Vector3(0f,cyl_heights*e/cyl_height,0f);
					}
					heightOb.transform.localRotation=Trans.QuatEul(Random.Range(0,360f),Random.Range(0,360f),Random.Range(0,360f));
					heightOb.transform.localScale=new Vector3(1f-e/4f,1f,1f-e/4f)*0.84f;
				}
			}

			Random.seed=seedOrig+(5*d);
		}

	}

	/// <summary>
	/// Builds purely visual scenery on peers that render: the fog, a ground made of tiles, and rock
	/// walls. A dedicated server skips all of it.
	/// </summary>
	public void InitScenery(){

		if (MasterConnect.isDedicatedServer>0){
			return;
		}

		fogob=GameObject.Instantiate(fogfab) as GameObject;
		// Parented to the viewer at a zero offset, so the fog moves with the camera.
		fogob.transform.parent=Viewer.viewerTrans;
		fogob.transform.localPosition=Vector3.zero;

		GameObject scenery = new GameObject("scenery");
		scenery.transform.parent=transform;

		Material groundMat = MaterialHelper.CreateMaterialDull();
		groundMat.color=new Color(0.03f,0.20f,0.08f,1f);

		// A 3×3 grid of tiles spaced 255 apart at Y = −45. Sizes are random from 285 to 335, with
		// up to ±18° of yaw, so neighbouring tiles overlap.
		for (int x = -1; x <= 1;x++){
			for (int z = -1; z <= 1;z++){
				GameObject groundFloorOb = new GameObject("terrain_plane");
				groundFloorOb.transform.parent=scenery.transform;
				groundFloorOb.transform.position=new Vector3(x*255f,-45f,z*255f);
				groundFloorOb.transform.rotation=Trans.QuatY(Random.Range(-18f,18f));
				MeshGenPlaneHex mgphb = groundFloorOb.AddComponent<MeshGenPlaneHex>();
				mgphb.widthSegments=10;
				mgphb.width=Random.Range(285f,335f);
				mgphb.lengthSegments=10;
				mgphb.length=Random.Range(285f,335f);
				mgphb.randomRadius=5f;
				mgphb.randomAxisRatio=new Vector3(3f,8f,3f);
				// Each tile gets its own copy of the material.
				groundFloorOb.GetComponent<MeshRenderer>().sharedMaterial=new Material(groundMat);
			}
		}

		float wall_yard = 226f*2f;
		float wall_size_h = 20f;
		float wall_size_s = 5f;
		float wall_size_v = 3f;
		// Spacing is 452/24 ≈ 18.83 and the count is ceil(452/32) = 15. With w from −15 to 14,
		// that gives 30 pieces per side, spanning Z from about −282 to 264.
		float bound = (wall_yard/(wall_size_h*1.2f));
		int bound_i = (int)Mathf.Ceil((wall_yard/(wall_size_h*1.6f)));


		for (int d = 0;d<4;d++){
			GameObject walls = new GameObject("wall"+d);
			walls.Localize(scenery.transform);
			walls.transform.localRotation=Trans.QuatY(90*d);
			for (int w = -bound_i;w<bound_i;w++){
				GameObject wallOb = Instantiate(wallFab) as GameObject;
				wallOb.Localize(walls);
				wallOb.transform.localPosition=new Vector3(-wall_yard*0.5f,8f,w*bound);
				wallOb.transform.localScale=new Vector3(wall_size_s,wall_size_v,wall_size_h);
				// Three stacked pieces for h = −3, −1, 1 at Y = −48, −16 and 16, scaled 32×24×32,
				// 24×20×24 and 16×16×16, shrinking upward.
				for (int h = -3;h<2;h+=2){
					GameObject wallOb2 = Instantiate(wallFab) as GameObject;
					wallOb2.Localize(walls);
					wallOb2.transform.localPosition=new Vector3(-wall_yard*0.5f-16f+(float)(0),h*16f,w*bound);
					wallOb2.transform.localScale=new Vector3(20f-(h*4),18f-(float)(h*2),20f-(h*4));
				}
			}
		}

		// An inner ring of decorative rocks at X = −65/2 − 16 = −48.5 in each side frame. There
		// are 8 per side, 12 apart (Z from −48 to 36), all at Y = −32 with scale 28×22×28.
		float cyl_inner_h = 65f;
		wall_size_h = 8f;
		wall_size_s = 4f;
		wall_size_v = 2f;
		bound = 12f;
		bound_i = 4;

		for (int d = 0;d<4;d++){
			GameObject walls = new GameObject("wall"+d);
			walls.Localize(scenery.transform);
			walls.transform.localRotation=Trans.QuatY(90*d);
			for (int w = -bound_i;w<bound_i;w++){
				for (int h = -2;h<0;h+=2){
					GameObject wallOb2 = Instantiate(wallFab) as GameObject;
					wallOb2.Localize(walls);
					wallOb2.transform.localPosition=new Vector3(-cyl_inner_h*0.5f-16f,h*16f,w*bound);
					wallOb2.transform.localRotation=Trans.QuatEul(Random.Range(0,360f),Random.Range(0,360f),Random.Range(0,360f));
					wallOb2.transform.localScale=new Vector3(20f-(h*4),18f-(float)(h*2),20f-(h*4));
				}
			}
		}

	}

	/// <summary>
	/// Builds the zone's info menu: the title, team and submarine buttons, the zone description,
	/// then rows of clickable NPC and pickup cards, and a close button. Each card shows the item's
	/// model or icon and opens its details when pressed.
	/// </summary>
	public void OpenZoneMenu(){
		UIMenuFrame openZoneMenu = UIMenuFrame.CreateFrame("MenuZoneEDEN");
		openZoneMenu.gridWidth+=250f;

		UIMenuItem labelText = openZoneMenu.CreateMenuItem();
		labelText.SetSelected(-2);
		labelText.createBg=0;
		labelText.gridHeight=1f;
		labelText.SetText(subZone.title);
		labelText.SetTextColor(subZone.color);
		openZoneMenu.AddItemBottom(labelText);


		SubTeam myTeam = MasterPlayers.GetMyTeam();
		// A team ID below 1 counts as having no team. myTeam is then replaced by the auto-join
		// team, whose colour the submarine button below also uses.
		if (myTeam==null || myTeam.GetID()<1){
			myTeam = MasterPlayers.GetTeam(subZone.GetAutoJoinTeam());
			UIMenuItem joinTeamButton = openZoneMenu.CreateMenuItem();
			joinTeamButton.bgColors[0] = Color.Lerp(myTeam.GetColor(),Color.grey,0.38f);
			joinTeamButton.bgColors[1] = myTeam.GetColor();
			joinTeamButton.SetText("Auto Join");
			joinTeamButton.callbackPress=delegate(object inc_str) {
				MasterPlayers.MakeTeamRequestAuto();
				openZoneMenu.Close();
			};
			openZoneMenu.AddItemBottom(joinTeamButton);
			openZoneMenu.SetSelectedItem(joinTeamButton,1);
		}

		UIMenuItem buttonChooseTeam = openZoneMenu.CreateMenuItem();
		buttonChooseTeam.gridWidth=0.5f;
		buttonChooseTeam.SetText("Choose Team");
		buttonChooseTeam.callbackPress=delegate(object inc_str) {
			MenuTeam.Open();
		};
		openZoneMenu.AddItemBottom(buttonChooseTeam);


		UnitClass myClass = MasterPlayers.GetMyClass();
		UIMenuItem clSelect = openZoneMenu.CreateMenuItem();
		clSelect.gridWidth=0.5f;
		clSelect.gridX=0.5f;
		// Copying the grid row and starting at X 0.5 puts the two half-width buttons side by side.
		clSelect.gridY=buttonChooseTeam.gridY;
		clSelect.SetText("Choose Submarine");
		clSelect.SetTextColor(Color.Lerp(myTeam.GetColor(),Color.white,0.38f));
		clSelect.callbackPress=delegate(object inc_str) {
			// The server opens the class menu with −2, and clients open it for the auto-join team.
			if (MasterConnect.IsServer()){
				MenuClass.Open(-2);
			}
			else {
				MenuClass.Open(subZone.GetAutoJoinTeam());
			}
		};
		clSelect.Refresh();
		// Shows a preview of the player's current class model inside the button, tinted with the
		// player's team.
		if (myClass!=null && myClass.GetModelFab()!=null){

			GameObject clOb = Instantiate(myClass.GetModelFab()) as GameObject;
			clOb.SendMessage("SetTeam",MasterPlayers.GetMyTeamID(),SendMessageOptions.DontRequireReceiver);
			clSelect.AddContent(clOb);
			clOb.transform.localPosition=clSelect.GetLocalCenter()+new Vector3(clSelect.GetWidth()*0.05f-2.4f,0f,-1f);
			clOb.transform.localScale=Vector3.one;
			clOb.transform.localRotation=Trans.QuatEul(270f,0,0);
			
		}



		UIMenuItem itemAbout = openZoneMenu.CreateMenuItem();
		itemAbout.SetSelected(-2);
		itemAbout.createBg=0;
		itemAbout.gridHeight=2.5f;
		openZoneMenu.AddItemBottom(itemAbout);
		itemAbout.SetText(subZone.description);


		UIMenuItem unleashItem = openZoneMenu.CreateMenuItem();
		unleashItem.SetSelected(-2);
		unleashItem.createBg=0;
		unleashItem.gridHeight=0.5f;
		openZoneMenu.AddItemBottom(unleashItem);
		unleashItem.SetText("Invading Demgon Enemies:");
		unleashItem.SetTextAnchor(TextAnchor.MiddleLeft);
		unleashItem.SetTextColor(MenuMain.colorClose);


		List<string> invadingEnemies = new List<string>();
		invadingEnemies.Add("dem_serp");
		invadingEnemies.Add("dem_serp_tail");
		invadingEnemies.Add("dem_serp_tail");

		int row_i=-1;
		UIMenuItem itemBtn = null;

		foreach (string unit_label in invadingEnemies){
			row_i++;
			UnitClass gotClass = MasterUnits.GetClass(unit_label);
			UIMenuItem itemClass = openZoneMenu.CreateMenuItem();
			itemClass.gridHeight=3f;
			itemClass.gridWidth=0.222222f;
			// Cards are 0.2222 wide and placed left to right. Three of them fill two thirds of the
			// row, leaving the right third for the pickup column below.
			itemClass.gridX=row_i*0.222222f;
			string className = gotClass.GetName();
			itemClass.SetText(className);
			itemClass.SetTextAnchor(TextAnchor.LowerCenter);
			itemClass.SetTextColor(teamDemgons.GetColor());
			// gotClass is declared inside the loop, so each card's closure opens its own class.
			itemClass.callbackPress=delegate(object inc_str) {
				MenuClass.OpenClass(gotClass,teamDemgons.GetID());
			};

			itemClass.bgColors[0]=new Color(0.1f,0.1f,0.1f,0f);
			// The first card starts a new row with AddItemBottom. Later cards copy that row's
			// gridY and join the frame directly. itemBtn holds the previous card for this.
			if (row_i==0){
				openZoneMenu.AddItemBottom(itemClass);
			}
			else {
				itemClass.gridY=itemBtn.gridY;
				itemClass.SetMenuFrame(openZoneMenu);
			}

			GameObject clOb = gotClass.GetModelFab();
			if (clOb!=null){
				GameObject clObClone = Instantiate(clOb) as GameObject;
				clObClone.SendMessage("SetTeam",teamDemgons.GetID(),SendMessageOptions.DontRequireReceiver);
				itemClass.AddContent(clObClone);
				clObClone.transform.localPosition=itemClass.GetLocalCenter()+new Vector3(0f,1.7f,-1f);
				clObClone.transform.localScale=Vector3.one*1.5f;
				clObClone.transform.localRotation=Trans.QuatEul(0,270f,90f);
			}

			itemBtn=itemClass;
		}



		// utils pickup

		List<string> pickupUtils = new List<string>(){
			"zynanthium","flesh_chunk"
		};

		row_i=-1;


		foreach (string util_label in pickupUtils){
			row_i++;
			Utility gotUtil = MasterUtils.GetUtilFab(util_label).GetComponent<Utility>();
			UIMenuItem itemUtil = openZoneMenu.CreateMenuItem();
			itemUtil.gridHeight=1.5f;
			itemUtil.bgPadding=itemUtil.bgPadding*2;
			itemUtil.gridWidth=1f/3f;
			// Pickup items stack in the free right third (X 0.6667 with width 1/3), starting on
			// the serpent card row and 1.5 apart.
			itemUtil.gridY=itemBtn.gridY+(row_i*1.5f);
			itemUtil.gridX=0.66666f;
			itemUtil.SetText(gotUtil.title);
			itemUtil.SetTextAnchor(TextAnchor.MiddleRight);
			itemUtil.callbackPress=delegate(object inc_str) {
				MenuUtil.Open(gotUtil.gameObject,-2);
			};

			itemUtil.bgColors[0]=new Color(0.1f,0.1f,0.1f,0f);
			itemUtil.SetMenuFrame(openZoneMenu);

			if (gotUtil!=null){
				GameObject iconOb = gotUtil.GetIcon();
				itemUtil.AddContent(iconOb);
				iconOb.transform.localPosition=itemUtil.GetLocalCenter()+new Vector3(itemUtil.GetWidth()*-0.04f,0f,-1f);
				iconOb.transform.localScale=Vector3.one*2.62f;
				iconOb.transform.localRotation=Trans.QuatEul(270f,0,0);		
			}

		}

		// more demons


		List<string> otherClasses = new List<string>();
		otherClasses.Add("fleming_npc");
		otherClasses.Add("demolith_npc");
		otherClasses.Add("dem_tumor");
		otherClasses.Add("dem_mound");

		row_i=-1;

		// Four cards 0.25 wide fill one full row. The same first-card and row-sharing pattern as
		// the serpent row applies.
		foreach (string unit_label in otherClasses){
			row_i++;
			UnitClass gotClass = MasterUnits.GetClass(unit_label);
			UIMenuItem itemClass = openZoneMenu.CreateMenuItem();
			itemClass.gridHeight=2f;
			itemClass.gridWidth=0.25f;
			itemClass.gridX=row_i*0.25f;
			string className = gotClass.GetName();
			itemClass.SetTextColor(subZone.color);
			itemClass.SetText(className);
			itemClass.SetTextAnchor(TextAnchor.LowerCenter);
			itemClass.callbackPress=delegate(object inc_str) {
				MenuClass.OpenClass(gotClass,teamDemgons.GetID());
			};

			itemClass.bgColors[0]=new Color(0.1f,0.1f,0.1f,0f);
			if (row_i==0){
				openZoneMenu.AddItemBottom(itemClass);
			}
			else {
				itemClass.gridY=itemBtn.gridY;
				itemClass.SetMenuFrame(openZoneMenu);
			}

			GameObject clOb = gotClass.GetModelFab();
			if (clOb!=null){
				GameObject clObClone = Instantiate(clOb) as GameObject;
				clObClone.SendMessage("SetTeam",teamDemgons.GetID(),SendMessageOptions.DontRequireReceiver);
				itemClass.AddContent(clObClone);
				clObClone.transform.localPosition=itemClass.GetLocalCenter()+new Vector3(0f,1.3f,-1f);
				clObClone.transform.localScale=new Vector3(1.5f,1.5f,1.5f);
				clObClone.transform.localRotation=Trans.QuatEul(270f,0,0);
			}

			itemBtn=itemClass;
		}


		// Added last, so the close button sits at the bottom of the frame.
		UIMenuItem closeBtn = openZoneMenu.CreateMenuItem();
		closeBtn.SetText("Close Menu");
		closeBtn.callbackPress=delegate(object inc_str) {
			openZoneMenu.Close();
		};
		closeBtn.SetTextColor(MenuMain.colorClose);
		openZoneMenu.AddItemBottom(closeBtn);

	}
}
