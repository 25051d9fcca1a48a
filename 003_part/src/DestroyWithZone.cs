using UnityEngine;
using System.Collections.Generic;

//MapUtils workaround class (as @map:util types don't attatch to the 'map-hull' object, which is tied to the zone)
public class DestroyWithZone : MonoBehaviour
{
    /// <summary>
    /// Static list shared by all zones, so every registered object is destroyed at once.
    /// </summary>
    public static List<GameObject> destroyObs = new List<GameObject>();

    private void Start()
    {
        DestroyWithZone.destroyObs.Add(this.gameObject);
    }

    public static void DestroyAll()
    {
        foreach(GameObject dob in DestroyWithZone.destroyObs)
        {
            // Entries already destroyed are harmless here, since Unity's Destroy is called on each
            // one.
            Object.Destroy(dob);
        }
        DestroyWithZone.destroyObs = new List<GameObject>();
    }
}
