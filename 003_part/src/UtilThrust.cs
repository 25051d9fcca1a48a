/*
 * Changes the owning unit's movement for as long as the utility exists. Thrust and friction
 * multipliers and a flat thrust bonus are applied in Init and reversed in OnDestroy. Init may be
 * called before Start, and the init flag turns any later call into a no-op.
 */
using UnityEngine;

public class UtilThrust : MonoBehaviour
{
    [HideInInspector]
    public Utility utilObScript;
    [HideInInspector]
    public UtilSlot utilUtilSlot;
    private Unit unit;
    private UnitMovement unitMovement;
    private UnitEnergy unitEn;
    private int init;

    public float thrustBonus;

    public float thrustMult = 1;
    public float frictionMult = 1;


    public void Start()
    {
        Init();
    }

    public void Init()
    {
        if (init == 1)
        {
            return;
        }
        init = 1;

        if (!utilObScript)
        {
            utilObScript = transform.GetComponent<Utility>();
        }

        if (!utilUtilSlot)
        {
            utilUtilSlot = utilObScript.slotScript;
        }

        if (utilObScript.ownerOb != null)
        {
            if (utilObScript.ownerOb.GetComponent<Unit>())
            {
                unit = utilObScript.ownerOb.GetComponent<Unit>();
            }
            if (utilObScript.ownerOb.GetComponent<UnitMovement>())
            {
                unitMovement = utilObScript.ownerOb.GetComponent<UnitMovement>();
            }

            // A multiplier of 0 or 1 is skipped both here and on removal, so applying and removing
            // stay matched.
            if (thrustMult != 0 && thrustMult != 1)
            {
                unitMovement.ApplyThrustModifier(thrustMult);
            }

            // The bonus is applied even when it is 0.
            unitMovement.ApplyThrustBonus(thrustBonus);

            if (frictionMult != 0 && frictionMult != 1)
            {
                unitMovement.ApplyFrictionModifier(frictionMult);
            }
        }
    }

    public void OnDestroy()
    {
        // Reversal runs only if Init ran and found a UnitMovement; the bonus is undone by applying
        // its negative.
        if (init > 0)
        {
            if (unitMovement != null)
            {
                if (thrustMult != 0 && thrustMult != 1)
                {
                    unitMovement.UnapplyThrustModifier(thrustMult);
                }

                unitMovement.ApplyThrustBonus(-thrustBonus);

                if (frictionMult != 0 && frictionMult != 1)
                {
                    unitMovement.UnapplyFrictionModifier(frictionMult);
                }
            }
        }
    }
}
