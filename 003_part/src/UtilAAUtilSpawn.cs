using UnityEngine;
/// <summary>
/// Spawns a utility based on the utility id or utility label with available settings.
/// </summary>
public class UtilAAUtilSpawn : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect;   /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    public UtilityProjectile utilProj;      /// script to connect to the utility spawner's settings if there is a utilityProjectile attached to this GameObject
    
    private Utility utilScript;             /// This utility's script, will not be any of the named scripts above if we are dealing with a utility area effect spawner.
    public int setOwner = 0;                /// Set the spawned object to have the same owner ID as the thisUtility master, otherwise this is a stand alone.
    public int setTeam = 0;                 /// Set the spawned object(s) to the same team as the thisUtility master, otherwise this is a stand alone.
    public int setPlayer = 0;               /// Set the spawned object(s) to the same player as the thisUtility master, otherwise this is a stand alone.
    public int setAffectee = 0;             /// The new spawns are set to be a child of the UtilAffector.
    [HideInInspector]
    public int utilTypeID = -1;             /// Set as an int in case we need to set it to >-1 in some unique way!
    public string utilLabel = string.Empty; /// this label will be used for spawning the util if utilTypeID is -1
    public int setRot = 0;                  /// For utility projectile lets copy the rotation of the affectee directly.
    public int affectUnit = -1;             /// If set to 2 and the thing we hit is not a unit (-1 + affectUnit) then we don't spawn otherwise we spawn

    /// <summary>
    /// If this utility belongs to the client, then disable this script and don't let spawn things.
    /// </summary>
    void Awake()
    {
        // Spawning happens only on the server; on clients the component is turned off before it
        // looks up any references.
        if (!Network.isServer)
        {
            this.enabled = false;
            return;
        }
        
        if (utilScript == null)
        {
            utilScript = this.gameObject.GetComponent<Utility>();
        }

        // An assigned UtilityProjectile stops the area-affect lookup, and a found UtilAreaAffect
        // stops the projectile lookup, so only one source is wired in automatically.
        if (utilAreaAffect == null && utilProj == null)
        {
            utilAreaAffect = this.gameObject.GetComponent<UtilAreaAffect>();
        }

        if (utilAreaAffect == null && utilProj == null)
        {
            utilProj = this.gameObject.GetComponent<UtilityProjectile>();
        }
    }
    
    void Start()
    {
        DelegateGameObject method_spawn = new DelegateGameObject((GameObject inc_ob) =>
           {
                Spawn(inc_ob);
           });

        if (utilAreaAffect != null)
        {
            utilAreaAffect.callbacks.Add(method_spawn);
        }
        if (utilProj != null)
        {
            utilProj.callbacks.Add(method_spawn);
        }
	}

    public int GetTypeID()
    {
        // A label is used only while utilTypeID is -1; a type ID that is already set wins.
        if (utilTypeID == -1 && utilLabel != string.Empty)
        {
            return MasterUtils.GetUtilID(utilLabel);
        }
        return utilTypeID;
    }
    
    public void Spawn(GameObject inc_affectee)
    {
        if (!Network.isServer)
        {
            return;
        }

        int new_team = utilScript.GetTeamID();
        // For team, player and owner, -1 gives no value, 1 takes the value from a unit that was
        // hit, and any other value keeps this utility's own value.
        if (setTeam == -1)
        {
            new_team = -1;
        }
        int new_player = utilScript.GetPlayerID();
        if (setPlayer == -1)
        {
            new_player = -1;
        }

        int owner = utilScript.GetUnitID();
        if (setOwner == -1)
        {
            owner = -1;
        }
        float angle_amount = this.transform.eulerAngles.y;

        string new_par_string = string.Empty;
        //if the object hit is a unit it has special, otherwise this means we hit a projectile/debris
        Unit aff_unit = inc_affectee.GetComponent<Unit>();
        if (aff_unit)
        {
            if (setOwner == 1)
            {
                owner = aff_unit.unitID;
            }
            if (setPlayer == 1)
            {
                new_player = aff_unit.GetPlayerID();
            }
            if (setTeam == 1)
            {
                new_team = aff_unit.GetTeamID();
            }
            if (setAffectee == 1)
            {
                // Passes the affected unit's ID as the "Aff" parameter, which UtilAffector reads
                // in Start to add that unit as an affectee.
                new_par_string = "{\"Aff\":\"" + aff_unit.unitID + "\"}";
            }
        }
        else if (affectUnit == 2)
        {
            return;
        }

        if (setRot == 1)
        {
            angle_amount = inc_affectee.transform.eulerAngles.y;
        }

        // Stores the resolved ID so later spawns no longer look up the label.
        utilTypeID = GetTypeID();
        // Unknown type IDs, including -1 from an unresolved label, are logged and not spawned.
        if (MasterUtils.util_fabs.ContainsKey(utilTypeID))
        {
            Transform new_util = MasterUtils.CreateUtil(MasterTime.frameNo, utilTypeID, new_team, new_player,
                                            owner, base.transform.position, angle_amount, Vector3.zero, new_par_string);
        }
        else
        {
            Debug.Log("util type not valid to spawn");
        }
    }
}
