/*
 * Handles wall contact for a projectile through a child collider whose parent holds the
 * UtilityProjectile and Utility. Start finds or adds a rigidbody with gravity off and all motion
 * frozen, so it only reports collisions. OnCollisionEnter reflects the horizontal velocity and
 * steps the projectile back. OnCollisionStay counts wall contact frames, pushes the projectile out
 * and finally destroys it, and LateUpdate resets these counters once contact ends.
 */
using UnityEngine;


[System.Serializable]
public class UtilProjBounce : MonoBehaviour {

	public UtilityProjectile projScript;
	public Utility utilScript;
	
	public int bouncedThisFrame=0;
	public int bouncesMax=0;
	int bounces=0;
	public float bounceRatio=.7f;
	
	public AudioClip bounceAudio;
	public float bounceAudioVolume=1;
	public float bounceAudioPitch=1;
	
	public Rigidbody thisRigid;
	
	int stuckFrames=0;
	int stuckThisFrame;
	int stuckPrevFrame;
	int stuckAppliedThisFrame;
	int stuckAppliedPrevFrame;
	Transform projTransform;
	
	// Use this for initialization
	public virtual void Start () {
	
		Debug.Log("remove bounce script "+gameObject.name);
		projTransform=transform.parent;
		projScript=(UtilityProjectile)projTransform.GetComponent(typeof(UtilityProjectile));
		utilScript=(Utility)projTransform.GetComponent(typeof(Utility));
		if(!thisRigid)
		{
			thisRigid=(Rigidbody)gameObject.GetComponent(typeof(Rigidbody));
			if(!thisRigid)thisRigid=(Rigidbody)gameObject.AddComponent(typeof(Rigidbody));
		}
		if(thisRigid)
		{
			thisRigid.useGravity=false;
			thisRigid.constraints=RigidbodyConstraints.FreezeAll;
		}

	}
	
	public virtual void LateUpdate()
	{
		//if this is called then the applied velocity was not hindered and was not stuck and has been removed
		if(stuckAppliedPrevFrame==1 && stuckAppliedThisFrame==0) projScript.ServerRefresh();
		stuckAppliedPrevFrame=stuckAppliedThisFrame;
		stuckAppliedThisFrame=0;
		
		//if this is called then the projectile is not in stuck mode
		if(stuckPrevFrame==0 && stuckThisFrame==0) stuckFrames=0;
		stuckPrevFrame=stuckThisFrame;
		stuckThisFrame=0;
	}
	
	public virtual void OnCollisionStay(Collision collision)
	{
		Wall sti=(Wall)collision.gameObject.GetComponent(typeof(Wall));
		if(sti==null || sti.AffectsUtil(utilScript)<1) return;
		stuckFrames+=1;
		stuckThisFrame=1;
		// After 12 contact frames the projectile is moved 0.05 units horizontally away from the
		// wall's origin and given the wall's velocity for one physics step. After 120 frames the
		// server destroys it.
		if(stuckFrames>12)
		{
			//pushout
			Debug.Log("projsticking");
			stuckAppliedThisFrame=1;
			Vector3 dir=projTransform.position-collision.transform.position;dir.y=0;
			Vector3 dird=dir.normalized;
			projTransform.Translate(.05f*dird,Space.World);
			
			//apply speed according to the speed of the wall
			Vector3 dirr=sti.GetVelocity();
			
			projScript.ApplyVelocity(Time.fixedDeltaTime*dirr.x,Time.fixedDeltaTime*dirr.z,false);
			
		}
		if(stuckFrames>120 && Network.isServer)
		{
			stuckFrames=0;
			Debug.Log("projectile collision stuck "+utilScript.label+" "+this.transform.position.x+","+this.transform.position.z);
			utilScript.DestroyMe("wall");
		}
	}
	
	public virtual void OnCollisionEnter(Collision collision)
	{
		GameObject col=collision.gameObject;
		
		Wall wallScr=(Wall)col.transform.GetComponent(typeof(Wall));
		if(wallScr && wallScr.AffectsUtil(this.utilScript)>0  && projScript.bouncedThisFrame<1)
		{
			Vector3 vecNorm=collision.contacts[0].normal;
			vecNorm.Normalize();
			Vector3 vecOut=new Vector3(projScript.vx,0,projScript.vz);
			// This is the mirror reflection v-2(v·n)n on the xz plane. Example: velocity (10,0)
			// against normal (-1,0) gives a dot product of -10 and a new velocity of (-10,0); the
			// volume is then (20+0)/10=2, clamped to 1.
			float newx=projScript.vx-2*Vector3.Dot(vecOut,vecNorm)*vecNorm.x;
			float newz=projScript.vz-2*Vector3.Dot(vecOut,vecNorm)*vecNorm.z;
			
			projScript.bouncedThisFrame=1;
			
			if(bounceAudio && (bounces<bouncesMax || bouncesMax==0))
			{
				float volAdjust=(Mathf.Abs(projScript.vx-newx)+Mathf.Abs(projScript.vz-newz))/10;//0-1
				float vol=Mathf.Min(volAdjust,1f);
				AudioSource source=MasterAudio.PlayAt(bounceAudio,projTransform.position,vol*bounceAudioVolume,1*bounceAudioPitch
				,149);
				source.gameObject.name=projScript.utilScript.GetID()+" -bounce clip:"+source.gameObject.name;
			}
			
			
			// The value passed is the reflected velocity times bounceRatio, minus the current
			// velocity.
			projScript.ApplyVelocity(-projScript.vx+newx*bounceRatio,-projScript.vz+newz*bounceRatio);
			
			Vector3 posBack=projScript.prevStepPos;
			
			projTransform.position=posBack;
			bounces+=1;
			
			// A bouncesMax of 0 means unlimited bounces. Otherwise the server destroys the
			// projectile on bounce bouncesMax+1, and sound plays only on the earlier bounces.
			if(bouncesMax>0 && bounces>bouncesMax && Network.isServer)utilScript.DestroyMe("wall");
		}
	}

}
