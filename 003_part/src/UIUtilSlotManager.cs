/*
 * Keeps static UI objects for one unit's utility slots, indexed by slot number. SetUnit clears
 * them and rebuilds them from that unit's UtilSlotManager. AddSlot creates a UIUtilSlot under this
 * component's transform and links it back to the data slot. RefreshPositions orders the UI slots
 * by key number and numbers them from 1. Awake must run before AddSlot, because it sets the parent
 * transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIUtilSlotManager : MonoBehaviour {

	private static Transform thisTrans;
	private static UIUtilSlotManager thisScript;

	public static UtilSlotManager unitUtilMan;
	public static int unitID;

	static GameObject[] uiSlotObs = new GameObject[MasterSettings.const_max_slots];

	void Awake () {
		thisScript = this;
		thisTrans = transform;
	}

	void Start () {
		MasterUI.AddUIListener(gameObject);
	}

	public static void AddSlot (UtilSlot incUtilSlot) {
		int incSlotNo = incUtilSlot.slotNo;
		// Adding a slot number that already has an object replaces the old one.
		if ( uiSlotObs[incSlotNo] != null ) {
			Destroy(uiSlotObs[incSlotNo]);
		}
		GameObject incSlotOb = new GameObject("Slot:"+incSlotNo+" Util:"+incUtilSlot.utilID);
		UIUtilSlot incUISlot = incSlotOb.AddComponent<UIUtilSlot>();
		incSlotOb.transform.parent = thisTrans;
		incSlotOb.transform.localRotation = Quaternion.identity;
		incSlotOb.transform.localScale = Vector3.one;
		incUISlot.SetUtilSlot(incUtilSlot);
		uiSlotObs[incSlotNo] = incSlotOb;
		incUtilSlot.uiSlot = incUISlot;
		incUISlot.Refresh();
		RefreshPositions();
	}

	public static void RefreshPositions () {
		List<UIUtilSlot> tempSlots = new List<UIUtilSlot>();
		foreach ( GameObject uiSlotOb in uiSlotObs ) {
			if ( !uiSlotOb ) continue;
			UIUtilSlot tempUISlot = uiSlotOb.GetComponent<UIUtilSlot>();
			if ( null == tempUISlot ) continue;
			//add it in order from A to Z
			int keyI = tempUISlot.keyNo;
			if ( keyI < 0 ) {
				// Negative keys map to const_max_keys minus the key, which sorts them after every
				// non-negative key; with a maximum of 10, key -1 becomes 11.
				keyI = MasterSettings.const_max_keys - keyI;
			}
			int insertAt = 0;
			// Insertion sort: each slot goes after all slots with an equal or lower key, so equal
			// keys keep slot-number order.
			foreach ( UIUtilSlot iterUIUtilSlot in tempSlots ) {
				int iterKeyI = iterUIUtilSlot.keyNo;
				if ( iterKeyI < 0 ) {
					iterKeyI = MasterSettings.const_max_keys - iterKeyI;
				}
				if ( iterKeyI > keyI ) {
					break;
				}
				insertAt++;
			}
			tempSlots.Insert(insertAt, tempUISlot);
		}
		int i = 1;
		foreach ( UIUtilSlot iterUIUtilSlot in tempSlots ) {
			iterUIUtilSlot.SetPosition(i);
			i++;
		}
	}

	public static void RefreshUISlots () {
		RefreshPositions();
		foreach ( GameObject uiSlotOb in uiSlotObs ) {
			if ( !uiSlotOb ) continue;
			UIUtilSlot tempUISlot = uiSlotOb.GetComponent<UIUtilSlot>();
			tempUISlot.Refresh();
		}
	}

	public static List<UIUtilSlot> GetUIUtilSlots () {
		List<UIUtilSlot> tempList = new List<UIUtilSlot>();
		foreach ( GameObject uiSlotOb in uiSlotObs ) {
			if ( !uiSlotOb ) continue;
			UIUtilSlot incUISlot = uiSlotOb.GetComponent<UIUtilSlot>();
			if ( incUISlot != null ) {
				tempList.Add(incUISlot);
			}
		}
		return tempList;
	}

	public static void SetUnit (int inc_id) {
		// Asking for the current unit only refreshes the existing slots.
		if ( inc_id == unitID ) {
			RefreshUISlots();
			return;
		}
		unitID = inc_id;
		for ( int i = 0; i < uiSlotObs.Length; i++ ) {
			if ( uiSlotObs[i] != null ) Destroy(uiSlotObs[i]);
			uiSlotObs[i] = null;
		}
		unitUtilMan = MasterUnits.GetUnitOb(unitID).GetComponent<UtilSlotManager>();
		foreach ( UtilSlot incUtilSlot in unitUtilMan.slotScripts ) {
			// Slots whose utility has hidden at 1 or more get no UI object.
			if ( incUtilSlot != null && incUtilSlot.utilScript.hidden < 1 ) {
				AddSlot(incUtilSlot);
			} 
		}
	}

	public void OnScreenResize () {
		RefreshPositions();
	}
}
