/*
 * Moves a utility's projectile as a kinematic body stepped by hand, one fixed frame at a time, and
 * resolves what it hits. Init sets the launch velocity. Each FixedUpdate steps with MoveByFrame
 * until projFrameNo reaches MasterTime.frameNo, and CatchUp closes larger gaps. OnTriggerEnter
 * routes units to AffectUnit and walls to AffectWall, both ending in the utility's DestroyMe. On
 * the server, changes to velocity or position go out through ServerRefresh, and clients replay
 * them in RefreshProj by overwriting state and catching up.
 */
using UnityEngine;
using System.Collections.Generic;

public class UtilityProjectile : MonoBehaviour
{
    [HideInInspector]
    public Utility utilScript;
    public float projMass = 1;

    public float projSpeed;
    public float projFriction;
    public float projAccel;
    public float accelLimit;
    public float projDecayDur;

    public float projDamage;
    public float projDamageVamp;
    public float projEner;
    public float projEnerReturn;
    public float projKnockBack;
    public float projKickBack;

    public int projDestroyOnFriendly; //0 = no, 1 = all friendlies, 2 = non-original owner, 3 = original owner only
    /// <summary>
    /// Counts fixed steps during which bouncing is held off; RefreshProj sets it to 3 and each
    /// FixedUpdate lowers it by 1.
    /// </summary>
    [HideInInspector]
    public int bouncedThisFrame;
    
    private float projLifetime = -1; //length of time until the proj destroys itself

    /// <summary>
    /// -1 turns distance tracking off; a value above 0 is the distance after which the body stops
    /// moving.
    /// </summary>
    public float projMaxDisplacement = -1; //distance the proj can travel before forced termination

    public int projDestroyOnWall = 1;
    public int projDestroyOnEnemy = 1;

    public float affectHullLessThan;

    public int projFrameNo;

    [HideInInspector]
    public Vector3 prevStepPos = new Vector3();

    //internal value set by other scripts when spawning projectile, where the firing unit's previous updates.
    public float projVelocityInheritance = 0f;

    public Vector3 projDirection = new Vector3(0, 0, 1);

    public string[] damageTypes;

    [HideInInspector]
    public float vx = 0;
    [HideInInspector]
    public float vz = 0;
    
    [HideInInspector]
    public float ax;
    [HideInInspector]
    public float az;

    [HideInInspector]
    public float lastXPos;
    [HideInInspector]
    public float lastZPos;
    
    public AudioClip impactAudio;
    public float impactVolume = 0.9f;
    public float impactPitch = 1.0f;
    public float impactPitchRand = 1.0f;    
    public int impactLifeEnd;

    public AudioClip fireAudio;
    public float fireVolume = 0.9f;
    public float firePitch = 1.0f;
    public float firePitchRand = 1.0f;

    private float projDisplacement = 0;
    private int isRefreshing;

    [HideInInspector]
    public Rigidbody thisRigid;

    //debug
    [HideInInspector]
    public GameObject debugvar;
    
    [HideInInspector]
    public List<DelegateGameObject> callbacks = new List<DelegateGameObject>();

    /// <summary>
    /// Kinematic and gravity-free because MoveByFrame sets the position directly; clients also
    /// extrapolate the drawn position between steps.
    /// </summary>
    public void Awake()
    {
        thisRigid = gameObject.GetComponent<Rigidbody>();
        if (!thisRigid)
        {
            thisRigid = gameObject.AddComponent<Rigidbody>();
        }
        thisRigid.useGravity = false;       
        if (!MasterConnect.isServer)
        {
            thisRigid.interpolation = RigidbodyInterpolation.Extrapolate;
        }

        thisRigid.isKinematic = true;       

        // When utilScript isn't assigned beforehand, it comes from the same object, and this
        // component registers itself on it as projScript.
        if (!utilScript)
        {
            utilScript = transform.GetComponent<Utility>();
            utilScript.projScript = this;
        }
    }

    /// <summary>
    /// Launch velocity is the owner's initial velocity times projVelocityInheritance, plus
    /// projSpeed along the yaw, with sine for x and cosine for z, so yaw 0 points along +z. Yaw 90,
    /// projSpeed 10, inheritance 0.5 and initvx 2 give vx 11.
    /// </summary>
    public void Init()
    {
        vx = utilScript.initvx * projVelocityInheritance;
        vz = utilScript.initvz * projVelocityInheritance;

        float num = thisRigid.rotation.eulerAngles.y * Mathf.Deg2Rad;
        vx += Mathf.Sin(num) * projSpeed;
        vz += Mathf.Cos(num) * projSpeed;

        thisRigid.velocity = new Vector3(vx, 0.0f, vz);
    }

