using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Utility that assigns this utility to the team of a unit that enters it's area affect zone.
/// </summary>
public class UtilAAUtilTeamChange : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect; /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    private Utility thisUtility;          /// this utility's base script.
    
    public List<int> restrictedTeams=new List<int>(){-2,-1,0}; /// Team IDs that this script will not work for.

    public void Awake()
    {
        if (utilAreaAffect == null)
        {
            utilAreaAffect = this.gameObject.GetComponent<UtilAreaAffect>();
        }
        if (thisUtility == null)
        {
            thisUtility = this.gameObject.GetComponent<Utility>();
        }
    }

    public void Start()
    {
        DelegateGameObject method_affect_ob = new DelegateGameObject((GameObject inc_ob) =>
        {
            // Reads the Utility again on every callback; without one the team change is skipped.
            Utility util = this.gameObject.GetComponent<Utility>();
            if (util == null)
            {
                return;
            }
            Unit unit_script = inc_ob.GetComponent<Unit>();
            // Ignores non-units, units on restricted teams and units already on this utility's
            // team.
            if (unit_script == null || restrictedTeams.Contains(unit_script.GetTeamID()) || unit_script.GetTeamID() == util.GetTeamID())
            {
                return;
            }

            if (Network.isServer)
            {
                // Only the team changes; owner and player stay as they were.
                util.ServerRefreshOwner(thisUtility.GetOwnerID(), unit_script.GetTeamID(), thisUtility.GetPlayerID());
            }
        });
        utilAreaAffect.callbacks.Add(method_affect_ob);
    }
}
