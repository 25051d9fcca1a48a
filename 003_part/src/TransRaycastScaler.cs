/*
 * Each frame, stretches this object's local Z scale to the distance of the nearest Wall hit by a
 * forward ray, up to maxDistance. Hits without a Wall, with affUtil below 1, or rejected by
 * AffectsUtil for utilScript are ignored. A non-empty layerName replaces layerMask in Start.
 */
using UnityEngine;

public class TransRaycastScaler : MonoBehaviour {

	public float maxDistance = -1;
	public float curDistance  = -1;
	public int layerMask = 0;
	public string layerName;
	public Utility utilScript;
	public float distanceScale = 1f;

	// Use this for initialization
	private void Start () {
		if ( layerName != "" )
			layerMask = MasterGame.GetLayerMask( layerName );
	}
	
	// Update is called once per frame
	private void Update () {
		// Starting at maxDistance means that with no qualifying hit the full length is used; the
		// loop keeps the smallest hit distance because RaycastAll returns hits in no guaranteed
		// order.
		curDistance = maxDistance;
		RaycastHit[] hits = Physics.RaycastAll( transform.position, transform.forward, maxDistance, layerMask );
		for ( int i=0; i < hits.Length; i++  ) {
			Wall wall = hits[i].transform.GetComponent<Wall>();
			if ( wall != null ) {
				if ( wall.affUtil < 1 || ( utilScript != null && wall.AffectsUtil( utilScript ) < 1 ) )
					continue;
				if ( curDistance > hits[i].distance )
					curDistance = hits[i].distance;
			}
		}
		// A hit at 4 with distanceScale 0.5 gives a Z scale of 2.
		transform.localScale = new Vector3( transform.localScale.x, transform.localScale.y, distanceScale * curDistance );
	}
}
