/*
 * Spawns units of one type on the server on a timer, keeping at most maxUnits of its own spawns
 * alive. Update polls TrySpawn every framesPerCheck updates. TrySpawn prunes dead entries from
 * spawnedUnits, enforces the cap and cooldown, and asks the optional callbackSpawnCheck. It then
 * picks a position through a random offset, avoidance checks and wall nudging, and hands it to
 * DoSpawn. DoSpawn creates and records the unit, adds utility slots, runs callback and stamps
 * lastTimeSpawned, which the next cooldown is measured from.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapUnitSpawn : MonoBehaviour
{
    public int spawnAvoid;
    public string unitType = string.Empty;
    public int spawnTeam = 1;
    public float spawnTime = 30;
    public double lastTimeSpawned;
    public double lastTimeRemoved;
    public int framesPerCheck = 31;
    public int maxUnits = 1;
    public int unitDestroyResetsSpawn = 1;
    public float spawnAvoidRadius = 4;
    public float wallCompensateMax = -1;
    public float wallCompensateRadius = -1;
    public string[] SlotsToAdd = new string[0];
    public int flagDefendPos;
    public string namePrefix = string.Empty;
    public float timeUntilFirstSpawn = 0;
    public Vector3 spawnRange = Vector3.zero;

    public DelegateGameObject callback;

    public IntDelegateGameObject callbackSpawnCheck;
        
    public Dictionary<int, GameObject> spawnedUnits = new Dictionary<int, GameObject>();

    private void Start()
    {
        // Spawning is server-only; clients turn the component off so Update never runs there.
        if (!Network.isServer)
        {            
            this.enabled = false;
            return;
        }

        // Back-dates the last spawn so the first one is allowed timeUntilFirstSpawn after Start.
        // With gameTime 10, a delay of 5 and spawnTime 30, lastTimeSpawned is -15 and the cooldown
        // ends at 15.
        lastTimeSpawned = (MasterTime.gameTime + timeUntilFirstSpawn) - spawnTime;
        lastTimeRemoved = lastTimeSpawned;

        // -1 means unset: use the unit class collider radius, or 1.3 when the class is unknown.
        if (wallCompensateRadius == -1)
        {
            UnitClass uc = MasterUnits.GetClass(unitType);
            if (uc != null) {
                wallCompensateRadius = uc.colliderRadius;
            } else
            {
                wallCompensateRadius = 1.3f;
            }
        }
    }

    private void Update()
    {
        // A spawnTime of zero or less turns timed spawning off, leaving only direct TrySpawn or
        // DoSpawn calls.
        if (Network.isServer && MasterTime.updates % framesPerCheck == 0 && this.spawnTime > 0)
        {
            TrySpawn();
        }
    }

    public bool TrySpawn()
    {
        List<int> deletedIds = new List<int>();
        // Destroyed Unity objects test as false, so this finds units that died. Their IDs are
        // collected first because removing entries while enumerating the dictionary would throw.
        foreach (int ubozid in spawnedUnits.Keys)
        {
            GameObject unitOb = spawnedUnits[ubozid];
            if (!unitOb)
            {
                deletedIds.Add(ubozid);
                lastTimeRemoved = MasterTime.gameTime;
            }
        }
        foreach (int deleteZID in deletedIds)
        {
            spawnedUnits.Remove(deleteZID);
        }

        double lastTime = lastTimeSpawned;
        // With unitDestroyResetsSpawn at 1, the cooldown runs from whichever came later: the last
        // spawn or the last death.
        if (unitDestroyResetsSpawn == 1 && lastTimeRemoved > lastTimeSpawned) {
            lastTime = lastTimeRemoved;
        }

        if (spawnedUnits.Count >= maxUnits || MasterTime.gameTime < lastTime + spawnTime)
        {
            return false;
        }

        if (callbackSpawnCheck != null)
        {
            // A result below 1 vetoes this attempt without touching the timer, so the callback is
            // asked again on the next check.
            if(callbackSpawnCheck(this.gameObject) < 1)
            {
                return false;
            }
        }

        Vector3 spawnPos = transform.position;
        if(spawnRange != Vector3.zero)
        {
            // With t between -1 and 1, LerpUnclamped gives t times spawnRange, a point between
            // -spawnRange and +spawnRange; spawnRange (4,0,0) with t -0.5 offsets by (-2,0,0).
            spawnPos += Vector3.LerpUnclamped(Vector3.zero, spawnRange, Random.Range(-1f, 1f));
        }

        if (spawnAvoid > 0)
        {                        
            int avoidMask = 0;

            // Values 1 to 3 query the unit layer and values above 3 the util layer; masking with
            // 31 keeps the shift inside an int.
            if( spawnAvoid > 0 && spawnAvoid < 4)
            {
                avoidMask |= 1 << (LayerMask.NameToLayer("unit") & 31);
            }
            if (spawnAvoid > 3) //avoid any spawning near the proj (avoids bullets too)
            {
                avoidMask |= 1 << (LayerMask.NameToLayer("util") & 31);
            }

            Collider[] avoidzone = Physics.OverlapSphere(spawnPos, spawnAvoidRadius, avoidMask);
            // spawnAvoid 1 blocks on any unit, 2 only on units of another team, and values above 2
            // on any utility projectile found.
            foreach (Collider col in avoidzone)
            {
                Unit unit = col.gameObject.GetComponent<Unit>();
                if (unit != null && spawnAvoid == 1) //avoids any unit.
                {
                    return false;
                }
                if (unit != null && spawnAvoid == 2 && unit.teamID != this.spawnTeam) //only avoids units not of the team it is spawning for.
                {
                    return false;
                }

                UtilityProjectile util = col.transform.GetComponent<UtilityProjectile>();
                if (util != null && spawnAvoid > 2) //avoids projectiles.
                {
                    return false;
                }
            }
        }

        // Tries up to 12 points, starting with spawnPos itself, and keeps the first whose sphere
        // touches no Wall with affUnit above 0; other wall-layer colliders don't block.
        if(wallCompensateMax > 0)
        {
            int wallAttempts = 0;
            int wallMaxAttempts = 12;

            float angle = Random.Range(0f, 360f);
            Vector3 calcedPos = spawnPos;
            while (wallAttempts < wallMaxAttempts)
            {
                wallAttempts += 1;
                Collider[] colliders = Physics.OverlapSphere(calcedPos, wallCompensateRadius, MasterGame.GetLayerMask("wall"));
                int fails = colliders.Length;
                foreach (var col in colliders)
                {
                    Wall wallScript = col.gameObject.GetComponent<Wall>();
                    if (wallScript != null && wallScript.affUnit > 0)
                    {
                        continue;
                    }
                    fails -= 1;
                }
                if (fails < 1)
                {
                    spawnPos = calcedPos;
                    wallAttempts = 55555;
                    break;
                }

                // The minimum distance grows with each failure: on attempt 6 with
                // wallCompensateMax 8, the next point lies 4 to 8 from spawnPos, turned 30 to 120
                // degrees from the last.
                float tempdistmax = Random.Range(wallCompensateMax * ((float)wallAttempts / wallMaxAttempts), wallCompensateMax);
                calcedPos = spawnPos + new Vector3(tempdistmax * Mathf.Cos(angle * Mathf.Deg2Rad), 0, tempdistmax * Mathf.Sin(angle * Mathf.Deg2Rad));
                angle += Random.Range(30f, 120f);
            }
        }
        
        // If all 12 tests hit walls, spawnPos stays unshifted; the point computed after the
        // twelfth test is never checked.
        DoSpawn(spawnPos);
        return true;
    }

    /// <summary>
    /// Spawns at the spawner's own position, skipping TrySpawn's cap, cooldown and placement
    /// checks, but still restarts the cooldown.
    /// </summary>
    public void DoSpawn()
    {
        DoSpawn(transform.position);
    }
    public void DoSpawn(Vector3 incSpawnPos)
    {

        GameObject sog = MasterUnits.CreateUnit(spawnTeam, -1, this.unitType,
                                            incSpawnPos, transform.rotation.eulerAngles.y, 0);
        // Returning before lastTimeSpawned is set lets TrySpawn retry on its next check.
        if (sog == null)
        {
            MasterConsole.Log("Spawner unable to spawn unit, " + this.gameObject.name, 1);
            return;
        }
        Unit unitScript = sog.GetComponent<Unit>();
        int subZoneID = unitScript.GetID();
        if (namePrefix != string.Empty)
        {
            unitScript.ServerSetName(namePrefix + unitScript.unitName);
        }
        spawnedUnits[subZoneID] = sog;

        UtilSlotManager uslotman = sog.GetComponent<UtilSlotManager>();
        if (uslotman != null)
        {          

            // Names MasterUtils can't resolve return -1 and are skipped; utilities whose maximum
            // quantity is above 1 start full.
            foreach (string useuti in SlotsToAdd)
            {
                int uutiID = MasterUtils.GetUtilID(useuti);
                if (uutiID > -1)
                {
                    int uutiMax = MasterUtils.GetUtilScript(uutiID).GetMaxQty();
                    int uslotid = uslotman.AddUtilSlot(uutiID, string.Empty);
                    if (uutiMax > 1)
                    {
                        uslotman.SetSlotQty(uslotid, uutiMax);
                    }
                }
            }
        }

        if (this.callback != null)
        {
            callback(sog);
        }

        // Defend position is the spawner's own position, not the possibly offset spawn point.
        if(flagDefendPos == 1)
        {
            foreach(KeyValuePair<int, GameObject> uwep in unitScript.GetComponent<Unit>().utils_dict)
            {
                UtilUnitMover uunitmove = uwep.Value.GetComponent<UtilUnitMover>();
                if (uunitmove != null)
                {
                    uunitmove.defendPos = transform.position;
                }
            }
        }

        lastTimeSpawned = MasterTime.gameTime;
    }
    
}
