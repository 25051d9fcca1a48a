/*
 * Keeps this object's position and rotation locked to a target, either through Rigidbodies in
 * FixedUpdate (updateFixed 1) or through Transforms in Update (updateFixed 2). Start fills in
 * missing references from this object and from the target. It switches to the transform path when
 * either Rigidbody is missing. Update also shrinks relPos over time when relPosDiminish is set,
 * and this affects both modes because FixedUpdate reads the same offset.
 */
using UnityEngine;

public class TransFollower : MonoBehaviour {

	public Transform thisTrans;
	public Rigidbody thisRigid;
	public Transform thatTrans;
	public Rigidbody thatRigid;
	public Vector3 relPos = Vector3.zero;
	public float relPosDiminish = 0f;
	public float relRot = 0f;
	public int updateFixed = 1;
	public int usePos = 1;
	public int useRot = 1; // 2 = y

	private void Start () {
		if ( thisTrans == null )
			thisTrans = transform;
		if ( thisRigid == null )
			thisRigid = transform.GetComponent<Rigidbody>();
		// These nested ifs look up the target's Rigidbody only when a target transform exists.
		if ( thatTrans != null )
		if ( thatRigid == null )
			thatRigid = thatTrans.GetComponent<Rigidbody>();

		if ( updateFixed == 1 )
		if ( thisRigid == null || thatRigid == null ) {
			updateFixed = 2;
			Debug.Log( "trans follower fixed with no rigid" );
		}
	}

	private void FixedUpdate () {
		if ( updateFixed == 1 ) {

			// Start has already moved setups without Rigidbodies to mode 2, so this applies only
			// when a body goes missing later.
			if ( thisRigid == null || thatRigid == null ) {
				this.enabled = false;
				return;
			}

			if ( usePos == 1 ) {
				// The offset is taken in the target's frame: relPos (0,0,1) with the target facing
				// +X places the follower one unit along +X.
				thisRigid.position = thatRigid.position + thatRigid.rotation * relPos;
				thisRigid.velocity = thatRigid.velocity;
			}
			if ( useRot == 1 ) {
				if ( relRot == 0f )
					thisRigid.rotation = thatRigid.rotation;
				else
					thisRigid.rotation = Trans.QuatAddY( thatRigid.rotation, relRot );
			} else if ( useRot == 2 ) {
				// Mode 2 keeps only yaw, the target's Y angle plus relRot, and drops pitch and
				// roll.
				if ( relRot == 0f )
					thisRigid.rotation = Trans.QuatY( thatRigid.rotation.eulerAngles.y );
				else
					thisRigid.rotation = Trans.QuatY( thatRigid.rotation.eulerAngles.y + relRot );
			}
		}
	}

	private void Update () {
		if ( thisTrans == null || thatTrans == null )
			return;

		if ( relPosDiminish != 0f )
			relPos += -relPosDiminish * relPos * Time.deltaTime;

		if ( updateFixed == 2 ) {
			// pos
			if ( usePos == 1 ) {
				thisTrans.position = thatTrans.position + thatTrans.rotation * relPos;
			}
			// rot
			if ( useRot == 1 ) {
				if ( relRot == 0f )
					thisTrans.rotation = thatTrans.rotation;
				else
					thisTrans.rotation = Trans.QuatAddY( thatTrans.rotation, relRot );
			} else if ( useRot == 2 ) {
				if ( relRot == 0f )
					thisTrans.rotation = Trans.QuatY( thatTrans.eulerAngles.y );
				else
					thisTrans.rotation = Trans.QuatY( thatTrans.eulerAngles.y + relRot );
			}
		}
	}
}
