/*
 * Spins the object about rollDirection at rollSpeed degrees per second, scaled by a random factor
 * chosen once in Start. During the first rollAccelLimit seconds of game time, rollSpeed grows by
 * rollAccel per second. With screenOnly 1, frames where Viewer reports the position off screen are
 * skipped.
 */
using UnityEngine;

[System.Serializable]
public class TransformRollSpinner : MonoBehaviour
{
	public float rollSpeed ;
	public Vector3 rollDirection ;
	
	public float rollAccel ;
	public float rollAccelLimit ;
	
	public float randomSpinTop ; // how much the spin can be changed randomly
	public float randomSpinBot ; // how much the spin can be changed randomly
	private float randomAmount ;

	public int screenOnly ; // only rotates if its on the screen
	public double startTime ;
	
	public Space rotspace ;

    public TransformRollSpinner() {
        rollSpeed = 400;
        rollDirection = Vector3.up;
        rollAccelLimit = 4;
        randomSpinTop = 1;
        randomSpinBot = 1;
        screenOnly = 1;
        rotspace = Space.Self;
    }

	void Start ()
	{
		startTime = MasterTime.gameTime ;
		randomAmount = 1 ;
		// With both bounds zero the factor stays 1; otherwise it is a float between them, and it
		// is 1 with the defaults.
		if (randomSpinTop != 0
		    || randomSpinBot != 0)
		    randomAmount = Random.Range (randomSpinTop, randomSpinBot) ;
		// A starting offset of factor × rollSpeed degrees; the defaults give 400°, which is 40°
		// past a full turn.
		transform.Rotate (rollDirection, randomAmount * rollSpeed, rotspace);
	}
	
	void Update ()
	{
		if (screenOnly == 1
		    && Viewer.IsPositionOnScreen (transform.position) < 1)
		{
			return ;
		}
		// For example, with rollAccel 10 and the limit 4, speed rises from 400 to about 440 over
		// four seconds. Off-screen frames still use up that window.
		if (rollAccelLimit > (MasterTime.gameTime - startTime))
			rollSpeed = rollSpeed + (Time.deltaTime * rollAccel) ;
		transform.Rotate (rollDirection, randomAmount * Time.deltaTime * rollSpeed, rotspace);
	}
	
}
