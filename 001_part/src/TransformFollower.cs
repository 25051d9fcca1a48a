/*
 * Each frame, places this object at followPosition taken in obToFollow's local space and, with
 * copyRotation set, copies that object's rotation. Nothing happens while obToFollow is null.
 */
using UnityEngine;

[System.Serializable]
public class TransformFollower : MonoBehaviour
{
	public GameObject obToFollow ;
	public Vector3 followPosition ;
	public int copyRotation ;
	public int useFixed ;

    public TransformFollower() {
        copyRotation = 1;
        useFixed = 1;
    }

	void Start ()
	{
	}
	
	void Update ()
	{
		if (this.obToFollow != null)
		{
			// TransformPoint applies the target's position, rotation and scale; a followPosition
			// of (0,1,0) lands one local unit above it.
			transform.position = (this.obToFollow.transform.TransformPoint(followPosition)) ;
			if (copyRotation != 0)
				transform.rotation = this.obToFollow.transform.rotation ;
		}
	}

}
