/*
 * Calls a GameObject callback on Start, trigger entry or collision entry, each enabled by an int
 * flag above zero. On contact it passes the other collider's object when passCollider is 1, else
 * this object.
 */
using UnityEngine;

public class CollisionDelegator : MonoBehaviour {

	public DelegateGameObject callback;

	public int invokeOnStart;

	public int invokeOnCollision;

	public int invokeOnExit;

	public int passCollider = 1;


	void Start () {
		if(invokeOnStart > 0)
			InvokeMe(this.gameObject);
	}
	
	void OnTriggerEnter (Collider collider) {
		if(invokeOnCollision > 0){
			if(passCollider == 1)
				InvokeMe(collider.gameObject);
			else
				InvokeMe(this.gameObject);
		}
	}

	void OnCollisionEnter (Collision collision) {
		if(invokeOnCollision > 0)
			OnTriggerEnter(collision.collider);
	}

	void InvokeMe(GameObject incOb){
		if(callback != null)
			callback(incOb);
	}
}
