// Stand-in for the engine's joints (UnityEngine): Joint and ConfigurableJoint; locked axes keep the body at its pose relative to the connected body.
using System.Collections.Generic;

namespace UnityEngine;

public enum ConfigurableJointMotion { Locked, Limited, Free }
public enum JointProjectionMode { None, PositionAndRotation, PositionOnly }

public class Joint : Component
{
	static Joint() => Physics.Hook();

	Rigidbody _body;
	public Rigidbody connectedBody { get => _body; set { _body = value; heldTo = null; if (value) Capture(); } }
	public Vector3 connectedAnchor { get; set; }
	public bool autoConfigureConnectedAnchor { get; set; } = true;

	internal virtual bool LockPosition => false;
	internal virtual bool LockRotation => false;
	Rigidbody heldTo;
	Quaternion relRot;

	// the pose on the connected body to keep: the present one
	void Capture()
	{
		heldTo = _body;
		relRot = Quaternion.Inverse(_body.rotation) * transform.rotation;
		if (autoConfigureConnectedAnchor) connectedAnchor = _body.transform.InverseTransformPoint(transform.position);
	}

	// after the bodies moved: put this object back at its pose on the connected body (that body's own joint first)
	internal void Hold(HashSet<Joint> held)
	{
		var rb = connectedBody;
		if (!held.Add(this) || !rb || !rb.gameObject.activeInHierarchy) return;
		var up = rb.GetComponent<Joint>();
		if (up) up.Hold(held);
		var t = transform;
		if (!ReferenceEquals(heldTo, rb)) Capture();
		var own = GetComponent<Rigidbody>();
		if (LockRotation) { t.rotation = rb.rotation * relRot; if (own) own.angularVelocity = rb.angularVelocity; }
		if (LockPosition) { t.position = rb.transform.TransformPoint(connectedAnchor); if (own) own.velocity = rb.velocity; }
	}
}

public class ConfigurableJoint : Joint
{
	public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
	public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
	public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
	public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
	public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
	public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
	public JointProjectionMode projectionMode { get; set; }

	internal override bool LockPosition => xMotion == 0 && yMotion == 0 && zMotion == 0;
	internal override bool LockRotation => angularXMotion == 0 && angularYMotion == 0 && angularZMotion == 0;
}
