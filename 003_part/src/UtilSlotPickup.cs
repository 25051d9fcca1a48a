/*
 * Turns a utility into a collectible pickup. Start works out which utility type and quantity it
 * grants, optionally retitles it, and spawns a floating icon. OnTriggerEnter then filters touching
 * units by team, ownership and primary flag before UnitPickup hands the type to the unit's
 * UtilSlotManager. A successful pickup sends the "AppUn" message that IconSetup registered, so
 * AppUn can fly the icon toward the collecting unit, and then the utility is destroyed. UnitPickup
 * refuses on clients, so only non-client copies complete a pickup.
 */
using UnityEngine;

/// One of our Unity "Utilities"
public class UtilSlotPickup : MonoBehaviour {
	public Utility utilScript;

	/// 0 == no icon, 1 == instantiate new
	public GameObject iconObject;
	/// <summary>
	/// Values above 1 spawn no icon, but unlike values below 1 they still let IconSetup register
	/// the message delegates.
	/// </summary>
	public int createIcon;

	public int utilType = -1;
	public string utilTypeName = string.Empty;

	public int qty = -1;

	public int pickup_friendly = 1;
	public int pickup_enemy = 1;
	public int pickup_self = 1;

	/// <summary>
	/// Compared with the touching unit's isPrimary; -1 accepts any unit.
	/// </summary>
	public int pickup_active = -1;

	public int setTitle = -1;

	private void Awake () {
		if (utilScript == null) {
			// Falls back to the Utility on the same object when none is assigned, because Start
			// and every pickup path dereference it.
			utilScript = (Utility) gameObject.GetComponent<Utility>();
		}
	}

	private void Start () {
		if (utilTypeName != string.Empty) {
			utilType = MasterUtils.GetUtilID(utilTypeName);
		}

		int temp_util_int = 0;

		// PickType overrides a type from utilTypeName whenever it yields a nonzero int, a numeric
		// string or a positive ID from a name lookup; a name lookup returning 0 or less keeps the
		// earlier type.
		if (utilScript.HasParameter("PickType")) {
			if (utilScript.GetParameterInt("PickType") != 0) {
				utilType = utilScript.GetParameterInt("PickType");
			}
			else if (int.TryParse(utilScript.GetParameterString("PickType"), out temp_util_int) == true) {
				utilType = temp_util_int;
			}
			else {
				temp_util_int = MasterUtils.GetUtilID(utilScript.GetParameterString("PickType"));
				if (temp_util_int > 0) {
					utilType = temp_util_int;
				}
			}
		}

		// The bare parameter string is used only while no type has been found, first as a number
		// (for example "7" gives type 7) and then as a type name.
		if (utilType == -1 && int.TryParse(utilScript.parameter, out temp_util_int) == true) {
			utilType = temp_util_int;
		}

		if (utilType == -1) {
			temp_util_int = MasterUtils.GetUtilID(utilScript.parameter);
			if (temp_util_int > 0) {
				utilType = temp_util_int;
			}
		}
		
		if (utilScript.HasParameter("Qty")) {
			qty = utilScript.GetParameterInt("Qty");
		}
		// Missing, zero or negative quantities, including the default -1, all become 1.
		if (qty < 1) {
			qty = 1;
		}
		
		// Runs after qty is final because the title includes the count.
		SetUtilTitle();
		
		IconSetup();

		// Clients keep the title and icon set up above but disable this component; UnitPickup also
		// refuses on clients.
		if (Network.isClient == true) {
			this.enabled = false;
		}
	}

	public void IconSetup () {
		if (createIcon < 1) {
			return;
		}

		// Any existing icon is destroyed first so repeated calls do not stack icons.
		if (createIcon == 1) {
			if ((bool)iconObject == true) {
				Destroy(iconObject);
			}
			
			if (MasterUtils.util_fabs.ContainsKey(utilType) == true) {
				// instantiate the icon and stick it on our head
				iconObject = Instantiate(MasterUtils.GetUtilFab(utilType).transform.Find("icon").gameObject, transform.position, transform.rotation) as GameObject;
				iconObject.SetActive(true);
				iconObject.name = "icon " + MasterUtils.util_fabs[utilType].name;
				iconObject.transform.parent = transform;
				iconObject.transform.localPosition = new Vector3(0, 0.3f, 0);
				iconObject.transform.localRotation = Quaternion.identity;
				iconObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

				// account for team color on our head
				iconObject.SendMessage("OnTeamSet", utilScript.GetTeamID(), SendMessageOptions.DontRequireReceiver);
			}

			// A second copy of the freshly made icon is placed under the utility's iconOb via
			// Localize.
			if (createIcon == 1 && iconObject != null && utilScript.iconOb != null) {
				GameObject obSpin = GameObject.Instantiate(iconObject);
				GameObjectExtension.Localize(obSpin, utilScript.iconOb);
			}
		}

		// Reached only when createIcon is at least 1, so AppUn and AppNO respond only on pickups
		// that set it.
		utilScript.AddUtilMessageDelegate("AppUn",AppUn);
		utilScript.AddUtilMessageDelegate("AppNO",AppNO);
	}

	public void SetUtilTitle () {
		if (setTitle < 1) {
			return;
		}

		GameObject utilOb = MasterUtils.GetUtilFab(utilType);
		if (utilOb != null) {
			Utility utilObScript = utilOb.GetComponent<Utility>();
			// With qty 3 the suffix is " x3"; qty 1 adds nothing.
			utilScript.SetTitle("Pickup: " + utilObScript.GetTitle() + (qty > 1 ? " x" + qty : string.Empty));
		}
	}

