using UnityEngine;

public class TransRaycastPos : MonoBehaviour {

	public float maxDistance = -1;
	public int layerMask = 0;
	public string layerName;
	public Utility utilScript;
	public Transform trans;

	// Use this for initialization
	private void Start () {
		if ( layerName != "" )
			layerMask = MasterGame.GetLayerMask( layerName );
		if ( trans == null )
			trans = transform;
	}
	
	// Update is called once per frame
	private void Update () {
		Vector3 newPos = transform.position;
		// With a negative maxDistance the ray has no end and the fallback is this object's own position.
		if ( maxDistance > -1f )
			newPos += ( transform.forward * maxDistance );
		RaycastHit[] hits = Physics.RaycastAll( transform.position, transform.forward, maxDistance > -1f ? maxDistance : Mathf.Infinity, layerMask );
		System.Array.Sort( hits, ( a, b ) => a.distance.CompareTo( b.distance ) );
		// The nearest qualifying Wall is used; hits without a Wall are ignored.
		for ( int i=0; i < hits.Length; i++  ) {
			Wall wall = hits[i].transform.GetComponent<Wall>();
			if ( wall != null ) {
				if ( wall.affUtil < 1 || ( utilScript != null && wall.AffectsUtil( utilScript ) < 1 ) )
					continue;
				newPos = hits[i].point;
				break;
			}
		}
		// The ray starts from this transform, but trans, possibly another object, is moved.
		trans.position = newPos;
	}
}
