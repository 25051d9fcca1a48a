/*
 * Reverses projectiles entering this utility's area affect zone. Awake fills unassigned references
 * from the same GameObject, then Start registers a callback with UtilAreaAffect, only on the
 * server or the owning player's client. The callback turns a qualifying projectile 180 degrees
 * about Y, negates its X and Z velocity, and on the server resyncs it under this utility's owner,
 * team and player.
 */
using UnityEngine;
using System.Collections.Generic;
public class UtilAAPolarityFlip : MonoBehaviour
{
    public UtilAreaAffect utilAreaAffect;           /// This utility's UtilAreaAffect script. If none assigned we should find it on our own.
    private Utility thisUtility;                    /// This utility's script.

    public static List<string> restrictedUtils = new List<string>() { "util_pickup" };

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
        if (!MasterConnect.isServer && thisUtility.playerID != MasterPlayers.myID)
        {
            return;
        }

        DelegateGameObject method_affect_ob = new DelegateGameObject((GameObject inc_ob) =>
        {
            UtilityProjectile proj_script = inc_ob.GetComponent<UtilityProjectile>();
            if (proj_script == null)
            {
                return;
            }
            Utility proj_util = inc_ob.GetComponent<Utility>();
            // Skips projectiles without a Utility, with team ID below 1, or carrying
            // UtilSlotPickup.
            if (proj_util == null || proj_util.GetTeamID() < 1 || inc_ob.GetComponent<UtilSlotPickup>() != null)
            {
                return;
            }

            // Rotation and velocity flip together, so travel still matches facing.
            proj_script.transform.rotation = Trans.QuatY(proj_script.transform.eulerAngles.y + 180);
            proj_script.vx = -proj_script.vx;
            proj_script.vz = -proj_script.vz;
            if (Network.isServer)
            {
                proj_script.ServerRefresh();  //act as though we just loaded it.
                proj_util.ServerRefreshOwner(thisUtility.GetOwnerID(), thisUtility.GetTeamID(), thisUtility.GetPlayerID()); //matches ownership
            }
        });
        utilAreaAffect.callbacks.Add(method_affect_ob);
    }
}
