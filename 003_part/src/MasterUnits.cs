using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MasterUnits : MonoBehaviour {
	public static string unitFabString = "unitfab";
	
	private static NetworkViewID myUnitViewID;
	public static GameObject unitPrefab;
	public static Dictionary <int,Unit> unit_dict = new Dictionary <int,Unit>();
	
	public static List <GameObject> unitObjects;
	public static Transform unitsTrans;
	public static Transform classesTrans;

	public static Transform unitsTransActive; //unit that are currently in use
	public static Transform unitsTransNPC; //unit that are background npcs

	public static Hashtable unitTable = new Hashtable();
	
	public static NetworkView thisNetView;
	public static MasterUnits thisScript;
	
	public static Dictionary <string,UnitClass> classes = new Dictionary<string,UnitClass>();
	public static Dictionary <string,GameObject> models = new Dictionary<string,GameObject>();
	
	public static float relevancyRange = 118;
	public static float relevancyRangeSqr = 11111;
	
	public static double relevancyFreq = 2.6f;
	public static int myUnitID = -1;
	
	public void Awake(){
		thisScript = this;
		unitPrefab = Resources.Load("1prefabs/unit/unitfab") as GameObject;
		thisNetView = GetComponent<NetworkView>();
		unitObjects = new List<GameObject>();
	}
	public void Start(){
		
	}
	
	public static void Init(){ 
		unit_dict = new Dictionary <int,Unit>();

		if (unitsTrans){

			// Destroy is deferred to the end of the frame, so the old hierarchy still exists
			// alongside the new one for the rest of this frame.
			Destroy(unitsTrans.gameObject);
		}

		GameObject newUnitsTrans = new GameObject("Units");	
		unitsTrans = newUnitsTrans.transform;
		
		GameObject newUnitsTransActive = new GameObject("Active");	
		unitsTransActive = newUnitsTransActive.transform;
		unitsTransActive.parent = unitsTrans;

		GameObject newNPCTrans = new GameObject("NPC");	;
		unitsTransNPC = newNPCTrans.transform;
		unitsTransNPC.parent = unitsTrans;

		ClearClasses();
		//destroy any cached classes		
		GameObject newClassesTrans = new GameObject("Classes");	
		classesTrans = newClassesTrans.transform;
		classesTrans.parent = unitsTrans;
		
		// This overwrites the starting value. With relevancyRange 118 it gives 13924, so
		// relevancyRangeSqr only matches the range after Init has run.
		relevancyRangeSqr = relevancyRange * relevancyRange;

		// Runs last, so the Classes transform that CreateUnitClass parents new classes to already
		// exists.
		DataUnits.InitData();
	}	
	
	public static void TransmitAllUnits( NetworkPlayer newPlayer ){		
		// Drop destroyed entries first so the loops below never dereference a dead unit.
		CleanUnitDict();
		foreach(KeyValuePair<int, Unit> keyValue in unit_dict){   
			Unit myUnit = keyValue.Value;
			
			thisNetView.RPC("SpawnUnit",newPlayer,myUnit.typeID,myUnit.GetTeamID(),myUnit.GetPlayerID(), myUnit.GetViewID(), myUnit.GetPosition(), myUnit.GetYRot(), myUnit.isPrimary);
		}

		// Second pass. SetParent, SetParentOb and EnterUnit look both units up on the new player,
		// so every SpawnUnit must already have been sent in the first loop.
		foreach(KeyValuePair<int, Unit> keyValue in unit_dict){   ///unit must exist first before it can enter one check again
			Unit myUnit = keyValue.Value;
			if (myUnit.parent > -1){
				thisNetView.RPC("SetParent",newPlayer,myUnit.unitID, myUnit.parent,myUnit.parentLockPos, myUnit.parentRelPos, myUnit.parentLockRot, myUnit.parentRelRot);			
			}
			if (myUnit.parent == -2){
				thisNetView.RPC("SetParentOb",newPlayer,myUnit.unitID, myUnit.parentObLabel,myUnit.parentLockPos, myUnit.parentRelPos, myUnit.parentLockRot, myUnit.parentRelRot);			
			}
			if (myUnit.GetEnteredQty() > 0){
				foreach (KeyValuePair<int, GameObject> kvp in myUnit.entered_units){   //this object entered another unit
					// The argument order is holder first, entered unit second, matching
					// EnterUnit(par_id, ent_id); keyValue.Key is the unit that holds the entered
					// ones.
					thisNetView.RPC("EnterUnit",newPlayer, keyValue.Key, kvp.Key);
				}
			}
		}
	}



	public static void ServerSendSlot(int inc_player, int inc_unit_id, int utilTypeId, int incSlotNo, string incParams){
		thisNetView.RPC("SendSlot",MasterPlayers.GetPlayer(inc_player).netPlayer,inc_unit_id, utilTypeId,incSlotNo,incParams);		
	}

	[RPC]
	public void SendSlot(int inc_unit_id, int utilTypeId, int incSlotNo, string incParams, NetworkMessageInfo info){
		//if the unit exists then set the property
		Unit unit_o = GetUnit(inc_unit_id);
		unit_o.slotMan.AddSlot(utilTypeId, incSlotNo, incParams,info);
	}


	public static void ServerSendSlotRefresh(int inc_unit_id, int inc_slot_no,string inc_refresh_json){
		Unit unit_o = GetUnit(inc_unit_id);
		SubPlayer thisPlayer = MasterPlayers.GetPlayer(unit_o.GetControllerPlayerID());
		// Refreshes go only to a networked player who controls the unit; anything else is dropped.
		if (thisPlayer == null || thisPlayer.IsNetworked() == false){	return;	}
		thisNetView.RPC("SendSlotRefresh",thisPlayer.netPlayer,inc_unit_id,inc_slot_no,inc_refresh_json);		
	}

	[RPC]
	public void SendSlotRefresh(int inc_unit_id, int inc_slot_no,string inc_refresh){
		//if the unit exists then set the property
		Unit unit_o = GetUnit(inc_unit_id);
		unit_o.slotMan.RefreshSlot(inc_slot_no,inc_refresh);
	}
	
	public void RequestSlotDrop(){
		//if unit has refreshables on any of the slots... tell the server to fire off all archived refreshables

	}

	public static void ServerSendRelevancyUpdate (int inc_unit_id, SubPlayer inc_player, int inc_relevancy){
		thisNetView.RPC("RpcRelevancyUpdate",inc_player.netPlayer,inc_unit_id,inc_relevancy);		
	}
	
	[RPC]
	public void RpcRelevancyUpdate(int inc_unit_id, int inc_relevancy){
		//if the unit exists then set the property
		Unit unit_o = GetUnit(inc_unit_id);
		if (unit_o != null){
			unit_o.SetRelevancyLocal(inc_relevancy);
		}
	}



	public static void ServerSendPositionUpdate(int inc_unit_id, SubPlayer inc_player , Vector3 inc_pos){
		// Only x and z are sent; the height is not part of position updates.
		thisNetView.RPC("RpcPositionUpdate",inc_player.netPlayer,inc_unit_id, inc_pos.x, inc_pos.z);		
	}
	
	[RPC]
	public void RpcPositionUpdate(int inc_unit_id, float inc_posx, float inc_posz){
		//if the unit exists then set the property
		Unit unit_o = GetUnit(inc_unit_id);
		if (unit_o != null){
			EntityState state_o = new EntityState();
			state_o.transitTime = 0.001f;
			state_o.timestamp = MasterTime.gameTime;
			state_o.posx = inc_posx;
			state_o.posz = inc_posz;
			unit_o.movementScript.CreateActiveState(state_o);
		}
	}

	public static void ServerSendVelocityUpdate(int inc_unit_id, SubPlayer inc_player , Vector3 inc_vel){
		thisNetView.RPC("RpcVelocityUpdate",inc_player.netPlayer, inc_unit_id, inc_vel.x, inc_vel.z);		
	}

	[RPC]
	public void RpcVelocityUpdate(int inc_unit_id, float inc_velx, float inc_velz){
		//if the unit exists then set the property
		Unit unit_o = GetUnit(inc_unit_id);
		if (unit_o != null){
			// Vertical velocity is always set to 0 on the receiver.
			unit_o.movementScript.SetVelocity(new Vector3(inc_velx,0,inc_velz));
		}
	} 
	

	public static void SetRelevancyAllUnits(SubPlayer inc_player, int inc_relevancy = -1){
		CleanUnitDict();
		foreach(KeyValuePair<int, Unit> keyValue in unit_dict){
			
			// With the default -1, units already relevant to the player (above 0) are left as they
			// are. An explicit value is applied to every unit.
			if ( inc_relevancy == -1 && keyValue.Value.GetPlayerRelevancy(inc_player) > 0){
				continue;
			}
			keyValue.Value.SetPlayerRelevancy(inc_player,inc_relevancy);
		}
	}






	public static void ServerHullUpdate(int inc_unit_id, SubPlayer inc_player){
		//server is given an update via user input - set the property and send out to all clients
		Unit unit_o = GetUnit(inc_unit_id);
		//if the unit exists then set the property
		if (unit_o != null && inc_player.playerID > 0){ //this is not a us only update - ignore local people 
			thisNetView.RPC("RpcHullUpdate",inc_player.netPlayer,inc_unit_id, unit_o.hullScript.hull, unit_o.hullScript.GetMaxHull());
		}
	}
	
	[RPC]
	public void RpcHullUpdate(int inc_unit_id, float inc_hull, float inc_max_hull, NetworkMessageInfo info){
		//if the unit exists then set the property
		Unit unit_o = GetUnit(inc_unit_id);
		// Hull values are applied only when the sender is 0, the server.
		if (unit_o != null && int.Parse(string.Concat(info.sender,"")) == 0){ // we don't want to set the update from anyone but server
			unit_o.hullScript.UpdateHull(inc_hull,inc_max_hull,info.timestamp);
		}
	}

	public static void ServerSendDamageNotify(int inc_unit_id, SubPlayer inc_player, int incTeamID, float incDamage, float incHull){
		//server is given an update via user input - set the property and send out to all clients
		thisNetView.RPC("RpcDamageNotify",inc_player.netPlayer, inc_unit_id, incTeamID, incDamage, incHull);
	}

	[RPC]
	public void RpcDamageNotify(int incUnitID, int incTeamID, float incDamage, float incHull, NetworkMessageInfo info){
		Unit unit_o = GetUnit(incUnitID);
		if (unit_o == null){ return; }
		unit_o.hullScript.DamageNotify(incTeamID,incDamage,incHull,info);
	}

	public static void ServerSendHullGlimpse(int inc_unit_id, SubPlayer inc_player, float incHull){
		//server is given an update via user input - set the property and send out to all clients
		thisNetView.RPC("RpcHullGlimpse",inc_player.netPlayer, inc_unit_id, incHull);
	}

	[RPC]
	public void RpcHullGlimpse(int incUnitID, float incHull, NetworkMessageInfo info){
		Unit unit_o = GetUnit(incUnitID);
		if (unit_o == null){ return; }

		unit_o.hullScript.StatBarGlimpse(incHull,info);
	}




	public static GameObject CreateUnitPrimary(int incPlayerID, Vector3 incLocVec, float incYRot = 0){
		// for primary unit spawning	
		SubPlayer playerObj = MasterPlayers.GetPlayer(incPlayerID);
		// Players without a team above 0 get no primary unit, and null is returned.
		if(playerObj != null && playerObj.teamID > 0){
			// Falls back to battlefish when the player's type is empty or unregistered. If
			// battlefish itself is not registered, CreateUnit logs and returns null.
			var unitType = "battlefish"; //default to battlefish 
			// if the player has specified a unit type - then use the specified version
			if (playerObj.unitType != string.Empty && classes.ContainsKey(playerObj.unitType)){
				unitType = playerObj.unitType;
			}
			playerObj.SetPosition(incLocVec);
			playerObj.SetSpectatingPlayer(null);//make sure this player has the correct unit activated
			playerObj.CheckUnitsRelavancy();
			// incIsActive 1 makes this the player's primary unit under the Active transform.
			return CreateUnit(playerObj.teamID,incPlayerID,unitType,incLocVec, incYRot , 1);
		}
		return null;
	}
	
	
	
	public static GameObject CreateUnit(int incTeamID, int incPlayerID, string incUnitType, Vector3 incLocVec, float incYRot = 0f){
		return CreateUnit(incTeamID,incPlayerID,incUnitType,incLocVec, incYRot , 0);
	}
	
	
	public static GameObject CreateUnit(int incTeamID, int incPlayerID, string incUnitType, Vector3 incLocVec, int incIsActive){
		return CreateUnit(incTeamID,incPlayerID,incUnitType,incLocVec, 0f , incIsActive);
	}
	
	
	public static GameObject CreateUnit(int incTeamID, int incPlayerID, string incUnitType, Vector3 incLocVec, float incRot, int incIsActive){
		// Unregistered types and spawns during quit are refused with a log and null, on both
		// client and server.
		if (!classes.ContainsKey(incUnitType) || MasterGame.isQuitting > 0){ MasterConsole.Log("invalid unit type created " + incUnitType + " p:" + incPlayerID,1,0);  return null;} //prevent unresgistered units from being created		
		// Clients only forward the request and always return null; the unit appears later through
		// the server's SpawnUnit.
		if (!MasterConnect.isServer){ // if this is not the server then ask the server to create the unit
			thisNetView.RPC("CmdRequestCreateUnit", RPCMode.Server,incTeamID,incPlayerID,incUnitType,incLocVec, incRot , incIsActive);
			return null;
		}
		// One view id is allocated here and used both for the remote spawn and the local spawn, so
		// all peers derive the same unit id.
		NetworkViewID newNetNetworkViewID = Network.AllocateViewID();		
		thisNetView.RPC("SpawnUnit", RPCMode.Others, incUnitType,incTeamID,incPlayerID, newNetNetworkViewID, incLocVec, incRot , incIsActive);

		//make the infantry also appear on the creator's computer
		var unitGameOb = thisScript.SpawnUnit(incUnitType, incTeamID, incPlayerID, newNetNetworkViewID, incLocVec  , incRot, incIsActive ,MasterConnect.infohack);		
		UnitClass unitClass = GetClass(incUnitType);
		if (unitClass.childList.Count > 0){ // this unity has childen - spawn these units as well	
			Unit parentUnit_o = unitGameOb.GetComponent<Unit>();
			foreach (UnitClassChild child_o in unitClass.childList ) {
				// The child offset is rotated into the parent's orientation. The child yaw is the
				// parent yaw plus the relative rotation, e.g. 90 + 10 gives 100.
				var new_loc = unitGameOb.transform.TransformDirection(child_o.relativePosition); //use this to make relative positions relative to parent location
				// Children always spawn inactive (0) and recurse through CreateUnit, so a child
				// class with its own children spawns those too.
				GameObject childGameOb = CreateUnit(incTeamID,incPlayerID,child_o.className,incLocVec + new_loc, child_o.relativeRotation + incRot , 0);
				Unit childUnit_o = childGameOb.GetComponent<Unit>();	
				// Parenting is set only after the child exists on all peers, since it is sent
				// after the child's SpawnUnit.
				ServerSetParent(childUnit_o.GetID(),parentUnit_o.GetID(),child_o.parentLockPos, child_o.relativePosition, child_o.parentLockRot, child_o.relativeRotation);
				if (child_o.controlParent == 1){
					ServerSetControlledBy(parentUnit_o.GetID(),childUnit_o.GetID());
				}
			}
		}

		return unitGameOb;		
	}
	
	[RPC]
	public void CmdRequestCreateUnit(int incTeamID, int incPlayerID, string incUnitType, Vector3 incLocVec, float incRot, int incIsActive, NetworkMessageInfo info) { //this method is under testing
		
		if(!MasterConnect.isServer){
			return;
		}
		//make sure requester is real here
		SubPlayer creatingPlayer = MasterPlayers.GetPlayer(int.Parse(string.Concat(info.sender,"")));
		// Only players with admin permission may create units remotely. The unit is always created
		// inactive, whatever incIsActive asked for.
		if (creatingPlayer.GetPermission ("admin") > 0){ //if the requesting player has admin then approve
			CreateUnit(incTeamID,incPlayerID,incUnitType,incLocVec , incRot , 0);	//ignore active re-assignment of the incoming player	
		}
	}
	
	//netnetworkViewID is the IDENTIFIER - needed for creation
	[RPC] // This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab	
	public GameObject SpawnUnit(string incType, int incTeam, int incPlayer, NetworkViewID incViewID, Vector3 incLocVec, float incRot, int incIsActive, NetworkMessageInfo info) {
		// The unit id is the text of the view id after its first 13 characters, parsed as an int;
		// this same id keys unit_dict and prefixes the object name, so every peer gets the same id
		// from the shared view id.
		int objID = int.Parse(incViewID.ToString().Substring(13));
		
		// Only spawns sent by sender 0 are accepted. The local call from CreateUnit passes
		// MasterConnect.infohack, so its sender must also read as 0, or the server gets null back.
		if (int.Parse(string.Concat(info.sender,"")) != 0) return null;
		// The incoming height is ignored; the unit always spawns at y 10.
		GameObject newUnit = Instantiate( unitPrefab , new Vector3(incLocVec.x,10f,incLocVec.z),new Quaternion()) as GameObject;

		Transform t = newUnit.transform;
		//Fixes a networkViewID mismatch
		t.GetComponent<NetworkView>().viewID = incViewID;
		Quaternion newAng = t.rotation;
		var angVec = newAng.eulerAngles;
		angVec.y = incRot;
		newAng.eulerAngles = angVec;
		t.rotation = newAng;

		// Only the local player's active unit becomes myUnitID; inactive units of the same player
		// leave it unchanged.
		if (incPlayer == MasterPlayers.myID && incIsActive == 1) { SetMyUnitID(objID); }

		Unit unit_script = t.GetComponent<Unit>();
		if (unit_script != null){
			
			unit_script.SetID(objID);
			unit_script.SetClass(incType);
			unit_script.SetPlayer(incPlayer);		
			unit_script.SetTeam(incTeam);	
			// Primary units go under Active; all others are parked under NPC.
			if (incIsActive == 1){ //is this a player active unit (for players who have no unit controlled - this will be 0)
				unit_script.SetPrimary(1);
				t.parent = unitsTransActive; //player's unit - active always 
			}else{ // don't sent this object to _active - set it so it lay around to simulate
				t.parent = unitsTransNPC; //non player controlled unit - stationary/simulate mode used as a preview handler
			}
			newUnit.name = "" + objID + " " + unit_script.GetName();		

			unit_script.SetName(unit_script.GetName());
			//if this is the server then run relevancy scan for the newly spawned unit .. to determine who to lock on			
			if (MasterConnect.isServer){
				unit_script.CheckPlayersRelevancy();
				//if this unit is a new unit for a player - immidiately make it relevant to that player
				if (incPlayer > 0){
					SubPlayer playerObj = MasterPlayers.GetPlayer(incPlayer);
					unit_script.SetPlayerRelevancy(playerObj,1);
				}
			}
		}
		
		unitObjects.Add(newUnit);
		// Dictionary.Add throws if objID is already present, so a view id must be spawned only
		// once per session.
		unit_dict.Add(objID, unit_script);
		

		if (Network.isServer){
			//if this is the server then the unit requires the following modules			
			//gunslot handler - sends RPCs to fire guns			
			unit_script.GetComponent<UtilSlotManager>().Init();						
		}

		//spawn callback
		if (unit_script.unitClass.callbackSpawn != null){
			unit_script.unitClass.callbackSpawn.Invoke(unit_script.gameObject);
		}

		// DontRequireReceiver means no error is raised if the zone has no OnUnitSpawn handler.
		MasterGame.zoneObject.SendMessage("OnUnitSpawn", newUnit, SendMessageOptions.DontRequireReceiver);
		return newUnit;
	}
	
	
	
		
	public static void ClearPlayerUnits(NetworkPlayer player){ //clear this player's units	
			
		// The player id is parsed from the NetworkPlayer's text form.
		int playerID = int.Parse(string.Concat("",player));
		ClearPlayerUnits(playerID);
	}
	
	public static void ClearPlayerUnits(int playerID){		
		// Iterate over a copy, in case DestroyMe removes entries from unit_dict during the loop.
		List <Unit> unitList = new List<Unit>(unit_dict.Values); 
		foreach(Unit unit in unitList){
			if (unit != null && playerID == unit.GetPlayerID()){
				unit.DestroyMe("silent");
			}
		}
	}
	
	public static void Clear(){			
		ClearUnits();
	}
	
	public static void ClearUnits(){
		
		// Iterate over a copy of the keys, because GetUnit removes dead entries and DestroyMe may
		// change unit_dict while the loop runs.
		List <int> unitList = new List<int>(unit_dict.Keys); 
		foreach(int unitID in unitList){
			Unit unit_o = GetUnit(unitID);
			if (unit_o == null){
				

				if (unit_dict.ContainsKey(unitID) && unit_dict[unitID] != null){
						Destroy (unit_dict[unitID]);
				}
				
				continue;
			}
			unit_o.DestroyMe("silent");
		}			
		unit_dict = new Dictionary <int,Unit>();
	}
	
	public static void DeleteUnit(int inc_id){
		
		//standard delete fire all flags that indicates that the object has been destroyed
		GameObject unitOb = GetUnitOb(inc_id);
		if (unitOb == null){ return; }
		// The unit is hidden at once but stays in unit_dict, and is still returned by GetUnit,
		// until the 0.33 s timer removes and destroys it.
		unitOb.SetActive(false);
		thisScript.StartCoroutine(DeleteUnitTimed(unitOb,0.33f));
	}

	public static IEnumerator DeleteUnitTimed ( GameObject uob , float inc_sec){		
		yield return new WaitForSeconds(inc_sec);
		// The object may already have been destroyed during the wait, for example by ClearUnits.
		if (uob != null){
			RemoveUnitObject(uob);
			Destroy(uob);
		}
	}

	public static void RemoveUnit( int inc_id){ //clear the objects in unity
		unit_dict.Remove(inc_id);
	}
	
	public static void RemoveUnitObject( GameObject unitObject ){ //clear the objects in unity
		Unit unit_script = unitObject.GetComponent<Unit>();
		if (unit_script != null){
			RemoveUnit(unit_script.GetIDInt());
		}	
		unitObjects.Remove(unitObject); // remove from the meta list		
	}

	public static void ServerDestroyUnit(int inc_id, string destroyMode = ""){
		//send to all players current velocity update so the corpse of this ship decelerates properly
		
		Unit unit_o = GetUnit(inc_id);
		if (unit_o != null){

			foreach (SubPlayer relevantPlayer in unit_o.GetRelevantPlayers()){				
				ServerSendVelocityUpdate(inc_id,relevantPlayer,unit_o.GetVelocity());
			}
		}		
		// Others are told first, then the unit is destroyed locally. The velocity updates above go
		// out before either.
		thisNetView.RPC("DestroyUnit",RPCMode.Others,inc_id, destroyMode);	//send unit destruction command to all others with the initial destruction mode
		thisScript.DestroyUnit(inc_id, destroyMode); //locally destroy the unit
	}

	[RPC]
	public void DestroyUnit(int inc_id, string destroyMode = ""){
	
		Unit unit_o = GetUnit(inc_id);
		if (unit_o == null){ return; } //if unit is gone - then return
		unit_o.DestroyUnit(destroyMode); //start destruction of unit			
	}

	public static void AddModel( string incName, GameObject incOb){
		// Adding a model under an existing name replaces the earlier one.
		models[incName] = incOb;
	}
	
	public static GameObject GetModelFab( string inc_id ){
		if (models.ContainsKey(inc_id)){
			return models[inc_id];
		}
		return null;
	}
	
	public static void  ClearModels(){
		models = new Dictionary <string,GameObject>();
	}
	

	public static void ServerSetParent(int inc_unit, int inc_parent, int inc_lock_pos, Vector3 inc_rel_pos, int inc_lock_rot, float inc_rel_rot){
		//assign this player to this unity
		//include the delay to jive with RPC delay	
		thisNetView.RPC("SetParent",RPCMode.Others,inc_unit,inc_parent,inc_lock_pos,inc_rel_pos,inc_lock_rot,inc_rel_rot);
		//need to assign this to this computer too	
		thisScript.SetParent(inc_unit,inc_parent,inc_lock_pos,inc_rel_pos,inc_lock_rot,inc_rel_rot);
	}
	
	[RPC]// This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab	
	public void SetParent(int inc_unit, int inc_parent, int inc_lock_pos, Vector3 inc_rel_pos, int inc_lock_rot, float inc_rel_rot) {
		Unit unit_o = GetUnit(inc_unit);
		// The lock and relative fields are stored before SetParent is called, so they are already
		// in place when it runs.
		unit_o.parentRelPos = inc_rel_pos;
		unit_o.parentLockPos = inc_lock_pos;
		unit_o.parentRelRot = inc_rel_rot;
		unit_o.parentLockRot = inc_lock_rot;
		
		unit_o.SetParent(inc_parent);
	}

	public static void ServerSetParentOb(int inc_unit, string inc_netob, int inc_lock_pos, Vector3 inc_rel_pos, int inc_lock_rot, float inc_rel_rot){
		//assign this player to this unity
		//include the delay to jive with RPC delay	
		thisNetView.RPC("SetParentOb",RPCMode.Others,inc_unit,inc_netob,inc_lock_pos,inc_rel_pos,inc_lock_rot,inc_rel_rot);
		//need to assign this to this computer too	
		thisScript.SetParentOb(inc_unit,inc_netob,inc_lock_pos,inc_rel_pos,inc_lock_rot,inc_rel_rot);
	}
	
	[RPC] // This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab	
	public void SetParentOb(int inc_unit, string inc_netob, int inc_lock_pos, Vector3 inc_rel_pos, int inc_lock_rot, float inc_rel_rot) {
		Unit unit_o = GetUnit(inc_unit);

		GameObject netOb = NetOb.GetNetOb(inc_netob);
		// If the named object is not found, the unit's parent fields are left unchanged.
		if (netOb == null){
			Debug.Log("could not find netob " + inc_netob);
			return;
		}
		unit_o.parentRelPos = inc_rel_pos;
		unit_o.parentLockPos = inc_lock_pos;
		unit_o.parentRelRot = inc_rel_rot;
		unit_o.parentLockRot = inc_lock_rot;
		// TransmitAllUnits resends this label to late joiners for units whose parent is -2.
		unit_o.parentObLabel = inc_netob;

		unit_o.SetParentOb(netOb);
	}	
	
	
	public static void ServerSetUnitTeam(int inc_unit_id, int inc_team_id){
		//first send out the RTC to everyone but the hosting player for their own computer
		foreach (DictionaryEntry entry in MasterPlayers.playerTable){
			SubPlayer playerS = (SubPlayer) entry.Value;
			// Virtual players and the host are skipped; the host is updated by the direct call
			// below.
			if (playerS.isVirtual == 0 && playerS.playerID != MasterPlayers.myID){ // don't send a self RTC				
				thisNetView.RPC("ChangeUnitTeam", playerS.netPlayer, inc_unit_id, inc_team_id);
			}
		}
		//now we can set the variable for the host machine
		thisScript.ChangeUnitTeam(inc_unit_id,inc_team_id);

	}
	
	[RPC]// This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab
	public void ChangeUnitTeam(int inc_unit_id, int inc_team_id) {
		Unit unit_o = GetUnit(inc_unit_id);
		if (unit_o != null){
			unit_o.SetTeam(inc_team_id);
		}
	}	
	
	//unit exiting from another	
	[RPC]// This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab
	public void RequestExit(int par_id,int ent_id, NetworkMessageInfo info) {
		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(ent_id);
		// Only the player who owns the entering unit may ask for it to leave.
		if (par_unit == null || ent_unit == null || ent_unit.GetPlayerID() != int.Parse(string.Concat(info.sender,""))){ return; }
		if (par_unit.CanUnitExit(ent_unit) > 0){
			ServerExitUnit(par_id,ent_id);
		}		
	}	
	
	public static void ServerExitUnit(int par_id, int ent_id){

		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(ent_id);
		
		if (par_unit == null || ent_unit == null){
			Debug.Log("Invalid id unit enter");
			return;
		}

		//If this controller is exiting and there are more units in this unit... try to grab another unit to control (this has to happen before the actual exit goes through)
		if (par_unit.GetController() == ent_id && par_unit.GetEnteredQty() > 1){
			foreach(KeyValuePair<int, GameObject> kvp in par_unit.entered_units){
				if (kvp.Key != ent_id){ //set control to any other valid unit in the list
					ServerSetControlledBy(par_id,kvp.Key);
					break;
				}
			}
		}
		
		
		//let the local client set the variable				
		thisScript.ExitUnit(par_id,ent_id);

		//dispatch RTCs		
		foreach (DictionaryEntry entry in MasterPlayers.playerTable){
			SubPlayer playerS = (SubPlayer) entry.Value;
			if (playerS.isVirtual == 0 && playerS.playerID != MasterPlayers.myID){ // don't send a self RTC				
				thisNetView.RPC("ExitUnit", playerS.netPlayer, par_id, ent_id);
			}
		}	
		// When the last unit has left, control is cleared with -1.
		if (par_unit.GetEnteredQty() == 0){
			ServerSetControlledBy(par_id,-1); 
		}
	}	
	
	[RPC]
	public void ExitUnit(int par_id,int ent_id) {		
		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(ent_id);
		
		if (par_unit != null && ent_unit != null){
			par_unit.UnitExit(ent_unit);
			ent_unit.SetEnteredIn(-1);
		}else{
			Debug.Log("unable to exit unit" + ent_id + "-->" + par_id);	
		}	
	}	
	
	//unit entering another	
	[RPC]// This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab
	public void RequestEnter(int par_id,int ent_id, NetworkMessageInfo info) {
		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(ent_id);
		// Only the player who owns the entering unit may ask for it to enter.
		if (par_unit == null || ent_unit == null || ent_unit.GetPlayerID() != int.Parse(string.Concat(info.sender,""))){ return; }
		if (par_unit.CanUnitEnter(ent_unit) > 0){
			ServerEnterUnit(par_id,ent_id);		
		}				
	}	

	//will be called from commands as well
	public static void ServerEnterUnit(int par_id, int ent_id){
		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(ent_id);
		
		if (par_unit == null || ent_unit == null){
			Debug.Log("Invalid id unit enter");
			return;
		}

		//if the unit being entered is team -1 - change the iteam to that of the unit we are going in
		if (par_unit.GetTeamID() == -1){
			ServerSetUnitTeam(par_id,ent_unit.GetTeamID());
		}	
	
		//let the local client set the variable
		thisScript.EnterUnit(par_id,ent_id);

		//dispatch RTCs		
		foreach (DictionaryEntry entry in MasterPlayers.playerTable){
			SubPlayer playerS = (SubPlayer) entry.Value;
			if (playerS.isVirtual == 0 && playerS.playerID != MasterPlayers.myID){ // don't send a self RTC				
				thisNetView.RPC("EnterUnit", playerS.netPlayer, par_id, ent_id);
			}
		}
		
		// The first unit to enter takes control; later entrants do not change the controller.
		if (par_unit.GetEnteredQty() == 1){
			ServerSetControlledBy(par_id,ent_id);
		}
	}	
	
	[RPC]
	public void EnterUnit(int par_id,int ent_id) {		
		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(ent_id);
		
		if (par_unit != null && ent_unit != null){
			par_unit.UnitEnter(ent_unit);
			ent_unit.SetEnteredIn(par_unit);
		}else{
			Debug.Log("unable to enter unit" + ent_id + "-->" + par_id);	
		}
		
	}	
	
	public static void ServerSetControlledBy(int par_id, int crontroller_id){
		// Clients return at once; only the server decides control.
		if (!Network.isServer){//prevent this function from being executed by anyone but a server
			return;
		}
		
		Unit par_unit = GetUnit(par_id);
		Unit par_unit_local = GetUnit(par_id); // local instance to modify variablesd
		Unit currentController = GetUnit(par_unit.GetControlledBy()); // get controllign unit (null if no currently controlling unit)
		
		//run the local command to set the controlling variable
		thisScript.SetControlledBy(par_id, crontroller_id);
		
		//if the original controller is valid and is a player unit then inform ONLY that player that controlling is ending		
		if (currentController != null && currentController.GetControllerPlayerID() > 0){
			
			SubPlayer player = currentController.GetPlayer();

			thisNetView.RPC("SetControlledBy",player.netPlayer, par_id, crontroller_id);	
		}
		Unit newController = GetUnit(par_unit_local.GetController()); // get new controller if any
		//if the new controller is valid and is a player unit then inform ONLY the player that controlling is starting
								
		if (crontroller_id != -1 && newController.GetPlayerID() > 0){

			// The new controller's player receives the slots before the SetControlledBy RPC.
			par_unit.slotMan.SendSlotsToPlayer(newController.GetPlayerID());

			SubPlayer player = newController.GetPlayer();
			thisNetView.RPC("SetControlledBy",player.netPlayer, par_id, crontroller_id);	
		}
		
		
		//check if unit needs to be reset to a neutral state - if so then update to that alert
		if (crontroller_id == -1 && par_unit.GetOriginalTeamID() == -1 && par_unit.IsEmpty() == 1){
			ServerSetUnitTeam(par_id,-1);
		}

		//if this controlling unit is controlling another unit then cascade the server command down
		if (par_unit.controlling > -1){
			Unit cur_cont_unit = GetUnit(par_unit.controlling);
			cur_cont_unit.ServerSetControlledBy(par_id);
		}



		
	}
	
	[RPC]// This is where all the magic happens , the client recieves the RPC from the server and instantiates the propper player prefab
	public void SetControlledBy(int par_id,int crontroller_id) {		
		Unit par_unit = GetUnit(par_id);
		Unit ent_unit = GetUnit(crontroller_id);
		Unit old_ent_unit = GetUnit(par_unit.GetControlledBy());	
		
		//tear all controlling refernces of the previously controlling unit, save if the new unit is the same
		if (old_ent_unit != null && old_ent_unit.GetID() != crontroller_id ){ //do the controlling unit replacement, all except the same controller
			old_ent_unit.SetControlling(-1);
			// If the local player drove the old controller, the slot UI is switched away from it
			// before control moves.
			if (old_ent_unit.GetController() == GetMyUnitID()){ //if this player controls the unit in question - tear down the interface first
				UIUtilSlotManager.SetUnit(old_ent_unit.GetID());
			}
		}
		par_unit.SetControlledBy(crontroller_id);

		if (ent_unit != null){
			ent_unit.SetControlling(par_unit);//tells the entering unit that it is controlling the one the user entered
		}
		

		// The slot UI follows the unit that the local player now controls.
		if (par_unit.GetController() == GetMyUnitID()){ //if this player controls the unit in question - update the inteterface to it
			UIUtilSlotManager.SetUnit(par_id);
		}
	}	

	public static void ServerRefreshProperty( int inc_unit_id, string inc_prop, string inc_value){		
		Unit unit_o = GetUnit(inc_unit_id);
		//if the unit exists then set the property
		if (unit_o != null){
			thisNetView.RPC("RefreshProperty",RPCMode.Others,inc_unit_id, inc_prop, inc_value);
		}
	}

	[RPC]	
	public void RefreshProperty (int inc_unit_id, string inc_prop, string inc_value){
		Unit unit_o = GetUnit(inc_unit_id);
		//if the unit exists then set the property
		if (unit_o != null){
			unit_o.SetProperty(inc_prop, inc_value);
		}
	}

	public static void ServerRefreshName( int inc_unit_id){
		Unit unit_o = GetUnit(inc_unit_id);
		//if the unit exists then set the property
		if (unit_o != null){
			thisNetView.RPC("RefreshName",RPCMode.Others,inc_unit_id, unit_o.unitName);
		}
	}
	
	[RPC]	
	public void RefreshName(int inc_unit_id, string inc_name){
		Unit unit_o = GetUnit(inc_unit_id);
		//if the unit exists then reset the name		
		if (unit_o != null){
			unit_o.SetName(inc_name);
		}
	}
	
	
	
	public static GameObject getPlayerObject(NetworkPlayer incNetPlayer){
		foreach(GameObject thisUnitObject in unitObjects){
			// Returns the first unit owned by the player, not necessarily the primary one.
			if (int.Parse(string.Concat("",incNetPlayer)) == thisUnitObject.transform.GetComponent<Unit>().playerID){ 
				return thisUnitObject;
			}			
		}		
		return null;
	}
	
	public static GameObject getPlayerObject(int incNetPlayer){
		foreach(GameObject thisUnitObject in unitObjects){
			if (incNetPlayer == thisUnitObject.transform.GetComponent<Unit>().playerID){ 
				return thisUnitObject;
			}			
		}		
		return null;
	}

	public static Transform GetPlayerTrans (int inc_player ){
		SubPlayer player_o = MasterPlayers.GetPlayer(inc_player);
		if (player_o == null || player_o.GetUnitTrans() == null){ return null; }		
		return player_o.GetUnitTrans();
		
	}

	/// <summary>
	/// Destroyed Unity objects compare equal to null, so a key whose unit is gone is removed here
	/// and null is returned. Because of this removal, never call GetUnit while enumerating
	/// unit_dict directly.
	/// </summary>
	public static Unit GetUnit ( int inc_id ){
		//if a unit id exits but the null refence is bed return null
		if ( unit_dict.ContainsKey(inc_id) ){
			Unit unitInst = unit_dict[inc_id];			
			if (unitInst != null){
				return unitInst;
			}
			else {
				unit_dict.Remove(inc_id);
			}
		}
		return null;
	}
	
	public static GameObject GetUnitOb( int inc_id ){
		Unit unitInst = GetUnit(inc_id);
		if (unitInst != null){ 
			return unitInst.gameObject; 
		}
		return null;	
	}
	
	public static GameObject GetUnitOb( NetworkViewID incViewID ){


		NetworkView netView_o = NetworkView.Find(incViewID);
		if (netView_o != null){ return netView_o.gameObject; }
		return null;
	}
		
	public static Unit GetMyUnit(){
		// Unlike GetUnit, this does not prune dead entries, so it can return a destroyed unit. A
		// myUnitID of -1 means there is no unit.
		if ( unit_dict.ContainsKey(myUnitID) ){
			return unit_dict[myUnitID];
		}
		return null;
	}
	
	public static int GetMyUnitID(){
		return myUnitID;
	}
	
	public static void SetMyUnitID( int inc_id ){
		myUnitID = inc_id;
	}
	
	public static List <Unit> GetUnitsAll(){
		List <Unit> allUnits = new List<Unit>(unit_dict.Values); 		
		return allUnits;
	}
	
	/// <summary>
	/// Only units whose IsPrimary() returns 1 are included.
	/// </summary>
	public static List <Unit> GetUnitsPrimary(){
		
		List <Unit> allUnits = new List<Unit>(); 		
		foreach ( KeyValuePair<int, Unit> pair in unit_dict    ){

			if (pair.Value == null ){  
				continue;  //if not cached - continue
			}
			Unit unit_o = pair.Value;

			if (unit_o.IsPrimary() != 1){
				continue;
			}

			allUnits.Add(unit_o);	
		}
		return allUnits;
	}	

	//delete units that have destroyed
	public static void CleanUnitDict(){
		List <int> allUnits = new List<int>(); 		
		foreach ( KeyValuePair<int, Unit> pair in unit_dict    ){

			if (pair.Value == null ){ //if value is null - then boot it
				allUnits.Add(pair.Key);
				continue;  
			}
		}
		foreach (int booted in allUnits) {
			unit_dict.Remove(booted);
		} 		
	}	

	public static UnitClass GetClass(string inc_name){
		if (classes.ContainsKey(inc_name)){
			return classes[inc_name];
		}
		return null;
	}

	public static Dictionary <string,object> GetClassData (string inc_type){
		// A type missing from MasterLogin.classesData gives null, and so does a missing key.
		if (!MasterLogin.classesData.ContainsKey(inc_type)){ return null; } //this dat would not be found for offline classes
		return (Dictionary <string,object>) MasterLogin.classesData[inc_type];
	}
	
	public static object GetClassData(string inc_type,string inc_key){
		var data_o = GetClassData(inc_type);
		if (data_o == null){ return null; }
		if (!data_o.ContainsKey(inc_key)){ return null; }
		return data_o[inc_key];
	}

	public static UnitClass CreateUnitClass(){
		// The new id is the current class count as text, e.g. 3 classes gives "3". This fails if a
		// class already uses that id.
		return CreateUnitClass(MasterUnits.classes.Count.ToString());
	}
	
	/// <summary>
	/// inc_id must not already be registered; Dictionary.Add throws on a duplicate.
	/// </summary>
	public static UnitClass CreateUnitClass( string inc_id){
		
		string finalID = inc_id; //do validity checks on incID

		GameObject dote = new GameObject();
		dote.transform.parent = classesTrans;

		dote.name = finalID;
		UnitClass newClass = dote.AddComponent<UnitClass>();
		newClass.SetID(finalID);
		classes.Add(finalID,newClass);
		return newClass;
	}	

	public static UnitClass CreateUnitClassCopy( string inc_id, string inc_id_to_copy){
		
		//make sure that there no duplicate node
		if (!classes.ContainsKey(inc_id_to_copy) || classes[inc_id_to_copy] == null){
			MasterConsole.Log("unable to copy class:" + inc_id_to_copy ,1, 0 );
			return CreateUnitClass(inc_id);
		}

		//get the node to copy
		UnitClass copy = classes[inc_id_to_copy];		
		GameObject copyOb = copy.gameObject;
		
		//create a duplicate of that node
		GameObject newOb = GameObject.Instantiate(copyOb) as GameObject;
		newOb.transform.parent = classesTrans;
				
		//load the name with the incoming id , since the copy will contain the original id
		newOb.name = inc_id;
		
		//make the node locally to get the prefab
		newOb.Localize();
		
		//get the copied component
		UnitClass finalClass = newOb.GetComponent<UnitClass>();
		
		//copy all the values from the original node
		finalClass.CopyClass(copy);
		
		//set the new id
		finalClass.SetID(inc_id);
		
		//add this node to the list
		classes.Add(inc_id,finalClass);

		return finalClass;
	}	
	
	public static void ClearClasses(){
		// Class objects are destroyed and null entries skipped, then the dictionary is replaced,
		// so no stale class stays registered.
		foreach ( KeyValuePair<string, UnitClass> pair in classes    ){
				
				if (pair.Value == null){  
					continue;  
				}
				Destroy(pair.Value.gameObject);
		}
		classes = new Dictionary <string,UnitClass>();
		
	}	
		
}
