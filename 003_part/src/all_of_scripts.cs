/*
 * Keeps a unit's utility slots in sync between the server and clients, and handles key bindings
 * and cooldowns for them (UtilSlotManager). The server decides which slots exist. AddUtilSlot
 * picks a free index, sends the owning player an AddSlot RPC and then runs AddSlot locally, so
 * both sides build the same child object under slotsParent. Key bindings live in keySlots, which
 * maps a key index to a slot number, with -1 meaning free. Update counts down both the global
 * cooldown and the per-type cooldowns. The smaller behaviours in the file attach objects to unit
 * models, roll a model from applied forces, log debug strings, build a test text mesh, and spawn
 * effects from area hits.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UtilSlotManager : MonoBehaviour 
{
	/// <summary>
	/// Indexed by slot number; FirstOpenSlot treats an index as free only when both this and
	/// slotScripts are null there.
	/// </summary>
	public GameObject[] slots;
	public UtilSlot[] slotScripts;
	/// <summary>
	/// Index is a key number and the value is the slot bound to it, or -1 for none. ClearKeySlots
	/// sizes it to const_max_slots + 1.
	/// </summary>
	public int[] keySlots;
	public Transform slotsParent;
	public Unit unitScript;
	/// <summary>
	/// Guard so that Init runs its body only once, whether it is reached from Start or from another
	/// caller.
	/// </summary>
	private int started = 0;
	public float GCDRemaining = 0;
	public double GCDLast=0;
	public int GCDSlot;
	/// <summary>
	/// Per-utility-type override for CanPickupUtil: 1 forces the check through even on non-primary
	/// units, and -1 blocks pickup.
	/// </summary>
	public Dictionary<int,int> canPickupUtils = new Dictionary<int, int>();
	public List<DelegateGameObject> addSlotCallbacks = new List<DelegateGameObject>();
	/// <summary>
	/// Remaining seconds per utility type. An entry exists only while its cooldown is running,
	/// because Update removes it at zero or below.
	/// </summary>
	public Dictionary<int,double> utilCooldowns = new Dictionary<int, double>();

	void Awake()
	{	
		// The slot arrays are allocated before ClearKeySlots, which reads slotScripts through
		// GetSlot for any keys already bound.
		slots = new GameObject[MasterSettings.const_max_slots];
		slotScripts = new UtilSlot[MasterSettings.const_max_slots];
		ClearKeySlots();
		InitReferences();
	}

	private void InitReferences()
	{
		if(unitScript == null)
			unitScript = gameObject.GetComponent<Unit>();
		
		if(slotsParent == null)
			slotsParent = transform.Find("slots");
	}

	void Start ()  {
		Init();
	}
	public void Init () {
		// On the server this creates the unit class's default slots. On a client that does not own
		// the unit, the component is disabled, so Update stops ticking cooldowns there.
		if(started == 0){
			started = 1;
			
			if(Network.isServer){
				AttachTypeSlots();
				
			}else{
				if(unitScript.IsMine() < 1)
					enabled = false;
			}
		}
	}

	void Update() {
		if(GCDRemaining > 0){
			GCDRemaining -= Time.deltaTime;

			if(GCDRemaining < 0){
				// Clamped to exactly zero because CheckGCD tests GCDRemaining == 0; a small
				// negative leftover would otherwise keep the GCD looking active.
				GCDRemaining = 0.0f;
				
			}
		}
		// The keys are copied first because the loop both writes and removes dictionary entries,
		// and doing that while enumerating the dictionary itself throws.
		List<int> tempEnumOb = new List<int>(utilCooldowns.Keys);
		foreach (int tempKeyUutilType in tempEnumOb) {
			utilCooldowns[tempKeyUutilType] += -1*Time.deltaTime;

			if(utilCooldowns[tempKeyUutilType] <= 0){
				utilCooldowns.Remove(tempKeyUutilType);
			}
		}
	}



	[RPC] 
	public GameObject AddSlot(int utilTypeId, int incSlotNo, string incParams, NetworkMessageInfo info) {
		// Both branches accept only calls whose sender string parses to 0; the server branch also
		// logs rejected calls.
		if (Network.isClient) {
			if (int.Parse(info.sender + string.Empty) != 0) {
					return null;
			}
		} else {
			if (int.Parse(info.sender + string.Empty) != 0) {
				Debug.Log("recieved bugged addslot from " + info.sender);
				return null;
			}
		}
		// An occupied index is torn down first, so re-sending a slot replaces it rather than
		// leaving an orphaned object.
		if (slots[incSlotNo]!= null)
			RemoveSlot(incSlotNo, MasterConnect.infohack);
		
		SubPlayer tempPlayer = unitScript.unitPlayer;
		GameObject tempUtility = new GameObject();
		tempUtility.name = "slot" + incSlotNo + " " + utilTypeId + MasterUtils.GetUtilLabel(utilTypeId);
		
		tempUtility.transform.parent = slotsParent;
		tempUtility.transform.localPosition = new Vector3();
		tempUtility.transform.localRotation = new Quaternion();
		
		UtilSlot tempUtilS = tempUtility.AddComponent<UtilSlot>();
		slots[incSlotNo] = tempUtility;
		slotScripts[incSlotNo] = tempUtilS;
		tempUtilS.SetSlotNo(incSlotNo);
		tempUtilS.SetUtilType(utilTypeId);
		tempUtilS.SetUnitOb(gameObject);
		tempUtilS.SetParameters(incParams);
		
		tempUtilS.Init();
		
		// Only the local player's own unit registers the slot with the UI, and only the
		// controlling client sets up key binds and plays the add animation.
		if(unitScript.GetID() == MasterUnits.GetMyUnitID()){ 
			UIUtilSlotManager.AddSlot(tempUtilS);
		}
		
		if(unitScript.GetController() == MasterUnits.GetMyUnitID()){
			tempUtilS.SetupKeyBind();
			tempUtilS.DoAddScale();
		}

		return tempUtility;
	}





	[RPC] 
	public void SetSlotQty(int incSlotNo, int incQty, NetworkMessageInfo info = default(NetworkMessageInfo)) {
		if (int.Parse(info.sender + string.Empty) != 0)
			return;
		UtilSlot attSlot = GetSlot(incSlotNo);
		
		if(attSlot != null){
			if(unitScript.IsControlledByMe() > 0){
				// The pickup animation plays only when an existing positive quantity grows, not
				// when the slot is first filled or when it drops.
				if(attSlot.GetQty() > 0 && attSlot.GetQty() < incQty)
					attSlot.DoPickupScale();
			}
			
			attSlot.SetQty(incQty);
			// The server forwards the new quantity to the owning client for primary units, unless
			// that owner is the server's own player.
			if(Network.isServer && unitScript.isPrimary == 1){
				if(unitScript.unitPlayer.playerID != MasterPlayers.GetMyID()){
					gameObject.GetComponent<NetworkView>().RPC("SetSlotQty",unitScript.unitPlayer.netPlayer,incSlotNo, incQty); 
				}
			}

		}
		
	}
	[RPC] 
	public GameObject RequestFireSlot(int incSlotNo, int incStartFrame,float xcord, float zcord, float incRot, float incvx, float incvz, string incParam, NetworkViewID incNetID, NetworkMessageInfo info) {
		
		UtilSlot attSlot = GetSlot(incSlotNo);
		if(attSlot != null){

			return attSlot.FireSlot(incStartFrame, xcord,zcord,incRot,incvx,incvz,incParam,incNetID,info);
		}else{
			Debug.Log("Could Not Find Requested slot no on unit: " + gameObject.name);
		}
		
		return null;
	}
	[RPC] 
	public void DeactivateSlot(int incSlotNo, NetworkMessageInfo info) {
		UtilSlot attSlot = GetSlot(incSlotNo);
		if(attSlot != null){
			attSlot.DeactivateSlot(info);
		}else{
			Debug.Log("Could Not Find Requested slot no " + incSlotNo +  " on unit: " + gameObject.name);
		}
	}

	[RPC]
	public void RequestDropSlot (int incSlotNo, int incQty, NetworkMessageInfo info) {
		UtilSlot attSlot = GetSlot(incSlotNo);
		if(attSlot != null){
			// Only droppable values 1 and 2 may be dropped, and a request for more than is held is
			// cut down to the held quantity.
			if(attSlot.droppable == 1 || attSlot.droppable == 2){
				if(incQty > attSlot.GetQty()){
					incQty = attSlot.GetQty();
				}
				ServerDropSlot(incSlotNo, incQty);
			}
		}
	}
	public void ServerDropSlot (int incSlotNo, int incQty = 0) {
		if(!MasterConnect.isServer)
			return;
		
		UtilSlot attSlot = GetSlot(incSlotNo);
		if(attSlot == null)
			return;
		// A quantity of 0, or one larger than held, means the whole stack is dropped.
		if(incQty == 0 || attSlot.GetQty() < incQty)
			incQty = attSlot.GetQty();
		
		bool removeSlot = true;

		// The slot survives only for a partial drop of an item with no reload duration. Example:
		// qty 5, drop 2, reload 0 leaves the slot at qty 3; with a reload duration the whole slot
		// is removed.
		if(attSlot.GetReloadDuration() <= 0 && incQty < attSlot.GetQty()){
			removeSlot = false;
			
		}

		attSlot.DropQty(incQty);

		if(removeSlot){
			RemoveSlot(incSlotNo, MasterConnect.infohack);
			
			if(unitScript.GetPlayer().IsConnected())
				gameObject.GetComponent<NetworkView>().RPC("RemoveSlot",unitScript.unitPlayer.netPlayer, incSlotNo); 
		}else{
			attSlot.SetQty(attSlot.GetQty() -incQty);
			attSlot.SendSlotRefresh();
		}
		// Only droppable 1 spawns a world pickup. It appears two units ahead of the unit, carrying
		// the unit's velocity and JSON with the slot type and dropped quantity.
		if(attSlot.droppable == 1){
			Transform tempTrans = MasterUtils.CreateUtil(MasterTime.frameNo, 0, unitScript.GetTeamID(), 
			                                            unitScript.GetPlayerID(), unitScript.GetID(),
			                                            transform.position + transform.forward * 2.0f, transform.rotation.eulerAngles.y,
			                                             gameObject.GetComponent<UnitMovement>().GetVelocity(),
			                                             "{\"PickType\":\"" + attSlot.GetType().ToString() + "\",\"Qty\":" +  incQty + "}");
		}
		
	}

	[RPC]
	public void RemoveSlot (int incSlotNo, NetworkMessageInfo info) {
		
		// The key binding is cleared first so keySlots never points at a destroyed slot.
		int keyno = FindSlotKey(incSlotNo);
		if(keyno > -1)
			keySlots[keyno] = -1;
		if(slotScripts.Length > incSlotNo)
			slotScripts[incSlotNo] = null;

		if(slots.Length > incSlotNo)
			if(slots[incSlotNo] != null){
				GameObject.Destroy(slots[incSlotNo]);
		}
		
	}
	public void RemoveSlotServer (int incSlotNo) {
		RemoveSlot(incSlotNo, MasterConnect.infohack);

		// The RPC goes only to real, remote owners of primary units; virtual players and the
		// server's own player are skipped.
		if(unitScript.isPrimary == 1 
		   && unitScript.unitPlayer.isVirtual == 0
		   && unitScript.unitPlayer.GetID() != MasterPlayers.GetMyID()){
			gameObject.GetComponent<NetworkView>().RPC("RemoveSlot",unitScript.unitPlayer.netPlayer, incSlotNo); 
		}
	}
	

	
	#region KeySlot handling
	public void RefreshSlot(int incSlotNo, string inc_refresh_json) {
		UtilSlot attSlot = GetSlot(incSlotNo);
		if(attSlot != null){
			attSlot.SetParameters(inc_refresh_json);
		}
	}
	/// <summary>
	/// Binds the key to the slot, frees the slot's previous key if that key still points at it, and
	/// records the new key on the slot. Returns the key that was assigned.
	/// </summary>
	public int SetSlotKey(int inc_key, UtilSlot inc_slot) {
		int slotNo = inc_slot.slotNo;
		int previous_slot_inkey = keySlots[inc_key];
		keySlots[inc_key] = slotNo;
		if(inc_slot.keyNo >0 && inc_slot.keyNo != inc_key && keySlots[inc_slot.keyNo] == slotNo)
			keySlots[inc_slot.keyNo] = -1;
		inc_slot.keyNo = inc_key;
		
		//DROP PREVIOUS SLOT, REFRESH IT FOR ANY ACTIVATORS
		if(inc_key > 0 && previous_slot_inkey != slotNo && previous_slot_inkey > -1){
			Debug.Log("reassigning another slot with this key:" + inc_key);
			UtilSlot tempComp = slots[previous_slot_inkey].GetComponent<UtilSlot>();
			 tempComp.SetupKeyBind();
		}


		if(unitScript.IsControlledByMe() > 0)
			UIUtilSlotManager.RefreshUISlots ();

		return inc_key;
	}
	/// <summary>
	/// Returns a key number for the slot, or 0 if none is free. It first tries the keys configured
	/// for the utility's label, skipping key 0 and keys held by other slots, then falls back to a
	/// scan.
	/// </summary>
	public int GetSlotKey(int inc_utilID, int inc_slotNo) {
		int tempInt = 0;
		
		//get preference options
		GameObject tempFab = MasterUtils.util_fabs[inc_utilID];
		Utility tempUtil = tempFab.GetComponent<Utility>();
		int[] putKeys = MasterSettings.GetKeyBind(tempUtil.label);
		
		for (int i=0; i<putKeys.Length; i++) {
			if( putKeys[i] == 0)
				continue;
			if(keySlots[putKeys[i]] > -1 && keySlots[putKeys[i]] != inc_slotNo)
				continue;
			tempInt = putKeys[i];
			break;
		}
		//if there wasnt an open desired type 
		if(tempInt == 0){
			//special util bind override
			if(tempUtil.activatable == 0 || tempUtil.activatable == 1){ //normals use weapon binds
				for (int i=1; i<keySlots.Length - 1; i++) {
					if(keySlots[i] > -1 && keySlots[i] != inc_slotNo)
						continue;
					tempInt = i;
					break;
				}
			}else{
				for (int i=MasterSettings.const_max_keys; i<keySlots.Length - 1; i++) {
					if(keySlots[i] > -1 && keySlots[i] != inc_slotNo)
						continue;
					tempInt = i;
					break;
				}
			}

		}
		
		
		
		return tempInt;
	}
	
	public int FindSlotKey(int inc_slotno) {
		// Scans every key index except the last one and returns the first key bound to the slot,
		// or -1.
		for (int i=0; i<keySlots.Length - 1; i++) {
			if(keySlots[i] != inc_slotno)
				continue;
			return i;
		}
		return -1;
	}
	
	public void ClearKeySlots() {
		// Slots that currently hold a key get keyNo reset to -1 before the array is rebuilt with
		// every entry set to -1.
		for (int i=1; i<keySlots.Length - 1; i++) {
			if(keySlots[i] < 0)
				continue;
			UtilSlot tempUSlot = GetSlot(keySlots[i]);
			if(tempUSlot != null)
				tempUSlot.keyNo = -1;
		}
		keySlots = new int[MasterSettings.const_max_slots + 1];
		for (int i=0; i<keySlots.Length; i++) {
			keySlots[i] = -1;
		}
		
	}
	#endregion KeySlot handling
	
	/// <summary>
	/// Server only. It either creates a new slot (result 1) or tops up an existing stack (result
	/// 2), then calls PickupQty so pickup effects run. Returns false when nothing could be added.
	/// </summary>
	public bool PickupSlot (int inc_utilType, int inc_qty) {
		if(!Network.isServer || inc_utilType == -1)
			return false;

		int tempUtil = IsAddUtilPossible(inc_utilType);
		if(tempUtil < 1)
			return false;
		UtilSlot uslot = null;
		if(tempUtil == 1){ //new
			int tempNewNo = AddUtilSlot(inc_utilType);
			if(tempNewNo < 0)
				return false;
			// A new slot starts at whatever quantity Init gives it, so the quantity is only set
			// when more than one is picked up.
			if(inc_qty > 1)
				SetSlotQty(tempNewNo, inc_qty);
			uslot = GetSlot(tempNewNo);			
		}
		if(tempUtil == 2){//exists && adds to it
			int tempSlot = FindSlotType(inc_utilType);
			uslot = GetSlot(tempSlot);
			int mvqty = uslot.GetQty();
			mvqty += inc_qty;
			// A max of -1 means no cap. Example: qty 3, max 5, picking up 4 gives 7, which is
			// clamped to 5.
			if(uslot.GetMaxQty() != -1 && mvqty > uslot.GetMaxQty())
				mvqty = uslot.GetMaxQty();
			
			SetSlotQty(uslot.slotNo , mvqty);
		}
		
		//send item refresh/confirm pickup for any effects or delayed pickup, to use on all client/servers
		uslot.PickupQty(inc_qty);
		
		return true;
	}
	public int CanPickupUtil (int inc_type) {
		// An override of 1 skips the primary-unit check. Otherwise non-primary units, or types
		// marked -1, get 0.
		if(canPickupUtils.ContainsKey(inc_type) && canPickupUtils[inc_type] == 1){
		}else{
			if(unitScript.isPrimary == 0 || canPickupUtils.ContainsKey(inc_type) && canPickupUtils[inc_type] == -1) //no bonus or anti bonus on minion
				return 0;
		}


		return IsAddUtilPossible(inc_type);
		
	}
	/// <summary>
	/// Returns 0 when no add is possible (or when not on the server), 1 when a new slot is needed,
	/// and 2 when the existing stack can grow.
	/// </summary>
	public int IsAddUtilPossible(int inc_type) {
		if(!Network.isServer)
			return 0;
		
		int tempSlot = FindSlotType(inc_type);
		if(tempSlot < 0)
			return 1;
		//can bump to max?
		Utility tempUtil = MasterUtils.GetUtilFab(inc_type).GetComponent<Utility>();
		
		if(tempUtil.stackable == 0)
			return 0;
		if(tempUtil.stackable == 1){
			UtilSlot uslot = GetSlot(tempSlot);
			// A max below 1 is treated as unlimited, so the stack can always take more.
			if(uslot.GetMaxQty() < 1 || uslot.GetQty() <  uslot.GetMaxQty() ){
				return 2;
			}else{
				return 0;
			}
		}
		// stackable 2 always gets a separate new slot, even when the type is already held.
		if(tempUtil.stackable == 2){
			return 1;
		}
		
		return 0;
	}
	/// <summary>
	/// Returns 1 if any slot holds the type and 0 otherwise; FindSlotType returns the slot number
	/// instead.
	/// </summary>
	public int HasSlotType(int inc_type) {
		int retvalue = 0;
		foreach (UtilSlot utilSlot in slotScripts) {
			if(utilSlot == null)
				continue;
			if(utilSlot.GetType() == inc_type) {
				return 1;
			}
		}
		return retvalue;
	}
	public int FindSlotType(string inc_type){
		int temputilid = MasterUtils.GetUtilID(inc_type);
		if(temputilid >-1)
			return FindSlotType(temputilid);
		return -1;
	}
	public int FindSlotType(int inc_type){
		foreach (UtilSlot utilSlot in slotScripts) {
			if(utilSlot == null)
				continue;
			if(utilSlot.GetType() == inc_type) {
				return utilSlot.slotNo;
			}
		}
		return -1;
	}
	public int FirstOpenSlot(){
		for (int i=0; i < slots.Length; i++) {
			if(slots[i] == null && slotScripts[i] == null){
				return i;
			}
		}
		return -1;
	}
	public int AddUtilSlot(string inc_label, string inc_param=""){
		int temputilid = MasterUtils.GetUtilID(inc_label);
		
		if(temputilid > -1){

			return AddUtilSlot(temputilid, inc_param);
		}
		
		return temputilid;
	}
	
	/// <summary>
	/// Server only. The owning client is sent the AddSlot RPC before the local AddSlot call so both
	/// sides use the same slot index. Returns that index, or -1.
	/// </summary>
	public int AddUtilSlot(int incUtilID, string inc_param = "") {
		if(!Network.isServer)
			return -1;
		
		SubPlayer tempPlayer = unitScript.unitPlayer;
		int newSlotNo = FirstOpenSlot();
		if(newSlotNo < 0){
			Debug.Log("couldnt find empty slot for util.");
			return -1;
		}
		
		if(tempPlayer.isVirtual == 0 
		   && unitScript.isPrimary == 1
		   && tempPlayer.playerID != MasterPlayers.GetMyID()){
			gameObject.GetComponent<NetworkView>().RPC("AddSlot",unitScript.unitPlayer.netPlayer, incUtilID, newSlotNo, inc_param);
		}
		
		AddSlot(incUtilID, newSlotNo, inc_param, MasterConnect.infohack);	
		
		return newSlotNo;
	}

	
	public void AttachTypeSlots () {
		UnitClass tempUClass = unitScript.unitClass;
		// Each utilDict value is a utility type id, and its key looks up optional parameters in
		// utilParamDict.
		foreach (KeyValuePair<int, int> tempUPair in tempUClass.utilDict) {
			
			int itemType = tempUPair.Value;
			
			string  incParam = string.Empty;
			if(tempUClass.utilParamDict.ContainsKey(tempUPair.Key))
				incParam = tempUClass.utilParamDict[tempUPair.Key];
			int tesno = AddUtilSlot(itemType,incParam);
		}
		
		
	}
	/// <summary>
	/// Sends each existing slot to one player with its current refresh JSON so that player can
	/// rebuild the slots.
	/// </summary>
	public void SendSlotsToPlayer (int inc_player_id) {
		
		for (int i = 0; i < slotScripts.Length; i++) {
			UtilSlot tempUslot = slotScripts[i];
			if(tempUslot != null)
				MasterUnits.ServerSendSlot(inc_player_id, unitScript.GetID(), tempUslot.utilID, tempUslot.slotNo, tempUslot.GetRefreshJson());
		}
	}
	public void SetIsMe (int inc_int) {
		
		// Gaining control turns on input and key binds for every slot. Losing it disables the
		// component and frees all keys.
		if(inc_int > 0 ){
			enabled = true;
			foreach (UtilSlot tempUslot in slotScripts) {
				if(tempUslot != null){
					tempUslot.checkInput = 1;
					tempUslot.SetupKeyBind();
				}
			}
		}else{
			enabled = false;
			ClearKeySlots();
			foreach (UtilSlot tempUslot in slotScripts) {
				if(tempUslot != null)
					tempUslot.checkInput = 0;
			}
		}
	}
	
	/// <summary>
	/// Replays an AddSlot RPC to the requesting peer for each occupied slot, using that slot's
	/// current state.
	/// </summary>
	[RPC]
	public void RequestSlots(NetworkMessageInfo info) {
		if(Network.isServer) {
			for (int i = 0; i < slots.Length; i++) {
				if(slots[i] != null)
					gameObject.GetComponent<NetworkView>()
						.RPC ("AddSlot", info.sender, slots[i].transform.GetComponent<UtilSlot>().utilID, slots[i].transform.GetComponent<UtilSlot>().slotNo, slots[i].transform.GetComponent<UtilSlot>().GetRefreshJson());
			}
		}
	}
	
	/// <summary>
	/// A longer cooldown already running is never shortened. Example: 3s remaining and a trigger of
	/// 2s keeps 3s, while a trigger of 5s replaces it.
	/// </summary>
	public void CDTrigger(double incCD, int inc_utiltypeid) {
		if(utilCooldowns.ContainsKey(inc_utiltypeid) && utilCooldowns[inc_utiltypeid] > incCD){
			return;
		}
		utilCooldowns[inc_utiltypeid] = incCD;
	}
	public bool CheckCD (int inc_utiltypeid) {
		if(utilCooldowns.ContainsKey(inc_utiltypeid))
			return true;
		return false;
	}
	
	
	/// <summary>
	/// GCDRemaining only ever rises here, but the triggering slot is always recorded.
	/// </summary>
	public void GCDTrigger (float incCD, int inc_slot = -1) {
		if(GCDRemaining < incCD){
			GCDRemaining = incCD;
		}
		GCDLast = MasterTime.gameTime;
		GCDSlot = inc_slot;
	}
	/// <summary>
	/// The slot that triggered the GCD is exempt from it. Example: after GCDTrigger(1.5f, 3),
	/// CheckGCD(3) is false and CheckGCD(4) is true until the time runs out. The default -2 never
	/// matches the default trigger slot of -1.
	/// </summary>
	public bool CheckGCD (int inc_slot = -2) {
		if(GCDRemaining == 0 || inc_slot == GCDSlot)
			return false;
		return true;
	}

	public GameObject GetSlotOb (int incSlotNo) {
		return slots[incSlotNo];
	}
	public UtilSlot GetSlot (int incSlotNo) {
		UtilSlot retSlot = slotScripts[incSlotNo];
		return retSlot;
	}
	public void Destroying (string inc_param) {
		foreach (UtilSlot utilSlot in slotScripts) {
			if(utilSlot != null){
				utilSlot.OnUnitDestroy();
			}
			
		}
	}
}


public class UnitAttachToModel : MonoBehaviour {
	public List <GameObject> attachObjects = new List<GameObject>();
	/// <summary>
	/// With 5, nothing happens until SetOwner receives the creating object; Attach can also be
	/// called directly.
	/// </summary>
	public int attachOn = 1; // 5: by creator
	public int copyPos = 1;
	public int copyRot = 1;
	
	public void SetOwner (GameObject inc_ob) {
		if(attachOn == 5){
			Unit tempUnit = inc_ob.GetComponent<Unit>();
			if(tempUnit != null)
				Attach(tempUnit);
		}
	}
	/// <summary>
	/// Reparents each listed object under the unit model's parent. Local position and rotation are
	/// kept when the copy flags are 1 and reset to zero/identity otherwise, and each object is then
	/// registered as a model attachment.
	/// </summary>
	public void Attach (Unit inc_unit) {
		Unit tempUnit = inc_unit;
		if(tempUnit != null){
			if(tempUnit.modelScript != null){
				if(tempUnit.modelScript.modelParent != null){
					Transform modelTrans = tempUnit.modelScript.modelParent;
					foreach (GameObject item in attachObjects) {
						if(item == null)
							continue;
						Transform thisItemTrans = item.transform;
						Vector3 localPos = Vector3.zero;
						if(copyPos == 1)
							localPos = thisItemTrans.localPosition;
						Quaternion localRot = Quaternion.identity;
						if(copyRot == 1)
							localRot = thisItemTrans.localRotation; 
						
						thisItemTrans.parent = modelTrans;
						thisItemTrans.localPosition = localPos;
						thisItemTrans.localRotation = localRot;

						tempUnit.modelScript.AddAttachment (item);
					}
				}
			}
		}
	}
	
}

public class UnitModelForceRoll : MonoBehaviour {
	private GameObject ownerOb;
	public Transform rollTrans;  
	
	/// <summary>
	/// Angular velocity in degrees per second, fed by UnitForceCallback and decayed in Update.
	/// </summary>
	private Vector3 rotVec = Vector3.zero;
	public float mass = 1.0f;
	public float friction = 0.5f;
	public Vector3 rotScale = Vector3.one;
	
	public int screenOnly = 1;
	public int relativeTo = -1;
	
	void Start () {
		if(rollTrans == null)
			rollTrans = transform;
	}
	
	void Update () {
		if(screenOnly == 1){
			// Off-screen models are neither decayed nor rotated when screenOnly is 1.
			if(Viewer.IsPositionOnScreen(rollTrans.position) < 1 ){
				return;
			}
		}
		if(rotVec.sqrMagnitude > 0.0001f){
			// Each frame the velocity shrinks by friction * deltaTime of itself; below a squared
			// length of 0.0001 decay stops but the small rate is still applied.
			rotVec += - rotVec  * friction * Time.deltaTime;
		}
		if(relativeTo > 0){
			rollTrans.Rotate(rotVec * Time.deltaTime, Space.Self);
		}else{
			rollTrans.Rotate(rotVec * Time.deltaTime, Space.World);
		}
	} 
	public void SetOwner (GameObject inc_gob) {
		UnitMovement tempUnitMovement = inc_gob.GetComponent<UnitMovement>();
		
		if(tempUnitMovement != null){
			// The callback returns the force unchanged, so the roll only observes forces and does
			// not alter the unit's movement.
			tempUnitMovement.forceCallbacks.Add((incVec, incPos) => {
				UnitForceCallback(incVec, incPos);
				return incVec;
			});
		}
	}
	
	/// <summary>
	/// A force along z rolls about x, and a force along x rolls about -z, both scaled and divided
	/// by mass. Example: force (0,0,2), mass 1, rotScale 1 adds 2 degrees/second about x.
	/// relativeTo 1 or 2 first rotates the force by this transform or by rollTrans.
	/// </summary>
	public void UnitForceCallback (Vector3 incVec, Vector3 incPos) {
		if(relativeTo == 1){

			incVec = transform.rotation * incVec;
		}
		if(relativeTo == 2){

			incVec = rollTrans.rotation * incVec;
			
		}

		rotVec.x +=  rotScale.x * incVec.z /mass;
		rotVec.z +=  -rotScale.z * incVec.x /mass;
		
	}
}


public class SSDebug : MonoBehaviour {
	public int onStart = 0;
	public string debugString = string.Empty;
	/// <summary>
	/// onStart 5 logs in Awake and 1 logs in Start; any other value logs nothing.
	/// </summary>
	void Awake () {
		if( onStart == 5)
			Debug.Log(debugString);
	}
	
	void Start () {
		if(onStart == 1)
			Debug.Log(debugString);
	}
	
	void Update () {
	}
}

public class testerBehaviour : MonoBehaviour {
	private Mesh thisMesh;
	private MeshFilter thisMeshFilt;
	private MeshRenderer thisMeshRend;
	public GameObject dbugfab;
	public Font font;
	
	/// <summary>
	/// Ensures a MeshFilter and MeshRenderer exist so CreateMesh can assign its mesh.
	/// </summary>
	void Awake () {
		thisMeshFilt = gameObject.GetComponent<MeshFilter>();
		if(thisMeshFilt == null){
			thisMeshFilt = gameObject.AddComponent<MeshFilter>();
		}
		thisMeshRend = gameObject.GetComponent<MeshRenderer>();
		if(thisMeshRend == null){
			thisMeshRend = gameObject.AddComponent<MeshRenderer>();
		}
	}
	
	void Start () {
		CharData tchar = GetComponent<CharData>();
		Debug.Log(tchar.cinfo.glyphWidth);
	}
	

	
	/// <summary>
	/// Lays out a fixed string with TextGenerator, copies the vertex positions into a new mesh, and
	/// spawns dbugfab at each vertex so the positions can be seen.
	/// </summary>
	public void CreateMesh () {
		
		TextGenerationSettings settings = new TextGenerationSettings();
		settings.textAnchor = TextAnchor.MiddleCenter;
		settings.color = Color.red;
		settings.generationExtents = new Vector2(500, 200);
		settings.pivot = Vector2.zero;
		settings.richText = true;
		settings.font =font;
		settings.fontSize = 32;
		settings.fontStyle = FontStyle.Normal;
		settings.verticalOverflow = VerticalWrapMode.Overflow;
		
		TextGenerator tg = new TextGenerator();

		tg.Populate("I am a string", settings);
		
		Debug.Log("I generated: " + tg.vertexCount + " verts!");
		thisMesh = new Mesh();
		Vector3[] tverts = new Vector3[tg.vertexCount];

		int ind = 0;
		foreach (var t in tg.verts) {
			tverts[ind] = t.position;
			ind++;
			Instantiate(dbugfab, t.position, Quaternion.identity);
		}
		thisMesh.vertices = tverts;
		thisMesh.RecalculateNormals();
		thisMeshFilt.mesh = thisMesh;
		
	}
	
	
}

public class UtilAAInstantiate : MonoBehaviour  {
	public UtilAreaAffect utilAreaAffect;
	private Utility thisUtility;
	public GameObject instantiateOb;
	public Transform instantiateParent;
	public int affUtil = 0;
	public int affPureServer = 0;
	public int affUnit = 1;
	
	public int instantAt = -1;
	public Vector3 instantAtRelPos = Vector3.zero;
	/// <summary>
	/// Finds the sibling components, then Init registers AffectOb with the area effect so it runs
	/// for each object the area hits.
	/// </summary>
	public void Awake () {
		if(utilAreaAffect == null){
			utilAreaAffect = gameObject.GetComponent<UtilAreaAffect>();
		}
		if(thisUtility == null){
			thisUtility = gameObject.GetComponent<Utility>();
		}
		
		Init();
	}
	public void Init () {
		// -1 means unset and becomes 1, which spawns at the affected object; 0 spawns at this
		// object.
		if(instantAt==-1)
			instantAt = 1;
		if(utilAreaAffect != null){
			utilAreaAffect.callbacks.Add(AffectOb);
		}
		
	}
	
	public void AffectOb (GameObject inc_ob) {
		if(instantiateOb == null)
			return;
		
		//on dedicated server no effects
		if(MasterConnect.isDedicatedServer > 0 && affPureServer < 1)
			return;
		Unit tempUnit = inc_ob.GetComponent<Unit>();
		Utility tempUtil = inc_ob.GetComponent<Utility>();
		// The effect spawns only for units when affUnit is 1 or utilities when affUtil is 1;
		// dedicated servers skip it unless affPureServer is set.
		int legit = 0;
		if(tempUnit != null && affUnit == 1)
			legit = 1;
		if(tempUtil != null && affUtil == 1)
			legit = 1;
		
		if(legit < 1)
			return;
		
		if(instantiateParent == null)
			instantiateParent = MasterGame.effectsTrans;
		
		Vector3 startPos = inc_ob.transform.position;
		Quaternion startRot = inc_ob.transform.rotation;
		if(instantAt == 0){
			startPos = transform.position;
			startRot = transform.rotation;
		}
		
		// The offset is rotated by the spawn rotation, so it is relative to whichever object was
		// chosen as the spawn point.
		if(instantAtRelPos != Vector3.zero){
			startPos += startRot * instantAtRelPos;
		}
		
		GameObject tempHit = (GameObject)Instantiate(instantiateOb, startPos, startRot);
		tempHit.transform.parent = instantiateParent;
		tempHit.SetActive(true);
	}
}
