/*
 * A physics-driven fragment that lives for a limited time, wanders on a random horizontal push,
 * stays inside a narrow height band, and shrinks before it is destroyed. Awake sets up the
 * Rigidbody and BoxCollider and records the spawn time. Start then derives the size, the lifetime
 * and the initial velocity. Update works out drift, spin and decay each frame, while FixedUpdate
 * turns those values into forces and torques on the Rigidbody. Collisions with other layers
 * reflect the horizontal velocity. Contacts on the "only_debris" layer build up a push in
 * bounceVel, which the next FixedUpdate applies once.
 */
using UnityEngine;
using System;

public class Debris : MonoBehaviour
{
	public double spawnTime = 0;
	[HideInInspector]
	public double endTime = 0;            //Time that this debris ends - decays after
	[HideInInspector]
	public double decayTime = 0;          //Time that this debris starts decaying - gets smaller over this time
	public float driftAngle = 0;
	public float driftAngleDelta = 0;
	[HideInInspector]
	public int unitCollisionHappen = 0;
	private int bouncedThisFrame = 0;
	/// <summary>
	/// Snapshot taken at the start of each FixedUpdate, so collision callbacks can roll back to it
	/// and measure how far the body moved during the step.
	/// </summary>
	private Vector3 prevPos = new Vector3(0,0,0);
	private Quaternion prevRot = new Quaternion(0,0,0,0);

	public AudioClip bounceAudio;
	
	private MeshCollider meshCollide;
	private BoxCollider boxCollide;
	private Rigidbody rigid;
	
	public float friction = 0.31f;
	public float mass = 1;
	public float size = -1;
	public Vector3 velocity = new Vector3(0,0,0);
	public Vector3 accel = new Vector3(0,0,0);
	public Vector3 bounceVel = new Vector3(0,0,0);
	private static float bounceR = 0.1f;
	public Vector3 rotVec = new Vector3(0,0,0);
	public float rotDrag = 0.137f;
	public double timeLimit = 37f;
	public float decayDuration = 1.37f;
	[HideInInspector]
	public Vector3 decayScalePerSecond = new Vector3(0, 0, 0);
	public float bounceRatio = 0.9f;
	[HideInInspector]
	public Vector3 driftAccel = new Vector3(0, 0, 0);
	
	public int driftDeltaFreq = 66;
	[HideInInspector]
	public float driftForce = 0.666f;
	
	public Vector3 velocityInit = new Vector3(0, 0, 0);
	public Vector3 driftAdd = new Vector3(0, 0, 0);
	private Vector3 driftAddDirected = new Vector3(0, 0, 0);
	
	public int onScreen = 1;
	
	void Awake()
	{
		if(!MasterSettings.debrisEnabled)
		{
			Destroy(gameObject);
			return;
		}
		gameObject.layer = MasterGame.phys_layers["debris"];
		rigid = gameObject.GetComponent<Rigidbody>();
		if(!rigid)
		{
			rigid = gameObject.AddComponent<Rigidbody>();
		}
		rigid.useGravity = false;
		rigid.drag = 0.611f;
		rigid.angularDrag = 0.38f;
		rigid.maxDepenetrationVelocity = 3f;
		
		boxCollide = GetComponent<BoxCollider>();
		if(!boxCollide)
		{
			boxCollide = gameObject.AddComponent<BoxCollider>();
		}

		spawnTime = MasterTime.gameTime;
	}
	
	// Use this for initialization
	void Start ()
	{
		if(size == -1)
		{
			// Size comes from the collider bounds when left at -1. For bounds of (1,1,1):
			// magnitude 1.732 plus 3*0.333 = 0.999, so the size is 0.3 + 0.618*2.731 ≈ 1.99.
			size = 0.3f + 0.618f * (boxCollide.bounds.size.magnitude + (boxCollide.bounds.size.x + boxCollide.bounds.size.y + boxCollide.bounds.size.z) * 0.333f);
		}
		
		SetTimeLimit(timeLimit);

		ApplyVelocity(transform.rotation * velocityInit);
		
		SetDriftAdd(driftAdd);
	}
	
