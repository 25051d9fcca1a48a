/*
 * Applies a utility's hull modifiers to the hull of the unit that owns it and removes them when
 * the utility goes away. Start finds the owner's UnitHull and applies once. Removal scales by the
 * applied count and runs from OnDestroy or from the Destroying message, depending on
 * unapplyOnDestroy.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class UtilHullMod : MonoBehaviour
{
    private Utility utilObScript;
    private UtilSlot utilUtilSlot;
    private Unit unit;
    private UnitHull unitHull;
    private int applied = 0;
        
    [FormerlySerializedAs("MaxHullMod")]
    public float maxHullMod = 0;

    public float applyOnStart = 1f;
    public float unapplyOnDestroy = 1f;
    
    public string[] resists = new string[0];
    public float[] resistsAdd = new float[0];

    private void Start()
    {
        if (!utilObScript)
        {
            utilObScript = transform.GetComponent<Utility>();
        }

        // Without an owner there is no hull to change, so the component disables itself.
        if (!(bool)utilObScript.ownerOb)
        {
            this.enabled = false;
            return;
        }

        unitHull = utilObScript.ownerOb.GetComponent<UnitHull>();
        if (unitHull != null && applied < 1)
        {
            ApplyHullMod();
        }
    }

    private void ApplyHullMod()
    {
        this.applied += 1;

        // Maximum hull changes only on the server; resistances change on every machine.
        if (Network.isServer && maxHullMod != 0)
        {
            unitHull.ApplyMaxHullMod(maxHullMod);
        }

        for (int i = 0; i < resists.Length; i++)
        {
            // resists and resistsAdd pair by index; names with no matching amount are skipped.
            if (resistsAdd.Length > i)
            {
                unitHull.AddResistance(resists[i], resistsAdd[i]);
            }
        }
    }

    //make sure to unapply these, or weird bugs may occur?
    private void UnapplyHullMod()
    {
        if (unitHull != null)
        {
            if (Network.isServer && maxHullMod != 0)
            {
                // Scaling by applied removes every application at once, and resetting applied to 0
                // makes a second call subtract nothing.
                unitHull.ApplyMaxHullMod(-maxHullMod*this.applied);
            }
            for (int i = 0; i < resists.Length; i++)
            {
                if (resistsAdd.Length > i)
                {
                    unitHull.AddResistance(resists[i], resistsAdd[i]*-applied);
                }
            }
        }
        applied = 0;
    }

    public void OnDestroy()
    {
        if (unapplyOnDestroy == 1)
        {
            UnapplyHullMod();
        }
    }
    public void Destroying(string param)
    {
        if (unapplyOnDestroy == 2)
        {
            UnapplyHullMod();
        }
    }

}
