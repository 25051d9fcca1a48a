using UnityEngine;

[System.Serializable]
public class UnitRoll : MonoBehaviour
{
	
	public UnitMovement movementScript ;
	public UnitRotation rotationScript ;
	public Unit unitScript ;
	public Transform model;
	
	public float maxRollAngle;
	public float diagnolRollRatio;
	
	// actual rolling
	public float rollSpeed;
	private Quaternion originalZRot;

	public float debugvar;

    public UnitRoll() {
        maxRollAngle = 32;
        diagnolRollRatio = 0.7f;
        rollSpeed = 95;
    }

	void Start ()
	{
		if (movementScript == null)
			movementScript = transform.GetComponent(typeof(UnitMovement)) as UnitMovement;
		unitScript = transform.GetComponent(typeof(Unit)) as Unit;
		rotationScript = transform.GetComponent(typeof(UnitRotation)) as UnitRotation;
		
		if (model == null)
			model = transform.Find("unitModel");
		if (model)
			originalZRot = model.rotation;
		if (MasterConnect.IsDedicatedServer())
			enabled = false ; // only rotate if we need to
	}
	
	
	void Update ()
	{
		
		// Skips rolling for off-screen units to save work.
		if (unitScript.IsOnScreen () < 1)
			return ; 

		// calculate needed angle
		int direction = movementScript.moveDirection ;
		float newAngle = 0 ;
		
		// if >= 45, diagnol, roll at a little less angle
		if  (direction == 3) // left
			newAngle = -maxRollAngle ;
		else if (direction == 7) // right
			newAngle = maxRollAngle ;
		// otherwise if forward/back, ?
		else if (direction == 2
			|| direction == 4) // back diagnol 
			newAngle = -maxRollAngle * diagnolRollRatio ;
		else if (direction == 6
			|| direction == 8) // forward diagnol
			newAngle = maxRollAngle * diagnolRollRatio ;
		
		
		// and calculate roll speed
		float rollToSpeed = rollSpeed  * rotationScript.GetRotRating () / 141 ; 
		// if the difference in angles is < 5, then slow down the roll so it isnt crazy-transitions
		if (Mathf.Abs (Mathf.DeltaAngle (model.rotation.eulerAngles.z, newAngle)) < 5)
		{
			rollToSpeed *= .5f ;
		}
		
		// and then change that by direction
		if (direction == 0)
			rollToSpeed *= .4f ;
		else if (direction == 1
			|| direction == 5)
			rollToSpeed /= 2 ;
		
		// roll towards that spot
		if (UnitRotation.ClampAngle (model.rotation.eulerAngles.z) != UnitRotation.ClampAngle (newAngle))
		{
			float newangle = Mathf.MoveTowardsAngle (model.rotation.eulerAngles.z, newAngle, rollToSpeed * Time.deltaTime) ;
			Quaternion newrot = model.rotation ;
			Vector3 newvec ;
			newvec = newrot.eulerAngles ;
			newvec.z = newangle ;
			newrot.eulerAngles = newvec ;
			model.rotation = newrot ;
		}
		
	}
	/// <summary>
	/// Not a Unity message name, so it only runs if it is called directly. It uses fixedDeltaTime
	/// and a threshold of 4.
	/// </summary>
	public void FixedUpdatDISABLE ()
	{
		// calculate needed angle
		int direction = movementScript.moveDirection ;
		float newAngle = 0 ;
		
		// if >= 45, diagnol, roll at a little less angle
		if  (direction == 3) // left
			newAngle = -maxRollAngle ;
		if  (direction == 7) // right
			newAngle = maxRollAngle ;
		// otherwise if forward/back, ?
		if (direction == 2
			|| direction == 4) // back diagnol 
			newAngle = -maxRollAngle * diagnolRollRatio ;
		if (direction == 6
			|| direction == 8) // forward diagnol
			newAngle = maxRollAngle * diagnolRollRatio ;
		
		
		// and calculate roll speed
		float rollToSpeed = rollSpeed ; 
		// if the difference in angles is < 4, then slow down the roll so it isnt crazy-transitions
		if (Mathf.Abs (Mathf.DeltaAngle (model.rotation.eulerAngles.z, newAngle)) < 4)
		{
			rollToSpeed *= .5f ;
		}
		
		// and then change that by direction
		if (direction == 0)
			rollToSpeed *= .4f ;
		if (direction == 1
			|| direction == 5)
			rollToSpeed /= 2 ;
		
		// roll towards that spot
			float newangle = Mathf.MoveTowardsAngle (model.rotation.eulerAngles.z, newAngle, rollToSpeed * Time.fixedDeltaTime) ;
			Quaternion newrot = model.rotation ;
			Vector3 newvec ;
			newvec = newrot.eulerAngles ;
			newvec.z = newangle ;
			newrot.eulerAngles = newvec ;
			model.rotation = newrot ;

	}
}
