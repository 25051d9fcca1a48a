/*
 * Holds a unit type's settings, with setters and getters around them: stats, collider shape,
 * utility slots, child unit classes and resistances. Each utility slot is a key shared by two
 * dictionaries, with the util ID in utilDict and its parameter string in utilParamDict, and
 * MasterUtils turns labels into IDs. The model prefab, extra class data and locked state are
 * looked up through the modelID or the ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Settings for one child class attached to a unit: its class name, its position and rotation
/// relative to the parent, and integer flags.
/// </summary>
public class UnitClassChild {
	public string className = string.Empty;
	public Vector3 relativePosition = Vector3.zero;
	public float relativeRotation = 0;
	public int parentLockPos = 1;
	public int parentLockRot = 0;
	public int controlParent = 0;

	public UnitClassChild() {}
}

public class UnitClass : MonoBehaviour {
	public string ID = string.Empty;
	public string typeName = string.Empty;
	public string description = string.Empty;
	public int isPlayerUnit = 0;
	
	public string modelID = string.Empty;
	public float maxHull = 100;
	public float maxEnergy = 100;

	public Hashtable utilTable = new Hashtable();
	public Dictionary<int, int> utilDict = new Dictionary<int, int>();
	public Dictionary<int, string> utilParamDict = new Dictionary<int, string>();
	public Dictionary<int, int> canPickupUtils = new Dictionary<int, int>();
	
	public List<UnitClassChild> childList = new List<UnitClassChild>();
	
	public Dictionary<string, float> resistances = new Dictionary<string, float>();

	public float mass = 1;
	public float rotationRating = 141;
	public float thrustRating = 13;
	public float chargeRate = 11.1f;
	public float friction = 1.7f;

	public float bounceRatio = 0.75f;
	public float colliderRadius = 1;
	public float colliderHeight = 2.1f;
	public Vector3 colliderCenter = Vector3.zero;
	public int colliderShape = 3;
	
	public int enterable = -1;
	public int parentLinkHull = 1;
	public int childrenLinkHull = 2;
	public int enteredLinkHull = 1;
	
	public float statbarRadius = -1;
	public int displayName = 1;
	public int wallUnit = 0;
	public int wallUtil = 0;
	public int wallAA = 0; 
	public int kinematic = 0;
	public DelegateGameObject callbackSpawn;
	
	/// <summary>
	/// Only the four dictionaries are copied, each into a new dictionary so that later edits to one
	/// class do not change the other. Stats, childList and the other fields stay as they were.
	/// </summary>
	public void CopyClass(UnitClass inc_class) {
		utilDict = new Dictionary<int, int>(inc_class.utilDict);
		utilParamDict = new Dictionary<int, string>(inc_class.utilParamDict);
		canPickupUtils = new Dictionary<int, int>(inc_class.canPickupUtils);
		resistances = new Dictionary<string, float>(inc_class.resistances);
	}
	
	public UnitClass GetThis() {
		return this;
	}
	
	public void SetID(string inc_id) {
		ID = inc_id;
	}
	
	public void SetName(string incname) {
		string tName = incname;
		typeName = tName;
		// An ID set before the first SetName is kept. Otherwise the name becomes the ID, so a
		// later SetName changes typeName but not ID.
		if (ID == string.Empty) { //if we havent manually set an id, set one
			SetID(tName);
		}
	}
	
	public string GetName() {
		return typeName;
	}
	
	public string GetTitle() {
		return typeName;
	}
	
	public void AddUtil(int incUtilID, string inc_param="") {
		// Keys start at the current count, so slots run 0,1,2... only until RemoveUtil leaves gaps; a
		// later add then moves past any count that is already taken.
		int slot = utilDict.Count;
		// Example: with slots 0, 1 and 2, removing slot 1 leaves Count at 2 with slot 2 taken, so
		// the new util goes to slot 3.
		while (utilDict.ContainsKey(slot)) {
			slot++;
		}
		utilDict[slot] = incUtilID;
		utilParamDict[slot] = inc_param;
	}
	
	public void AddUtil(string inc_label, string inc_param="") {
		int utilID = MasterUtils.GetUtilID(inc_label);
		if (utilID > -1) {
			AddUtil(utilID, inc_param);
		}
		else {
			// A label for which GetUtilID returns a negative is logged, and nothing is added.
			MasterConsole.Log("couldnt add util:"+inc_label+" to class:"+ID.ToString(), 1, 0);
		}
	}
	
	public void RemoveUtil(string inc_label) {
		int utilID = MasterUtils.GetUtilID(inc_label);
		// Keys are gathered first because a Dictionary cannot be changed while it is being
		// enumerated. Every slot holding the ID is removed from utilDict, and utilParamDict keeps
		// its entries.
		List<int> removableHardpoints = new List<int>();
		foreach(KeyValuePair<int, int> hpp in utilDict) {
			if (hpp.Value == utilID) {
				removableHardpoints.Add(hpp.Key);
			}
		}
		foreach(int hpp in removableHardpoints) {
			utilDict.Remove(hpp);
		}
	}
	
	/// <summary>
	/// canPickupUtils is not cleared.
	/// </summary>
	public void ClearUtils() {
		utilDict = new Dictionary<int, int>();
		utilParamDict = new Dictionary<int, string>();
	}
	
	public void AddChildClass(UnitClassChild inc_childclass) {
		childList.Add(inc_childclass);
	}

	public string GetModelID() {
		return modelID;
	}
	
	public GameObject GetModelFab() {
		return MasterUnits.GetModelFab(modelID);
	}

	public void SetModelID(string inc_int) {
		modelID = inc_int;
	}

	public void SetSelectable(int inc_int) {
		isPlayerUnit = inc_int;
	}
	
	public void SetEnterable(int inc_ent) {
		enterable = inc_ent;
	}
	
	public void SetMaxHull(float inc_max) {
		maxHull = inc_max;
	}
	
	public int IsSelectable() {
		return isPlayerUnit;
	}
	
	public object GetData(string inc_key) {
		return MasterUnits.GetClassData(ID, inc_key);
	}
	
	/// <summary>
	/// Returns 0 when the class ID is a key in MasterLogin.items, and 1 otherwise.
	/// </summary>
	public int IsLocked() {
		if (MasterLogin.items.ContainsKey(ID)) {
			return 0;
		}
		else {
			return 1;
		}
	}
}
