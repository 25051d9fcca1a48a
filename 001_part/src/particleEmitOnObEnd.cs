using UnityEngine;

[System.Serializable]
public class particleEmitOnObEnd : MonoBehaviour
{
	
	/// <summary>
	/// Nothing happens until obToWatch is gone, whether destroyed or never assigned.
	/// </summary>
	public GameObject obToWatch ; // object where this script checks deactivation before emitting
	public int destroyWhenDone ; // destroy self when done emitting
	
	public double startTime ;
	public double obEndTime ;
	
	public int particlesToEmit ; // 0 = emit once, number = emit for that number
	public int playOnce ; // if 1, only emit once
	public int onScreenOnly ; // only emit if emitter is on screen
	
	public bool debugvar ;
	public int randomRotation; 
	public int lockZRotation; 
	public float relativeRotation;

    public particleEmitOnObEnd() {
        destroyWhenDone = 1;
        playOnce = 1;
        onScreenOnly = 1;
    }

	void Start ()
	{
		startTime = MasterTime.gameTime ;
	}
		
	void Update ()
	{
		// wait for the object or move on if there is no object
		if (! obToWatch)
		{
			// keeps track of when the object is ended
			if (obEndTime == 0
			    || playOnce == 0)
			{
				obEndTime = MasterTime.gameTime ; 
				int randomrot ;
				Vector3 rotset ;
				// X and Y get random angles, and Z is either random or zeroed when lockZRotation
				// is set.
				if (randomRotation == 1)
				{
					randomrot = (Random.Range (0, 360)) ;
					rotset = transform.eulerAngles ;
					rotset.x = randomrot ;
					transform.eulerAngles = rotset ;
					randomrot = (Random.Range (0, 360)) ;
					rotset = transform.eulerAngles ;
					rotset.y = randomrot ;
					transform.eulerAngles = rotset ;
					if (lockZRotation != 0)
					{
						randomrot = 0 ;
						rotset = transform.eulerAngles ;
						rotset.z = randomrot ;
						transform.eulerAngles = rotset ;
					} else {
						randomrot = (Random.Range (0, 360)) ;
						rotset = transform.eulerAngles ;
						rotset.z = randomrot ;
						transform.eulerAngles = rotset ;
					}
				}
				// Offsets yaw by relativeRotation. For example, yaw 90 plus 30 becomes 120.
				if (relativeRotation != 0)
				{
					float camrot = (transform.eulerAngles.y + relativeRotation) ;
					float camrotinverse = camrot ;
					Vector3 camroteuler = transform.eulerAngles ;
					camroteuler.y = (camrotinverse) ;
					transform.eulerAngles = camroteuler ;
				}
				// emits once. finishes and stops, could be optimized but good enough
				if (onScreenOnly == 0
				    || Viewer.IsPositionOnScreen (transform.position) > 0)
				{
					// particlesToEmit gives a burst count, and 0 plays the system continuously
					// instead.
					if (particlesToEmit != 0)
						GetComponent<ParticleSystem>().Emit (particlesToEmit) ;
					else
					{
						GetComponent<ParticleSystem>().Play ();
						GetComponent<ParticleSystem>().enableEmission = true ;
					}
				}
			} 
			
			// destroy self when done
			if (! GetComponent<ParticleSystem>().IsAlive ()
			    || MasterTime.gameTime > (GetComponent<ParticleSystem>().startLifetime + obEndTime))
				Destroy (gameObject);
		}
	}
	
}