	void FixedUpdate()
	{
		// While off screen, no forces are applied; Update keeps onScreen current.
		if(onScreen < 1) {return;}
		
		prevPos = rigid.position;
		prevRot = rigid.rotation;
		
		bouncedThisFrame = 0;
		
		// The friction term opposes the current velocity and grows with size/mass, so large light
		// pieces slow fastest.
		accel = -(rigid.velocity * friction * (size / mass));
		accel += driftAccel * Time.fixedDeltaTime;

		// bounceVel is filled by the collision callbacks and applied here once, then cleared.
		if(unitCollisionHappen > 0)
		{
			rigid.AddForce(bounceVel, ForceMode.Impulse);
			unitCollisionHappen = 0;
		}

		rigid.AddForce(accel.x, accel.y, accel.z, ForceMode.Acceleration);
		
		if(!float.IsNaN(rotVec.x) && !float.IsNaN(rotVec.y) && !float.IsNaN(rotVec.z))
		{
			rigid.AddTorque(rotVec * Time.fixedDeltaTime, ForceMode.Acceleration);
		}

		// Angular damping scales with size/mass, in addition to the Rigidbody's own angularDrag.
		rigid.AddTorque(-rigid.angularVelocity * (size / mass), ForceMode.Acceleration);
		
		velocity = rigid.velocity;
	}
	
	void Update()
	{
		// Expiry is checked before visibility, so off-screen debris still gets destroyed.
		if(MasterTime.gameTime > endTime)
		{
			Destroy(gameObject);
		}
		if(Viewer.IsPositionOnScreen(transform.position) > 0)
		{
			onScreen = 1;
		}
		else
		{
			onScreen = 0;
			return;
		}

		if(MasterTime.gameTime > decayTime)
		{
			// A zero vector means the rate has not been set yet. It is taken once from the scale
			// at decay start, so the shrink is linear and reaches zero after decayDuration.
			if(decayScalePerSecond == Vector3.zero)
			{
				decayScalePerSecond = transform.localScale / decayDuration;
			}
			transform.localScale = transform.localScale - decayScalePerSecond * Time.deltaTime;
		}

		// Every driftDeltaFreq frames a new random turn rate and push strength are picked; between
		// picks the angle keeps turning by the same delta each frame.
		if(MasterTime.frameNo % driftDeltaFreq == 0)
		{
			driftAngleDelta = UnityEngine.Random.Range(-3.0f, 3.0f);
			driftForce = UnityEngine.Random.Range(-47f, 47f);
		}
		driftAngle = driftAngleDelta + driftAngle;
		if(driftAngle > 360) {driftAngle += -360;}
		else if(driftAngle < 0) {driftAngle += 360;}
		
		// With size 2, mass 1 and driftForce 10: Lerp(2,1,0.62) = 1.38, so the horizontal push has
		// length 13.8.
		driftAccel = new Vector3(
			Mathf.Cos(Mathf.Deg2Rad * driftAngle), 0, Mathf.Sin(Mathf.Deg2Rad * driftAngle)
		) * (driftForce * Mathf.Lerp(size, 1, 0.62f) / mass);
		
		rotVec.x += -driftAccel.z / mass;
		rotVec.z += -driftAccel.x / mass;
		rotVec.y += driftAngleDelta / mass;
		
		// Pushes up below 9.6 and down above 9.9, keeping the piece hovering inside that band.
		if(transform.position.y < 9.6f)
		{
			driftAccel.y += 13f + Mathf.Abs(driftForce) * Time.deltaTime;
		}
		if(transform.position.y > 9.9f)
		{
			driftAccel.y += -13f - Mathf.Abs(driftForce) * Time.deltaTime;
		}
		driftAccel += driftAddDirected;

		// Spin drag only acts above this threshold, so very slow spins are left alone.
		if(rotVec.sqrMagnitude > 0.0137f)
		{
			rotVec += -(rotVec * (rotDrag * (size / mass)));
		}
	}
	
	public void OnDestroy()
	{
		// Reading MeshFilter.mesh creates a per-object mesh copy, which is released here together
		// with the object.
		MeshFilter prevMesh = gameObject.GetComponent<MeshFilter>();
		if(prevMesh != null)
		{
			Destroy(prevMesh.mesh);
		}
	}

