/*
 * Awake collects the SpawnPoint components on this GameObject into spawnTable, keyed by teamID.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class Map : MonoBehaviour
{
    public Hashtable spawnTable;
    public float spawnTime = 5f;
    public virtual void Awake()
    {
        spawnTable = new Hashtable();
        SpawnPoint[] sPoint = null;
        sPoint = gameObject.GetComponents<SpawnPoint>();
        foreach (SpawnPoint sPointe in sPoint)
        {
            // Hashtable.Add throws if two spawn points share a teamID.
            spawnTable.Add(sPointe.teamID, sPointe);
        }
    }
    public virtual void Start()
    {
    }
    public virtual void Update()
    {
    }
    public virtual void Main()
    {
    }
}
