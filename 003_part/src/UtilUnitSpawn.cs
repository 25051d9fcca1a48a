/*
 * Spawns, on the server only, a unit of a configured class at this utility's position, either when
 * it starts (spawnOn 1) or when it is destroyed (spawnOn 2). A static registry keyed by owner
 * unit, utility type and class caps how many spawns per owner live at once, destroying the oldest
 * or refusing when full. Each new unit then receives extra utilities from spawnUtils, and with
 * flagDefendOwner at 1 its movers are told to defend the owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class UtilUnitSpawn : MonoBehaviour
{
    [HideInInspector]
    public Utility utilObScript;

    public int spawnOn = 1;

    /// <summary>
    /// -2 means keep the utility's own team.
    /// </summary>
    public int teamOveride = -2;

    public int flagDefendOwner = -1;

    public string unitClass = string.Empty;

    /// <summary>
    /// -1 means unset and becomes 1 in Start; 0 refuses spawns beyond maxSpawns, and any other
    /// value replaces the oldest.
    /// </summary>
    public int overwriteSpawn = -1;

    public Dictionary<string, object> spawnUtils = new Dictionary<string, object>();

    /// <summary>
    /// Static, so the count is shared by every spawner with the same owner, utility type and class.
    /// </summary>
    private static Dictionary<string, List<GameObject>> unitSpawns = new Dictionary<string, List<GameObject>>();

    public int maxSpawns;

    private void Start()
    {
        if (!utilObScript)
        {
            utilObScript = base.transform.GetComponent<Utility>();
        }
        // Returns before parameters are read, so on clients no configuration is applied and
        // nothing spawns.
        if (!Network.isServer)
        {
            base.enabled = false;
            return;
        }
        // An explicit Class parameter wins over Param, and either is used only when no class was
        // already set.
        if (unitClass == string.Empty && utilObScript != null && utilObScript.HasParameter("Class"))
        {
            unitClass = utilObScript.GetParameterString("Class");
        }
        else if (unitClass == string.Empty && utilObScript != null && utilObScript.HasParameter("Param"))
        {
            unitClass = utilObScript.GetParameterString("Param");
        }
        if (utilObScript != null)
        {
            if (utilObScript.HasParameter("SpawnMax"))
            {
                maxSpawns = utilObScript.GetParameterInt("SpawnMax");
            }
            if (utilObScript.HasParameter("SpawnDef"))
            {
                flagDefendOwner = utilObScript.GetParameterInt("SpawnDef");
            }
            if (utilObScript.HasParameter("SpawnOver"))
            {
                overwriteSpawn = utilObScript.GetParameterInt("SpawnOver");
            }
            if (utilObScript.HasParameter("Utils"))
            {
                spawnUtils = utilObScript.GetParameterDict("Utils");
            }
        }
        if (overwriteSpawn == -1)
        {
            overwriteSpawn = 1;
        }
        if (spawnOn == 1)
        {
            Spawn();
        }
    }

    /// <summary>
    /// For spawnOn 2 the unit appears when this utility is destroyed; Spawn itself still requires
    /// the server.
    /// </summary>
    public void OnDestroy()
    {
        if (spawnOn == 2)
        {
            Spawn();
        }
    }

    public void Spawn()
    {
        if (!Network.isServer)
        {
            return;
        }
        // A utility parameter naming a known class can also supply an empty class.
        if (unitClass == string.Empty && MasterUnits.classes.ContainsKey(utilObScript.parameter))
        {
            unitClass = utilObScript.parameter;
        }
        if (!MasterUnits.classes.ContainsKey(unitClass))
        {
            Debug.Log("couldnt find class: " + unitClass);
            return;
        }
        string key = string.Empty + utilObScript.GetUnitID() + "_" + utilObScript.GetType() + "_" + unitClass;
        if (!unitSpawns.ContainsKey(key))
        {
            unitSpawns[key] = new List<GameObject>();
        }
        List<GameObject> list = unitSpawns[key];
        // Destroyed units become null references and are pruned here, so they do not count toward
        // the cap.
        list.RemoveAll((GameObject item) => item == null);
        // Example: maxSpawns 3 with three live spawns meets the cap, so the oldest is destroyed or
        // the spawn is refused. An owner ID of -1 skips the cap and the tracking.
        if (utilObScript.GetUnitID() != -1 && maxSpawns > 0 && unitSpawns[key].Count > maxSpawns - 1)
        {
            if (overwriteSpawn != 0)
            {
                list[0].GetComponent<Unit>().DestroyMe(string.Empty);
                list.RemoveAt(0);
            }
            else
            {
                return;
            }
        }
        int teamID = utilObScript.GetTeamID();
        if (teamOveride != -2)
        {
            teamID = teamOveride;
        }
        GameObject gameObject = MasterUnits.CreateUnit(teamID, utilObScript.GetPlayerID(), unitClass, base.transform.position, base.transform.rotation.eulerAngles.y, 0);
        if (utilObScript.GetUnitID() != -1)
        {
            list.Add(gameObject);
            unitSpawns[key] = list;
        }
        Unit component = gameObject.GetComponent<Unit>();
        foreach (KeyValuePair<string, object> spawnUtil in spawnUtils)
        {
            // Each entry's value must be a dictionary; only entries with a Label create a utility,
            // with a dictionary Param sent as JSON and any other Param as text.
            Dictionary<string, object> dictionary = (Dictionary<string, object>)spawnUtil.Value;
            if (dictionary.ContainsKey("Label"))
            {
                string inc_param = string.Empty;
                if (dictionary.ContainsKey("Param"))
                {
                    if (dictionary["Param"] is Dictionary<string, object>)
                    {
                        inc_param = MasterConnect.DictToJson((Dictionary<string, object>)dictionary["Param"]);
                    }
                    else
                    {
                        inc_param = dictionary["Param"].ToString();
                    }
                }
                MasterUtils.CreateUtil((string)dictionary["Label"], teamID, component.GetPlayerID(), component.GetID(), gameObject.transform.position, gameObject.transform.rotation.eulerAngles.y, component.GetVelocity(), inc_param);
            }
        }
        if (flagDefendOwner == 1)
        {
            // Every utility on the new unit that has a UtilUnitMover gets this utility's owner as
            // its defendee.
            foreach (KeyValuePair<int, GameObject> item in gameObject.GetComponent<Unit>().utils_dict)
            {
                UtilUnitMover component2 = item.Value.GetComponent<UtilUnitMover>();
                if (component2 != null)
                {
                    component2.SetDefendee(utilObScript.ownerOb);
                }
            }
        }
    }
}
