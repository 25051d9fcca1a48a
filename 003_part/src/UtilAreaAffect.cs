/*
 * Applies one area or contact effect (push, damage, energy charge and callbacks) to the units,
 * projectiles and debris around this object. Update runs it every affectFreq seconds, Destroying
 * or OnDestroy can run it once, and trigger or collision events run it per contact. AffectArea
 * collects colliders inside the radius on the layers picked in Start and passes each one to
 * AffectCollider. AffectCollider filters by team, kind and walls, works out a distance falloff,
 * counts repeat hits, runs the callbacks and audio, then pushes the target. Damage and energy are
 * applied only on the server or for a unit controlled here.
 */
using UnityEngine;
using System.Collections.Generic;

public class UtilAreaAffect : MonoBehaviour {
	public float aeRadius = -1;
	public float aeDamage = 0;
	public float aeEnergy = 0;
	public float aePropulsion = 0;
	public int propForceType = 1; // 0 velocity change, 1 = force
	
	/// <summary>
	/// Read by index with no null check whenever damage is applied, so it needs an array (an empty
	/// one is fine). Each entry's resistance on the hit hull cuts the damage again after the "aa"
	/// resistance.
	/// </summary>
	public string[] damageTypes;
	
	public int useProxDamage = 0;
	public int useProxPropulsion = 0;
	
	[UnityEngine.Serialization.FormerlySerializedAs("proxEffectBase")]
	public float proxBase = 0;
	
	/// <summary>
	/// The owner's hull receives ApplyDamage(-damageVampiric*effectiveDamage); with 0.5 and 20
	/// damage dealt, that call gets -10.
	/// </summary>
	public float damageVampiric = 0;
	public float energyVampiric = 0;
	
	public int affectCollision = 0; // an effect occurs on contact: 1 on enter, 2 also on stay and exit
	public double affectFreq = -1; // do something every time this long has passed
	[HideInInspector]
	public double affectPrev = -1;
	public int affectDestroy = 1; // unused if this is 0, 1 does the effect when destroying, 2 does it upon destruction
	public int affectEnemy = 1;
	public int affectTeam = 0; // 0: affect none on team, 1: affect (enemy >0) on team, 2: affect team but not owner, 3: affect owner
	public float affectThroughWall = 0; // how effective is the explosion through walls?
	public int affectUnit = 1;
	public int affectProj = 0;
	public int affectDebr = 0; // explodes through debr
	
	public int affectForward = 0; // 1 for +forward, -1 for -forward... affectAngle there too
	public float affectAngle = 0;
	public int affectOnce = 0; // only affects each object (unique) this number of times, 0 for no limit
	/// <summary>
	/// Counts, per object, the hits that passed every filter; it is read and updated only when
	/// affectOnce is nonzero.
	/// </summary>
	public Dictionary<GameObject,int> affectedObs = new Dictionary<GameObject,int>();
	
	/// <summary>
	/// Called for every object that passes all filters in AffectCollider. The Enter, Stay and Exit
	/// lists are called from the contact events, and only after AffectCollider returned true for
	/// that contact.
	/// </summary>
	public List<DelegateGameObject> callbacks = new List<DelegateGameObject>();
	public List<DelegateGameObject> callbacksEnter = new List<DelegateGameObject>();
	public List<DelegateGameObject> callbacksStay = new List<DelegateGameObject>();
	public List<DelegateGameObject> callbacksExit = new List<DelegateGameObject>();
	
	private LayerMask layerMask;
	
	[HideInInspector]
	public Utility utilScript;
	
	public AudioClip affectAudio;
	public float affectAudVolume = 0.50f;
	public float affectAudioPitch = 1; // pitch of audio to play
	private double affectAudioPrevPlayed = 0; // last time the audio was played
	public float affectAudioPitchRand = 1; // range of random pitch
	public double affectAudioFreq = 0.06125;
	
	public int serverPropOnly = 0; // (serveronly) apply the prop only on the server (updates back to client) -- leave off for util using for controlled unit, particularly if there is a force
	
