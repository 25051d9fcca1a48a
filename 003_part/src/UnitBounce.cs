/*
 * Plays a bounce sound and passes velocity to debris when a unit collides, and stops walls that do
 * not affect the unit from colliding with it. The reflected velocity only scales the sound's
 * volume, and a flag that FixedUpdate resets limits the sound to one per physics step.
 */
using UnityEngine;

public class UnitBounce : MonoBehaviour {
	public UnitMovement movementScript;
	public Unit unitScript;
	/// <summary>
	/// Set to 1 after a bounce sound and cleared in FixedUpdate, so several wall contacts within
	/// one step play a single sound.
	/// </summary>
	public int bouncedThisFrame;
	public AudioClip bounceAudio;
	public float bounceRatio = 0.5f;
	public float bounceAudioVolume = 1f;
	public float bounceAudioPitch = 1f;
	public int bounceDebris = 1;
	Transform thisTrans;
	[HideInInspector]
	public CapsuleCollider thisCapsule;

    void Start() {
		thisTrans = this.transform;
		
		if (thisCapsule == null) {
			thisCapsule = thisTrans.GetComponent<CapsuleCollider>();
		}
	}
    void OnCollisionEnter(Collision collision) {
        Wall wallScript = collision.other.transform.GetComponent<Wall>();
		if (wallScript != null) {
			int affectsUnit = wallScript.AffectsUnit(unitScript);
			if (affectsUnit < 1) {
				// The ignore stays in place for this collider pair, and the early return also
				// skips the debris step.
				Physics.IgnoreCollision(thisCapsule, collision.other.GetComponent<Collider>());
				return;
			}
	        if (bouncedThisFrame < 1 && collision.contacts.Length > 0) {
			    ContactPoint contact = collision.contacts[0];
	           	Vector3 cNormal = contact.normal;
	            cNormal.Normalize();
				
				Vector3 curMove = Vector3.zero;
				float newX;
				float newZ;
	            // On a client, units not controlled here take their velocity from actStates[0],
	            // and all other cases use the local vx and vz. Both branches reflect with r = v -
	            // 2(v·n)n on X and Z.
	            if (Network.isServer == false && unitScript.IsControlledByMe() != 1) {
					curMove = new Vector3(movementScript.actStates[0].vx, 0, movementScript.actStates[0].vz);
	            	newX = movementScript.actStates[0].vx - (2 * Vector3.Dot(curMove, cNormal) * cNormal.x);
	            	newZ = movementScript.actStates[0].vz - (2 * Vector3.Dot(curMove, cNormal) * cNormal.z);
	            }
	            else {
					curMove = new Vector3(movementScript.vx, 0, movementScript.vz);
	            	newX = movementScript.vx - (2 * Vector3.Dot(curMove, cNormal) * cNormal.x);
	            	newZ = movementScript.vz - (2 * Vector3.Dot(curMove, cNormal) * cNormal.z);
	            }
				// Example: vx 10 and vz 0 against normal (-1,0,0) give newX -10, so speed is (20 +
				// 0) / 10 = 2, which multiplies bounceAudioVolume.
				float speed = (Mathf.Abs( movementScript.vx - newX) + Mathf.Abs( movementScript.vz - newZ)) / 10;
				AudioSource bounceAudioInst = MasterAudio.PlayAt(bounceAudio, thisTrans.position, speed * bounceAudioVolume, bounceAudioPitch, 154);
				bouncedThisFrame = 1;
	        }
		}
		if (bounceDebris > 0) {
           	Debris debrisScript = collision.other.transform.GetComponent<Debris>();
			if (debrisScript != null) {
				debrisScript.ApplyVelocity(movementScript.GetVelocity());
			}
		}
    }
   	void FixedUpdate() {
   		bouncedThisFrame = 0;
   	}

}
