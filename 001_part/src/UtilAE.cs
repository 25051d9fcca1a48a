/*
 * Applies an area effect around this object, either every frame or once when it is destroyed,
 * pushing, damaging and charging the units, projectiles and debris within aeRadius. Start fetches
 * the Utility and its owner Unit, then builds the layer mask from the affectUnit, affectProj and
 * affectDebr flags. Update and OnDestroy store the position in loca and call AreaEffect, which
 * passes each collider in the sphere to AffectCollider. AffectCollider scales the effect by wall
 * blocking and proximity, filters it by team against utilScript.teamID, and applies velocity,
 * force, hull damage and charge; damage and charge run only on the server.
 */
using UnityEngine;

/// <summary>
/// for moving surrounding objects away, maybe for repair, maybe for blast
/// different modes
/// apply velocity (strength vs mass)
/// apply damage (strength only)
/// </summary>
[System.Serializable]
public class UtilAE : MonoBehaviour {
	
	public float aeRadius;
	public float aeDamage;
	public float aeEnergy;
	public float aePropulsion;
	public int useProxDamage=0;
	public int useProxPropulsion=1;
	public float proxEffectBase=0;
	public int affectUpdate=0;
	public int affectDestroy=1;
	public int affectTeam=0;
	public float affectThroughWall=1;
	public int affectEnemy=1;
	public int affectUnit=1;
	public int affectProj=0;
	public int affectDebr=1;
	public int affectForward=0;
	public AudioClip affectAudio;
	public float affectAudVolume=0.9f;
	public int audUnit=1;
	public int audProj=0;
	Vector3 loca;
	public int serverPropOnly;
	LayerMask layerMask;
	public Unit ownerUnit;
	public Utility utilScript;
	
	// Use this for initialization
	public virtual void Start () {
		
		if(transform.GetComponent(typeof(Utility)))
		{
			this.utilScript=(Utility)transform.GetComponent(typeof(Utility));
			this.ownerUnit=(Unit)utilScript.ownerOb.transform.GetComponent(typeof(Unit));
		}
		
		int lm=0;

		if(affectUnit!=0) lm|=1<<LayerMask.NameToLayer("unit");
		if(affectProj!=0) lm|=1<<LayerMask.NameToLayer("projectile");
		if(affectDebr!=0) lm|=1<<LayerMask.NameToLayer("debris");
		this.layerMask=lm;
	}
	
	// Update is called once per frame
	public virtual void Update () {
		
		if(affectUpdate!=0)
		{
			// loca must be refreshed before AreaEffect, because AffectCollider measures distance
			// and direction from loca while the sphere itself is centred on transform.position.
			loca=transform.position;
			AreaEffect();
		}
	}
	
	public virtual void OnDestroy()
	{
		if(affectDestroy!=0)
		{
			loca=transform.position;
			AreaEffect();
		}
	}
	

