/*
 * Applies a one-off random offset to the rotation and local position of the listed transforms, or
 * of this transform if the list is empty. It runs in Awake when onStart is 2 or in Start when it
 * is 1, and the component disables itself in Start either way. Each offset is set by a value and
 * an optional range. If the range is zero or identity, the result lies between none and the full
 * value; otherwise it lies between the value and the range. The Component flags choose independent
 * random numbers per axis instead of one shared factor.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransRandom : MonoBehaviour {

	public List<Transform> transforms = new List<Transform>();
	public int randRotComponent = 0;
	public int randPosComponent = 0;
	public int onStart = 1; // 1 = start, 2 = awake
	public Quaternion randQuat = Quaternion.identity;
	public Quaternion randQuatRange = Quaternion.identity;
	public Vector3 randRot = Vector3.zero;
	public Vector3 randRotRange = Vector3.zero;
	public Vector3 randPos = Vector3.zero;
	public Vector3 randPosRange = Vector3.zero;
	
	private void Awake () {
		if ( onStart == 2 )
			Randomize();
	}
	
	private void Start () {
		if ( onStart == 1 )
			Randomize();
		this.enabled = false;
	}

	public void Randomize () {
		// The own transform is added to the list permanently, and because positions and rotations
		// are changed relative to their current values, each further call piles on another offset.
		if ( transforms.Count < 1 )
			transforms.Add( transform );
		foreach ( Transform trans in transforms ) {
			if ( randQuat != Quaternion.identity ) {
				// Without a range, this turns the world rotation a random fraction of the way
				// toward randQuat; with a range, it picks a local rotation between the two offsets
				// applied to the current one.
				if ( randQuatRange == Quaternion.identity )
					trans.rotation = Quaternion.Slerp(trans.rotation, randQuat, Random.Range( 0f, 1f ) );
				else
					trans.localRotation = Quaternion.Slerp(trans.localRotation * randQuat, trans.localRotation * randQuatRange, Random.Range( 0f, 1f ) );
			}
			
			// Per-axis mode with randPos (2,0,4) moves x by 0 to 2 and z by 0 to 4 independently;
			// shared mode uses one factor, so 0.5 gives (1,0,2) and keeps the direction.
			if ( randPosComponent == 1 ) {
				if ( randPosRange == Vector3.zero )	trans.localPosition += new Vector3( randPos.x * Random.Range( 0f, 1f ), randPos.y * Random.Range( 0f, 1f ), randPos.z * Random.Range( 0f, 1f ) );
				else								trans.localPosition += new Vector3( Random.Range( randPos.x, randPosRange.x ), Random.Range( randPos.y, randPosRange.y ), Random.Range( randPos.z, randPosRange.z ) );
			} else if ( randPosRange == Vector3.zero )	trans.localPosition += randPos * Random.Range( 0f, 1f );
			else										trans.localPosition += Vector3.Lerp( randPos, randPosRange, Random.Range(0f, 1f ) );

			// Each Euler axis gets its own random angle, from 0 to randRot without a range or
			// between randRotRange and randRot with one. It is multiplied on the right, so it
			// turns about local axes.
			if ( randRotComponent == 1 ) {
				if ( randRot != Vector3.zero ) {
					if ( randRotRange != Vector3.zero )	trans.localRotation = trans.localRotation * Trans.QuatEul( new Vector3( Random.Range( randRotRange.x, randRot.x ),  Random.Range( randRotRange.y, randRot.y ),  Random.Range( randRotRange.z, randRot.z ) ) );
					else 								trans.localRotation = trans.localRotation * Trans.QuatEul( new Vector3( Random.Range( 0f, randRot.x ),  Random.Range( 0f, randRot.y ),  Random.Range( 0f, randRot.z ) ) );
				}
			} else {
				if ( randRot != Vector3.zero ) {
					// Here a single random fraction blends between the two Euler rotations; with
					// no range it blends from randRot toward identity, so the turn lies between
					// none and the full randRot.
					if ( randRotRange != Vector3.zero )	trans.localRotation = trans.localRotation * Quaternion.Slerp( Trans.QuatEul( randRot ), Trans.QuatEul( randRotRange ), Random.Range( 0.01f, 1f ) );
					else								trans.localRotation = trans.localRotation * Quaternion.Slerp( Trans.QuatEul( randRot ), Quaternion.identity, Random.Range( 0f, 1f ) );
				}
			}
		}
	}
}