    public void Start()
    {
        // A projFrameNo below 1 means none was given, so stepping starts from the utility's start
        // frame.
        if (projFrameNo < 1)
        {
            projFrameNo = utilScript.utilStartFrame;
        }        

        PlayFireAudio();

        // Kickback pushes the owner opposite the projectile's facing and is applied only on the
        // server or on the client controlling the owner.
        if (projKickBack != 0 && utilScript.ownerOb != null)
        {
            if (Network.isServer || utilScript.ownerOb.GetComponent<Unit>().IsControlledByMe() > 0)
            {
                float kickX = -Mathf.Sin(transform.eulerAngles.y * Mathf.Deg2Rad);
                float kickZ = -Mathf.Cos(transform.eulerAngles.y * Mathf.Deg2Rad);

                utilScript.ownerOb.GetComponent<UnitMovement>().ApplyForce(new Vector3(kickX * projKickBack, 0, kickZ * projKickBack), Vector3.zero);
            }
        }                
    }

    public void FixedUpdate()
    {        
        if (bouncedThisFrame > 0)
        {
            bouncedThisFrame += -1;
        }

        lastXPos = thisRigid.position.x;
        lastZPos = thisRigid.position.z;

        CatchUp();

        // One regular step per fixed update while the game frame is ahead; if projFrameNo has
        // caught up or run ahead, the body waits.
        if (MasterTime.frameNo > this.projFrameNo)
        {
            MoveByFrame();
        }
        else
        {
            //lagged behind, or predicted ahead - nothing to do.
        }
        thisRigid.velocity = new Vector3(vx, 0.0f, vz);
    }
    
    public void CatchUp()
    {
        //move forward by additional frames if we're behind.
        if (MasterTime.frameNo - 1 > this.projFrameNo)
        {
            // Steps until projFrameNo reaches frameNo - 1, at most 4 steps per call except during
            // a refresh. With frameNo 20 and projFrameNo 10, a normal FixedUpdate steps here to 14
            // and then once more to 15, while a refresh goes straight to 19.
            for (int i = 0; (i < 4 || isRefreshing == 1) && projFrameNo < MasterTime.frameNo - 1; i++)
            {
                MoveByFrame();
            }
        } 
    }

    public void MoveByFrame()
    {
        ax = 0;
        az = 0;

        if (projAccel != 0)
        {
            // Acceleration along the current yaw applies while accelLimit is 0, or while the
            // utility is younger than accelLimit seconds.
            if (accelLimit == 0 || accelLimit > MasterTime.gameTime - utilScript.utilStartTime)
            {
                float num = thisRigid.rotation.eulerAngles.y * Mathf.Deg2Rad;
                ax += Mathf.Sin(num) * projAccel;
                az += Mathf.Cos(num) * projAccel;

                vx += ax * Time.fixedDeltaTime;
                vz += az * Time.fixedDeltaTime;
            }
        }

        // Friction removes a share of velocity each step: friction 2, a step of 0.02 and vx 10
        // leave vx at 9.6.
        vx += (-(vx * projFriction) * Time.fixedDeltaTime);
        vz += (-(vz * projFriction) * Time.fixedDeltaTime);

        float disX = vx * Time.fixedDeltaTime;
        float disZ = vz * Time.fixedDeltaTime;

        // The pre-step position lets ServerRefresh also test relevancy at the start of the step
        // just taken.
        prevStepPos = thisRigid.position;
        // Distance covered while replaying a refresh isn't added.
        if (projMaxDisplacement != -1 && isRefreshing != 1)
        {
            this.projDisplacement += Mathf.Sqrt(disX * disX + disZ * disZ);
        }
        // Past a positive maximum the body stops moving, while velocity keeps changing and
        // projFrameNo still advances.
        if (projMaxDisplacement > 0 && projDisplacement > projMaxDisplacement)
        {
        }
        else
        {
            thisRigid.position = thisRigid.position + new Vector3(disX, 0.0f, disZ);
        }
        projFrameNo += 1;
    }

