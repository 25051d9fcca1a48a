using UnityEngine;

[System.Serializable]
public class particleEndWithObject : MonoBehaviour
{
	
	public GameObject obToWatch ;
	public int destroyWhenDone ; // this is up to the appearance of particle sys
	
	public double startTime ;
	public double obEndTime ;
	
	public bool debugvar ;

    public particleEndWithObject() {
        destroyWhenDone = 1;
    }

	void Start ()
	{
		startTime = MasterTime.gameTime ;
	}
		
	void Update ()
	{
		// wait for the object or move on
		if (! obToWatch)
		{
			// keeps track of when the object is ended
			if (obEndTime == 0) 
				obEndTime = MasterTime.gameTime ;
			// Stops emitting but lets live particles finish before destroying.
			GetComponent<ParticleSystem>().Stop ();
			// destroy self when done
			if (! GetComponent<ParticleSystem>().IsAlive ()
			    || MasterTime.gameTime > (GetComponent<ParticleSystem>().startLifetime + obEndTime))
				Destroy (gameObject);
		}
	}
	
}