        void Start() {
        	// Looks on this object, then on the parent, and otherwise adds a Utility, so
        	// utilScript is set before any team or owner check reads it.
        	if (utilScript == null) {
	        	utilScript = transform.GetComponent<Utility>(); 
	        	if (utilScript == null && transform.parent != null) { utilScript = transform.parent.GetComponent<Utility>(); }
	        	if (utilScript == null) { utilScript = gameObject.AddComponent<Utility>(); }
			}
			
			if (affectFreq > 0) {
				// Snaps the tick time to the grid that starts at utilStartTime. With start 2,
				// gameTime 5.3 and freq 1: floor(3.3)=3, so affectPrev becomes 5 and the next tick
				// fires once gameTime passes 6.
				affectPrev = utilScript.utilStartTime + Mathf.Floor((float)((MasterTime.gameTime - utilScript.utilStartTime) / affectFreq)) * affectFreq;
			}
			
			// If all three affect flags are 0, the mask is 0 and AffectArea finds nothing.
			int thisLayerMask = 0;
			if (affectUnit > 0) { thisLayerMask |= 1 << LayerMask.NameToLayer("unit"); }
			if (affectProj > 0) { thisLayerMask |= 1 << LayerMask.NameToLayer("util"); }
			if (affectDebr > 0) { thisLayerMask |= 1 << LayerMask.NameToLayer("debris"); }
			
			layerMask = thisLayerMask;
        }
        
        void Update() {
        	// The default of -1 turns periodic ticks off. A value of 0 passes this check, so the
        	// area then fires on every frame in which game time has moved on.
        	if (affectFreq > -1 && affectPrev + affectFreq < MasterTime.gameTime) {
        		AffectArea();
        	}
        }
        
        
        
        public void Destroying(string inc_mode = "") {
        	if (affectDestroy == 1) { AffectArea(); }
        }
         void OnDestroy() {
        	if (affectDestroy == 2) { AffectArea(); }
        }
	
	public void OnTriggerEnter (Collider collider) {
		// The full effect is applied on contact before the enter callbacks run. A contact that
		// fails the filters gets neither.
		if (affectCollision > 0 && AffectCollider(collider)) {
			EnterCollider(collider);
		}
	}
	public void OnTriggerStay(Collider collider) {
		if (affectCollision > 1 && AffectCollider(collider)) {
			StayCollider(collider);
		}
	} 
	
	public void OnTriggerExit(Collider col) {
		if (affectCollision > 1 && AffectCollider(col)) {
			ExitCollider(col);
		}
	}

	public void OnCollisionEnter (Collision collision) {
		if (affectCollision > 0 && AffectCollider(collision.collider)) {
			EnterCollider(collision.collider);
		}
	}
	public void OnCollisionStay (Collision collision) {
		if (affectCollision > 1 && AffectCollider(collision.collider)) {
			StayCollider(collision.collider);
		}
	}
	
