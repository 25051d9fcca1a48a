using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// For AreaAffect utils that are creating and destroying effects.
/// </summary>
public class UtilAALightning : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect;   /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    private Utility thisUtility;            /// this utility's script.

    public GameObject boltFab;              /// If you'd like to assign more special properties to a lightning bolt (by default submitting null) you can add additional scripts to an object and assign it as the effect instead.

    public int affectProj = 0;              /// 0 disables, 1 enables.
    public int affectDebr = 0;              /// 0 disables, 1 enables.
    public int affectUnit = 1;              /// 0 disables, 1 will affect all, 2 or higher will affect enemies only.
    public int screenOnly = 1;              /// 0 disables limitation to screen only, any other value enables.
    public float boltDuration = 1f;         /// How long a lightning bolt will hang around before the object destroys it.
    public float boltDurationRandom = 1f;   /// Lightning bolt duration can add random values from 1 to this value.
    public float arcLengthMin = -1f;        /// If set to -1 will have the lightning bolt use its default length calc.
    public float arcLengthMax = -1f;        /// If set to -1 will have the lightning bolt use its default length calc.
    public float arcVarMax = -1f;           /// If set to -1 will have the lightning bolt use its default arc variance.
    public float arcTolerance = -1f;        /// If set to -1 will have the lightning bolt use its default arc tolerance.
    public float arcWidth = -1;             /// -1 disables.
    public float arcWidthDelta = 0;         /// Arcwidth when flipped will use this value, detracting from the root arc width.
    public int arcSides = -1;               /// arcsides
    public int arcMax = -1;                 /// arcmax
    public float draftMagMax = -1f;         /// Defaults vary from arc to arc, this can change the draft upper bound.
    public float draftMagMin = -1f;         /// Defaults vary from arc to arc, this can change the draft lower bound.
    public Vector3 draft = Vector3.zero;    /// Push the target to one side.
    public float draftInheritVel = 0.0f;    /// Velocity of this utility that the lightning bolt inherits.
    private Vector3 draftedOrig = Vector3.zero;/// Store the inherited orig velocity so that we don't recalculate every time we bolt.
    public float draftOrig = 0.0f;          /// If this value is nonzero than use the utility or sub-utility rotation and multiply it by the velocity derived from this value.
    public float draftRandomize = -0.3182f; /// -.3182 is the current actively used value. This is one of the primary recalibration options in addition to: draft, draftMagMax, draftMagMin
    public float branchChance = -1;         /// -1 disables
    public float branchDecay = -1f;         /// -1 disables
    public float branchRatio = -1f;         /// -1 disables
    public float branchRecursion = -1f;     /// -1 disables
    public int branchDepthMax = -1;         /// -1 disables
    public int useTeamColor = 0;            /// 0 disables, 1 sets the bolt color and 2 the emission color from the thisutility's TeamID.
    public Color boltColor = Color.gray;    /// Contributes to the final appearance of the bolt.
    public int useUnitTrans = 0;            /// 0 disables
    public Color boltEmissionColor = Color.black; /// Contributes to the final appearance of the bolt.
    
    private Dictionary<GameObject, GameObject> bolts =new Dictionary<GameObject, GameObject>(); /// storage dictionary to match the originating GameObject with the spawned lightning bolts (one each and no more).

    void Awake()
    {
        if (utilAreaAffect == null)
        {
            utilAreaAffect = this.gameObject.GetComponent <UtilAreaAffect>();
        }
        if (thisUtility == null)
        {
            thisUtility = this.gameObject.GetComponent <Utility>();
        }
    }
    
    /// <summary>
    /// Used to delay main script init.
    /// </summary>
	void Start ()
    {
        // Skips objects that already have a live bolt, so each object has at most one bolt at a
        // time; once the bolt is destroyed the entry reads as null and a new bolt may be made.
        DelegateGameObject method_affect_ob=new DelegateGameObject((GameObject inc_ob)=> 
            {
                if (!bolts.ContainsKey(inc_ob) || bolts[inc_ob]==null)
                {
                    AffectObject(inc_ob);
                }
            });
       // Registered in Start rather than Awake so that utilAreaAffect has already been found in
       // Awake.
       utilAreaAffect.callbacks.Add(method_affect_ob);

       // The team colour replaces the inspector colour once at start; a later team change does not
       // recolour bolts.
       if (useTeamColor == 1)
       {
           boltColor = MasterPlayers.GetTeam(thisUtility.GetTeamID()).GetColor();
       }
       if (useTeamColor == 2)
       {
           boltEmissionColor = MasterPlayers.GetTeam(thisUtility.GetTeamID()).GetColor();
       }
	}

    public void AffectObject(GameObject inc_ob)
    {
        Debris debris_script = inc_ob.GetComponent<Debris>();
        UtilityProjectile proj_script = inc_ob.GetComponent<UtilityProjectile>();
        Unit unit_script = inc_ob.GetComponent<Unit>();
        // Starts at 1 (skip) and any matching category clears it, so the object is affected if it
        // passes at least one of the unit, projectile or debris tests.
        int exit_state=1;

        if(affectUnit>0 && unit_script!=null)
        {
            // With affectUnit 1 any unit passes; with 2 or more only units whose team differs from
            // this utility's team.
            if(affectUnit==1 || unit_script.GetTeamID()!=thisUtility.GetTeamID())
            {
                exit_state=0;
            }
        }

        if (affectProj > 0 && proj_script != null)
        {
            exit_state=0;
        }

        // Only debris with mass above 2 is affected; lighter debris is ignored.
        if (affectDebr > 0 && debris_script != null && debris_script.mass > 2)
        {
            exit_state=0;
        }

        if (exit_state == 1)
        {
            return;
        }

        GameObject new_bolt = null;
        if (boltFab == null)
        {
            new_bolt = new GameObject("bolt" + this.gameObject.name);
        }
        else
        {
            new_bolt = GameObject.Instantiate(boltFab) as GameObject;
            new_bolt.name = "bolt" + this.gameObject.name;
            new_bolt.SetActive(true);
        }

        // Recorded before setup so the Start callback sees this object as already bolted.
        bolts[inc_ob] = new_bolt;

        MeshGenLightning m_bolt = new_bolt.GetComponent<MeshGenLightning>();
        if (m_bolt == null)
        {
            m_bolt = new_bolt.AddComponent<MeshGenLightning>();
        }
        new_bolt.transform.parent = MasterGame.effectsTrans;
        new_bolt.transform.position = this.transform.position;
        m_bolt.destTrans = inc_ob.transform;
        m_bolt.origTrans = this.transform;

        // With -1 the bolt runs from the affected object back to this utility and also pins
        // destPos to the current position.
        if (useUnitTrans == -1)
        {
            //flips orig and dest
            m_bolt.destTrans = this.transform;
            m_bolt.destPos = this.transform.position;
            m_bolt.origTrans = inc_ob.transform;
        }

        // With 1 the bolt starts at the owner if there is one, otherwise it stays at this utility.
        if (useUnitTrans == 1 && thisUtility.GetOwnerOb()!=null)
        {
            m_bolt.origTrans = thisUtility.GetOwnerOb().transform;
        }
        // With 2 the bolt runs from the affected object to the owner, or to this utility when
        // there is no owner.
        if (useUnitTrans == 2)
        {
            m_bolt.origTrans = inc_ob.transform;
            m_bolt.destTrans = this.transform;
            if (thisUtility.ownerOb != null)
            {
                m_bolt.destTrans = thisUtility.GetOwnerOb().transform;
            }
        }

        if (arcMax != -1)
        {
            m_bolt.arcMax = arcMax;
        }

        m_bolt.arcWidthDelta = arcWidthDelta;

        // Draft magnitudes only override the bolt defaults when positive, so both -1 and 0 keep
        // the defaults.
        if (draftMagMax > 0)
        {
            m_bolt.draftMagMax = draftMagMax;
        }
        if (draftMagMin > 0)
        {
            m_bolt.draftMagMin = draftMagMin;
        }
        // Always copied, unlike the other settings, so the bolt uses this component's value even
        // at its default.
        m_bolt.draftRandomize = draftRandomize;

        if (arcLengthMax != -1)
        {
            m_bolt.arcLengthMax = arcLengthMax;
        }
        if (arcLengthMin != -1)
        {
            m_bolt.arcLengthMin = arcLengthMin;
        }
        if (arcWidth != -1)
        {
            m_bolt.arcWidth = arcWidth;
        }
        if (arcSides != -1)
        {
            m_bolt.arcSides = arcSides;
        }
        // The arc variance and branch settings treat any negative value as "keep default"; only -1
        // is meant, but -0.5 acts the same.
        if (arcVarMax >= 0)
        {
            m_bolt.arcVarMax = arcVarMax;
        }
        if (branchChance >= 0)
        {
            m_bolt.branchChance = branchChance;
        }
        if (branchDecay >= 0)
        {
            m_bolt.branchDecay = branchDecay;
        }
        if (branchRecursion >= 0)
        {
            m_bolt.branchRecursion = branchRecursion;
        }
        // branchDepthMax needs a value above 0; 0 keeps the bolt default.
        if (branchDepthMax > 0)
        {
            m_bolt.branchDepthMax = branchDepthMax;
        }
        if (draftInheritVel != 0)
        {
            // Added to the bolt's existing draft, so it combines with the inherited velocity
            // scaled by draftInheritVel.
            m_bolt.draft += draftInheritVel * thisUtility.GetVelocity();
        }
        if (draft != Vector3.zero)
        {
            // draft is given in this utility's local space and turned into world space before
            // being added.
            m_bolt.draft += this.transform.TransformDirection(draft);
        }
        if (arcTolerance > 0)
        {
            m_bolt.arcTolerance = arcTolerance;
        }


        SetMaterialColor.SetObjectColor(new_bolt, boltColor, 0);
        SetMaterialColor.SetObjectEmissionColor(new_bolt, boltEmissionColor, 0);
        

        DelegateGameObject method_destroy_bolt = new DelegateGameObject((GameObject inc_del_ob) =>
            {
                Destroy(inc_del_ob);
            });

        // The float Random.Range includes both ends, so with boltDuration 1 and boltDurationRandom
        // 3 the bolt lives 1 to 3 seconds. If boltDurationRandom is below 1 the range is reversed
        // and can shorten the bolt.
        ObjectDelegator.DelegateDelay(method_destroy_bolt, boltDuration * UnityEngine.Random.Range(1, boltDurationRandom), new_bolt);
    }
}
