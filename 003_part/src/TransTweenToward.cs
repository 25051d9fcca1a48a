/*
 * Each frame, moves this object toward towardTrans's position if one is set, and otherwise toward
 * towardPos. It can use a fixed-speed step, a per-second lerp fraction, or both, and each rate can
 * drift over time through its delta field.
 */
using UnityEngine;

public class TransTweenToward : MonoBehaviour {
	
	public Transform towardTrans;
	public Vector3 towardPos;
	public float towardSpeed;
	public float towardSpeedDelta;
	public float towardLerpPerSecond;
	public float towardLerpPerSecondDelta;
	public int updateOn = 1;
	
	// Update is called once per frame
	private void Update () {
		if ( towardTrans != null )
			towardPos = towardTrans.position;
		// speed
		if ( towardSpeedDelta != 0f )
			towardSpeed += towardSpeedDelta * Time.deltaTime;
		// The step is speed × deltaTime along the direction, so 3 units per second over a 0.02 s
		// frame moves 0.06; at the target the normalized zero vector leaves the object in place.
		if ( towardSpeed != 0f )
            transform.position += -( transform.position - towardPos ).normalized * towardSpeed * Time.deltaTime;
		// lerp
		if ( towardLerpPerSecondDelta != 0f )
			towardLerpPerSecond += towardLerpPerSecondDelta * Time.deltaTime;
		// The fraction per frame is rate × deltaTime, so 2 per second over a 0.02 s frame closes
		// 4% of the remaining gap.
		if ( towardLerpPerSecond != 0f )
            transform.position = Vector3.Lerp(transform.position, towardPos, towardLerpPerSecond * Time.deltaTime);
	}
}
