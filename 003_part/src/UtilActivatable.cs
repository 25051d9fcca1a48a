using UnityEngine;

public class UtilActivatable : MonoBehaviour
{
    public int deactivateOnDestroy=1; /// 0 disables

    [HideInInspector]
    public Utility utilObScript; /// Unless something confusing arises we shouldn't have to use this at all, points to the main utility script of this gameobject.
    [HideInInspector]
    public UtilSlot utilUtilSlot; /// Points to the UtilSlot that is keeping this object activated.
    private Unit unitScript;      /// Unless something confusing arises we shouldn't have to use this at all, points to the main unit script of this gameobject's owner.

    public int requireSlot=-1; /// whether this util requires the parent object to be utilslot activated. Not required in most cases. 
    // Use this for initialization
    void Start()
    {
        Init();
        // Stays active only with a slot, and only on the server or on the client that controls the
        // owner unit; in every other case it turns itself off.
        if (utilUtilSlot != null && (Network.isServer || (unitScript != null && unitScript.IsControlledByMe() > 0)))
        {
            return;
        }
        else
        {
            this.enabled = false;
            // On the server a utility without an owner unit is destroyed straight away.
            if (Network.isServer && unitScript == null)
            {
                utilObScript.DestroyMe("fiz");
            }
        }
    }

    private void Init()
    {
        // -1 is treated as 1, so a slot is required unless requireSlot is set to something else.
        if (requireSlot == -1)
        {
            requireSlot = 1;
        }
        if (!utilObScript)
        {
            utilObScript = this.transform.GetComponent<Utility>();
        }
        if (!utilUtilSlot && utilObScript.slotScript != null)
        {
            utilUtilSlot = utilObScript.slotScript;
        }
        if (utilObScript.ownerOb != null)
        {
            unitScript = utilObScript.ownerOb.GetComponent<Unit>();
        }
    }

    void Update()
    {
        // Destroys the utility when its owner is gone, or when a slot is required and the slot is
        // missing or no longer active.
        if (unitScript == null || (requireSlot == 1 && (utilUtilSlot == null || utilUtilSlot.activated == 0)))
        {
            utilObScript.DestroyMe("fiz");
        }
    }
    

    /// <summary>
    /// Be sure to destroy the slotted util or the player will not be able to reactivate the util.
    /// </summary>
    public void OnDestroy()
    {
        // Deactivating the slot lets the player activate the utility again.
        if (deactivateOnDestroy == 1 && utilUtilSlot != null)
        {
            utilUtilSlot.Deactivate();
        }
    }
}
