using UnityEngine;

[System.Serializable]
public class ObjectDetacher : MonoBehaviour
{
	public int destroyOnDetach ; // does the object destroy after detachment
	public int followParent ; // follow parent with new object
	
	public GameObject objectToDetach ; // object to detach, defaults to self
	public GameObject detachedOb ; 
	
	public int disableNewDetacher ; // disable the detacher on the new object
	
	/// <summary>
	/// Only the exact value "none" leaves the parent null, which puts the copy at the scene root.
	/// The default "0" uses the effects root.
	/// </summary>
	public string newParent ; // none = default, create new parent at currentsceen
	
	
	Transform parentTrans ;
	

    public ObjectDetacher() {
        destroyOnDetach = 1;
        followParent = 1;
        disableNewDetacher = 1;
        newParent = "0";
    }

	/// <summary>
	/// Detaches at once on start. With the defaults, the original destroys itself in the same call.
	/// </summary>
	void Start ()
	{
		if (newParent != "none")
			parentTrans = MasterGame.effectsTrans;
		detachObject() ;
	}
	
	public void detachObject ()
	{
		if (! objectToDetach)
			objectToDetach = gameObject ;
		detachedOb = (GameObject)Instantiate (objectToDetach, objectToDetach.transform.position, objectToDetach.transform.rotation) ;

		// Turns off the copy's detacher so it doesn't clone itself again. A copy that doesn't
		// carry an ObjectDetacher is left as it is.
		if (disableNewDetacher != 0 && detachedOb.GetComponent (typeof(ObjectDetacher)))
			((ObjectDetacher)detachedOb.GetComponent (typeof(ObjectDetacher))).enabled = false ;
			
		if (followParent != 0)
		{
			detachedOb.AddComponent (typeof(TransformFollower)) ;
			(detachedOb.GetComponent (typeof(TransformFollower)) as TransformFollower).obToFollow = objectToDetach.transform.parent.gameObject ;
			(detachedOb.GetComponent (typeof(TransformFollower)) as TransformFollower).followPosition = objectToDetach.transform.localPosition ;
		}
		
		detachedOb.transform.parent = parentTrans ;
		
		if (destroyOnDetach != 0)
			Destroy (gameObject) ;
	}
	
}