	public void OnTriggerEnter (Collider inc_col) {
		GameObject currOb = inc_col.gameObject;
		Unit currUnit = currOb.GetComponent<Unit>();

		if (currUnit != null) {
			// Rules are checked in order: self, same team, other team, then teamless pickup. Each
			// matching branch returns whether or not CanUnitPickup allows the pickup, so a refused
			// unit never falls through to a later rule.
			if (pickup_active == currUnit.isPrimary || pickup_active == -1) {
				if (pickup_self == 1 && currUnit.GetPlayerID() == utilScript.GetPlayerID()) {
					if (CanUnitPickup(currUnit)) {
						UnitPickup(currUnit);
					}
					return;
				}
				if (pickup_friendly == 1 && currUnit.GetTeamID() == utilScript.GetTeamID()) {
					// With pickup_self off, the unit whose ID matches the utility's unit ID is
					// skipped here, and only the later checks can still apply.
					if (pickup_self == 0 && currUnit.GetID() == utilScript.GetUnitID()) {
						//do nothing
					}
					else {
						if (CanUnitPickup(currUnit)) {
							UnitPickup(currUnit);
						}
						return;
					}
				}
				if (pickup_enemy == 1 && currUnit.GetTeamID() != utilScript.GetTeamID()) {
					if (CanUnitPickup(currUnit)) {
						UnitPickup(currUnit);
					}
					return;
				}
				// Teamless pickups accept anyone when either team flag is on. This covers units
				// the branches above turned away, such as a unit on another team when pickup_enemy
				// is off but pickup_friendly is on.
				if (utilScript.GetTeamID() == -1) {
					if (pickup_enemy == 1 || pickup_friendly == 1) {
						if (CanUnitPickup(currUnit)) {
							UnitPickup(currUnit);
						}
						return;
					}
				}
			}
		}
	}

	public bool CanUnitPickup (Unit inc_unit) {
		UtilSlotManager slotMan = inc_unit.GetSlotManager();
		// CanPickupUtil results below 1 mean refusal, and a unit with no slot manager can never
		// collect.
		if (slotMan == null || slotMan.CanPickupUtil(utilType) < 1) {
			return false;
		}

		return true;
	}

	///temp!
	public void AppUn (string inc_unit_id_string) {
		// Resolves the unit ID string that UnitPickup sends with "AppUn" and flies the icon to
		// that unit.
		Unit temp_unit = MasterUnits.GetUnit(int.Parse(inc_unit_id_string));
		if (temp_unit == null) {
			Debug.Log(int.Parse(inc_unit_id_string));
			return;
		}

		TweenIconTo(temp_unit.transform);
	}

	///temp!
	public void AppNO (string inc_netob_id) {
		GameObject temp_ob = NetOb.GetNetOb(inc_netob_id);
		if (temp_ob == null) {
			Debug.Log(inc_netob_id + " not found");
			return;
		}

		TweenIconTo(temp_ob.transform);
	}

	public void TweenIconTo (Transform inc_trans) {
		if (createIcon > 0 && iconObject != null) {
			// create an icon tweening away into the air
			iconObject.transform.parent = MasterGame.effectsTrans;
			Vector3 tweenToP = (inc_trans.position - iconObject.transform.position);

			float tweenDur = 1.00f;

			//temp! maybe move this tween script into a more directed place: vt system! eventvars!
			TransTween tt = iconObject.AddComponent<TransTween>();
			tt.tweenDuration = tweenDur;
			tt.autoplay = 0;
			tt.flipFlop = 2;
			tt.scales = new Vector3[4];
			tt.scales[0] = Vector3.one;
			tt.scales[1] = Vector3.one;
			tt.scales[2] = new Vector3(0.61f,0.51f,0.62f);
			tt.scales[3] = Vector3.zero;
			tt.scaleAdditive = 2;
			tt.tweenStartAfter = 0d;
			tt.tweenFrameOnFinish = 1;

			TransTweenToward vtt = iconObject.AddComponent<TransTweenToward>();
			vtt.towardTrans = inc_trans;
			vtt.towardLerpPerSecond = 1.618f;
			vtt.towardLerpPerSecondDelta = 2.00f;

			// Destroyed after tweenDur, the same one second the scale tween runs.
			Destroy(iconObject, tweenDur);
		}
	}

	public bool UnitPickup (int inc_unit_id) {
		Unit tempUnit = MasterUnits.GetUnit(inc_unit_id);
		if (tempUnit != null) {
			return UnitPickup(tempUnit);
		}
		return false;
	}

	public bool UnitPickup (Unit inc_unit) {
		if (Network.isClient == true) {
			return false;
		}

		UtilSlotManager slotMan = inc_unit.GetSlotManager();
		if (slotMan == null || slotMan.CanPickupUtil(utilType) < 1) {
			return false;
		}

		// Mathf.Max repeats the lower bound of 1 in case qty was never clamped by Start.
		slotMan.PickupSlot(utilType, Mathf.Max(qty, 1));

		//temp! not net safe!
		if (inc_unit.GetID() > -1 && utilScript.GetID() > -1) {
			// Addressed to this utility's ID with the "AppUn" key that IconSetup binds to AppUn,
			// carrying the collector's ID as a string.
			MasterUtils.SendUtilMessage(utilScript.GetID(), "AppUn", inc_unit.GetID() + "");
		}

		// Removes the pickup only after a successful hand-over; refused units leave it in place.
		utilScript.DestroyMe("hit");
		return true;
	}
}
