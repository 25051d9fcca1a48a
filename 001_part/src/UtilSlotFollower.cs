/*
 * At start, adds a TransformFollower that follows the utility's ownerOb, with followPosition set
 * to the zero vector.
 */
using UnityEngine;


[System.Serializable]
public class UtilSlotFollower : MonoBehaviour {
	public Utility utilObScript;
	public TransformFollower transFollower;

	// Use this for initialization
	public virtual void Start () {
		
		if(!this.utilObScript)this.utilObScript=(Utility)transform.GetComponent(typeof(Utility));
		transFollower=(TransformFollower)gameObject.AddComponent(typeof(TransformFollower));
		transFollower.obToFollow=utilObScript.ownerOb;
		transFollower.followPosition=new Vector3();
	}
}
