/*
 * Steers the owning unit along a path on the server. MoveTo asks the Seeker for a path, and Update
 * turns the unit toward the current waypoint and sets forward input until the last waypoint is
 * passed. An aimer with a target halts travel.
 */
using UnityEngine;


[System.Serializable]
public class UtilUnitMover : MonoBehaviour {
	
	public int aimerActive=1;
	public int aimerFollow;
	public Utility utilObScript;
	public UtilSlot utilUtilSlot;
	public GameObject ownerOb;
	public UnitRotation unitRotation;
	public UnitInput unitInput;
	public UnitMovement unitMovement;
	public UtilityAimer utilAimer;
	public Seeker seeker;
	
	public Vector3 moveTo;
	public Pathfinding.Path movePath;
	public int movePathWaypoint;
	public float moveToWaypointDist=2;
	public int traveling;
	
	public virtual void Start () {
		// Clients disable the component, but the lookups below still run.
		if(!Network.isServer)this.enabled=false;
		
		if(!utilObScript)utilObScript=(Utility)transform.GetComponent(typeof(Utility));
		if(!utilUtilSlot && utilObScript)utilUtilSlot=utilObScript.slotScript;
		if(!ownerOb && utilObScript)ownerOb=utilObScript.ownerOb;
		if(!unitRotation && ownerOb)unitRotation=(UnitRotation)ownerOb.GetComponent(typeof(UnitRotation));
		if(!unitMovement && ownerOb)unitMovement=(UnitMovement)ownerOb.GetComponent(typeof(UnitMovement));
		if(!unitInput && ownerOb)unitInput=(UnitInput)ownerOb.GetComponent(typeof(UnitInput));
		
		if(!utilAimer)utilAimer=(UtilityAimer)transform.GetComponent(typeof(UtilityAimer));
		if(!seeker)seeker=(Seeker)transform.GetComponent(typeof(Seeker));
	}
	
	// Update is called once per frame
	public virtual void Update () {
		// Input is cleared every frame and set back to 1 only while following a target or
		// traveling, so the unit stops as soon as neither applies.
		unitInput.serverCurrentVInput=0;
		
		//shoot
		if(utilAimer && aimerActive!=0) 
		{
			
			utilAimer.active=1;
			if(utilAimer.target)
			{
				traveling=0;
				if(aimerFollow!=0) unitInput.serverCurrentVInput=1;
			}
		}
		
		if(traveling!=0)
		{
			if(movePath==null) this.MoveTo(moveTo);
			// Steering waits until the path has waypoints. A waypoint counts as reached within
			// moveToWaypointDist, 2 by default, and passing the last one ends travel.
			if(movePath.vectorPath!=null && movePath.vectorPath.Count>0 && movePathWaypoint<movePath.vectorPath.Count)
			{
				Vector3 point=(movePath.vectorPath[movePathWaypoint]-transform.position).normalized;
				Quaternion angle=Quaternion.LookRotation(point);
				unitRotation.RotateToQuat(angle);
				
				if(Vector3.Distance(transform.position,movePath.vectorPath[movePathWaypoint])<moveToWaypointDist)
				{
					movePathWaypoint+=1;
					if(movePathWaypoint>=movePath.vectorPath.Count) this.StopMoving();
				}
				
				unitInput.serverCurrentVInput=1;
			}
		
		
		}
		
		
		
	}
	
	public virtual void StopMoving()
	{
		this.traveling=0;
	
	}
	
	public virtual void MoveTo(Vector3 incVec)
	{
		this.moveTo=incVec;
		this.movePath=seeker.StartPath(transform.position,this.moveTo);
		if(movePath.error) Debug.Log(movePath);
		// Resetting the index makes each new path start from its first point.
		movePathWaypoint=0;
		traveling=1;
	}
	
	public virtual void OnPathComplete(){}
}
