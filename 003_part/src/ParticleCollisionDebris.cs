/*
 * On clients, slows the particles with per-second friction while the viewer is near. When
 * particles hit a Unit, it pushes the overlapping ones outward and adds a share of the unit's
 * velocity. collidedThisFrame, reset in LateUpdate, skips later collision calls in a frame once
 * one has moved a particle.
 */
using UnityEngine;

public class ParticleCollisionDebris : MonoBehaviour {

	public ParticleSystem part;
	public ParticleCollisionEvent[] collisionEvents; 
	public float velocityFriction;
	public int collidedThisFrame = 0;
	public int worldSpace = 1;
	public float velocityOtherInherit = 0.2f;
	public float particleMass = 1f;
	public int onScreen = 1;
	// Use this for initialization
	void Start () {
		// Dedicated servers remove this component entirely.
		if(MasterConnect.isDedicatedServer > 0){
			enabled = false;
			Destroy(this);
			return;
		}
		part = GetComponent<ParticleSystem>();
		if(part == null){
			Debug.Log("theres no part:" + gameObject.name);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// 1600 is a squared distance, so work happens only within 40 units of the viewer.
		if(Viewer.SquareDistanceFromViewer(transform.position) < 1600){
			onScreen = 1;
		} else {
			onScreen = 0;
			return;
		}
		if(velocityFriction != 0)
			ApplyVelocityLoss();
	}

	void ApplyVelocityLoss(){
		// GetParticles returns how many it copied into the buffer, and only that many are written
		// back.
		ParticleSystem.Particle[] parts = new ParticleSystem.Particle[part.particleCount + 1];
		int particleCount = part.GetParticles(parts);
		for(int i = 0; i < particleCount; i++){
			// With friction 0.5 and a 0.02 s frame, each velocity drops by 1% that frame.
			parts[i].velocity -= parts[i].velocity * velocityFriction * Time.deltaTime;
		}
		part.SetParticles(parts, particleCount);
	}

	void LateUpdate(){
		collidedThisFrame = 0;
	}



	void OnParticleCollision(GameObject other){
		Unit thatScript = other.GetComponent<Unit>();
		if(!thatScript)
			return;
		if(collidedThisFrame > 0)
			return;

		ParticleSystem.Particle[] parts = new ParticleSystem.Particle[part.particleCount + 1];
		// The other object must also have a CapsuleCollider; its radius is the overlap threshold.
		float otherRadius = other.GetComponent<CapsuleCollider>().radius;
		int particleCount = part.GetParticles(parts);
		for(int i = 0; i < particleCount; i++){
			float distance = Vector3.Distance(parts[i].position, other.transform.position);
			if(distance < otherRadius){
				float adjustAmt = otherRadius - distance;
				collidedThisFrame++;
				Vector3 particleSeparation = parts[i].position - other.transform.position;
				// The push grows with overlap depth, and 30% of it is applied. With radius 1 and
				// distance 0.6: overlap 0.4, displacement 0.24, move 0.072.
				Vector3 particleDisplacement = particleSeparation * adjustAmt;
				parts[i].velocity += thatScript.GetVelocity() * velocityOtherInherit;
				parts[i].position += particleDisplacement * 0.3f;
				
			}
		}
		part.SetParticles(parts, particleCount);

	}
	
}
