/*
 * Adds massMod to the mass of the utility's unit on Start and subtracts it on teardown, using the
 * same apply count and unapplyOnDestroy modes as UtilHullMod.
 */
using UnityEngine;

public class UtilMassMod : MonoBehaviour
{
    private Utility utilObScript;
    private UtilSlot utilUtilSlot;
    private Unit unit;
    private int applied = 0;

    public float massMod = 0;

    public float applyOnStart = 1f;
    public float unapplyOnDestroy = 1f;

    private void Start()
    {
        if (!utilObScript)
        {
            utilObScript = transform.GetComponent<Utility>();
        }

        if (!unit && utilObScript)
        {
            unit = utilObScript.GetUnit();
        }

        // Applying needs applyOnStart set to 1 and a unit found through the utility.
        if (applyOnStart == 1 && unit != null && applied < 1)
        {
            ApplyMassMod();
        }
    }

    private void ApplyMassMod()
    {
        this.applied += 1;

        if (massMod != 0)
        {
            unit.ApplyMassMod(massMod);
        }
    }

    //make sure to unapply these, or weird bugs may occur?
    private void UnapplyMassMod()
    {
        // Removes massMod times the apply count; nothing is called when nothing was applied.
        if (this.applied != 0 && unit != null && massMod != 0)
        {
            unit.ApplyMassMod(-massMod * applied);
        }
        applied = 0;
    }

    public void OnDestroy()
    {
        if (unapplyOnDestroy == 1)
        {
            UnapplyMassMod();
        }
    }
    public void Destroying(string param)
    {
        if (unapplyOnDestroy == 2)
        {
            UnapplyMassMod();
        }
    }

}