	public void SetMass(float incMass)
	{
		mass = incMass;
		// The mass field also feeds the force formulas, so both values are kept in step.
		rigid.mass = incMass;
	}
	
	public void SetCentroid(Vector3 incVec)
	{
		rigid.centerOfMass = incVec;
	}

	public void ApplyForce(Vector3 incVec)
	{
		rigid.AddForce(incVec, ForceMode.Impulse);
		rotVec.x += (88f * incVec.z / size);
		rotVec.z += (-88f * incVec.x / size);
		driftAngle = -Mathf.Acos(incVec.normalized.z);
	}
	
	public Vector3 ApplyVelocity(Vector3 incVec)
	{
		rigid.AddForce(incVec, ForceMode.VelocityChange);
		return rigid.velocity;
	}
	
	public void SetFriction(float inc_float)
	{
		friction = inc_float;
	}
	
	public void SetDriftAdd(Vector3 inc_drift_add)
	{
		driftAdd = inc_drift_add;
		driftAddDirected = inc_drift_add;
	}
	
	public void SetTimeLimit(double inc_dub)
	{
		// Scales the argument by a random 1 to 1.137. For example 37*1.1 = 40.7 seconds; a spawn
		// at 100 gives endTime 140.7 and decayTime 139.33.
		timeLimit = inc_dub * UnityEngine.Random.Range(1f, 1.137f);
		endTime = timeLimit + spawnTime;
		decayTime = endTime - decayDuration;
	}
	
	private void OnCollisionEnter(Collision collision) 
	{
		GameObject g = collision.gameObject;

		if(collision.collider.gameObject.layer != MasterGame.phys_layers["only_debris"] &&
			bouncedThisFrame == 0 &&
			collision.contacts.Length > 0)
		{
			var dir = collision.contacts[0].normal;  //contact normal
			dir.Normalize();
			var relVeloc = new Vector3(rigid.velocity.x, 0, rigid.velocity.z);
			// Reflects the horizontal velocity about the contact normal, v - 2(v·n)n. With
			// velocity (4,0,0) and normal (-1,0,0), vx becomes -4.
			float vx = rigid.velocity.x - 2 * Vector3.Dot(relVeloc, dir) * dir.x;
			float vz = rigid.velocity.z - 2 * Vector3.Dot(relVeloc, dir) * dir.z;
			// Limits reflection to one per physics step, even when several contacts arrive.
			bouncedThisFrame = 1;

			if(bounceAudio)
			{
				float vol = (Mathf.Abs(rigid.velocity.x - vx) + Mathf.Abs(rigid.velocity.z - vz)) / 10f;
			}

			// Moves back to the last FixedUpdate position and swaps the current horizontal
			// velocity for the reflected one times bounceRatio. In the example above the change is
			// -4 + (-4*0.9) = -7.6, which leaves -3.6.
			rigid.MovePosition(prevPos);
			ApplyVelocity(new Vector3(
				-rigid.velocity.x + vx * bounceRatio, 0, -rigid.velocity.z + vz * bounceRatio
			));
		}
		
		if(collision.collider.gameObject.layer == MasterGame.phys_layers["only_debris"])
		{
			unitCollisionHappen = 1;
			// The push is the displacement since the last step; the rotation change feeds opposite
			// spin.
			bounceVel = (rigid.position - prevPos);
			rotVec += -(rigid.rotation.eulerAngles - prevRot.eulerAngles) * 13.7f;
		}
	}
	
	private void OnCollisionStay(Collision collision) 
	{
		GameObject g = collision.gameObject;
		
		if(collision.collider.gameObject.layer == MasterGame.phys_layers["only_debris"])
		{
			unitCollisionHappen = 2;
			// During sustained contact, older push decays by 0.618 each call while new
			// displacement is added.
			bounceVel *= 0.618f;
			bounceVel += (rigid.position - prevPos);
			rotVec += -(rigid.rotation.eulerAngles - prevRot.eulerAngles) * 3.7f;
		}
	}
}
