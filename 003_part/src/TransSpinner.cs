/*
 * Sets rotation from elapsed MasterTime.gameTime, so it is not built up from frame deltas: angle =
 * initial angles + rotSpeed × elapsed seconds. startTime is taken in Awake (useStartTime 2) or in
 * Start (1), and otherwise keeps its set value. Start also records the initial angles, local or
 * world, and can randomize the speed. Spin runs from Update or FixedUpdate according to useUpdate,
 * and when screenOnly is 1 it runs only while the object is on screen.
 */
using UnityEngine;

public class TransSpinner : MonoBehaviour {
		
	public Vector3 rotSpeed = new Vector3 ();
	public Vector3 rotSpeedRandomRange = Vector3.zero;
	public float rollAccel;
	public float rollAccelDuration;
	public Vector3 initRot = new Vector3 ();
	public double startTime;
	public int useStartTime = 1;
	public int useUpdate = 1; // 1 = update, 2 = fixedupdate
	public int useLocal = 1; // 1 = local, 2 = world
	public int screenOnly = 0;

	public void Awake () {
		if ( useStartTime == 2 )
			startTime = MasterTime.gameTime;
	}

	private void Start () {
		if ( useStartTime == 1 )
			startTime = MasterTime.gameTime;
		if ( useLocal == 1 )
			initRot = transform.localRotation.eulerAngles;
		else
			initRot = transform.eulerAngles;
		// Each axis speed is drawn between rotSpeed and the range, so y 10 with a range of 30
		// gives 10 to 30 degrees per second.
		if ( rotSpeedRandomRange != Vector3.zero )
			rotSpeed = new Vector3( Random.Range( rotSpeed.x, rotSpeedRandomRange.x ), Random.Range( rotSpeed.y, rotSpeedRandomRange.y ), Random.Range( rotSpeed.z, rotSpeedRandomRange.z ) );
	}

	private void Update () {
		if ( useUpdate != 1 )
			return;
		if ( screenOnly == 1 && Viewer.IsPositionOnScreen( transform.position ) < 1 )
			return;
		Spin ();
	}

	private void FixedUpdate () {
		if ( useUpdate != 2 )
			return;
		if ( screenOnly == 1 && Viewer.IsPositionOnScreen( transform.position ) < 1 )
			return;
		Spin ();
	}

	public void Spin () {
		// Because the angle comes from time, a spinner skipped while off screen jumps straight to
		// the right angle when it returns: initial y 0 at 90 degrees per second after 5 seconds
		// gives 450 % 360 = 90.
		Vector3 euler = initRot + rotSpeed * GetTimeElapsed();
		if ( useLocal == 1 )
			transform.localRotation = Trans.QuatEul( new Vector3( euler.x % 360f, euler.y % 360f, euler.z % 360f ) );
		else
			transform.eulerAngles = new Vector3( euler.x % 360f, euler.y % 360f, euler.z % 360f );
	}

	public float GetTimeElapsed () {
		return (float) ( MasterTime.gameTime - startTime );
	}
}
