/*
 * Runs one utility slot on a unit: it tracks ammo, cooldown, activation state and how long the
 * trigger key is held, and spawns the slot's utility object when every trigger condition passes.
 * Each frame Update checks dropping, cooldown and reload, then, for the locally owned unit only,
 * CheckInput calls Use, which calls CheckTrigger and then Trigger. Trigger runs FireSlot locally,
 * and a client also asks the server to fire with the same view ID; on the server, FireSlot relays
 * the spawn to players within range. SetUtilType and SetUnitOb must run before Init or Update,
 * because most checks dereference utilScript and the unit components. Quantity and activation are
 * synchronised through the JSON that GetRefreshJson builds and SetParameters reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class UtilSlot : MonoBehaviour {

	public int slotNo;
	public int utilID;
	public int shotsRemain;
	public int shotsFired;
	public int shotsMax;
	/// <summary>
	/// Copied from the utility in SetUtilType; when nonzero, CheckDrop lets the server remove the
	/// slot once it is empty, not reloadable and inactive.
	/// </summary>
	public int droppable;
	/// <summary>
	/// MasterTime.gameTime of the last FireSlot; a reload becomes due once gameTime passes this
	/// plus the reload duration.
	/// </summary>
	public double lastFireTime;
	public double cdRemain;
	public int activated;
	public int beingPressed;
	/// <summary>
	/// Seconds the key has been held while ammo and movement conditions pass; it is compared
	/// against the utility's triggerDelay.
	/// </summary>
	public double triggerHeld;
	/// <summary>
	/// Set to 1 by Init only when this unit's ID matches the local unit ID, so only that slot polls
	/// keys.
	/// </summary>
	public int checkInput;

	[HideInInspector]
	public UtilSlotManager utilSlotMan;
	[HideInInspector]
	public Utility utilScript;
	[HideInInspector]
	public UnitInput inputScript;
	[HideInInspector]
	public UnitMovement movementScript;
	[HideInInspector]
	public Unit unitScript;
	[HideInInspector]
	public GameObject unitOb;
	[HideInInspector]
	public UnitEnergy unitEnergy;
	[HideInInspector]
	public UIUtilSlot uiSlot;

	public int keyNo = -1;
	public double cdDuration = -1;
	/// <summary>
	/// Previous frame's beingPressed, which Use compares to detect a fresh press; it stays -1 until
	/// Init sets it to 0.
	/// </summary>
	public int wasBeingPressed = -1;

	public string newBind = "";
	public string parameter = "";
	public string paramTrig = "";

	public Dictionary<string,object> parameters = new Dictionary<string,object>();
	/// <summary>
	/// Keyed by utility ID, so a repeated ID replaces the old entry; it is filled only on the
	/// server, and DropQty destroys from it.
	/// </summary>
	public Dictionary<int,Utility> firedUtils = new Dictionary<int, Utility>();

	public void Init() {

		if (unitOb == null) {
			SetUnitOb (transform.parent.parent.gameObject);
		}

		wasBeingPressed = 0;

		// Utilities flagged to start active fire once at init, unless the slot is already active.
		if (utilScript.activatable == 1 && utilScript.startActivated == 1 && activated == 0) {
			Trigger ();
		}

		if (unitScript.GetID () == MasterUnits.GetMyUnitID ()) {
			checkInput = 1;
		} else {
			checkInput = 0;
		}

	}

	/// <summary>
	/// Cooldown ticks before input is read, so a cooldown that reaches 0 this frame already allows
	/// firing.
	/// </summary>
	public void Update () {

		//cooldown remaining on slots
		CheckDrop ();
		Cooldown ();
		if (CheckReload ()) {
			Reload();
		}


		if (checkInput > 0) {
			CheckInput ();
		}
	}

	public void CheckInput() {

		// The old press state is saved before it is overwritten, so Use can tell a new press from
		// a held key.
		wasBeingPressed = beingPressed;

		if (keyNo < MasterSettings.const_max_keys && inputScript.GetKeyInput (keyNo) == 1) {

			beingPressed = 1;
			Use();

			DoPressAnim();

		} else {
			beingPressed = 0;
			triggerHeld = 0;

			// Releasing the key ends hold-to-activate utilities.
			if (utilScript.holdActive == 1 && activated == 1) {
				Deactivate();
			}
		}
			

	}

	/// <summary>
	/// Returns 1 when it triggered, -1 when it toggled the slot off, and 0 otherwise.
	/// </summary>
	public int Use () {

		if (utilScript.activatable == -1 || utilScript.activatable == 2 || unitScript.GetControlling() > 0) {
			return 0;
		}

		// The hold time grows only while ammo and movement checks pass, and any break resets it,
		// so a trigger delay needs one continuous hold.
		if (CheckRemain () && CheckTriggerMoving ()) {
			triggerHeld += Time.deltaTime;
		} else {
			triggerHeld = 0;
		}

		// A fresh press on an active toggle utility switches it off; on the following held frames
		// wasBeingPressed is 1, so the toggle does not fire again unless a trigger delay exists.
		if (utilScript.activatable == 1 && activated == 1 && utilScript.holdActive == 0) {
			if (wasBeingPressed != 1) {
				Deactivate ();
				return -1;
			}
		}



		if (CheckTrigger ()) {

			if (utilScript.activatable == 1) {
				
				
				if (utilScript.holdActive == 1 && activated == 0) {
					Trigger ();
					return 1;
					
				} else if (utilScript.holdActive == 0) {
					
					// Toggle utilities fire only on the first frame of a press, or after the delay
					// when one is set, so holding the key does not fire every frame.
					if (wasBeingPressed == 0 || utilScript.triggerDelay > 0) {
						Trigger ();
						return 1;
					}
				}
			} else {
				// Other utilities fire on every frame CheckTrigger passes, and the cooldown limits
				// their rate.
				Trigger ();
				return 1;
			}
		}
		return 0;
	}

	public void Trigger () {
		float xcord = transform.position.x;
		float zcord = transform.position.z;

		// One view ID serves both the local spawn and the server request, so both sides refer to
		// the same object.
		NetworkViewID viewID =  Network.AllocateViewID();

		GameObject createObject = FireSlot ( MasterTime.frameNo, xcord, zcord, transform.eulerAngles.y,movementScript.vx, movementScript.vz, paramTrig, viewID,MasterConnect.infohack);

		if (!Network.isServer) {
			unitOb.GetComponent<NetworkView> ().RPC ("RequestFireSlot", RPCMode.Server, 
			                         slotNo, MasterTime.frameNo,xcord , zcord, transform.transform.rotation.eulerAngles.y, movementScript.vx, movementScript.vz,"",viewID);
		}

		//if an util has clones
		if (createObject != null && createObject.GetComponent<UtilCloner>() != false) {
			// Each UtilCloner component on the spawned object makes its own clone.
			UtilCloner[] cloners = createObject.GetComponents<UtilCloner>();
			foreach (UtilCloner cloner in cloners) {
				cloner.CreateClone();
			}
		}

	}
	
	public double GetCooldownTime () {
		
		return cdRemain;
	}
	
	public double GetCooldownDuration () {
		
		return cdDuration;
	}

	public int GetActivatable () {
		return utilScript.activatable;
	}

	public bool CheckTriggerMoving () {
		// triggerMoving -1 allows any state, 0 requires standing still and 1 requires moving; any
		// other value never passes.
		if (utilScript.triggerMoving == -1 || 
		    (utilScript.triggerMoving == 0 && unitScript.movementScript.GetMoveDirection() == 0) || 
		    (utilScript.triggerMoving == 1 && unitScript.movementScript.GetMoveDirection() != 0)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A negative triggerDelay never passes.
	/// </summary>
	public bool CheckTriggerDelay () {
		if (utilScript.triggerDelay == 0) {
			return true;
		} else if (utilScript.triggerDelay > 0) {
			if (triggerHeld >= utilScript.triggerDelay) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The same gate as CheckTrigger, but without the hold-delay and movement conditions.
	/// </summary>
	public bool CheckUse () {
		if (CheckCooldown () && CheckRemain () && CheckEnergy()) {
			return true;
		}
		return false;
	}

	public bool CheckTrigger () {
		if (CheckCooldown () && CheckRemain () && CheckEnergy() && CheckTriggerDelay() && CheckTriggerMoving() ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Three layers must all be clear: this slot's own remaining time, the manager's
	/// per-utility-type cooldown, and, for utilities that use it, the manager's global cooldown.
	/// </summary>
	public bool CheckCooldown () {
		
		if (cdRemain > 0) {
			return false;
		} else {
			if (utilSlotMan.CheckCD (utilID)) {
				return false;
			} else {
				if (utilScript.usesGlobal > 0 && utilSlotMan.CheckGCD (slotNo)) {
					return false;
				} else {
					return true;
				}
			}
		}
	}

	public void Cooldown () {
		
		// Clamped at zero; for example 0.01 left with a 0.016 frame gives -0.006, which becomes 0.
		if (cdRemain > 0) {
			cdRemain-= Time.deltaTime;
			if (cdRemain < 0) {
				cdRemain = 0;
			}
		}
	}

	/// <summary>
	/// A maxQty of 0 means unlimited uses.
	/// </summary>
	public bool CheckRemain () {
		if (shotsRemain > 0 || utilScript.maxQty == 0) {
			return true;
		}
		return false;
	}

	public bool CheckEnergy() {
		if (unitEnergy.energy >= utilScript.energyRequired) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Example: with a 2-second reload and the last shot at gameTime 10.0, an empty slot refills on
	/// the first frame after 12.0.
	/// </summary>
	public bool CheckReload () {
		
		if (GetReloadDuration () > 0 && 
		    utilScript.maxQty > 0 && 
		    shotsRemain < 1 && 
		    MasterTime.gameTime > lastFireTime + GetReloadDuration ()) {
			return true;
		}
		return false;
	}

	public void Reload () {
		SetQty(utilScript.maxQty);
		// shotsMax follows the refilled count, which is maxQty.
		SetShotsMax (shotsRemain);
	}

	public int SetShotsMax (int inc_shots) {
		
		shotsMax = inc_shots;
		return shotsMax;
	}

	public GameObject FireSlot (int incStartFrame, float xcord, float zcord, float incRot, float incvx, float incvz, string incParam, NetworkViewID incNetID, 
		NetworkMessageInfo info) {

		// Time, animation, cooldowns, activation and quantity are all updated before the early
		// returns, so peers that do not spawn still keep slot state.
		lastFireTime = MasterTime.gameTime;

		DoFireAnim();

		//set gcd cooldown event
		if (utilScript.cdGlobal > 0) {
			// The per-utility cooldown in the manager is set only when the utility has a global
			// cooldown.
			utilSlotMan.GCDTrigger (utilScript.cdGlobal,slotNo);
			utilSlotMan.CDTrigger (GetCooldownDuration (), utilID);
		}

		//set utilslot activated
		if (utilScript.activatable != 0 && activated == 0) {
			activated = 1;
		}

		//deduct qty from util
		if (utilScript.maxQty != 0 && utilScript.activatable != 2) {
			// Activatable type 2 consumes no quantity; SetQty also runs CheckDrop, so on the
			// server the last shot can remove the slot.
			SetQty (shotsRemain - 1);
			shotsFired++;
		}

		//cooldown!
		cdRemain = cdDuration;

		// On a client this returns before spawning unless the sender string parses to 0.
		if (Network.isClient && int.Parse (info.sender.ToString()) != 0) {
			return null;
		}

		// Without a server connection, a utility with serverOnly -1 is not spawned locally.
		if (!MasterConnect.isServer && utilScript.serverOnly == -1) {
			return null;
		}

		Vector3 speed = new Vector3 (incvx, 0, incvz);
		// The spawn point is the given position offset by relativePosition turned through
		// Trans.QuatY(incRot).
		Vector3 firePos = new Vector3 (xcord, transform.position.y, zcord) + Trans.QuatY(incRot) * utilScript.relativePosition;

		Transform createObject = MasterUtils.thisScript.SpawnUtil (incStartFrame, utilID,unitScript.GetTeamID(), unitScript.GetControllerPlayerID(),unitScript.GetID(),
		                                                            firePos, incRot,speed,incParam,incNetID, info); 

		GameObject go = createObject.gameObject;
		// The spawned object takes the view ID allocated in Trigger.
		go.GetComponent<NetworkView>().viewID = incNetID;

		go.name = "P:"+unitScript.unitPlayer.GetID()+" U:"+unitScript.GetID()+" |Ut:"+go.name+" ID:"+incNetID;

		Utility curUtil = go.GetComponent<Utility>();
		//setting util rotation based on it's variables - onstart for respawns
		if (curUtil != null && utilScript.relativeRot != 0) {
			curUtil.SetRotation (incRot + utilScript.relativeRot);
		}

		if (curUtil == null) {
			print ("no util scrip on fireslot");
			return go;
		}
		curUtil.setOwnerSlot (gameObject.gameObject);

		if (MasterConnect.isServer) {
			AddFiredUtil (curUtil);
		}

		//drain energy
		if (curUtil.energyDrain != 0) {
			unitEnergy.ApplyCharge(-curUtil.energyDrain);
		}

		UtilityRandomPoser randomPoser = createObject.GetComponent<UtilityRandomPoser>();
		if (randomPoser) {
			randomPoser.MoveToPos();
		}

		// The controlling player is skipped because their client spawned the utility locally; with
		// serverOnly -1 that client returned before spawning, so the server sends it to them.
		if (Network.isServer && curUtil.serverOnly < 1) {
			foreach (SubPlayer thisPlayer in MasterPlayers.GetPlayersConnected()) {
				if (thisPlayer.GetPrimaryUnit() != null && thisPlayer.GetPrimaryUnit().GetID() == unitScript.GetController() && curUtil.serverOnly != -1) {
				} else {

					//range check unless this util goes anywhere on map (-2)
					bool isCloseEnough = false;
					// netRange -2 reaches the whole map, a positive value sets the radius, and
					// anything else uses 162; for example, a player 170 away gives 28900 > 26244
					// and is not sent the spawn.
					if (curUtil.netRange == -2) {
						isCloseEnough = true;
					} else {
						//temp range check
						float minRange = 162;
						if (curUtil.netRange > 0) {
							minRange = curUtil.netRange;
						}

						if (((minRange * minRange) > (thisPlayer.position - firePos).sqrMagnitude)) {
							isCloseEnough = true;
						}
					}

					if (isCloseEnough == true) {
						MasterUtils.thisNetView.RPC ("SpawnUtil", thisPlayer.netPlayer, 
						                             incStartFrame, utilID, unitScript.GetTeamID(), unitScript.GetControllerPlayerID(), unitScript.GetID(),
						                             createObject.position, createObject.eulerAngles.y, speed, "", incNetID);
					}
				}		
			}
		}

		return go;
	}

	public void AddFiredUtil (Utility inc_util) {
		firedUtils[inc_util.GetID()] = inc_util;
	}

	public void DeactivateSlot (NetworkMessageInfo info) {
		activated = 0;
	}
	/// <summary>
	/// The slot is cleared locally first; a client then tells the server, and the server tells the
	/// owner of a primary unit when that owner is a remote, non-virtual player.
	/// </summary>
	public void Deactivate () {

		DeactivateSlot (MasterConnect.infohack);

		if (Network.isClient) {
			unitOb.GetComponent<NetworkView>().RPC ("DeactivateSlot",RPCMode.Server,slotNo);
			
		} else if (unitScript.isPrimary == 1 && 
		           unitScript.unitPlayer.isVirtual == 0 && 
		           unitScript.playerID != MasterPlayers.GetMyID()) {
			unitOb.GetComponent<NetworkView>().RPC ("DeactivateSlot", unitScript.unitPlayer.netPlayer,slotNo);
		}
	}

	//dropping!
	public void CheckDrop () {
		// Only the server removes slots, and only when a droppable slot is empty, non-reloading
		// and inactive.
		if (Network.isServer && IsDroppable () != 0 &&
		    shotsRemain < 1 && GetReloadDuration () == 0 && activated < 1) {
			utilSlotMan.RemoveSlotServer (slotNo);
		}
	}

	public void Drop (int inc_qty = 0) {
		if (Network.isClient) {
			unitOb.GetComponent<NetworkView>().RPC ("RequestDropSlot",RPCMode.Server,
			                                        slotNo, inc_qty);
		} else {
			utilSlotMan.RequestDropSlot(slotNo, inc_qty, MasterConnect.infohack);
		}
	}

	/// <summary>
	/// Only for activatable type 2: it destroys up to inc_qty fired utilities, skipping null
	/// entries without counting them. The default of -1 destroys none, and entries stay in the
	/// dictionary.
	/// </summary>
	public void DropQty (int inc_qty = -1) {

		if (utilScript.activatable == 2) {
			int count = inc_qty;
			foreach (KeyValuePair<int,Utility> pair in firedUtils) {
				if (count < 1) {
					//done dropping, break out
					break;
				}

				if (pair.Value == null) {
					continue;
				}
				//dropping a util
				count += -1;
				pair.Value.DestroyMe("");
			}
		}
	}

	/// <summary>
	/// Each picked-up unit fires once, and type 2 spends no quantity on firing.
	/// </summary>
	public void PickupQty (int inc_qty = 1) {

		if (utilScript.activatable == 2) {
			for (int i = 0; i < inc_qty; i++) {
				Trigger();
			}
		}
	}

	public int IsDroppable() {
		return droppable;
	}

	public float GetReloadDuration () {
		return utilScript.GetReloadDuration ();
	}
	public int GetQty () {
		return shotsRemain;
	}

	public void SetQty (int inc_qty) {

		shotsRemain = inc_qty;

		CheckDrop ();
	}

	public int GetMaxQty () {
		return shotsMax;
	}
	public void SetMaxQty (int inc_qty) {
		shotsMax = inc_qty;
	}

	public void SetSlotNo (int incNo) {
		
		slotNo = incNo;
	}

	/// <summary>
	/// Cooldown, droppable flag and max quantity come from the utility prefab; a reloadable slot
	/// starts full, any other with 1.
	/// </summary>
	public void SetUtilType (int incID) {
		utilID = incID;

		GameObject obj = MasterUtils.GetUtilFab (utilID);
		utilScript = obj.GetComponent<Utility> ();

		cdDuration = utilScript.cd;
		droppable = utilScript.droppable;
		SetMaxQty (utilScript.maxQty);

		if (GetReloadDuration () > 0) {
			//reloadable  - start with max ammo
			SetQty (GetMaxQty());
		} else {
			//nonreloadable - start with 1 ammo
			SetQty (1);
		}
	}

	public int GetType () {

		return utilID;
	}

	//getunit from script
	public void SetUnitOb (GameObject inc_ob) {
		unitOb = inc_ob;
		unitScript = unitOb.GetComponent<Unit> ();
		if (inputScript == null) {
			inputScript = unitOb.GetComponent<UnitInput> ();
		}
		
		if (movementScript == null) {
			movementScript = unitOb.GetComponent<UnitMovement> ();
		}

		if (utilSlotMan == null) {
			utilSlotMan = unitOb.GetComponent<UtilSlotManager>();
		}

		if (unitEnergy == null) {
			unitEnergy = unitOb.GetComponent<UnitEnergy>();
		}
	}
	public Unit GetUnit () {
		return unitOb.gameObject.GetComponent<Unit>();
	}

	public void SendSlotRefresh () { // server sends util qtys to client
		MasterUnits.ServerSendSlotRefresh (unitScript.GetID (), slotNo, GetRefreshJson ());
	}

	/// <summary>
	/// Example output: {"Qty":3,"Act":1}, with keys matching those SetParameters applies.
	/// </summary>
	public string GetRefreshJson () {
		Dictionary<string,object> data = new Dictionary<string, object> ();
		data ["Qty"] = shotsRemain;
		
		if (utilScript.activatable != 0) {
			data ["Act"] = activated;
		}
		
		//if slot has been reparameterized (base drone count)
		if (parameter != "") {
			data["Param"] = parameter;
		}

		if (paramTrig != "") {
			data["ParamTrig"] = paramTrig;
		}
		
		return MiniJSON.Json.Serialize (data);
	}

	public void SetParameters(string parametersString) {
		// Only strings starting with '{' are parsed; other strings are ignored without a log.
		if (parametersString.Length > 0 && parametersString[0]=='{') {
			Dictionary<string, object> dict = null;
			dict = MiniJSON.Json.Deserialize( parametersString ) as Dictionary<string, object>;
			if (dict!=null) {
				SetParameters(dict);
			} else {
				MasterConsole.Log("Unable to parse slot json:" + parametersString + " go:" + this.gameObject, 1, 0);
			}
		}
	}

	/// <summary>
	/// Every entry is stored in parameters, while Param, Qty and Act are also applied to the slot.
	/// </summary>
	public void SetParameters (Dictionary<string, object> newParams) { 	// newParms is full dictionary of all util event parameters
		foreach (KeyValuePair<string, object> entry in newParams) {
			
			parameters [entry.Key] = entry.Value;
			
			if (entry.Key == "Param") {
				//reset param - changes util behavior (count of base drones...)
				SetParameter((string)entry.Value);
			}
			
			if (entry.Key == "Qty") {
				//player refreshed from server on fire - set according to players have...
				int incRemain = System.Convert.ToInt32(entry.Value);
				
				SetQty(incRemain);
			}
			if (entry.Key == "Act") {
				//player refreshed active/inactive from server - ie external task through server
				int incActive = System.Convert.ToInt32(entry.Value);
				
				activated = incActive;
			}
		}

		if (newParams.ContainsKey ("CD") && newParams["CD"] is double) {
			cdDuration = (double)newParams ["CD"];
		}

		if (newParams.ContainsKey ("ParamTrig")) {
			if (newParams["ParamTrig"] is string) {
				paramTrig = (string)newParams["ParamTrig"];
			}
			// A nested object is stored back as a JSON string.
			if (newParams["ParamTrig"] is Dictionary<string, object>) {
				paramTrig = MasterConnect.DictToJson((Dictionary<string, object>)newParams["ParamTrig"]);
			}
		}
	}

	public void SetParameter (string inc_parameter) {
		//modifies a slot to not use base giving qty...
		parameter = inc_parameter;
	}

	public void SetKey (int inc_key) {
		utilSlotMan.SetSlotKey (inc_key, this);
	}

	/// <summary>
	/// A locally controlled unit takes its key from the manager by utility and slot and refreshes
	/// the UI layout; other units use slotNo + 1.
	/// </summary>
	public void SetupKeyBind () {
		if (GetUnit ().IsControlledByMe () == 1) {

			//set the player key through the util slot manager, it will do it automatically based on their variable's label.
			int keyCode = utilSlotMan.GetSlotKey(utilID, slotNo);
			SetKey (keyCode);
			
			UIUtilSlotManager.RefreshPositions();

		} else {
			SetKey (slotNo + 1);
		}
	}

	public void ChangeKeyBind (int inc_key) {
		
		//change key bind setting
		GameObject ob = MasterUtils.util_fabs[utilID];
		Utility utilScript = ob.GetComponent<Utility> ();
		
		// The bind is saved under the utility's label; -1 re-derives the default key instead of
		// setting one.
		MasterSettings.SetKeyBind (utilScript.label, inc_key);
		
		if (inc_key == -1) {
			SetupKeyBind ();
		} else {
			SetKey (inc_key);
		}
	}

	//new ui trigger
	public void DoAddScale () {
		// A slot without a UI slot skips every UI effect.
		if (!uiSlot) {
			return;
		}
		uiSlot.SetScaleAdd (1.618f);
	}

	public void DoPickupScale () {
		if (!uiSlot) {
			return;
		}
		uiSlot.SetScaleAdd (.618f);
	}

	public void DoPressAnim () {
		if (!uiSlot) {
			return;
		}
		// The press growth adds one frame's time per held frame and is capped at 0.188; firing
		// resets it to -0.38.
		uiSlot.SetPieceScaleAdd (Mathf.Min(uiSlot.pieceScaleAdd + Time.deltaTime, 0.188f));
	}

	public void DoFireAnim () {
		if (!uiSlot) {
			return;
		}
		uiSlot.SetPieceScaleAdd (-0.38f);
	}

	public void OnUnitDestroy () {
		// Utilities with startActivated 2 fire once when the unit is destroyed, if not already
		// active.
		if (utilScript.startActivated == 2 && activated == 0) {
			Trigger ();
		}
	}
}
