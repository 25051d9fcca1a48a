/*
 * Spawns a copy of `ob` at this object's position and rotation, on Start and/or when this object
 * is destroyed. The copy is parented under either this transform (newParent 1) or
 * MasterGame.effectsTrans. With colorExplosion set, its ExplosionManager is tinted with the Unit
 * color found two parents up. parentTrans is assigned in Start, so CreateOb called earlier leaves
 * the copy unparented.
 */
using UnityEngine;

[System.Serializable]
public class CreateObjectOn : MonoBehaviour
{
	
	public GameObject ob;
	
	public int createOnStart; 
	public int createOnDestroy;
	public int colorExplosion;
	public int newParent;
	
	Transform parentTrans;

	void Start ()
	{
		if (newParent == 1)
			parentTrans = transform;
		else
			parentTrans = MasterGame.effectsTrans;
		if (createOnStart != 0)
			CreateOb();
	}
		
	void OnDestroy()
	{
		// A nonzero MasterGame.isQuitting suppresses spawning during shutdown.
		if (createOnDestroy != 0
		    && MasterGame.isQuitting == 0)
		{
			CreateOb ();
		}
	}
	
	public void CreateOb ()
	{
		GameObject newob = (GameObject)Instantiate (ob, transform.position, transform.rotation);
		newob.transform.parent = parentTrans;
		if (colorExplosion != 0)
		{
			Unit unitScript = (transform.parent != null && transform.parent.parent != null) ? transform.parent.parent.GetComponent (typeof(Unit)) as Unit : null;
			//gets called on OnDestroy, sometimes after the parents are already gone....
			
			if (unitScript != null)
				(newob.transform.GetComponent(typeof(ExplosionManager)) as ExplosionManager).SetAnimColor(unitScript.unitColor);
		}
	}


	
}
