/*
 * Destroys its GameObject once destroyAfterTime seconds of MasterTime.gameTime have passed since
 * Start; for example, a start at 10 and a time of 2 is destroyed on the first frame after 12. A
 * zero time never destroys. On a server, destroyIfServer 0 disables the component.
 */
using UnityEngine;

[System.Serializable]
public class DestroyOnUpdate : MonoBehaviour
{
	public int destroyonStart ;
	public float destroyAfterTime ; // destroy after time in seconds.
	public int destroyIfServer ;
	
	private double startTime ;

    public DestroyOnUpdate() {
        destroyIfServer = 1;
    }

	void Start ()
	{
		startTime = MasterTime.gameTime ;
		if (Network.isServer
		    && destroyIfServer == 0)
			enabled = false;
	}
	
	void Update ()
	{
		if (destroyAfterTime != 0
		    && startTime + destroyAfterTime < MasterTime.gameTime)
		{
			Destroy (gameObject);	
		}
	}
}
