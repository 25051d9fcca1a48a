/*
 * Spawns units on the server only; Start disables the component elsewhere. Every 21 frames it
 * drops destroyed units from spawnedUnits and records when that happened. CheckSpawn then creates
 * a unit when fewer than maxUnits remain and spawnTime has passed. The wait counts from the last
 * spawn, or from the last removal if UnitRemovalResetsSpawn is nonzero. A new unit is stored by
 * its ID, and each named utility in SlotsToAdd is added to its slots at maximum quantity.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityScript.Lang;

[System.Serializable]
public class map_otopia_unit_spawner : MonoBehaviour
{
    public string unitType = string.Empty;
    public int spawnTeam = 1;
    public float spawnTime = 30;
    public int maxUnits = 1;
    public int UnitRemovalResetsSpawn = 1;
    public string[] SlotsToAdd;
    public double lastTimeSpawned;
    public double lastTimeRemoved;
    public Dictionary<int, GameObject> spawnedUnits = new Dictionary<int, GameObject>();
    public virtual void Start()
    {
        if (!Network.isServer)
        {
            enabled = false;
        }
    }
    public virtual void Update()
    {
        if (Network.isServer)
        {
            if (Time.frameCount % 21 == 0)
            {
                // IDs are collected first, because removing from a Dictionary while enumerating
                // its Keys throws.
                var oldIDs = new List<int>();
                foreach (int ID in spawnedUnits.Keys)
                {
                    var checkOb = spawnedUnits[ID];
                    // A destroyed Unity object tests as false here.
                    if (!(bool)checkOb)
                    {
                        oldIDs.Add(ID);
                        lastTimeRemoved = MasterTime.gameTime;
                    }
                }
                foreach (int ID in oldIDs)
                {
                    spawnedUnits.Remove(ID);
                }
                CheckSpawn();
            }
        }
    }
    public virtual void CheckSpawn()
    {
        var checkTime = lastTimeSpawned;
        if (UnitRemovalResetsSpawn != 0)
        {
            checkTime = lastTimeRemoved;
        }

        // With spawnTime 30 and the last removal at 100, a spawn happens only once gameTime
        // exceeds 130. Both timestamps start at 0, so the first spawn waits until gameTime passes
        // 30.
        if (spawnedUnits.Count < maxUnits && !(MasterTime.gameTime <= checkTime + spawnTime))
        {
            var tUnit = MasterUnits.CreateUnit(spawnTeam, -1, unitType, transform.position, transform.rotation.eulerAngles.y, 0);
            var tScript = tUnit.GetComponent<Unit>();
            // An existing entry with the same ID is replaced.
            spawnedUnits[tScript.GetID()] = tUnit;

            var tSlots = (UtilSlotManager)tUnit.GetComponent(typeof(UtilSlotManager));
            if (tSlots != null)
            {
                var tempUtilID = 0;
                var tempUtilQty = 0;
                var tempHashIndex = 0;
                foreach (string unitName in SlotsToAdd)
                {
                    tempUtilID = MasterUtils.GetUtilID(unitName);
                    // Names for which GetUtilID gives a negative ID are skipped.
                    if (tempUtilID > -1)
                    {
                        tempUtilQty = MasterUtils.GetUtilScript(tempUtilID).GetMaxQty();
                        tSlots.PickupSlot(tempUtilID, tempUtilQty);
                        tempHashIndex = tSlots.AddUtilSlot(tempUtilID, string.Empty);
                        if (tempUtilQty > 1)
                        {
                            // The quantity is set explicitly only when the maximum is above 1.
                            tSlots.SetSlotQty(tempHashIndex, tempUtilQty);
                        }
                    }
                }
            }
            lastTimeSpawned = MasterTime.gameTime;
        }
    }
    public virtual void Main()
    {
    }
}
