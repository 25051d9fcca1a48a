using UnityEngine;

/// <summary>
/// Makes one more copy of a freshly spawned utility, moved by relPos (in its own axes) and turned by
/// relRot degrees. The machine that creates the utility makes the copies; a copy has no ID of its own,
/// so when it is done it destroys only itself.
/// </summary>
public class UtilCloner : MonoBehaviour {

	public Vector3 relPos = Vector3.zero;
	public float relRot;

	public GameObject CreateClone () {
		GameObject clone = (GameObject) Instantiate( gameObject, transform.position + transform.rotation * relPos, transform.rotation );
		clone.name = gameObject.name;
		clone.transform.parent = transform.parent;
		// The copy makes no copies of its own.
		foreach ( UtilCloner cloner in clone.GetComponents<UtilCloner>() )
			Destroy( cloner );
		Utility util = GetComponent<Utility>();
		Utility cloneUtil = clone.GetComponent<Utility>();
		if ( util != null && cloneUtil != null ) {
			cloneUtil.ID = -1;
			cloneUtil.SetParameters( util.parameter );
			cloneUtil.SetPositionInit( clone.transform.position );
			cloneUtil.SetRotation( transform.eulerAngles.y + relRot );
		}
		return clone;
	}
}