    public void OnTriggerEnter(Collider collider)
    {
        GameObject gameobjectOther = collider.gameObject;     

        Unit unitHit = gameobjectOther.transform.GetComponent<Unit>(); ;
        if (unitHit != null)
        {
            // An enemy is any unit whose team differs from the utility's; hitting one returns at
            // once and skips the wall check. When projDestroyOnEnemy isn't 1, enemies fall through
            // to the friendly test, which passes for them only if the utility's team is -1.
            if (this.projDestroyOnEnemy == 1)
            {
                if (unitHit.GetTeamID() != this.utilScript.teamID)
                {
                    AffectUnit(gameobjectOther); //hit an enemy: off to its deed in a moment.
                    return;
                }
            }

            if (projDestroyOnFriendly > 0)
            {
                // A utility team of -1 treats every unit as friendly here.
                if (utilScript.teamID == -1 || unitHit.GetTeamID() == this.utilScript.teamID)
                {
                    if (projDestroyOnFriendly == 1 ||
                        (projDestroyOnFriendly == 2 && gameobjectOther.gameObject != utilScript.ownerOb) ||
                        (projDestroyOnFriendly == 3 && gameobjectOther.gameObject == utilScript.ownerOb)
                        )
                    {


                        UnitHull targHull = gameobjectOther.transform.GetComponent<UnitHull>();

                        // 0 means no limit; otherwise a friendly is only affected while its hull
                        // percentage is below this value.
                        if (this.affectHullLessThan == 0 || targHull.GetHullPercent() < this.affectHullLessThan)
                        {
                            AffectUnit(gameobjectOther);
                        }
                    }
                }
            }
        }

        Wall wallHit = gameobjectOther.transform.GetComponent<Wall>();
        // A wall stops the projectile only when projDestroyOnWall is 1 and the wall reports that
        // it affects this utility.
        if (this.projDestroyOnWall == 1 && wallHit != null && wallHit.AffectsUtil(this.utilScript) > 0)
        {
            AffectWall(gameobjectOther); //hit a wall
        }
    }

    public void AffectUnit(GameObject other)
    {
        UnitHull targHull = other.transform.GetComponent<UnitHull>();
        if (targHull != null)
        {
            float real_dmg = projDamage;
            // Resistances stack multiplicatively, "proj" first and then each damage type: 100
            // damage with proj resistance 0.2 and fire 0.5 goes 100, 80, 40.
            real_dmg += -(real_dmg * targHull.GetResistance("proj"));
            for (int i = 0; i < damageTypes.Length; i++)
            {
                real_dmg += -(real_dmg * targHull.GetResistance(damageTypes[i]));
            }

            targHull.ApplyDamage(real_dmg, utilScript);

            // Vamp is a share of the damage actually dealt: vamp 0.25 with 40 dealt gives the
            // owner -10 damage.
            if (projDamageVamp != 0 && this.utilScript.ownerOb != null)
            {
                UnitHull ownerHull = this.utilScript.ownerOb.GetComponent<UnitHull>();
                if (ownerHull != null)
                {
                    ownerHull.ApplyDamage(projDamageVamp * -real_dmg, utilScript); //negative damage: heals the owner.
                }
            }
        }
        if (projEner != 0)
        {
            UnitEnergy targEnergy = other.transform.GetComponent<UnitEnergy>();
            if(targEnergy != null)
            {
                targEnergy.ApplyCharge(projEner);
            }
        }
        if (this.projEnerReturn != 0 && this.utilScript.ownerOb != null)
        {
            UnitEnergy cEnergy = this.utilScript.ownerOb.GetComponent<UnitEnergy>();

            if (cEnergy != null)
            {
                cEnergy.ApplyCharge(this.projEnerReturn);
            }
        }

        UnitMovement targUnitMover = other.transform.GetComponent<UnitMovement>();
        Unit targUnit = other.transform.GetComponent<Unit>();

        if (targUnitMover != null)
        {
            if (this.projKnockBack != 0)
            {
                // Knockback pushes along the projectile's facing and is applied only on the server
                // or on the client controlling the target.
                if (Network.isServer || targUnit.IsControlledByMe() > 0)
                {
                    float fx = Mathf.Sin(thisRigid.rotation.eulerAngles.y * Mathf.Deg2Rad);
                    float fz = Mathf.Cos(thisRigid.rotation.eulerAngles.y * Mathf.Deg2Rad);
                    other.transform.GetComponent<UnitMovement>().ApplyForce(new Vector3(fx * projKnockBack, 0, fz * projKnockBack), Vector3.zero);
                }
            }
        }

        // Null entries are skipped; each callback receives the unit hit after all effects, before
        // the utility is destroyed.
        foreach (DelegateGameObject callback in this.callbacks)
        {
            if (callback == null)
            {
                continue;
            }
            callback(other);
        }
        this.utilScript.DestroyMe("hit");
    }

    public void AffectWall(GameObject other)
    {
        this.utilScript.DestroyMe("hit");
    }

    public int CanAffectEnemy()
    {
        return projDestroyOnEnemy;
    }

    /// <summary>
    /// Force becomes velocity by dividing by projMass, then goes through ApplyVelocity, which
    /// broadcasts by default.
    /// </summary>
    public void ApplyForce(float incfx, float incfz, bool inc_server_refresh = true)
    {        
        ApplyVelocity(incfx / this.projMass, incfz / this.projMass, inc_server_refresh);
    }

