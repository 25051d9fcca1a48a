/*
 * Makes this object follow a unit from the moment it starts. With followOwner 1 the target is the
 * unit from the Utility's GetUnitOb; with 2 it is the unit whose ID is parsed from the "Aff"
 * parameter; any other value leaves no target. An added TransFollower does the following, using
 * relPos as the offset, and the object gets a kinematic Rigidbody with gravity turned off.
 */
using UnityEngine;

public class UtilUnitFollower : MonoBehaviour
{

	public Utility utilScript;
	
	public int followOwner = 1;
	public Vector3 relPos = Vector3.zero;
	
	private TransFollower transFollower;

	void Start ()
	{
		if (!utilScript) { utilScript = this.gameObject.GetComponent<Utility>(); }
	
		transFollower = this.gameObject.AddComponent<TransFollower>();
		
		if (followOwner == 1 && utilScript.GetUnitOb() != null)
		{
			transFollower.thatTrans = utilScript.GetUnitOb().transform;
		}
		else if (followOwner == 2 && utilScript.GetParameterString("Aff") != string.Empty)
		{
			var theseParams = utilScript.GetParameterString("Aff");
			var getTar = -1;
			// If the string is not a number, TryParse writes 0 into getTar, so the -1 check below
			// still passes.
			int.TryParse(theseParams,out getTar);
			if (getTar > -1)
			{
				if (MasterUnits.GetUnit(getTar))
				{
					transFollower.thatTrans = MasterUnits.GetUnit(getTar).transform;
				}
			}
		}
		transFollower.relPos = relPos;
		
		Rigidbody addedRigidBody = this.gameObject.GetComponent<Rigidbody>();
		if (!addedRigidBody)
		{
			addedRigidBody = this.gameObject.AddComponent<Rigidbody>();
		}
		
		addedRigidBody.useGravity = false;
		addedRigidBody.isKinematic = true;
	}
	
}
