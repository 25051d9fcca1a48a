using UnityEngine;

/// <summary>
/// Tweens this object through keyframes of positions, rotations (euler) and scales over
/// tweenDuration. Keys are taken from the pose the object had at Start: positions are added to it,
/// rotations turn it, and scales follow scaleAdditive.
/// </summary>
public class TransTween : MonoBehaviour {

	public Vector3[] positions = new Vector3[0];
	public Vector3[] rotations = new Vector3[0];
	public Vector3[] scales = new Vector3[0];

	public double tweenFirstStart;
	public double tweenDuration = 1;
	public double tweenStartAfter = -1;
	public float tweenProgress;

	/* autoplay
	 * 0: one shot through the keys, started tweenStartAfter seconds after Start (never if that is below 0)
	 * 1: loops on a grid of tweenDuration from tweenFirstStart, the last key running back to the first
	 */
	public int autoplay = 1;
	public int flipFlop; // 2: a loop jumps from the last key to the first instead of running back
	public int scaleAdditive = 1; // 0: scales as given, 1: added to the start scale, 2: times the start scale
	public int tweenLocal = 1; // 1: local position and rotation, -1: world
	public int tweenFrameOnFinish; // 1: a one shot ends exactly on its last key
	public int updateOn = 1; // 1 = update, 2 = fixedupdate
	public int synced = 1; // 1: on MasterTime.gameTime, shared by all machines, 0: on MasterTime.localTime
	public int screenOnly = 1;

	public int tweening;
	private Vector3 startPos;
	private Quaternion startRot;
	private Vector3 startScale;

	private void Start () {
		startPos = tweenLocal > 0 ? transform.localPosition : transform.position;
		startRot = tweenLocal > 0 ? transform.localRotation : transform.rotation;
		startScale = transform.localScale;
		if ( tweenStartAfter >= 0 )
			tweenFirstStart = GetTime() + tweenStartAfter;
		if ( autoplay > 0 || tweenStartAfter >= 0 )
			tweening = 1;
	}

	private void Update () {
		if ( updateOn == 1 )
			Tween();
	}

	private void FixedUpdate () {
		if ( updateOn == 2 )
			Tween();
	}

	public void Tween () {
		if ( tweening < 1 || tweenDuration <= 0 )
			return;
		if ( screenOnly == 1 && Viewer.IsPositionOnScreen( transform.position ) < 1 )
			return;
		tweenProgress = (float) ( ( GetTime() - tweenFirstStart ) / tweenDuration );
		if ( autoplay > 0 ) {
			tweenProgress -= Mathf.Floor( tweenProgress );
		} else if ( tweenProgress < 0f ) {
			return;
		} else if ( tweenProgress >= 1f ) {
			tweening = 0;
			if ( tweenFrameOnFinish > 0 )
				SetFrame( 1f );
			return;
		}
		SetFrame( tweenProgress );
	}

	// Puts the object at inc_progress (0..1) of the key sequence.
	public void SetFrame ( float inc_progress ) {
		if ( positions.Length > 0 ) {
			Vector3 pos = startPos + GetKey( positions, inc_progress, out Vector3 posNext, out float t );
			pos = Vector3.Lerp( pos, startPos + posNext, t );
			if ( tweenLocal > 0 ) transform.localPosition = pos;
			else transform.position = pos;
		}
		if ( rotations.Length > 0 ) {
			Vector3 eul = GetKey( rotations, inc_progress, out Vector3 eulNext, out float t );
			// Slerp takes the short way, so 240 to 0 turns on through 360.
			Quaternion rot = startRot * Quaternion.Slerp( Quaternion.Euler( eul ), Quaternion.Euler( eulNext ), t );
			if ( tweenLocal > 0 ) transform.localRotation = rot;
			else transform.rotation = rot;
		}
		if ( scales.Length > 0 ) {
			Vector3 scale = GetKey( scales, inc_progress, out Vector3 scaleNext, out float t );
			scale = Vector3.Lerp( scale, scaleNext, t );
			if ( scaleAdditive == 1 ) scale = startScale + scale;
			else if ( scaleAdditive == 2 ) scale = new Vector3( startScale.x * scale.x, startScale.y * scale.y, startScale.z * scale.z );
			transform.localScale = scale;
		}
	}

	// The key before inc_progress, the key after it and the fraction between them. A loop has one
	// more step (last key back to the first) unless flipFlop is 2; a one shot ends on its last key.
	private Vector3 GetKey ( Vector3[] inc_keys, float inc_progress, out Vector3 inc_next, out float inc_t ) {
		int steps = ( autoplay > 0 && flipFlop != 2 ) ? inc_keys.Length : inc_keys.Length - 1;
		if ( steps < 1 ) {
			inc_next = inc_keys[0];
			inc_t = 0f;
			return inc_keys[0];
		}
		float at = Mathf.Clamp01( inc_progress ) * steps;
		int i = Mathf.Min( (int) at, steps - 1 );
		inc_t = at - i;
		inc_next = inc_keys[( i + 1 ) % inc_keys.Length];
		return inc_keys[i];
	}

	private double GetTime () {
		return synced > 0 ? MasterTime.gameTime : MasterTime.localTime;
	}
}
