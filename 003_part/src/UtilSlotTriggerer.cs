/*
 * Fires a slot of the owner's UtilSlotManager automatically on a timer, on the server. Start
 * resolves the utility, owner, slot manager, aimer and slot number, reads overrides from utility
 * parameters, and disables the component when no slot is found. Update calls TriggerCheck each
 * frame, which waits out triggerFrequency since lastTriggerTime and applies the target rule.
 * Trigger records the time only when the slot actually fires.
 */
using UnityEngine;
using System;

/// One of our Unity "Utilities"
public class UtilSlotTriggerer : MonoBehaviour {
	[HideInInspector]
	public Utility utilObScript;
	[HideInInspector]
	public UtilSlot utilUtilSlot;
	[HideInInspector]
	public GameObject ownerOb;

	[HideInInspector]
	private UtilSlotManager ourSlotManager;
	[HideInInspector]
	private UtilAimer utilAimer;

	[HideInInspector]
	public double lastTriggerTime;

	public int slotNo = -1;
	public string slotTypeLabel = string.Empty;

	public double triggerFrequency = 1d;
	public double triggerFreqRand = 0d;

	/// <summary>
	/// 1 skips the CheckUse test and tries Use anyway.
	/// </summary>
	public int triggerIfUnusable = 0;
	/// <summary>
	/// 1 fires only with an aimer target inside range, -1 fires only with no target, and 0 fires
	/// regardless of targets.
	/// </summary>
	public int triggerIfTarget = 1;

	public float triggerIfTargetRange = -1f;
	private float fireRangeSqr = -1f;

	[HideInInspector]
	private UtilSlot slotScript;
	[HideInInspector]
	private GameObject utilOb;

	private void Start () {
		if (Network.isServer == false) {
			// Non-server copies are disabled but still finish resolving references below.
			this.enabled = false;
		}

		if (utilObScript == false) {
			utilObScript = transform.GetComponent<Utility>();
		}
		if (utilUtilSlot == false && utilObScript) {
			utilUtilSlot = utilObScript.slotScript;
		}
		if (ownerOb == false && utilObScript) {
			ownerOb = utilObScript.ownerOb;
		}
		if (ownerOb == false) {
			// Without any owner, the triggerer treats its own object as the owner, and the slot
			// manager is looked up there.
			ownerOb = gameObject;
		}
		if (ourSlotManager == false) {
			ourSlotManager = ownerOb.GetComponent<UtilSlotManager>();
		}

		if (utilAimer == false) {
			utilAimer = transform.GetComponent<UtilAimer>();
		}

		// A label, taken from SlotTrigLabel when unset, is matched with FindSlotType; SlotTrigNo
		// is used only as the fallback.
		if (slotNo == -1 && ourSlotManager != null) {
			if (utilObScript != null && slotTypeLabel == string.Empty) {
				slotTypeLabel = utilObScript.GetParameterString("SlotTrigLabel");
			}

			if (slotTypeLabel != string.Empty) {
				slotNo = ourSlotManager.FindSlotType(slotTypeLabel);
			}

			if (slotNo == -1 && utilObScript != null && utilObScript.HasParameter("SlotTrigNo") == true) {
				slotNo = utilObScript.GetParameterInt("SlotTrigNo");
			}
		}
		if (slotNo == -1) {
			this.enabled = false;
			return;
		}

		if (slotScript == false) {
			slotScript = ourSlotManager.GetSlot(slotNo);
		}
		if (utilOb == false && slotScript) {
			utilOb = MasterUtils.util_fabs[slotScript.utilID];
		}

		if (utilObScript != null) {
			if (utilObScript.HasParameter("SlotTrigRange") == true) {
				double tempDouble = utilObScript.GetParameterDouble("SlotTrigRange");
				// A NaN reading leaves the inspector value in place.
				if (double.IsNaN(tempDouble) == false) {
					triggerIfTargetRange = (float)tempDouble;
				}
			}

			if (utilObScript.HasParameter("SlotTrigFreq") == true) {
				double tempDouble = utilObScript.GetParameterDouble("SlotTrigFreq");
				if (double.IsNaN(tempDouble) == false) {
					triggerFrequency = tempDouble;
				}
			}

			if (utilObScript.HasParameter("SlotTrigFreqRand") == true) {
				double tempDouble = utilObScript.GetParameterDouble("SlotTrigFreqRand");
				if (double.IsNaN(tempDouble) == false) {
					triggerFreqRand = tempDouble;
				}
			}

			/// legacy flix
			if (utilObScript.HasParameter("AimerDis") == true && utilObScript.GetParameterInt("AimerDis") == 1) {
				// AimerDis 1 turns off target gating, but an explicit SlotTrigIfTarg read next
				// still wins.
				triggerIfTarget = 0;
			}

			if (utilObScript.HasParameter("SlotTrigIfTarg") == true) {
				triggerIfTarget = utilObScript.GetParameterInt("SlotTrigIfTarg");
			}
		}

		if (triggerFreqRand != 0d) {
			// Jitter is rolled once per Start, so frequency 1 with rand 0.5 gives one fixed period
			// somewhere between 1 and 1.5 seconds.
			triggerFrequency = triggerFrequency + triggerFreqRand * UnityEngine.Random.Range(0f, 1f);
		}

		// Squared so the per-frame check can compare sqrMagnitude without a square root; a range
		// of -1 is tested directly as unlimited.
		fireRangeSqr = triggerIfTargetRange * triggerIfTargetRange;

		if (slotScript == null) {
			this.enabled = false;
		}
	}

	private void Update () {
		TriggerCheck();
	}

	/// Check our data so see if we should fire
	public void TriggerCheck () {
		// With period 1.5 and the last trigger at 10, this passes once gameTime exceeds 11.5.
		if (triggerFrequency + lastTriggerTime < MasterTime.gameTime) {
			if (triggerIfTarget == 0
			 || (triggerIfTarget == 1 && utilAimer != null && utilAimer.target != null && (triggerIfTargetRange == -1f || (utilAimer.target.transform.position - ownerOb.transform.position).sqrMagnitude < fireRangeSqr ))
			 || (triggerIfTarget == -1 && (utilAimer == null || utilAimer.target == null))
			 ) {
				if (triggerIfUnusable == 1 || slotScript.CheckUse() == true) {
					Trigger();
				}
			}
		}
	}

	/// Trigger this thing
	public void Trigger () {
		// A zero result leaves lastTriggerTime unchanged, so a failed use is retried on the next
		// frame.
		if (slotScript.Use() != 0) {
			lastTriggerTime = MasterTime.gameTime;
		}
	}
}
