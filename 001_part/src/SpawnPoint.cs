/*
 * Holds a team ID and a list of positions. Map indexes these components by teamID.
 */
using UnityEngine;

[System.Serializable]
public class SpawnPoint : MonoBehaviour
{
    public int teamID;
    public Vector3[] locations = new Vector3[1];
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
