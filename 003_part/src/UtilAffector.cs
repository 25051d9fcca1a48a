using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Utility script that works with the zones (and is not same general purpose as the other utility scripts.)
/// </summary>
public class UtilAffector : MonoBehaviour
{
    [HideInInspector]
    public Utility utilScript;

    /// This is a script that applies affects to the units. It works with the area affect scripts to be gotten info from.
    public int maxInstances =-1;    /// When set to -1 only one effect can be placed on a Unit by the same type utility. Can be set to more than 1 also.
    public int maxOverwrite = 0;    /// When we submit more than the maximum number of effects on a unit, should we delete the new ones (0) or overwrite old ones (1)?
    public int visible = 1;         /// Does this show up on the AffectorUI panel? (1 yes 0 no)
    public int uiStack = -1;        /// How many instances of effects of this affect can combine on the AffectorUI panel? (-1 will make it set to 0)
    public int tooltipStart = -1;   /// from the tooltip label file MasterLabel.tooltips (1) or labels start with 'affect'?(0)
                                    /// how many instances of this affector are combined into a single UI element when hovered over
    public int destroyWithAffectee = 0;     /// Destroy the utility associated with this affect when all affectedees are destroyed? 1 yes, any other value no
    public int affectOwner = 1;     /// Always affects the owner of the this utility

    [HideInInspector]
    public List<Unit> affectedUnits = new List<Unit>();/// The units currently affected by this util effect

    public UIAffector uiAffector;   /// The ui for the affector effects to the owner or the base zone.

    public UtilAreaAffect affectAA;     /// If this is an area affect utility and the util script is not attached to this script, or if they aren't attached to the same script, then use this to sync their actions.
    
    [HideInInspector]
    public List<GameObject> affectedStaying = new  List<GameObject>();    /// Used with behavior of utilareaaffect to see if the units are staying or not. Works for area affect on owner of effect or area affect on all units.
    [HideInInspector]
    public List<GameObject> affectedStayingPrev = new List<GameObject>(); /// Used with behavior of utilareaaffect to see if the units are staying or not. Works for area affect on owner of effect or area affect on all units.

    void Awake()
    {
        if (!utilScript)
        {
            utilScript = this.transform.GetComponent<Utility>();
        }
    }

    /// <summary>
    /// Setup this script and attach it to the zone if we are an area affect for all units.
    /// </summary>
    void Start()
    {
        if (uiStack == -1)
        {
            uiStack = 0;
        }

        if (utilScript.GetParameterString("Aff") != string.Empty)
        {
            int input=-1;
            // A string that cannot be parsed sets input to 0, not -1, so it is looked up as unit
            // 0.
            Int32.TryParse(utilScript.GetParameterString("Aff"),out input);
            if (input != -1)
            {
                AddAffectee(MasterUnits.GetUnitOb(input));
            }
        }

        // Any Aff unit is added first; AddAffectee skips duplicates, so an owner that is also that
        // unit is counted once.
        if (affectOwner == 1 && utilScript && utilScript.ownerOb!=null)
        {
            AddAffectee(utilScript.ownerOb);
        }

        if (affectAA != null)
        {
            affectAA.callbacksEnter.Add(new DelegateGameObject((GameObject inc_ob) =>
            {
                AddAffectee(inc_ob);
            }));
            // Stay callbacks fill affectedStaying, which FixedUpdate compares with the previous
            // step to drop units that have left.
            affectAA.callbacksStay.Add(new DelegateGameObject((GameObject inc_ob) =>
            {
                affectedStaying.Add(inc_ob);
            }));
        }
    }

    void Update()
    {
        // Destroyed units are removed first, so the utility goes away once no live affectee
        // remains, including when none was ever added.
        if (destroyWithAffectee == 1)
        {
            affectedUnits.RemoveAll(item => item == null);
            if (affectedUnits.Count < 1)
            {
                utilScript.DestroyMe("fiz");
            }
        }
    }

    /// <summary>
    /// Used with behavior of utilareaaffect to see if the units are staying or not. Works for area affect on owner of effect or area affect on all units.
    /// Only adjust in FixedUpdate() 
    /// </summary>
    public void FixedUpdate()
    {
        // A unit present in the previous step but not reported in this one is removed. Stay
        // reports should arrive between FixedUpdate calls.
        foreach (GameObject ob in affectedStayingPrev)
        {
            if (!affectedStaying.Contains(ob))
            {
                RemoveAffectee(ob);
            }
        }
        // Copies are taken so the next step starts from an empty list.
        affectedStayingPrev = new List<GameObject>(affectedStaying);
        affectedStaying = new List<GameObject>();
    }

    public void AddAffectee(GameObject inc_ob)
    {
        if (inc_ob == null)
        {
            return;
        }
        Unit unit_script = inc_ob.GetComponent<Unit>();
        // Only units are tracked, and each at most once, so the unit gets this affector only once.
        if (unit_script && !affectedUnits.Contains(unit_script))
        {
            affectedUnits.Add(unit_script);
            unit_script.AddAffector(this);
        }
    }

    public void RemoveAffectee(GameObject inc_ob)
    {
        if (inc_ob == null)
        {
            return;
        }
        Unit unit_script = inc_ob.GetComponent<Unit>();
        if (unit_script)
        {
            affectedUnits.Remove(unit_script);
            unit_script.RemoveAffector(this);
        }
    }

    public int GetTypeID()
    {
        if (utilScript)
        {
            return utilScript.GetTypeID();
        }
        return -1;
    }
    
    public void OnDestroy()
    {
        if (uiAffector != null)
        {
            uiAffector.Remove(this);
        }
        // Tells every unit still alive to drop this affector so none keeps a reference to it.
        foreach (Unit affect in affectedUnits)
        {
            if (affect == null)
            {
                continue;
            }
            affect.RemoveAffector(this);
        }
    }
}