    public void ApplyVelocity(float incvx, float incvz)
    {
        this.ApplyVelocity(incvx, incvz, true);
    }
    /// <summary>
    /// Changes add to the current velocity; serverFresh then sends the new state out through
    /// ServerRefresh.
    /// </summary>
    public void ApplyVelocity(float incvx, float incvz, bool serverFresh)
    {
        this.vz = this.vz + incvz;
        this.vx = this.vx + incvx;
        if (serverFresh)
        {
            this.ServerRefresh();
        }
    }

    public void SetPosition(Vector3 inc_pos, bool inc_server_reresh = true)
    {

        thisRigid.position = inc_pos;
        if (inc_server_reresh)
        {
            ServerRefresh();
        }
    }

    public void ServerRefresh()
    {
        if (Network.isServer)
        {

            //only refresh players with this in relevancy
            if (utilScript.lifetime > 0 && utilScript.netRange != -2 && utilScript.netRange != -0)
            {
                // Reached when the utility's lifetime is positive and netRange is neither -2 nor
                // 0; a positive netRange overrides the global relevancy range, and any other case
                // broadcasts to every other peer.
                float activeRange = MasterUnits.relevancyRange;
                if (utilScript.netRange > 0)
                {
                    activeRange = utilScript.netRange;
                }
                // Distances are compared squared: a range of 50 gives 2500, so a player 40 away
                // (1600) gets the refresh.
                float distChecker = activeRange * activeRange;
                List<SubPlayer> actives = MasterPlayers.GetPlayersConnected();
                foreach (SubPlayer aplyr in actives)
                {
                    bool playerRelevant = false;
                    if ((aplyr.position - thisRigid.position).sqrMagnitude < distChecker)
                    { //cur. position is in range, or...
                        playerRelevant = true;
                    }
                    if (!playerRelevant)
                    {
                        if ((aplyr.position - prevStepPos).sqrMagnitude < distChecker)
                        { //prev position is in range, proj goes through this player
                            playerRelevant = true;
                        }
                    }

                    if (playerRelevant)
                    {
                        MasterUtils.thisNetView.RPC("RefreshProj", aplyr.netPlayer, utilScript.GetIDInt(), projFrameNo, thisRigid.position, thisRigid.rotation.eulerAngles.y, new Vector3(vx, 0, vz));
                    }

                }
            }
            else
            {
                MasterUtils.thisNetView.RPC("RefreshProj", RPCMode.Others, utilScript.GetIDInt(), projFrameNo, thisRigid.position, thisRigid.rotation.eulerAngles.y, new Vector3(vx, 0, vz));
            }

        }
    }

    public void RefreshProj(int incFrameNo, Vector3 incPos, float incRot, Vector3 incVelVec)
    {
        if (this.utilScript == null)
        {
            return;
        }

        this.bouncedThisFrame = 3; //when being refreshed, it is quite hectic -- don't bounce.

        // The server's frame, position, yaw and velocity replace local state, then CatchUp replays
        // with no step limit up to frameNo - 1, leaving the last step to the next FixedUpdate.
        projFrameNo = incFrameNo;
        thisRigid.position = incPos;
        thisRigid.rotation = Trans.QuatY(incRot);
        vz = incVelVec.z;
        vx = incVelVec.x;
        // The flag lifts CatchUp's 4-step limit and keeps replayed distance out of
        // projDisplacement.
        isRefreshing = 1;
        CatchUp();
        isRefreshing = 0;
    }

    public float GetApplicableDamage()
    {
        return projDamage;
    }

    public void PlayFireAudio()
    {
        if (fireAudio == null)
        {
            return;
        }

        // Pitch is firePitch times a random factor between 1 and firePitchRand, so the default of
        // 1 gives a fixed pitch.
        AudioSource createdSource = MasterAudio.PlayAt(fireAudio, thisRigid.position, fireVolume, firePitch * Random.Range(1.0f, firePitchRand), 129);
        if (createdSource != null)
        {
            createdSource.gameObject.name = this.utilScript.GetID().ToString() + " -Fire";
        }                       
    }

    public void PlayImpactAudio()
    {
        AudioSource createdSource = MasterAudio.PlayAt(impactAudio, thisRigid.position, impactVolume, impactPitch * Random.Range(1.0f, impactPitchRand), 120);
        if (createdSource != null)
        {
            createdSource.gameObject.name = this.gameObject.name + " -OnDestroy";
        }
    }

    public void OnDisable()
    {                
    }
    public void Destroying(string inc_param)
    {
        thisRigid.velocity = new Vector3(vx, 0.0f, vz);
        // Impact sound plays unless the reason is "silent"; for "fiz" it plays only when
        // impactLifeEnd is above 0, so a "hit" always sounds.
        if (this.impactLifeEnd > 0 ||
            inc_param != "fiz")
        {
            if (inc_param != "silent")
            {
                this.PlayImpactAudio();
            }
        }
    }
}
