/*
 * Applies thrust and friction modifiers to the owner unit's movement while the utility exists and
 * removes them in OnDestroy. Update ends the utility when its slot is gone or inactive or energy
 * falls short, and drains energy with audio while the unit moves. The server, the owning client,
 * other clients and the controlling client each use their own ending rule.
 */
using UnityEngine;

public class UtilThruster : MonoBehaviour {
	[HideInInspector]
	public Utility utilObScript;
	[HideInInspector]
	public UtilSlot utilUtilSlot;

	private Unit unit;
	private UnitMovement unitMovement;
	private UnitEnergy unitEn;

	public float thrustMult = 1F;
	public float thrustBonus = 0F;

	public float thrustEnergyDrain = 0F;

	public float frictionMult = 1F;

	public float netFadeTime = 0F;

	private int init = 0;

	public void Start () {
		Init();
	}

	public void Init () {
		// The init flag keeps the modifiers from being applied twice when Init is called before
		// Start.
		if (init == 1) {
			return;
		}
		init = 1;

		if (utilObScript == false) {
			utilObScript = (Utility) transform.GetComponent<Utility>();
		}
		if (utilUtilSlot == false) {
			utilUtilSlot = utilObScript.slotScript;
		}

		//temp! basic thruster code
		if (utilObScript.ownerOb.GetComponent<Unit>()) {
			unit = (Unit) utilObScript.ownerOb.GetComponent<Unit>();
		}

		//basic modifier code
		if (utilObScript.ownerOb.GetComponent<UnitMovement>()) {
			unitMovement = (UnitMovement) utilObScript.ownerOb.GetComponent<UnitMovement>();
		}
		// OnDestroy reverses each applied value: the multipliers are unapplied and the bonus is
		// applied again negated.
		unitMovement.ApplyThrustModifier(thrustMult);
		unitMovement.ApplyThrustBonus(thrustBonus);
		unitMovement.ApplyFrictionModifier(frictionMult);

		if (utilObScript.ownerOb.GetComponent<UnitEnergy>()) {
			unitEn = (UnitEnergy) utilObScript.ownerOb.GetComponent<UnitEnergy>();
		}
	}

	public void Update () {
		//dark energy thruster code
		if (Network.isServer == true) {
			// The server ends the utility as soon as its slot is missing or deactivated, or the
			// required energy exceeds what the unit holds.
			if (utilUtilSlot == null || utilUtilSlot.activated == 0 || utilObScript.energyRequired > unitEn.energy) {
				utilObScript.DestroyMe("fiz");
			}
		}
		else {
			//instead of regular timer code?
			if (utilObScript.GetOwnerID() == MasterUnits.GetMyUnitID()) {

				if (utilObScript.energyRequired > unitEn.energy) {
					utilUtilSlot.Deactivate();
					utilObScript.DestroyMe("fiz");
				}

			}
			else if (netFadeTime > 0F) {
				if (utilObScript.utilStartTime + netFadeTime < MasterTime.gameTime) {
					utilObScript.DestroyMe("fiz");
				}
			}

			if (unit.IsControlledByMe() == 1) {
				if (utilObScript.energyRequired > unitEn.energy) {
					utilUtilSlot.Deactivate();
					utilObScript.DestroyMe("fiz");
				}
			}

		}

		if (unitMovement && unitMovement.moveDirection != 0) {
			GetComponent<AudioSource>().mute = false;
			// Drain is per second, so 4 per second over a 0.02 second frame removes 0.08 energy.
			unitEn.ApplyCharge(-(thrustEnergyDrain)*Time.deltaTime);
		}
		else {
			GetComponent<AudioSource>().mute = true;
		}
	}

	public void OnDestroy () {
		//basic dx modifier kill code
		if (unitMovement != null) {
			unitMovement.UnapplyThrustModifier(thrustMult);
			unitMovement.ApplyThrustBonus(-thrustBonus);
			unitMovement.UnapplyFrictionModifier(frictionMult);
		}
	}
}
