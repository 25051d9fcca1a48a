/*
 * Switches a set of objects on or off from two tests on this object's position: whether it is on
 * screen and whether it is within disableWithinRange of the viewer. The set is disableObs, or this
 * object's direct children if that array is empty. The test runs on every disableFreq-th update,
 * and objects are touched only when the result differs from the stored disabled value.
 */
using UnityEngine;

public class ObjectDisabler : MonoBehaviour {

	public int disableOffScreen;
	public float disableWithinRange;
	[HideInInspector]
	public float disableWithinRangeSqr;
	public GameObject[] disableObs = new GameObject[0];
	public int disableFreq = 1;

	private Transform thisTrans;

	public int disabled;

	private void Awake () {
		thisTrans = transform;
	}

	private void Start () {
		if ( disableObs.Length < 1 ) {
			disableObs = new GameObject[ transform.childCount ];
			for ( int i=0; i < transform.childCount; i++ ) {
				disableObs[i] = transform.GetChild(i).gameObject;
			}
		}
		// Comparing squared distances avoids a square root, so a range of 10 becomes 100; a
		// nonzero value set beforehand is kept as it is.
		if ( disableWithinRangeSqr == 0f )
			disableWithinRangeSqr = disableWithinRange * disableWithinRange;
	}

	private void Update () {
		if ( MasterTime.updates % disableFreq == 0 )
			CheckDisable();
	}

	public void CheckDisable () {
		int disabledT = -1;
		int isOnScreen = -1;
		// A value of 1 disables the objects when they are off screen; any other nonzero value only
		// marks them as enabled, which lets the range test below decide.
		if ( disableOffScreen != 0 ) {
			isOnScreen = Viewer.IsPositionOnScreen( thisTrans.position );
			if ( isOnScreen < 1 && disableOffScreen == 1 )
				disabledT = 1;
			else
				disabledT = 0;
		}
		// The range test runs only if the screen test did not already disable the objects, and it
		// disables them when the viewer is closer than the range. If neither test runs, the result
		// stays -1, which counts as active because only 1 deactivates.
		if ( disabledT < 1 && disableWithinRange != 0f ) {
			if ( Viewer.SquareDistanceFromViewer( thisTrans.position ) < disableWithinRangeSqr )
				disabledT = 1;
			else
				disabledT = 0;
		}
		if ( disabledT != disabled ) {
			disabled = disabledT;
			bool setActiveTo = true;
			if ( disabled == 1 )
				setActiveTo = false;
			foreach ( GameObject go in disableObs ) {
				if ( go == null )
					continue;
				go.SetActive( setActiveTo );
			}
		}
	}
}