	public void AffectArea() {
		// Set before the sweep, so a call from Destroying or OnDestroy also resets the periodic
		// schedule.
		affectPrev = MasterTime.gameTime;
		// A radius of -1 falls back to the sphere collider radius, as given by GetRadius.
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, GetRadius(), layerMask);
		foreach (Collider hit in hitColliders) {
	    	AffectCollider(hit);
		}
	}
	
	public bool AffectCollider (Collider col) {		
		UtilityProjectile utilProj = col.transform.GetComponent<UtilityProjectile>();
		// A utility whose teamID is -1 skips team filtering for both projectiles and units.
		if (utilProj != null && utilScript.teamID != -1) { // area affect doesnt have team - only projectiles
			if (affectTeam == 0 && utilProj.utilScript.teamID == utilScript.teamID) { return false; }
			if (utilProj != null && affectEnemy == 0 && utilProj.utilScript.teamID != utilScript.teamID) { return false; }
		}
		Unit thisUnit = col.transform.GetComponent<Unit>();
		if (thisUnit != null && utilScript.teamID != -1) {
			// affectTeam 0 rejects every same-team unit, and 3 rejects same-team units except the
			// owner. Value 2 instead rejects only the owner, and affectEnemy 0 rejects every other
			// team.
			if (affectTeam == 0 || (affectTeam == 3 && thisUnit.GetID() != utilScript.GetOwnerID())) {
				if (thisUnit.teamID == utilScript.teamID) {
					return false;
				}
			}
			if (affectTeam == 2 && thisUnit.GetID() == utilScript.GetOwnerID()) { return false; }
			if (affectEnemy == 0 && thisUnit.teamID != utilScript.teamID) { return false; }
		}

		Debris debr = col.transform.GetComponent<Debris>();
		ParticleCollisionDebris pcd = col.transform.GetComponent<ParticleCollisionDebris>();

		// Stays 1 unless the collider carries a component of a kind whose affect flag is on. For
		// example, a unit hit while affectUnit is 0 is dropped here.
		int exitLoop = 1;
		if (affectUnit > 0 && thisUnit != null) { exitLoop = 0; }
		if (affectProj > 0 && utilProj != null) { exitLoop = 0; }
		if (affectDebr > 0) {
			if (debr != null || pcd != null) { exitLoop = 0; }
		}
		if (exitLoop == 1) { return false; }
		
		Vector3 pos = transform.position;
		
		float wallMod = 1;
		// A value of 1 skips the raycast. Otherwise any counting wall sets wallMod to
		// affectThroughWall (several walls do not compound), and 0 blocks the hit. Walls with
		// AffectsUtil below 1, or with an "aa" entry of 0, are ignored.
		if (affectThroughWall != 1) {
			RaycastHit[] wallHits = Physics.RaycastAll(
				transform.position, col.transform.position - transform.position, 
				Vector3.Distance (col.transform.position, transform.position), MasterGame.GetLayerMask("wall")
			);
			int exitLoop2 = 0;
			for (int i=0;i<wallHits.Length;i++) {
				RaycastHit hit = wallHits[i];
				Wall thisWall = hit.transform.GetComponent<Wall>();
				if (thisWall != null) {
					if (thisWall.AffectsUtil(utilScript) < 1 || (thisWall.affUtilTypes.ContainsKey("aa") && thisWall.affUtilTypes["aa"] == 0)) { continue; }
					wallMod = affectThroughWall;
					if (wallMod == 0) { 
						exitLoop2 = 1; break;
					}
				}
			}
			if (exitLoop2 == 1) { return false; }
		}
		
		
		float aeMaxRange = GetRadius();
		
		float ownerRot = transform.eulerAngles.y; 
		
		Vector3 relativeVec = pos - col.transform.position;
		Vector3 relativeTarget = col.transform.position;
		
		float proxFactor = 1;
		float proxPoint = aeMaxRange*proxBase;
		// Casts from the center toward the collider so the distance is taken to its surface,
		// falling back to the center distance on a miss. When both positions coincide, distS stays
		// 0 and the factor stays 1.
		if (useProxPropulsion > 0 || useProxDamage > 0) {
			float distS = 0;
			if (relativeVec != Vector3.zero) {
				Ray useRay = new Ray(pos, -relativeVec);
				RaycastHit hit; hit = new RaycastHit();
				if (col.Raycast(useRay, out hit, aeMaxRange*1.1f)) {
					relativeTarget = hit.point;
					distS = (hit.point - pos).magnitude;
				} else {
					distS = relativeVec.magnitude;
				}
			}
			if (proxPoint < distS) {
				proxFactor = 1-(distS-proxPoint)/(aeMaxRange-proxPoint);
				if (proxFactor < 0) { proxFactor = 0; }
			}
		}

		// Counted after all filters but before any effect. With affectOnce 2, the third pass on
		// the same object returns false, which also skips its contact callbacks.
		if (affectOnce != 0) {
			if (affectedObs.ContainsKey(col.gameObject)) {
				if (affectedObs[col.gameObject] >= affectOnce) { return false; }
				affectedObs[col.gameObject] += 1;
			} else {
				affectedObs[col.gameObject] = 1;
			}
		}
		

		
		foreach (DelegateGameObject callback in callbacks) {
			if (callback == null) { continue; }
			callback(col.gameObject);
		}
		
		// Debris hits never play the sound.
		if ((affectUnit > 0 && thisUnit != null) || (affectProj > 0 && utilProj != null)) { // play audio
			PlayAudio(relativeTarget);
		}

		if (aePropulsion != 0) {
			float effectiveForce = aePropulsion;
			
			// calculate adjustments
			if (useProxPropulsion > 0) { effectiveForce *= proxFactor; } // multiply by proxFactor
			effectiveForce *= wallMod;
			// Continuous contacts scale the push by the physics step so it adds up over time;
			// damage and energy do the same for any affectCollision above 1.
			if (affectCollision == 2) {
				effectiveForce *= Time.fixedDeltaTime;
			}
			
			Vector3 forceDir = relativeVec.normalized;
			// Every apply step negates forceDir. Here that gives (sin θ, 0, cos θ), a push along
			// the owner's facing turned by affectAngle. Mode -1 pushes along -forward, and the
			// default direction pushes away from the center when aePropulsion is positive.
			if (affectForward == 1) {
				forceDir = new Vector3(
					-Mathf.Sin((affectAngle+ownerRot)*Mathf.Deg2Rad), 
					0, -Mathf.Cos((affectAngle+ownerRot)*Mathf.Deg2Rad)
				);
			} 
			if (affectForward == -1) {
				forceDir = transform.forward.normalized;
			} 
			
			// APPLY THE FORCE
			UnitMovement hitUM = col.transform.GetComponent<UnitMovement>();
			if (hitUM != null && affectUnit > 0) {
					// Besides the server, a client may push a unit it controls itself, so its own
					// movement reacts without waiting for the server.
					if (serverPropOnly == 0 || Network.isServer || thisUnit.IsControlledByMe() > 0) {
					float fx = -forceDir.x * effectiveForce;
					float fz = -forceDir.z * effectiveForce;
					
					if (propForceType == 1) {
						hitUM.ApplyForce(new Vector3(fx, 0, fz), Vector3.zero);
					} else {
						hitUM.ApplyVelocity(fx, fz);
					}
				}

			}
			if (utilProj != null && affectProj > 0 && effectiveForce != 0) {
				if (serverPropOnly == 0 || Network.isServer) {
					float fx = -forceDir.x * effectiveForce;
					float fz = -forceDir.z * effectiveForce;
					
					// Stay contacts add to the projectile's motion instead of resetting it on
					// every step.
					bool resetVelocity = true; if (affectCollision == 2) { resetVelocity = false; }
					
					if (propForceType == 1) {
						utilProj.ApplyForce(fx, fz, resetVelocity);
					} else {
						utilProj.ApplyVelocity(fx, fz, resetVelocity);
					}
				}
			}
			
			//debr
			if (affectDebr > 0 && Viewer.IsPositionOnScreen(transform.position) > 0) {
				if (debr != null) {
					float thisX = -forceDir.x * effectiveForce;
					float thisY = -forceDir.y * effectiveForce * 0.333f;
					float thisZ = -forceDir.z * effectiveForce;
					
					debr.ApplyForce(new Vector3(thisX,thisY,thisZ));
				}
				if (pcd != null && pcd.part != null) {
					float thisX = -forceDir.x * effectiveForce;
					float thisY = -forceDir.y * effectiveForce * 0.333f;
					float thisZ = -forceDir.z * effectiveForce;
					
					ParticleSystem partSystem = pcd.part;
					// One slot larger than the current count; only the first count entries
					// returned by GetParticles are changed and written back.
					ParticleSystem.Particle[] existingParticles = new ParticleSystem.Particle[partSystem.particleCount + 1];
					 
					// write particles into the array
					int count = partSystem.GetParticles(existingParticles); // how many particles are currently active
					 
					for(int n = 0; n < count; n ++) {
						float checkDist = Vector3.Distance(existingParticles[n].position, pos);
						if (checkDist < aeMaxRange) {
							Vector3 difference = existingParticles[n].position - pos;
							float tempMod = 1;
							if (useProxPropulsion > 0 && checkDist > proxPoint) {
								tempMod = 1-(checkDist-proxPoint)/(aeMaxRange-proxPoint);
								if (tempMod < 0) { tempMod = 0; }
							}

							// Each particle uses its own distance for the falloff instead of
							// proxFactor. It is pushed outward, halved, divided by the particle
							// mass, and its vertical part is cut to 0.23.
							Vector3 appForce = difference.normalized * effectiveForce * tempMod * 0.5f / pcd.particleMass;
							
							appForce.y = appForce.y * 0.23f;
							
							existingParticles[n].velocity += appForce;
						}
					}

					partSystem.SetParticles(existingParticles, count);
					
				}
			}
		}
		
		
		if (Network.isServer || (thisUnit != null && thisUnit.IsControlledByMe() > 0)) {
			// Apply Damage
			UnitHull hitHull = col.transform.GetComponent<UnitHull>();
			if (hitHull != null && aeDamage != 0) {

				float effectiveDamage = aeDamage;
				if (useProxDamage != 0) { effectiveDamage *= proxFactor; } // multiply by proxFactor
				effectiveDamage *= wallMod;
				// Resistances stack by multiplication: 100 damage with "aa" 0.2 becomes 80, and a
				// further type resistance of 0.5 brings it to 40.
				effectiveDamage += -(effectiveDamage*hitHull.GetResistance("aa"));
				for (int i=0;i<damageTypes.Length;i++) {
					effectiveDamage += -(effectiveDamage*hitHull.GetResistance(damageTypes[i]));
				}
				
				if (affectCollision > 1) {
					effectiveDamage *= Time.fixedDeltaTime;
				}
				
				hitHull.ApplyDamage(effectiveDamage, utilScript);
				
				if (damageVampiric != 0 && utilScript.ownerOb != null) {
					UnitHull ownerHull = utilScript.ownerOb.GetComponent<UnitHull>();
					if (ownerHull != null) {
						ownerHull.ApplyDamage(-damageVampiric*effectiveDamage, utilScript);
					}
				}
			}
			
			UnitEnergy hitEnergy = col.transform.GetComponent<UnitEnergy>();
			// Energy ignores the falloff and the wall factor; the sign of aeEnergy is passed
			// straight to ApplyCharge.
			if (hitEnergy != null && aeEnergy != 0 && affectUnit > 0) {
				float effectiveEnergy = aeEnergy;
				if (affectCollision > 1) {
					effectiveEnergy *= Time.fixedDeltaTime;
				}
				
				hitEnergy.ApplyCharge(effectiveEnergy);
				
				if (energyVampiric != 0 && utilScript.ownerOb != null) {
					UnitEnergy ownerEnergy = utilScript.ownerOb.GetComponent<UnitEnergy>();
					if (ownerEnergy != null) {
						ownerEnergy.ApplyCharge(-energyVampiric*effectiveEnergy);
					}
				}
			}
		}
		
		return true;
	}
	

	
	public void StayCollider (Collider col) {
		foreach (DelegateGameObject callback in callbacksStay) {
			if (callback == null) { continue; }
			callback(col.gameObject);
		}
	}
	
	public void EnterCollider (Collider col) {
		foreach (DelegateGameObject callback in callbacksEnter) {
			if (callback == null) { continue; }
			callback(col.gameObject);
		}
	}
	
	public void ExitCollider (Collider col) {
		foreach (DelegateGameObject callback in callbacksExit) {
			if (callback == null) { continue; }
			callback(col.gameObject);
		}
	}
	
	/// <summary>
	/// With aeRadius -1 and no SphereCollider on this object, -1 is returned as is.
	/// </summary>
	public float GetRadius () {
		float maxSize = aeRadius;
		if (aeRadius == -1) {
			SphereCollider holdCollider = gameObject.GetComponent<SphereCollider>();
			if (holdCollider != null) {
				maxSize = holdCollider.radius;
			}
		}
		
		return maxSize;
	}
	
	public void PlayAudio(Vector3 inc_pos=default(Vector3)) {
		if (affectAudio != null) {	
			// Limits playback to once per affectAudioFreq seconds. The equality case lets every
			// hit from the same sweep play. Pitch is multiplied by a random value between 1 and
			// affectAudioPitchRand, so the default of 1 keeps the pitch fixed.
			if (affectAudioPrevPlayed + affectAudioFreq < MasterTime.gameTime || affectAudioPrevPlayed == MasterTime.gameTime) { // allow changing volume within frame
				AudioSource tempAudio = MasterAudio.PlayAt(
					affectAudio, inc_pos, affectAudVolume, 
					affectAudioPitch*UnityEngine.Random.Range(1f,affectAudioPitchRand), 
					137
				);
				
				if (tempAudio != null) { tempAudio.gameObject.name = gameObject.name+"-UtilAE"; }
				affectAudioPrevPlayed = MasterTime.gameTime;
			}
		}
	}
}
