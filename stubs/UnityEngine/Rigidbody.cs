// Stand-in for the engine's Rigidbody (UnityEngine): velocity, forces by ForceMode, gravity, drag and constraints, integrated each fixed step by Physics.
namespace UnityEngine;

public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
public enum RigidbodyConstraints
{
	None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
	FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
}

public class Rigidbody : Component
{
	static Rigidbody() => Physics.Hook();

	public Vector3 velocity { get; set; }
	public Vector3 angularVelocity { get; set; }
	public float mass { get; set; } = 1f;
	public float drag { get; set; }
	public float angularDrag { get; set; } = 0.05f;
	public bool useGravity { get; set; } = true;
	public bool isKinematic { get; set; }
	public bool detectCollisions { get; set; } = true;
	public RigidbodyConstraints constraints { get; set; }
	public RigidbodyInterpolation interpolation { get; set; }
	public Vector3 centerOfMass { get; set; }
	public float maxDepenetrationVelocity { get; set; } = 1E+32f;
	public Vector3 position { get => transform.position; set => transform.position = value; }
	public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

	// velocity / angular velocity changes asked since the last step (forces count one fixed step)
	internal Vector3 dv, dw;

	public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
	public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
	public void AddForce(Vector3 force, ForceMode mode) => dv += Change(force, mode);
	public void AddRelativeForce(float x, float y, float z, ForceMode mode) => AddForce(transform.rotation * new Vector3(x, y, z), mode);
	public void AddTorque(Vector3 torque, ForceMode mode) => dw += Change(torque, mode);	// inertia taken as the mass

	Vector3 Change(Vector3 f, ForceMode mode)
	{
		float m = mass > 0f ? mass : 1f, dt = Time.fixedDeltaTime;
		switch (mode) {
			case ForceMode.Force: return f * (dt / m);
			case ForceMode.Acceleration: return f * dt;
			case ForceMode.Impulse: return f / m;
			default: return f;
		}
	}

	/// <summary>
	/// This stub sets the position at once, unlike Unity, which moves the body there during the
	/// next physics step.
	/// </summary>
	public void MovePosition(Vector3 position) => transform.position = position;

	// v without the frozen position axes
	internal Vector3 Free(Vector3 v)
	{
		for (int i = 0; i < 3; i++) if (((int)constraints & (2 << i)) != 0) v[i] = 0f;
		return v;
	}

	// one fixed step: v += forces + gravity, drag, frozen axes, then move and turn
	internal void Step(float dt)
	{
		Vector3 v = velocity + dv, w = angularVelocity + dw;
		dv = dw = Vector3.zero;
		if (isKinematic) return;
		if (useGravity) v += Physics.gravity * dt;
		v *= Mathf.Clamp01(1f - drag * dt);
		w *= Mathf.Clamp01(1f - angularDrag * dt);
		int c = (int)constraints;
		for (int i = 0; i < 3; i++) {
			if ((c & (2 << i)) != 0) v[i] = 0f;
			if ((c & (16 << i)) != 0) w[i] = 0f;
		}
		velocity = v; angularVelocity = w;
		var t = transform;
		if (v.sqrMagnitude > 0f) t.position += v * dt;
		float ang = w.magnitude * dt * Mathf.Rad2Deg;
		if (ang > 0f) t.rotation = Quaternion.AngleAxis(ang, w / w.magnitude) * t.rotation;
	}
}
