/*
 * Moves one networked unit on the XZ plane and keeps its position in step between the server and
 * clients. On the server, and on the owning client, FixedUpdate turns the current input into
 * thrust minus friction and applies it to the Rigidbody. On other clients, OnSerializeNetworkView
 * buffers received snapshots, and CalculateFrameNetworked renders the unit along them: it
 * interpolates at a delayed interpTime and extrapolates when snapshots run out. Separately, the
 * owning client reports its position by RPC, and the server either eases toward it or pushes a
 * correction back with SetClientPos. Impulses, teleports, ownership flags and positions are passed
 * on to lock-mode child units.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitMovement: MonoBehaviour
{

    public Unit unitScript;

    public UnitInput inputScript;
    /// <summary>
    /// Base thrust. GetApplicableThrust combines it as thrustRating * thrustModifier + thrustBonus,
    /// floored at 0, and CalculateFrameLocal divides that by the jointed mass to get an
    /// acceleration.
    /// </summary>
    public float thrustRating = 13.7f;
    public float thrustModifier = 1.0f;
    public float thrustBonus;
    float turnSensitivity = 1.8f;
    /// <summary>
    /// Velocity-proportional drag. Each local frame subtracts v * friction * frictionModifier from
    /// the acceleration, so the top speed is (thrust / mass) * directionRatio / friction; with the
    /// defaults and mass 1 going straight ahead that is 13.7 / 1.7 ≈ 8.06.
    /// </summary>
    public float friction = 1.7f;
    public float frictionModifier = 1f;
    public float bounceRatio = .75f; 
    /// <summary>
    /// Strafe and reverse thrust fractions. PopulateDirectionRatio mixes them into the
    /// eight-direction table.
    /// </summary>
    public float strafeAccRatio = .80f;
    public float reverseAccRatio = .80f;
	
    /// <summary>
    /// Heading offset in degrees for each moveDirection index 0..8, added to the unit's yaw. Index
    /// 0 means no movement, index 1 is straight ahead, and each further index turns 45 degrees to
    /// the right.
    /// </summary>
    public static float[] moveDirectionAngles = new float[]{0f,0f,45f, 90f, 135f, 180f, 225f, 270f, 315f};
    /// <summary>
    /// Thrust fraction per moveDirection index, filled by PopulateDirectionRatio. Being static, the
    /// one table is shared by all units and rewritten by every unit's Start.
    /// </summary>
    public static float[] moveDirectionRatios = new float[9];
    /// <summary>
    /// Forward/back input (serverCurrentVInput) for each moveDirection index; together with the
    /// side input table below it is the inverse of the mapping in CalculateFrameLocal.
    /// </summary>
    public static int[] moveDirectionVInputs = new int[]{0,1,1,0,-1,-1,-1,0,1};
    public static int[] moveDirectionSInputs = new int[]{0,0,1,1,1,0,-1,-1,-1};

    /// <summary>
    /// Filters run in list order by ApplyForce; each receives the force returned by the previous
    /// one together with the hit position.
    /// </summary>
    public List<VectorDelegateVectorVector> forceCallbacks = new List<VectorDelegateVectorVector> ();

	/// <summary>
	/// Current planar velocity. The server and local owner copy it from the Rigidbody each frame;
	/// on other clients it is taken from the newest received state.
	/// </summary>
	public float vx;
    public float vz;
    float ax;
    float az;
    /// <summary>
    /// Index into the direction tables, from 0 to 8; 0 means no thrust input.
    /// </summary>
    public int moveDirection;
    float rotSpeed;
    float yrot;
    public GameObject debugcubeprefab;
    GameObject debugcubeprefab2;

    float clientStateSendRate = .18f;//How frequently does the client send an update of its movement
    EntityState latestClientState = new EntityState();//the latest client state sent by the client
    /// <summary>
    /// Locally applied impulse on a non-owned client unit, held as a velocity and position offset.
    /// CalculateFrameNetworked decays it and CreateActiveState adds it into each new state.
    /// </summary>
    EntityState modState = new EntityState();

    /// <summary>
    /// Newest first, shifted down by one slot whenever a newer snapshot arrives; used to derive
    /// velocities and the average gap and transit time.
    /// </summary>
    public EntityState[] recStates;//A record of the states that have been received from the server
	/// <summary>
	/// Newest first, 18 slots; CalculateFrameNetworked searches it for the pair of states that
	/// bracket interpTime.
	/// </summary>
	public EntityState[] actStates;//The active, interpolated states
	public int isMe;

    EntityState exterpedState = new EntityState();//The extrapolated state.  This is the state that the unit is rendered at on the client

    static float serverOffsetSmoothness = 6.0f;//Just used as a modifier for how quickly the unit is moved to match the server's position
    float serverXOffset;
    float serverZOffset;
    /// <summary>
    /// Fraction of the remaining server offset removed per fixed step, e.g. 0.02 * 6 = 0.12. It is
    /// computed in a static initializer, so Awake recomputes it if the value came out zero or
    /// negative.
    /// </summary>
    static float serverCompPerFrame = Time.fixedDeltaTime * serverOffsetSmoothness;

    static float averageStateGap = 0;//The average amount of time between states
    static double averageStateGapPrev = 0;//The last time that averageStateGap was updated, used to update more regularly
	static float averageTransitTime = 0;//The average amount of time it takes for a state message to get from the server to the client
	
    /// <summary>
    /// Recalculated about every 2 seconds in OnSerializeNetworkView as averageStateGap *
    /// interpStates * timeScale + averageTransitTime, and capped at .45.
    /// </summary>
    static double interpDelay = .001;//How long the client waits from showing a state to compensate for the time it takes to get to the client

    /// <summary>
    /// Static, so every networked unit renders at the same delayed time; it is set at the start of
    /// each CalculateFrameNetworked call.
    /// </summary>
    public static double interpTime;//The time at which states are rendered. There is a buffer beween this and the current gameTime to allow for the time it takes for states to travel
    public double teleportTime;
	
	/// <summary>
	/// Number of average state gaps that interpDelay buffers for.
	/// </summary>
	static float interpStates = 1.41f;

    //Exterpolation is the option of moving a unit forward instead of interpolating when packets are lost

    EntityState interpFromState = new EntityState();
    EntityState interpToState = new EntityState();

    /// <summary>
    /// Extrapolation continues only while the time since its base state is under exterpStates *
    /// averageStateGap; past that the unit holds still.
    /// </summary>
    float exterpStates = 11;
    /// <summary>
    /// At the end of a frame the value can be 0, -1, 1, 3 or 4. The value 2 is always turned into 3
    /// or 4 within the same call.
    /// </summary>
    int isExterpolating = 0;//1 = exterpolating from actStates[0], 2 = exterpolating from exterpProjectState, 3 = interpolation from exterpProjectState, 
    EntityState exterpFromState = new EntityState();
    /// <summary>
    /// Start and end of the blended path from the unit's current position to where the newest state
    /// projects. They are used for state 4 and as the base for state 3.
    /// </summary>
    EntityState exterpProjectFromState = new EntityState();

    EntityState exterpProjectToState = new EntityState();

    Transform thisTransform;
    NetworkView thisNetView;
    Rigidbody thisRigid;

    public ParticleSystem debugPart; //The particle system emitted for various reasons

    public float debugvar;
    public float debugvar11;
    public Vector3 debugvar2;
    public double debugvar3;


    void Awake()
    {
        // Components are cached here because CreateBlankStates reads thisTransform and must run
        // before any state is used.
        thisTransform = transform;
        thisRigid = GetComponent<Rigidbody>();
        thisNetView = GetComponent<NetworkView>();
        CreateBlankStates();
        if(serverCompPerFrame <= 0)
        {
			serverCompPerFrame = Time.fixedDeltaTime * serverOffsetSmoothness;
        }
		inputScript = transform.GetComponent<UnitInput>();
        unitScript = transform.GetComponent<Unit>();
    }

    void Start()
    {
        // Only the locally controlled unit and its lock-mode-1 children are flagged isMe, and that
        // flag switches them to local physics in FixedUpdate.
        if(unitScript.GetID() == MasterUnits.GetMyUnitID())
        {
			SetIsMe(1);
        }
        else
        {
            if(MasterSettings.debugPartEnabled)
            {
				debugPart.gameObject.SetActive(true);
            }
        }
        // Rewrites the shared static ratio table with this unit's strafe and reverse ratios.
        PopulateDirectionRatio();
    }
		
		public void CreateBlankStates()
		{
            // Fills every history slot with the current pose, so interpolation and velocity
            // derivation have valid neighbours before any snapshot arrives.
            recStates = new EntityState[10];
			actStates = new EntityState[ 18];
			
			EntityState baseState = new EntityState();
            baseState.transitTime = .001;
			baseState.position = thisTransform.position;
			baseState.posx = thisTransform.position.x;
			baseState.posz = thisTransform.position.z;
			baseState.rot = thisTransform.rotation.eulerAngles.y;
			
			for(int pop = 0; pop < actStates.Length; pop++)
			{
				actStates[pop] = baseState;
            }
            for (int pop = 0; pop < recStates.Length; pop++)
            {
                recStates[pop] = baseState;
            }
            exterpedState = new EntityState(baseState);
            interpFromState = new EntityState(baseState);
            interpToState = new EntityState(baseState);
            latestClientState = new EntityState(baseState);
            exterpProjectToState = new EntityState(baseState);
            exterpProjectFromState = new EntityState(baseState);
		}

    public void Update()
    {
        // isOnScreen is recorded here and read by CalculateFrameNetworked, which skips smoothing
        // for units off screen.
        if (Viewer.IsPositionOnScreen(transform.position) > 0)
        {
            unitScript.isOnScreen = 1;
        }
        else
        {
            unitScript.isOnScreen = 0;
        }
        if (!MasterConnect.isServer)//This is client code
        {
            if(isMe == 1)//The client is the owner
            {
                // latestClientState.timestamp serves only as a send timer on the owner, so the
                // position is reported at most every .18 s of game time.
                if(latestClientState.timestamp + clientStateSendRate <= MasterTime.gameTime)
                {
                    thisNetView.RPC("SendClientPos", RPCMode.Server, thisRigid.position.x, thisRigid.position.z);
                    latestClientState.timestamp = MasterTime.gameTime;
                }
            }
        }
        if (unitScript.entered_units.Count > 0)
        {
            // Units entered into this one are moved and rotated with it every frame.
            foreach (KeyValuePair<int, GameObject> dictItem in unitScript.entered_units)
            {
                GameObject unitOb = dictItem.Value;
                unitOb.transform.position = transform.position;
                unitOb.transform.rotation = transform.rotation;
            }
        }
    }

    void FixedUpdate()
    {//In here the unit's mass is irrelevant to velocity
        // A free unit is one not entered into another and either without a parent or with a lock
        // mode other than 1 or 2. Non-owned units on a client follow network states; everything
        // else, including the owning client, simulates locally.
        if (unitScript.enteredIn < 0 && (unitScript.parentOb == null || (unitScript.parentLockPos != 1 && unitScript.parentLockPos != 2)))
        {
            if (!Network.isServer && isMe != 1)
            {
                CalculateFrameNetworked();
            }
            else
            {
                CalculateFrameLocal();
            }
        }
        else if(unitScript.parentOb != null && unitScript.parent < 0)
        {
            // Lock mode 2 takes its velocity from the parent's Rigidbody, any other mode from its
            // own. This keeps vx/vz meaningful for GetVelocity and for serialization.
            if(unitScript.parentLockPos == 2 && unitScript.parentRigid != null)
            {
                vx = unitScript.parentRigid.velocity.x;
                vz = unitScript.parentRigid.velocity.z;
            }
            else
            {
                vx = thisRigid.velocity.x;
                vz = thisRigid.velocity.z;
            }

        }
        // Kinematic bodies have their children placed directly each step; dynamic ones only pass
        // their velocity to lock-mode-1 children.
        if (thisRigid.isKinematic)
        {
            SetPositionChildren();
        }
        else
        {
            UpdateChildrenVx();
        }
    }

    public void CalculateFrameLocal()
    {//This is running on the server
        // Lock mode 3 turns the unit's input toward its slot relative to the parent, so it then
        // drives there under normal thrust.
        if(unitScript.parentLockPos == 3 && unitScript.parentRigid != null)
        {
            InputToward(unitScript.parentRigid.position + (unitScript.parentRigid.rotation * unitScript.parentRelPos));
        }
        ax = 0;
        az = 0;
        float moveMultiplier;
        // S input selects left/right and V input selects forward/back. For example V=1 with S=-1
        // gives direction 8, 315 degrees: forward-left.
        int fbtemp = (int) inputScript.serverCurrentSInput;
        int lrtemp = (int) inputScript.serverCurrentVInput;
        moveDirection = 0;

        if (fbtemp != 0 || lrtemp != 0)
        {
            moveMultiplier = 1;
            
		    // Thrust is turned into an acceleration here and multiplied back by the mass in
		    // AddForce, so heavier jointed units accelerate more slowly.
		    float appliedThrust = GetApplicableThrust() / unitScript.GetMassJointed();

		    if(lrtemp >= 1)
		    {
			    if(fbtemp == 0){      moveDirection = 1; }
			    if(fbtemp == 1){      moveDirection = 2; }
			    if(fbtemp == -1){     moveDirection = 8; }
		    }
		    if(lrtemp <= -1)
		    {
			    if(fbtemp == 0){      moveDirection = 5; }
			    if(fbtemp == 1){      moveDirection = 4; }
			    if(fbtemp == -1){     moveDirection = 6; }
		    }
		
		    if(lrtemp == 0)
		    {
			    if(fbtemp == 1){      moveDirection = 3; }
			    if(fbtemp == -1){     moveDirection = 7; }
		    } 
		    // With the defaults, a front diagonal uses (0.8 + 1) / 2 = 0.9 of full thrust. Because
		    // sin feeds x and cos feeds z, yaw 0 with direction 1 pushes along +z.
		    moveMultiplier *= GetMoveDirectionRatio(moveDirection);
		    float moveRad = (thisRigid.rotation.eulerAngles.y + moveDirectionAngles[moveDirection]) * Mathf.Deg2Rad;//Calculated in case its something else
		    az = Mathf.Cos(moveRad) * appliedThrust * moveMultiplier;
		    ax = Mathf.Sin(moveRad) * appliedThrust * moveMultiplier;
        }
        else
        {
            // With no input and no motion, the frame ends here, before friction, the vx/vz refresh
            // and ServerCompensate.
            if (thisRigid.velocity == Vector3.zero)
            {
                return;
            }
        }
        float appliedFriction = GetApplicableFriction();
        ax += -(thisRigid.velocity.x * appliedFriction);
        az += -(thisRigid.velocity.z * appliedFriction);
        // Tiny net accelerations, below .004 summed over both axes, are not applied.
        if(Mathf.Abs(ax) + Mathf.Abs(az) > .004f)
        {
            thisRigid.AddForce (ax * unitScript.GetMassJointed(), 0, az * unitScript.GetMassJointed(), ForceMode.Force);
        }


        vx = thisRigid.velocity.x;
        vz = thisRigid.velocity.z;

        if (unitScript.GetControllerPlayerID() > 0)
        {
            // Only units controlled by a player have a client-reported offset to ease out.
            ServerCompensate();
        }
    }

    public void CalculateFrameNetworked()
    {//This is running on the client

        //In here perform any repetitive calculations that have to be done while waiting for the server to update.
        //Modify velocities so that it creates an averaged movement over time
        if(Mathf.Abs(modState.posx) > .01f || Mathf.Abs(modState.posz) > .01f || Mathf.Abs(modState.vz) > .01f || Mathf.Abs(modState.vx) > .01f)
        {
            // With a 0.02 s step this is 0.142 of the position offset removed per step; the
            // velocity part decays by 0.2 + 2 * friction * 0.02 = 0.268 at default friction. Once
            // every component is below .01, all four are zeroed.
            float moveModifier = Mathf.Min(7.1f * Time.fixedDeltaTime, .2f);

            float velModifier = Mathf.Min(10 * Time.fixedDeltaTime, .2f);
            velModifier += 2f * GetApplicableFriction() * Time.fixedDeltaTime;
            modState.vx += -modState.vx * velModifier;
            modState.vz += -modState.vz * velModifier;
			
            modState.posx += .62f * modState.vx * Time.fixedDeltaTime;
            modState.posz += .62f * modState.vz * Time.fixedDeltaTime;
			
            modState.posx += -modState.posx * moveModifier;
            modState.posz += -modState.posz * moveModifier;
        } else {
            modState.vx = 0;
            modState.vz = 0;
            modState.posx = 0;
            modState.posz = 0;
        }
        // Rendering lags game time by interpDelay, so normally at least one received state lies
        // ahead of interpTime.
        interpTime = MasterTime.gameTime - interpDelay;

        if (IsOnScreen() == 0)
        {
            // Off-screen units skip smoothing and snap to the newest state only when more than 1
            // unit away from it.
            if((actStates[0].position - thisRigid.position).sqrMagnitude > 1)//If its off screen still update its position just in case
            {
                thisRigid.position = actStates[0].position;
            }
            return; //If its not on screen keep the latest state
        }
		
		if(actStates[1].timestamp > 2.0f)//If there aren't actStates created yet don't check it
		{
		//Compare the first two blank states, if they're over a certain distance teleport them
			if((actStates[0].position - actStates[1].position).sqrMagnitude > 24 && (actStates[1].vx * actStates[1].vx + actStates[1].vz * actStates[1].vz) < 1000) {
				EntityState desState = actStates[0];
                ClearActiveStates();
				actStates[0] = desState;
                TeleportTo(new Vector3(actStates[0].posx, thisRigid.position.y, actStates[0].posz));
                return;
			}
		}
        Vector3 interpolatedPos = thisRigid.position;
        moveDirection = actStates[0].moveDirection;

       //Find the states that lie on either side of interpTime
        if(actStates[0].timestamp > interpTime && actStates[1].timestamp > .1f)
        {
            if (isExterpolating >= 1)
            {//A state came in before the current most immediate state was done being exterpolated
             //Create a stopping place on the exterpolated path
                exterpedState.timestamp = interpTime - Time.fixedDeltaTime;
                 exterpedState.posx = thisRigid.position.x;
                exterpedState.posz = thisRigid.position.z;
                exterpedState.rot = thisRigid.rotation.eulerAngles.y;
            }
			//Find the states that lie on either side of the interpTIme
			for(int st = 0; st < actStates.Length; st++)
			{
				// The loop starts at 0, but actStates[0] is newer than interpTime in this branch,
				// so the first test fails there and actStates[-1] is never read. If no slot
				// brackets interpTime, the previous from/to pair is reused.
				if(actStates[st].timestamp <= interpTime && actStates[st - 1].timestamp >= interpTime)
				{
                    if (isExterpolating > 0)
                    {
                        // Blending from the current position rather than from the older buffered
                        // state avoids a jump when leaving extrapolation.
                        interpFromState = exterpedState;
                        isExterpolating = -1;
                    }
                    else
                    {
                        interpFromState = actStates[st];
                        isExterpolating = 0;
                    }
					interpToState = actStates[Mathf.Max(st - 1, 0)];
					break;
				}
			}
			double diff = interpToState.timestamp - interpFromState.timestamp;		
			// Fraction of the way from one state to the next. For states at 10.0 and 10.1 with
			// interpTime 10.04 it is 0.4; Vector3.Lerp clamps it to 0..1.
			double interp = (interpTime - interpFromState.timestamp) / diff;
            Vector3 projectedPos = Vector3.Lerp(new Vector3(interpFromState.posx, thisRigid.position.y, interpFromState.posz), new Vector3(interpToState.posx, thisRigid.position.y, interpToState.posz), (float)interp);
            interpolatedPos = projectedPos;
        } 
        else
        {
            // A newer state arrived but is still older than interpTime. The path is re-projected
            // from the current position to where that state's velocity and acceleration carry it
            // by now.
            if(isExterpolating > 0 && exterpFromState.timestamp != actStates[0].timestamp)
            {//This is from the current actState
                exterpFromState = actStates[0];
                exterpProjectFromState.posx = thisRigid.position.x;
                exterpProjectFromState.posz = thisRigid.position.z;
                exterpProjectFromState.position = thisRigid.position;
                exterpProjectFromState.timestamp = interpTime;

                // projectedTime is the age of the newest state. The projected end is stamped that
                // far beyond the state's own time, giving a blend window about as long as the
                // state's age.
                double projectedTime = interpTime - actStates[0].timestamp;
                exterpProjectToState = actStates[0];
                exterpProjectToState.timestamp += projectedTime;
                float timeFraction = Mathf.Min((float)projectedTime, .05f);
                exterpProjectToState.posx = (float) (exterpFromState.posx + ((exterpFromState.vx + exterpFromState.ax * timeFraction) * projectedTime));
                exterpProjectToState.posz = (float) (exterpFromState.posz + ((exterpFromState.vz + exterpFromState.az * timeFraction) * projectedTime));
                isExterpolating = 2;
            }else{
                exterpFromState = actStates[0];
            }
        
            // State 4 means moving along the blend toward the projected point until interpTime
            // reaches its end.
            if(isExterpolating >= 2 && interpTime < exterpProjectToState.timestamp)
            {//Interpolatite from exterpFromState to exterpProjectState
                isExterpolating = 4;
				double diff2 = exterpProjectToState.timestamp - exterpProjectFromState.timestamp;
                float interpolateTime = 0;
                interpolateTime = (float)((interpTime - exterpProjectFromState.timestamp) / diff2);
                Vector3 interpolateFPos = Vector3.Lerp(new Vector3(exterpProjectFromState.posx, thisRigid.position.y, exterpProjectFromState.posz), new Vector3(exterpProjectToState.posx, thisRigid.position.y, exterpProjectToState.posz), (float)interpolateTime);
                interpolatedPos = interpolateFPos;
            } else {
                // "Exterpolate"
                EntityState tempState;
                if (isExterpolating > 1)
                {//This is the thirdw hen the interpTime has passed the exterp, so now always use exterpFrom as a base
                    tempState = exterpProjectToState;
                    isExterpolating = 3;
                } else {
                    isExterpolating = 1;
                    tempState = exterpFromState;
                }

                
                // Dead reckoning: position + (v + a * min(dt, .05)) * dt. For v = 5, a = 2 and dt
                // = 0.1 this gives 0.51 units of travel.
                double diff = (interpTime - tempState.timestamp);
				float timeFraction = Mathf.Min((float)diff, .05f);
                float nx = (float) (tempState.posx + ((tempState.vx + tempState.ax * timeFraction) * diff));
                float nz = (float) (tempState.posz + ((tempState.vz + tempState.az * timeFraction) * diff));
				
				// Past 11 average state gaps the unit stays where it is, because interpolatedPos
				// keeps the current Rigidbody position.
				if(diff < exterpStates * averageStateGap)
				{
					interpolatedPos = new Vector3(nx, thisRigid.position.y, nz);
					exterpedState.timestamp = interpTime;
				}
            }
        }
        //0 = no experpolation
        //-1 = stop exterpolating
        //1 = experpolating
        //2 = next
        //3 = next interp fine

		
		float debugdistance = (thisRigid.position - interpolatedPos).sqrMagnitude;
		if(debugdistance>.0000001f )
		{
			// A squared distance of 65 is just over 8 units. Larger corrections snap to the newest
			// received state rather than to the computed point.
			if(debugdistance > 65f) //8 units
			{//Something went horribly wrong, teleport.
				TeleportTo(new Vector3(actStates[0].posx, thisRigid.position.y, actStates[0].posz));
			} 
			else 
			{
				// On a client, SetPosition also zeroes the Rigidbody velocity, so physics does not
				// move the unit between these placements.
				SetPosition(interpolatedPos);
			}
				
            if(MasterSettings.debugPartEnabled)
            {
                // Debug colours: green means interpolating, blue blending out of extrapolation,
                // red extrapolating from the newest state, yellow extrapolating from the
                // projection, and magenta blending toward the projection.
                if(isExterpolating == 0)
                {
					debugPart.startColor = Color.green;
                }
                if(isExterpolating == -1)
                {
					debugPart.startColor = Color.blue;
                }
                if(isExterpolating == 1)
                {
					debugPart.startColor = Color.red;
                }
                if(isExterpolating == 3)
                {
					debugPart.startColor = Color.yellow;
                }
                if(isExterpolating == 4)
                {
					debugPart.startColor = Color.magenta;
                }
                debugPart.Emit(1);
            }
		}
    }

    public void UpdateChildrenVx()
    {
        // Pushes this unit's velocity to lock-mode-1 children, so their own vx/vz match the
        // parent.
        foreach (KeyValuePair<int, GameObject> dictItem in unitScript.children)
        {
            Unit childUnit = MasterUnits.GetUnit (dictItem.Key);
            if (childUnit != null && childUnit.parentLockPos == 1)
            {
                childUnit.movementScript.vx = vx;
                childUnit.movementScript.vz = vz;
            }
        }
    }

    public bool ServerCompensate()
    {//Compensate slowly over time for the slight offset on the client
        // Offsets below .02 summed over both axes count as settled.
        if(Mathf.Abs(serverXOffset) + Mathf.Abs(serverZOffset) < .02f)
		{
			return false;
		}
		debugPart.startColor = Color.red;
        
		// A fixed share of what remains is removed each step, so the offset decays geometrically.
		// For an offset of 1 and a share of 0.12 it moves 0.12, then 0.1056, and so on.
		float incX = serverXOffset * serverCompPerFrame;
		float incZ = serverZOffset * serverCompPerFrame;

        serverXOffset += -incX;
		serverZOffset += -incZ;

        // The offset is the server position minus the client position, so subtracting the
        // increment moves the server body toward where the client reported.
        Vector3 newFutPos = new Vector3(thisTransform.position.x - incX, thisTransform.position.y, thisTransform.position.z - incZ);
        thisRigid.MovePosition(newFutPos);
        return true;
    }

    [RPC]
    public void SendClientPos(float xcord, float zcord, NetworkMessageInfo info)
    {
        // Position reports are accepted only from the network player currently controlling this
        // unit.
        if (unitScript.GetControllerPlayerID() <= 0 || info.sender != unitScript.GetControllerPlayer().netPlayer)
        {
            return;
        }
		// One-way delay, capped at .07 s, used to lead the reported position along the server-side
		// velocity at a .38 weight. For example, lag .05 with vx 8 adds 0.152.
		float lag = (float)(Network.time - info.timestamp);
		if(lag > .07f)
		{
			lag = .07f;
		}

		xcord += (lag) * vx * .38f;
		zcord += (lag) * vz * .38f;

        float tempXOffset = thisRigid.position.x - xcord;
        float tempZOffset = thisRigid.position.z - zcord;

        latestClientState.posx = xcord;
        latestClientState.posz = zcord;

        // A difference of more than 3.33 units, summed over both axes, is not eased. The server
        // drops the offset and sends its own position back to the owner instead.
        if (Mathf.Abs(tempXOffset) + Mathf.Abs(tempZOffset) > 3.33f)
        {
            serverZOffset = 0;
            serverXOffset = 0;
            ServerUpdateClient();
        }
        else
        {
            serverXOffset = tempXOffset;
            serverZOffset = tempZOffset;
        }
		
    }

    [RPC]
    public void SetClientPos(float xcord, float zcord, float incvx, float incvz, NetworkMessageInfo info)
    {
        // Capped at .06 s. The server position is then led along its velocity at a .62 weight,
        // matching the factor used for impulses on clients.
        float timeSinceSent = (float)(Network.time - info.timestamp);

        if(timeSinceSent > .06f)
        {
            timeSinceSent = .06f;
        }

        //Also add linearly for the smaller moveUpdateRate
        Vector3 desPos = new Vector3(xcord + (incvx * timeSinceSent * .62f), thisTransform.position.y, zcord + (incvz * timeSinceSent * .62f));

        float distanceBetPos = (desPos - thisRigid.position).sqrMagnitude;
		// The owner is moved only when more than .5 units off (squared .25), but it always takes
		// the server velocity.
		if(distanceBetPos > .25f)
		{
            TeleportTo(desPos);
        }
        SetVelocity(new Vector3(incvx, 0, incvz));
    }

    public void ServerUpdateClient()
    {
        if(unitScript.GetControllerPlayerID() > 0)
        {
            // Sent only to the controlling player's connection; it runs SetClientPos there.
            thisNetView.RPC("SetClientPos", unitScript.GetControllerPlayer().netPlayer, thisRigid.position.x, thisRigid.position.z, vx, vz);
        }
    }

    public void SetPosition(Vector3 inc_pos)
    {
        // Children follow immediately. On a client the velocity is zeroed, so rendered units move
        // only by direct placement.
        thisRigid.position = inc_pos;
        SetPositionChildren();
        if (!MasterConnect.isServer)
        {
            thisRigid.velocity = Vector3.zero;
        }
    }

    public void SetPositionChildren()
    {
        foreach (KeyValuePair<int, GameObject> dictItem in unitScript.children)
        {
            Unit childUnit = MasterUnits.GetUnit(dictItem.Key);
            // Only lock mode 1 children follow the parent's position and rotation here; ids with
            // no registered unit are skipped.
            if (childUnit != null && childUnit.parentLockPos == 1)
            {
                childUnit.movementScript.SetPosition(thisRigid.position + (thisRigid.rotation * childUnit.parentRelPos));
            }
        }
    }

    public void SetPositionChildrenReset()
    {
        // Walks the whole child tree regardless of lock mode, but repositions only children whose
        // lock mode is above 0; TeleportTo uses it to carry attached units along.
        foreach (KeyValuePair<int, GameObject> dictItem in unitScript.children)
        {
            Unit childUnit = MasterUnits.GetUnit(dictItem.Key);
            if (childUnit)
            {
                if (childUnit.parentLockPos > 0)
                {
                    childUnit.movementScript.SetPosition(thisRigid.position + (thisRigid.rotation * childUnit.parentRelPos));
                }
                childUnit.movementScript.SetPositionChildrenReset();
            }
        }
    }
	
	/// <summary>
	/// Only position, direction and yaw go over the wire. On receipt, velocity and acceleration are
	/// rebuilt locally.
	/// </summary>
	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		float posX = transform.position.x;
		float posZ = transform.position.z;
		float veloX = vx;
		float veloZ = vz;
		float thrX = ax;
		float thrZ = az;
        int moveDir = moveDirection;
		float rot = transform.rotation.eulerAngles.y;
		float timeStamp = (float)MasterTime.gameTime;

        if (stream.isWriting)
        {
			stream.Serialize(ref posX);
			stream.Serialize(ref posZ);
            stream.Serialize(ref moveDir);
            stream.Serialize(ref rot);
		}
		else
		{
			stream.Serialize(ref posX);
			stream.Serialize(ref posZ);
            stream.Serialize(ref moveDir);
            stream.Serialize(ref rot);

            // Out-of-range directions from the stream are turned into 0 before they index the
            // direction tables.
            if (moveDir < 0 || moveDir >= moveDirectionAngles.Length || moveDir >= moveDirectionRatios.Length)
            {
                moveDir = 0;
            }
	
			EntityState temp = new EntityState();
            temp.transitTime = Network.time - info.timestamp;
            // The send time is converted to game time by removing the scaled transit delay, so
            // states are ordered by when the server produced them.
            temp.timestamp = MasterTime.gameTime - temp.transitTime * MasterTime.timeScale;
            temp.posx = posX;
            temp.posz = posZ;
            temp.position.x = posX;
            temp.position.z = posZ;
            temp.rot = rot;

			// This falls back to the receiver's own vx/vz. A velocity is derived from the previous
			// snapshot only when the gap is between 0 and 1 s; for example, 0.5 units over 0.1 s
			// gives 5.
			temp.vx = veloX;
			temp.vz = veloZ;
            double diff = temp.timestamp - recStates[0].timestamp;//Calculate vx and vz manually just in case
            if (diff < 1 && diff > 0)
            {
                temp.vx = (temp.posx - recStates[0].posx) / (float) (diff);
                temp.vz = (temp.posz - recStates[0].posz) / (float) (diff);
            }
            temp.moveDirection = moveDir;
            
            // Acceleration is rebuilt from the direction, this unit's thrust and friction, and the
            // derived velocity. Extrapolation feeds it in, capped at .05 s.
            if (temp.moveDirection != 0)
            {
				float moveRad = GetMoveDirectionAngle(temp.moveDirection, temp.rot) * Mathf.Deg2Rad;//Calculated in case its something else
		        temp.ax = Mathf.Sin(moveRad) * GetMoveDirectionRatio(temp.moveDirection) * GetApplicableThrust();
		        temp.az = Mathf.Cos(moveRad) * GetMoveDirectionRatio(temp.moveDirection) * GetApplicableThrust();
                temp.ax += -(temp.vx * GetApplicableFriction());
                temp.az += -(temp.vz * GetApplicableFriction());
            }

            if (!unitScript)
            {//On client might get this update before its created
                return;
            }

            double totalGap = 0;
            double totalTransit = 0;
            
            // Only newer snapshots enter the history. While shifting, the gaps between the ten
            // slots (nine of them) are summed, and so are the transit times of slots 1 to 9.
            if(temp.timestamp > recStates[0].timestamp)
			{
                for (int st = recStates.Length - 1; st >= 1; st--)
                {
                    totalGap -= recStates[st].timestamp - recStates[st - 1].timestamp;
                    totalTransit += recStates[st].transitTime;

					recStates[st] = recStates[st-1];
				}
				recStates[0] = temp;
			}
			
			// The snapshot is also offered to the active buffer, which applies its own newer-than
			// check.
			CreateActiveState(temp);
			
			
			// About every 2 s of real time, the statics are refreshed from the locally owned
			// unit's stream, or from any stream when no own unit exists.
			if(averageStateGapPrev < MasterTime.realTime - 2)
			{//Update interpDelay (and averageStateGap) every time interval
                if(isMe > 0 || MasterUnits.GetMyUnit() == null)
                {
					averageStateGapPrev = MasterTime.realTime;
                    // Both totals are divided by 10, the slot count. When this snapshot was not
                    // newer, the totals are zero.
                    averageStateGap = (float) (totalGap / recStates.Length);
                    averageTransitTime = (float)(totalTransit / recStates.Length);
                    MasterConnect.clientLatency = averageTransitTime;
					
					// For example, a gap of .1 with timeScale 1 and transit .05 gives .1 * 1.41 +
					// .05 = .191. A change of .01 or less is ignored.
					double newInterpDelay = averageStateGap * interpStates * MasterTime.timeScale + averageTransitTime;
					
					if(newInterpDelay > .01 && Mathf.Abs((float)(newInterpDelay - interpDelay)) > .01f)
					{
						interpDelay = newInterpDelay;
						if (interpDelay > .5)
						{
							interpDelay = .45; //The "stop everything and fix the network gap was starting to become annoying
						}
					}
                }
			}
		}
	}

    public void CreateActiveState(EntityState incState)
    {//Create an active state based on what's in recActState
        //Only create it if its newer than the newest state
        if (incState.timestamp > actStates[0].timestamp)
        {
            // The height comes from the current Rigidbody so interpolation stays on the unit's
            // plane. The local impulse offset is then added into the state before it is stored.
            incState.position = new Vector3(incState.posx, thisRigid.position.y, incState.posz);
            for (int st = actStates.Length - 1; st >= 1; st--)
            {
                actStates[st] = actStates[st - 1];
            }
            incState.vx += modState.vx;
            incState.vz += modState.vz;
            incState.posx += modState.posx;
            incState.posz += modState.posz;
            actStates[0] = incState;
            // Only non-owned units on a client take their velocity from received states.
            if (Network.isClient && isMe != 1)
            {
                vx = incState.vx;
                vz = incState.vz;
            }
        }
        else if (actStates[0].timestamp > MasterTime.gameTime + 5)
        {
            actStates[0].timestamp = MasterTime.gameTime;
        }
    }
    public void ClearActiveStates()
    {
        // Every slot is filled with the current pose, which the networked teleport path relies on
        // to restart interpolation from scratch.
        actStates = new EntityState[18];

        EntityState baseState = new EntityState();
        baseState.transitTime = .001;
        baseState.position = thisTransform.position;
        baseState.posx = thisTransform.position.x;
        baseState.posz = thisTransform.position.z;
        baseState.rot = thisTransform.rotation.eulerAngles.y;

        for (int pop = 0; pop < actStates.Length; pop++)//Create an empty actState to point back to
        {
            actStates[pop] = baseState;
        }
    }

    public void ApplyVelocity(Vector3 incvec)
    {
        ApplyVelocity(incvec.x, incvec.z);
    }
    public void ApplyVelocity(float incvx, float incvz)
    {
        // On a non-owned client unit the impulse is recorded at 62% strength in modState, because
        // the Rigidbody is positioned directly there. CalculateFrameNetworked decays it and
        // CreateActiveState adds it into incoming states.
        if (Network.isClient && isMe != 1)
        {
            modState.vx += incvx * .62f;
            modState.vz += incvz * .62f;
            modState.timestamp = MasterTime.gameTime;
            vx = modState.vx + actStates[0].vx;//Legacy, this isn't used on client anymore
            vz = modState.vz + actStates[0].vz;
        }
        else
        {
            // Elsewhere the impulse changes the body's velocity directly and is mirrored into
            // vx/vz.
            thisRigid.AddForce(incvx, 0, incvz, ForceMode.VelocityChange);
            vx = incvx + vx;
            vz = incvz + vz;
        }
    }

    public void ApplyForce(Vector3 inc_force, Vector3 inc_pos = new Vector3())
    {//Calling this is perferred as opposed to calling AddForce() on this unit's rigidbody. It will also affect any units that are stuck to this in its children object.
        foreach (VectorDelegateVectorVector del in forceCallbacks)
        {
            // Each callback may rewrite the force, and the final result is turned into a velocity
            // change. For example, a force of (10,0,0) on a jointed mass of 2 becomes 5 on x.
            inc_force = del(inc_force, inc_pos);
        }
        ApplyVelocity(inc_force / unitScript.GetMassJointed());
    }

    public void ApplyThrustModifier(float incMod)
    {//Speeds up the time it takes to accelerate
        // A zero is ignored, so unapplying zero never divides by zero. Modifiers multiply:
        // applying 1.5 twice gives 2.25, and unapplying 1.5 gives 1.5.
        if(incMod == 0)
        {
            return;
        }
        thrustModifier = incMod * thrustModifier;
    }

    public void UnapplyThrustModifier(float incMod)
    {//Reverses what ApplyThrustmodifer does
        if(incMod == 0)
        {
            return;
        }
        thrustModifier = thrustModifier / incMod;
    }

    public void ApplyThrustBonus(float incBonus)
    {
        thrustBonus += incBonus;
    }

    public void ApplyFrictionModifier(float incMod)
    {//Whereas Thrust makes it go fasterance use Friction to make it go slower.
        // Multiplicative like the thrust modifier; UnapplyFrictionModifier with the same value
        // divides it back out.
        frictionModifier = incMod * frictionModifier;
    }

    public void UnapplyFrictionModifier(float incMod)
    {
        frictionModifier = frictionModifier / incMod;
    }

    public void TeleportTo(Vector3 inc_vec)
    {
        // Only a unit without a parent, or with lock mode below 1, moves itself. An attached unit
        // asks its parent to teleport, and the parent carries the tree.
        if((unitScript.parent < 0 || unitScript.parentLockPos < 1) && thisRigid != null)
        {//Teleporting users on client seemed to cause some buggyness so I disabled collision as well
         //Since unit is not a rigidbody when on a client this should theoretically mean that every unit can just be teleported normally by setting its transform position
            bool previousCollision = thisRigid.detectCollisions;
            // Collisions and velocity are saved first because SetPosition may zero the velocity on
            // clients. Collisions are switched back on only if they were on before.
            Vector3 prevvec = GetVelocity();
            
            unitScript.DisableCollisions();
            unitScript.EnableKinematicParent();
            SetPosition(inc_vec);
            SetPositionChildrenReset();

            if (previousCollision)
            {
                unitScript.EnableCollisions();
            }

            unitScript.DisableKinematicParent();
            SetVelocity(prevvec);
        }
        else
        {
            if (unitScript.parentScript != null)
            {
                unitScript.GetParent().movementScript.TeleportTo(inc_vec);
            }
        }

        // On the server the controller's position and relevancy follow the teleport, and the owner
        // is sent the new position.
        if (Network.isServer && unitScript.GetControllerPlayerID() > 0)
        {
            unitScript.GetControllerPlayer().position = inc_vec;
            unitScript.GetControllerPlayer().CheckUnitsRelavancy();

            ServerUpdateClient();
        }
		//If this is the unit's current controller update its relavancy for the new position
	}

    public int IsDestinationWarpable(Vector3 inc_vec)
    {
        //Check for team 0 walls

		inc_vec.y = 10;
        // Checks are made at height 10 and in order: blocking wall (0), enemy-team utility within
        // 4.5 (2), enemy unit within 3.5 (3), otherwise 1. Team 0 utilities and units never block.
        Collider[] wallHits = Physics.OverlapSphere(inc_vec, unitScript.colliderRadius * 1.3f, MasterGame.GetLayerMask("wall"));

        foreach(Collider tempHit in wallHits)
        {
            Wall wallScript = tempHit.gameObject.GetComponent<Wall>();
            if(wallScript != null && wallScript.affUnit > 0)
            {
                return 0;
            }
        }
        //Check for team utilities
        Collider[] utilHits = Physics.OverlapSphere(inc_vec, 4.5f, MasterGame.GetLayerMask("util"));

        foreach(Collider tempHit in utilHits)
        {
            Utility utilScript = tempHit.gameObject.GetComponent<Utility>();

            if (utilScript != null && utilScript.teamID > 0 && utilScript.teamID != unitScript.teamID)
            {
                return 2;
            }
        }
        //Check for enemy (or Neutral) units
        Collider[] unitHits = Physics.OverlapSphere(inc_vec, 3.5f, MasterGame.GetLayerMask("unit"));
        foreach (Collider tempHit in unitHits)
        {
            Unit hitUnit = tempHit.gameObject.GetComponent<Unit>();
            if (hitUnit != null && hitUnit.teamID > 0 && (hitUnit.teamID != unitScript.teamID))
            {
                return 3;
            }
        }

        return 1;
    }
    public static int CheckWarpableDestination(Vector3 inc_pos, int inc_team = -2, float inc_col_radius = 2)
    {
        inc_pos.y = 10;

        //Check for no team 0 Walls
        Collider[] wallHits = Physics.OverlapSphere(inc_pos, inc_col_radius * 1.5f, MasterGame.GetLayerMask("wall"));

        foreach (Collider tempHit in wallHits)
        {
            Wall wallScript = tempHit.gameObject.GetComponent<Wall>();
            if (wallScript != null)
            {
                // Walls with affUnit 1 block everyone; affUnit 2 blocks only when inc_team equals
                // the wall's team.
                if (wallScript.affUnit == 1 || (wallScript.affUnit == 2 && inc_team == wallScript.team))
                {
                    return 0;
                }
            }
        }
        //Check for any utulties
        Collider[] utilHits = Physics.OverlapSphere(inc_pos, inc_col_radius * 2, MasterGame.GetLayerMask("util"));
        foreach (Collider tempHit in utilHits)
        {
            Utility utilScript = tempHit.gameObject.GetComponent<Utility>();
			UtilityProjectile utilProjScript = tempHit.gameObject.GetComponent<UtilityProjectile>();
            // Only utilities that also have a UtilityProjectile count. With the default inc_team
            // of -2, any team above 0 blocks.
            if (utilProjScript != null && utilScript.teamID > 0)
            {
                if (inc_team == -2 || utilScript.teamID != inc_team)
                {
                    return 2;
                }
            }
        }
        //Check for any enemy units
        Collider[] unitHits = Physics.OverlapSphere(inc_pos, inc_col_radius * 2, MasterGame.GetLayerMask("unit"));
        foreach (Collider tempHit in unitHits)
        {
            Unit unitScript = tempHit.gameObject.GetComponent<Unit>();
            if (unitScript != null && unitScript.teamID > 0 && unitScript.teamID != inc_team)
            {
                return 3;
            }
        }
        return 1;
    }
    public static Vector3 GetWarpableDestination(Vector3 inc_pos, int inc_team = -2, float inc_radius = 6, float inc_col_radius = 1.5f)
    {
        int attempts = 0;
        Vector3 best_vec = inc_pos;
        // Samples at most 12 points, each offset by up to ±inc_radius on x and z from the last
        // accepted one. Finding status 1 sets attempts to 1, which ends the loop.
        while(attempts < 1 && attempts > -12)
        {
            attempts--;
            //Attempt to find a position that is closer than the distance of the origional position
            Vector3 random_vec = best_vec + new Vector3(Random.Range(-inc_radius, inc_radius), 0, Random.Range(-inc_radius, inc_radius));
            int WarpableStatus = CheckWarpableDestination(random_vec, inc_team, inc_col_radius);
			if(WarpableStatus <= attempts)
			{
				continue;
			}
            best_vec = random_vec;
            if(WarpableStatus == 1)
            {
                attempts = 1;
            }
        }
		return best_vec;
	}

    public Vector3 GetVelocity()
    {
        if (MasterConnect.isServer) { return new Vector3(vx, 0, vz); }
        // On a client the decaying local impulse is included, so callers see the velocity the unit
        // is visibly moving with.
        return new Vector3(vx + modState.vx, 0, vz + modState.vz);
    }
    public void SetVelocity(Vector3 inc_vec)
    {
        vx = inc_vec.x;
        vz = inc_vec.z;
        // Only the impulse velocity is cleared; any pending position offset in modState keeps
        // decaying.
        modState.vx = 0;
        modState.vz = 0;
        thisRigid.velocity = inc_vec;
    }
    public int GetMoveDirection()
    {
        return moveDirection;
    }
    public Vector3 GetMoveDirectionVector()
    {
        return GetMoveDirectionVector(moveDirection);
    }
    public Vector3 GetMoveDirectionVector(int inc_direction)
    {
        return GetMoveDirectionVector(inc_direction, thisTransform.eulerAngles.y);
    }
    public Vector3 GetMoveDirectionVector(int inc_direction, float inc_rot)
    {
        if(inc_direction == 0)
        {
            return new Vector3();
        }
        // For example, direction 3 at yaw 0 gives 90 degrees, which is the vector (1,0,0).
        float temppi = moveDirectionAngles[inc_direction] + inc_rot;
        float tempex = temppi * Mathf.Deg2Rad;
        return new Vector3(Mathf.Sin(tempex), 0, Mathf.Cos(tempex));
    }
    public float GetMoveDirectionAngle(int inc_direction, float inc_rot)
    {
        return moveDirectionAngles[inc_direction] + inc_rot;
    }
    public static int GetAngleMoveDirection(float inc_yangle)
    {
        inc_yangle = UnitRotation.ClampAngle(inc_yangle);
        // The forward sector is checked first so angles near 360 map to 1. Otherwise the first
        // index within 22.5 degrees wins; for example, 100 gives 3, and 67.5 gives 2 rather than
        // 3.
        if (inc_yangle >= 337.5f || inc_yangle <= 22.5f)
        {//up
            return 1;
        }
        for(int i = 2; i < moveDirectionAngles.Length; i++)
        {
            if(Mathf.Abs(moveDirectionAngles[i] - inc_yangle) <= 22.5f)
            {
                return i;
            }
        }
        // Reached only when no table angle lies within 22.5 degrees of the clamped input.
        return 0;
    }
    public void PopulateDirectionRatio()
    {
        // Diagonals average their two neighbours. With the defaults, front diagonals get 0.9 and
        // back diagonals 0.8.
        float tempdiag = (strafeAccRatio + 1) / 2;
        float tempback = (strafeAccRatio + reverseAccRatio) / 2;
        moveDirectionRatios[0] = 0;
        moveDirectionRatios[1] = 1;//Front
        moveDirectionRatios[2] = tempdiag;//FrontRight
        moveDirectionRatios[8] = tempdiag;//FrontLeft
        moveDirectionRatios[5] = reverseAccRatio;//Back
        moveDirectionRatios[4] = tempback;//BackRight
        moveDirectionRatios[6] = tempback;//BackLeft
        moveDirectionRatios[3] = strafeAccRatio;//Right
        moveDirectionRatios[7] = strafeAccRatio;//Left
    }
    public float GetMoveDirectionRatio(int inc_direction)
    {
        return moveDirectionRatios[inc_direction];
    }
	public void InputDirection(int inc_direction)
	{
		// For example, direction 2 sets V to 1 and S to 1, which CalculateFrameLocal maps back to
		// direction 2.
		inputScript.serverCurrentVInput = moveDirectionVInputs[inc_direction];
		inputScript.serverCurrentSInput = moveDirectionSInputs[inc_direction];
	}


	public void InputToward(Vector3 incVec)
	{
        inputScript.InputToward(incVec);
	}

	public float GetApplicableThrust()
	{
        // Floored at 0, so a negative bonus can stop thrust but never reverse it. For example,
        // 13.7 * 1.2 - 20 gives 0.
        return Mathf.Max((thrustRating * thrustModifier) + thrustBonus, 0); 
	}

	public float GetApplicableFriction()
	{
		return friction * frictionModifier;
	}

	public void SetBounceRatio(float inc_ratio)
	{

	}

    public void SetIsMe(int inc_int)
    {//Its always kind of confusing to explain how cached variables work.  Make sure to change this on the parent unit, and then by extention to all of the other children units
        // When the controlled unit is this unit's parent, the parent is flagged first. Its own
        // child pass can then reach this unit as well.
        if(unitScript.controlling > -1 && unitScript.parent == unitScript.controlling)
        {
            unitScript.GetParent().movementScript.SetIsMe(inc_int);
        }
        isMe = inc_int;
        SetIsMeChildren(inc_int);
    }

    public void SetIsMeChildren(int inc_int)
    {
        isMe = inc_int;
        // Recurses only into lock-mode-1 children, the same set that SetPositionChildren moves.
        foreach (KeyValuePair<int, GameObject> dictItem in unitScript.children)
        {
            Unit childUnit = MasterUnits.GetUnit(dictItem.Key);
            if (childUnit.parentLockPos == 1)
            {
                childUnit.movementScript.SetIsMeChildren(inc_int);
            }
        }
    }

    public int IsOnScreen()
    {
        return unitScript.isOnScreen;
    }
}
