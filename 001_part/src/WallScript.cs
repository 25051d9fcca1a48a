/*
 * On Start, adds a Wall component to this GameObject unless one is already attached.
 */
using UnityEngine;

[System.Serializable]
public class WallScript : MonoBehaviour {

	public Rigidbody thisRigid ;
		
	void Start ()
	{
		if (! (gameObject.GetComponent(typeof(Wall)) as Wall))
			gameObject.AddComponent(typeof(Wall)) ;
	}
}