	public virtual void AreaEffect()
	{
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, aeRadius,this.layerMask);
		for(int i=0;i<hitColliders.Length;i++) AffectCollider(hitColliders[i]);
	}
	public virtual void AffectCollider(Collider col)
	{
		Unit un=null;
		if(affectUnit!=0) un=(Unit)col.transform.GetComponent(typeof(Unit));
		UtilityProjectile utilproj=null;
		if(affectProj!=0) utilproj=(UtilityProjectile)col.transform.GetComponent(typeof(UtilityProjectile));
		Debris db=null;
		ParticleCollisionDebris parcolldeb=null;
		if(affectDebr!=0) 
		{
			db=(Debris)col.transform.GetComponent(typeof(Debris));
			parcolldeb=(ParticleCollisionDebris)col.transform.GetComponent(typeof(ParticleCollisionDebris));
		}
		
		float distModifier=1;
		// A value of 1 means walls do not matter, so the raycast is skipped. Otherwise a Wall hit
		// within aeRadius on the line to the collider's centre scales every effect by
		// affectThroughWall, and a value of 0 skips the collider entirely, sound included.
		if(affectThroughWall!=1) 
		{
			RaycastHit tRaycastHit=new RaycastHit();
			int ltt=0; ltt|=1<<(LayerMask.NameToLayer("wall")&31);
			if(Physics.Raycast(transform.position,col.transform.position-transform.position,out tRaycastHit,aeRadius,ltt))
				if((Wall)tRaycastHit.collider.transform.GetComponent(typeof(Wall))) 
			{
				distModifier=affectThroughWall;
				if(distModifier==0) return;
			}
		}
		
		// This vector points from the collider toward loca, and the code below negates it, so by
		// default targets are pushed away from the centre. affectForward 1 pushes along this
		// object's forward axis instead, and -1 pulls targets toward the centre.
		Vector3 var_tolocaVec=loca-col.transform.position;
		Vector3 var_dirVec=var_tolocaVec.normalized;
		
		if(affectForward==1) var_dirVec=-transform.forward.normalized;
		if(affectForward==-1) var_dirVec=(-1)*var_dirVec;
		
		Ray ray=new Ray(loca,col.transform.position-loca);
		RaycastHit rhit=new RaycastHit();
		float dmgMeasure=0;
		// Distance is measured to the point where a ray from loca meets the collider's surface,
		// not to its centre. If the ray misses within 1.1 times the radius, the distance counts as
		// 0, which gives full strength.
		if(col.Raycast(ray,out rhit,this.aeRadius*1.1f)) {dmgMeasure=(rhit.point-loca).magnitude;}
		else {dmgMeasure=0;}
		
		float proxMod=1;
		// The effect is full inside aeRadius*proxEffectBase and falls linearly to 0 at aeRadius.
		// Example: radius 10, base 0.5 and distance 7.5 give 1-(7.5-5)/(10-5)=0.5. The negated
		// comparison also clamps negative and NaN results to 0.
		float proxModDist=aeRadius*proxEffectBase;
		if(proxModDist<dmgMeasure)
		{
			proxMod=1-(dmgMeasure-proxModDist)/(aeRadius-proxModDist);
			if(!(proxMod>=0)) proxMod=0;
		}
		
		//find components
		UnitHull unithull=(UnitHull)col.transform.GetComponent(typeof(UnitHull));
		UnitEnergy uen=(UnitEnergy)col.transform.GetComponent(typeof(UnitEnergy));
		UnitMovement umov=(UnitMovement)col.transform.GetComponent(typeof(UnitMovement));
		
		if(aePropulsion!=0)
		{
			// The unit, projectile and debris branches share uimve, so a team filter that zeroes
			// it for a unit also zeroes the debris force on that same collider.
			float uimve=this.aePropulsion;
			if(useProxPropulsion!=0) uimve*=proxMod;
			uimve*=distModifier;
			
			if(umov!=null && affectUnit!=0) //apply impulse instead to all units
			{
				if(affectTeam==0 && un.GetTeamID()==utilScript.teamID) uimve=0;
				if(affectEnemy==0 && un.GetTeamID()!=utilScript.teamID) uimve=0;
				
				float vvx=-var_dirVec.x*uimve;
				float vvz=-var_dirVec.z*uimve;
				if(serverPropOnly==0 || Network.isServer || col.gameObject==MasterUnits.GetMyUnit()
				) //prevent clients for propelling other players predicted objects
				umov.ApplyVelocity(vvx,vvz);
			}
			if(Network.isServer && utilproj!=null && affectProj!=0)
			{
				if(affectTeam==0 && utilproj.utilScript.teamID==utilScript.teamID) uimve=0;
				if(affectEnemy==0 && utilproj.utilScript.teamID!=utilScript.teamID) uimve=0;
				
				float vvx=-var_dirVec.x*uimve;
				float vvz=-var_dirVec.z*uimve;
				if(serverPropOnly==0 || Network.isServer)
				{
					utilproj.ApplyVelocity(vvx,vvz);
					if(this.affectAudio!=null && audProj!=0) {
						AudioSource ausSource=MasterAudio.PlayAt(affectAudio,transform.position,affectAudVolume,1f,144);}
				}
			}
			
			if(affectDebr!=0 && db)
			{

				float dfx=-var_dirVec.x*uimve;
				// Debris also gets a vertical push, at a third of the horizontal strength.
				float dfy=-var_dirVec.y*uimve*0.333f;
				float dfz=-var_dirVec.z*uimve;
				db.ApplyForce(new Vector3(dfx,dfy,dfz));
			}
			if(affectDebr!=0 && parcolldeb)
			{
				float dfx=-var_dirVec.x*uimve;
				float dfy=-var_dirVec.y*uimve*0.333f;
				float dfz=-var_dirVec.z*uimve;
			}
			
		}
		
		// Damage reaches any object with a UnitHull even when affectUnit is 0, but the team checks
		// apply only when a Unit was fetched, which needs affectUnit.
		if(Network.isServer && unithull!=null && this.aeDamage!=0)
		//any object with hull reacts to damage
		{	
			float dmgg=this.aeDamage;
			if(useProxDamage!=0) dmgg*=proxMod;
			dmgg*=distModifier;
			
			if(affectTeam==0 && un!=null && un.GetTeamID()==utilScript.teamID) dmgg=0;
			if(affectEnemy==0 && un!=null && un.GetTeamID()!=utilScript.teamID) dmgg=0;
			unithull.ApplyDamage(dmgg,this.utilScript);
		}
		
		if(Network.isServer && uen!=null && this.aeEnergy!=0 && affectUnit!=0) 
		//apply energy to unit energy components
		//can be used to charge or drain energy
		{
			float en=this.aeEnergy;
			if(affectTeam==0 && un.GetTeamID()==utilScript.teamID) en=0;
			if(affectEnemy==0 && un.GetTeamID()!=utilScript.teamID) en=0;
			uen.ApplyCharge(en);
		}
		if(un!=null && affectAudio!=null && audUnit!=0){
		AudioSource ausSource=MasterAudio.PlayAt(affectAudio,col.transform.position,affectAudVolume,1f,132);
				ausSource.gameObject.name=gameObject.name+"+"+col.transform.gameObject.name+"-UtilAE";}

	}
}
