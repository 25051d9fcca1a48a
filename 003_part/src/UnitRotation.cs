/*
 * Turns a unit about its vertical axis, either from local horizontal input and cursor aim or by
 * steering toward a destination angle that arrives over the network. Update reads input for the
 * locally owned unit and rate-limits sending it through SendRotInput. On the receiving side,
 * SendRotInput stores the input, the sender's angle and an estimated transit delay. FixedUpdate
 * applies the turn: RotateSelf integrates input with a ramp factor, and RotateOther chases
 * destinationRot with MoveTowardsAngle. SetRot writes the rigidbody rotation and pushes it to
 * child units locked to this one's rotation, while isMe and useUpdate, set in Start and SetIsMe,
 * pick which path runs.
 */
using UnityEngine;

using System.Collections.Generic;

public class UnitRotation :MonoBehaviour {
	/// <summary>
	/// Ramp multiplier on turning speed: it climbs while input is held (clamped to 1) and decays
	/// toward rampBottom when input is released, so turns start slowly and build up.
	/// </summary>
	public float rampedUp;
	private float rotSpeed;
	[HideInInspector]
	public UnitInput inputScript;
	[HideInInspector]
	public Unit unitScript;
	[HideInInspector]
	public UnitMovement unitMove;
	[HideInInspector]
	public int unitID;
	public float turnSpeed = 141.0f;
	public float HInput;
	/// <summary>
	/// Seconds for the ramp to climb from rampBottom to 1, since each fixed step adds
	/// fixedDeltaTime/rampUpTime*(1-rampBottom); at 0.02 s steps that is about 0.097 per step,
	/// roughly 7 steps.
	/// </summary>
	public float rampUpTime = 0.137f;
	public float rampBottom = 0.333f;
	public float lastClientHInput;
	public float LastHInput;
	public float VirtualHInput;
	private float rotateTo;
	private float lastSentRotateTo;
	private double lastRotSendTime;
	/// <summary>
	/// Minimum seconds between rotation input sends while the unit keeps turning.
	/// </summary>
	private float rotUpdateFreq = 0.18f;
	private float lastSentRot;
	private float LastRecievedRotation;
	private double LastRecievedRotationTransitTime;
	private double LastRecievedRotationTime;
	public float destinationRot;
	/// <summary>
	/// Set by SetupControlledBy; after each RotateSelf this unit's rotation is copied onto it.
	/// </summary>
	public UnitRotation controlledByRot;
	/// <summary>
	/// Set by SetupControlling; while it is non-null this unit reads no input and does not rotate
	/// itself, and received input is forwarded to it.
	/// </summary>
	public UnitRotation controllingRot;
	
	private Transform thisTransform;
	private Rigidbody thisRigid;
	
	public int isMe;
	/// <summary>
	/// Zero makes Update return at once; Start and SetIsMe recompute it from ownership, server role
	/// and isPrimary.
	/// </summary>
	public int useUpdate = 1;


	
	// Use this for initialization
	void Awake () {

		rotateTo = 0;
		
		thisTransform = transform;
		inputScript = transform.GetComponent<UnitInput>();
		unitMove = transform.GetComponent<UnitMovement>();
		unitScript = transform.GetComponent<Unit>();
		thisRigid = thisTransform.GetComponent<Rigidbody>();
		
	}
	// Use this for initialization
	void Start () {
		if( unitScript != null ) { unitID = unitScript.GetID(); }

		if(unitID == MasterUnits.GetMyUnitID()) { isMe = 1; }

		if( isMe != 1 )
		{
			// A unit that is not ours only needs Update on the server for non-primary units, where
			// the server itself steers toward rotateTo.
			if( (!MasterConnect.isServer) || (unitScript.isPrimary == 1) ) { useUpdate = 0; }
		}
		destinationRot = transform.eulerAngles.y;
	}
	
	
	// Update is called once per frame
	void Update() {
		if( useUpdate == 0 ) { return; }


		if( (controllingRot == null) && isMe == 1 ) {

			HInput = 0f;

			HInput = cInput.GetAxisRaw("Horizontal");
			

			if( MasterUI.disableInput != 0 ) { HInput = 0;  }


			// Cursor aim overrides the keyboard axis whenever aiming is active.
			if( MasterUI.cursorAim > 0 )
			{
				//DO NOT AIM IF TARGET IS SELF
				if( !((MasterUI.cursorAim == 4) && (MasterUI.cursorAimTarget == this.transform)) ) {

					float rotWas = thisTransform.eulerAngles.y;
					
					// Diff points from the cursor to the unit, so rotIs is the heading facing away
					// from the cursor and the unit faces the cursor when rotDif2 reaches 180.
					Vector3 Diff = new Vector3(thisTransform.position.x, 0.0f, thisTransform.position.z) - MasterUI.cursorAimPos;
					float rotIs = Mathf.Atan2(Diff.x, Diff.z)*Mathf.Rad2Deg;

					float rotDif = Mathf.DeltaAngle(rotWas, rotIs);

					float rotDif2 = Mathf.Abs(rotDif);
					
					// Frame-rate scaled slowdown window; at 60 fps and turnSpeed 141 it is
					// 141*1.6/60 ≈ 3.76°, giving dif2Target ≈ 176.24.
					float fpsfix = 1.6f/MasterTime.fps;
					
					// Keep turning until within 0.09° of facing the cursor; a negative rotDif
					// turns with positive input, which widens the gap from the away heading toward
					// 180.
					if( rotDif2 < 179.91f ) {
						if( rotDif < 0.0f ) {
							HInput = 1.0f;
						} else { HInput = -1.0f; }
						float dif2Target = (180.0f - (GetRotApp()*fpsfix));
						if( rotDif2 > dif2Target ) {
							
							// Inside the window the input shrinks with the remaining gap, e.g. 3°
							// left → 1.5 after halving → HInput ±0.495; 2° left → ±0.66; below 31
							// fps it is scaled again by 0.45.
							float difFrom180 = 180f - rotDif2;
							if( difFrom180 > 4f ) { difFrom180 = 4f; }
							
							if( difFrom180 > 2f ) { difFrom180 *= 0.5f; }
							if( MasterTime.fps < 31 ) { difFrom180 *= 0.45f; }

							if( difFrom180 < 0.05f ) { difFrom180 = 0.1f; }
							HInput = HInput * (0.33f) * difFrom180;

						}							
						
					}

				}
				
			}
			


			// Sends once when input drops to zero so receivers stop turning, and otherwise at most
			// every rotUpdateFreq while turning.
			if(  (lastClientHInput != 0.0f && HInput == 0) || 
				         (HInput != 0.0f && MasterTime.gameTime - lastRotSendTime > rotUpdateFreq ) ) {
				lastClientHInput = HInput;
				lastSentRot = thisTransform.rotation.eulerAngles.y;
				
				if( Network.isServer ) {
					// The server applies the input directly; a client applies it locally and also
					// sends it to the server by RPC.
					SendRotInput(HInput, lastSentRot, MasterConnect.infohack);
				}
				if ( Network.isClient ) {
					lastRotSendTime = MasterTime.gameTime;
					SendRotInput(HInput, lastSentRot, MasterConnect.infohack);
					unitScript.netView.RPC("SendRotInput", RPCMode.Server, HInput, lastSentRot);			
				}
				
			}
		}





		// Server-side steering for non-primary units: when rotateTo has changed, the turn
		// direction comes from comparing raw 0–360 angles, and the result is applied through
		// lastClientHInput and HInput.
		if( MasterConnect.isServer && unitScript.isPrimary == 0 ) {
			if( (MasterTime.gameTime - lastRotSendTime > rotUpdateFreq) && (lastSentRotateTo != rotateTo) ) {
				
				// FOR SERVER ONLY 
				// rotate to this y angle
				
				if( GetYRot() > rotateTo ) {
					HInput = 1;
				} else if( GetYRot() < rotateTo ) {
					HInput = -1;				
				}
				
				lastClientHInput = HInput;
				lastSentRotateTo = rotateTo;
			}
		}

	}
	
	
	/// <summary>
	/// The owned unit integrates its own input; every other unit chases a destination angle.
	/// </summary>
	void FixedUpdate() {
		if( isMe == 1 ) { RotateSelf(); } else { RotateOther(); }
	}


	
	
	public void RotateSelf() {
		// A unit driving another unit, or one whose rotation is locked to its parent (the parent
		// sets it through SetRot), does not turn itself.
		if( (controllingRot != null) || ( (unitScript.parentOb != null) && (unitScript.parentLockRot == 1) ) ) { return; }
		
		float toRotHere = HInput;
		if( toRotHere == 0 ) {
			if( rampedUp > rampBottom ) {
				rampedUp -= (( Time.fixedDeltaTime / rampUpTime) * (1 - rampBottom ) ) ;
				if( rampedUp < rampBottom ) { rampedUp = rampBottom; }
			}
			return;
		}

		float movevalue = toRotHere;

		// The ramp is applied twice, so early output is its square: from 0.333 one 0.02 s step
		// gives 0.430, movevalue 0.185 and rotSpeed ≈ 26°/s; once rampedUp reaches |HInput|,
		// movevalue is HInput*rampedUp.
		if ( toRotHere != 0 && rampedUp < Mathf.Abs(HInput) ) {
			rampedUp += ( Time.fixedDeltaTime / rampUpTime) * (1 - rampBottom  ) ;
			if( rampedUp > 1f ) { rampedUp = 1; }

			if( movevalue > 0 ) { movevalue = 1f * rampedUp; }
			if( movevalue < 0 ) { movevalue = -1f * rampedUp; }
		}
		movevalue *= rampedUp;

		rotSpeed = movevalue * turnSpeed;
		
		if( rotSpeed != 0.0f ) { SetRot( GetYRot() + ( Time.fixedDeltaTime * rotSpeed ) ); }


		if( controlledByRot != null ) {
			controlledByRot.transform.rotation = transform.rotation;
		}
	}



	
	public void RotateOther() {
		
		if( unitScript.parentLockRot == 1 ) { return; }
		
		float toRotHere = LastHInput;

		bool updateRotation = false;
		// The server extrapolates from received input only for primary or controlled units; for
		// others destinationRot comes from RotateToAngle or, on clients, from received movement
		// states.
		if( Network.isServer && ((unitScript.isPrimary == 1) || (unitScript.controlledBy > -1) ) ) { updateRotation = true; }
		
		
		if( updateRotation ) {
			// Each step restarts from the last received angle and is then extrapolated forward, so
			// errors do not accumulate between messages.
			destinationRot = LastRecievedRotation;

			if( toRotHere == 0 ) {
				if( rampedUp > rampBottom ) {
					rampedUp -= (( Time.fixedDeltaTime / rampUpTime) * (1 - rampBottom ) ) ;
					if( rampedUp < rampBottom ) { rampedUp = rampBottom; }
				}
			}
		}
		
		
		
		// Lock mode 3 keeps the unit facing its parent rigidbody, offset by parentRelRot.
		if( (unitScript.parentLockRot == 3) && (unitScript.parentRigid != null) ) {
			Vector3 DirTowards = unitScript.parentRigid.position - thisRigid.position;
			float rotTo = Mathf.Atan2(DirTowards.x, DirTowards.z)*Mathf.Rad2Deg + unitScript.parentRelRot;
			RotateToAngle(rotTo);
		}

		if( Network.isClient ) {
			// On clients the first received movement state is the rotation target.
			destinationRot = unitMove.recStates[0].rot;
		}


		float rotWas = transform.rotation.eulerAngles.y;
		
		
		//DROP OUT IF NO ROTATION TO BE DONE!
		if( toRotHere == 0 && rotWas == destinationRot ) { return; }

		
		float turnRate = 1.0f;
		
		rotSpeed = toRotHere * GetRotApp();
		
		if( updateRotation ) {
			
			if( toRotHere != 0.0f ) { 

				float toRotHereSteer = toRotHere;
				if( rampedUp < Mathf.Abs(toRotHere) ) {
					// This ramps 1.2 times faster than RotateSelf so the server keeps pace with
					// the owner's ramp.
					rampedUp += ( Time.fixedDeltaTime / rampUpTime) * (1 - rampBottom  ) * 1.2f;
					if( rampedUp > 1f ) { rampedUp = 1; }

					if( toRotHereSteer > 0 ) {
						toRotHereSteer = 1f * rampedUp;
					} else { toRotHereSteer = -1f * rampedUp; }
				}
				toRotHereSteer *= rampedUp;
					
				rotSpeed = toRotHereSteer * GetRotApp();

				//Add any Lost time
				double gameTimeDif = MasterTime.gameTime - LastRecievedRotationTime;
				//Keep trannsit rotational delay in mind
				gameTimeDif -= LastRecievedRotationTransitTime*(0.9);
				
				if( gameTimeDif < 0 ) { gameTimeDif = 0f; }

				// Example: received 0.1 s ago with 0.05 s transit leaves 0.1-0.045 = 0.055 s, so
				// at 141°/s the target moves about 7.8° ahead.
				destinationRot += (float) gameTimeDif * rotSpeed;

			}


			// The turn rate grows with the signed gap, e.g. 60° ahead gives 1.5. It is floored at
			// 1.05 and then scaled by the ramp, so the server catches up faster on large gaps.
			turnRate += (Mathf.DeltaAngle(rotWas, destinationRot)/120);
			turnRate = Mathf.Max(turnRate, 1.05f) * rampedUp;
		}
		
		if( Network.isClient ) {
			// Clients slow down near the target to avoid jitter: under 1° the rate is 0.32, under
			// 2° 0.62, under 3° 0.82, under 5° 1.0, otherwise 1.05; at 141°/s and 0.02 s steps,
			// 0.32 is about 0.9° per step.
			turnRate = 1.05f;
		
			float rotDifWhole = Mathf.Abs( Mathf.DeltaAngle(rotWas, destinationRot) );
		
			if( rotDifWhole < 5 ) {
				if( rotDifWhole < 3 ) {
					if( rotDifWhole < 2 ) {
						if( rotDifWhole < 1 ) {
							turnRate = 0.32f;
						} else { turnRate = 0.62f; }
					} else { turnRate = 0.82f; }
				} else { turnRate = 1f; }
			}
		}

		
		// MoveTowardsAngle takes the shortest way around and never overshoots destinationRot.
		float rotNow = Mathf.MoveTowardsAngle(rotWas, destinationRot, (this.turnSpeed * turnRate)*Time.fixedDeltaTime );

		SetRot(rotNow);
		
	}
	
	
	
	/// <summary>
	/// The server drops input from anyone but the unit's owner or its controller; the sender is
	/// turned into a player number through its string form.
	/// </summary>
	[RPC]
	public void SendRotInput(float incHInput, float incRot, NetworkMessageInfo info) {
		
		//Only accept input from the owner or the controller
		if( Network.isServer ) {
			
			int senderInt = int.Parse(info.sender + ( string.Empty ));
			if( (senderInt != unitScript.playerID) && (senderInt != unitScript.GetControllerPlayerID() ) ) { return; }
		}
		
		LastHInput = incHInput;
		HInput = incHInput;
		
		LastRecievedRotation = incRot;

		// With a valid timestamp the receive time is backdated by the measured transit; otherwise
		// the input is treated as current with a token 0.002 s delay.
		if( info.timestamp > 0) {
			LastRecievedRotationTransitTime = Network.time - info.timestamp;
			
			LastRecievedRotationTime = MasterTime.gameTime - LastRecievedRotationTransitTime;
		} else {
			LastRecievedRotationTime =  MasterTime.gameTime; 
			LastRecievedRotationTransitTime = 0.002;
		}

		// Input for a controlling unit is passed through unchanged to the unit it controls.
		if( controllingRot != null ) {
			controllingRot.SendRotInput(incHInput, incRot, info);
		}
		
	}
		
	public void RotateToQuat( Quaternion incQuat ) {
		destinationRot = incQuat.eulerAngles.y;
	}
	public void RotateToAngle( float inc_yrot ) {
		destinationRot = inc_yrot;
	}

	/// <summary>
	/// Child units locked to this unit's rotation are set recursively to this yaw plus their
	/// parentRelRot, so a whole locked chain turns together.
	/// </summary>
	public void SetRot( Quaternion inc_rot ) {
		thisRigid.rotation = inc_rot;

		if( unitScript.children.Count > 0) {
			
			foreach(KeyValuePair<int, GameObject> child in unitScript.children)
			{
				Unit subunit = MasterUnits.GetUnit( child.Key );
				if( subunit.parentLockRot == 1 ) {
					subunit.rotationScript.SetRot( inc_rot.eulerAngles.y + subunit.parentRelRot );
				}
			}
		}

	}

	public void SetRot( float inc_rot ) { SetRot( Trans.QuatY(inc_rot) ); }

	/// <summary>
	/// Applies the rotation locally, then has the owning player apply it too, unless that player is
	/// virtual.
	/// </summary>
	public void ServerSetRot( float inc_rot ) {
		SetRot( inc_rot );

		SubPlayer pl = unitScript.GetPlayer();
		if( Network.isServer && (pl.isVirtual == 0) ) {
			unitScript.netView.RPC( "ClientSetRot", pl.netPlayer, new object[] { inc_rot } );
		}
	}
	
	[RPC]
	public void ClientSetRot( float inc_rot ) { SetRot( inc_rot ); }

	public void SetDestinationRot( float inc_rot ) {
		destinationRot = inc_rot;
	}
	
	
	
	public float GetYRot() { return thisRigid.rotation.eulerAngles.y; }

	public float GetRotApp() { return turnSpeed; }

	public float GetRotRating() { return turnSpeed; }
	
	public void SetRotRating(float inc_speed) {
		turnSpeed = inc_speed;
	}
	
	
	
	
	
	
	//Server and Client Unit Origination
	public void SetIsMe( int inc_int ) {

		// When the unit it controls is also its parent, ownership is pushed to that unit first.
		if( unitScript.controlling > -1 ) {
			if( unitScript.parent == unitScript.controlling ) {
				unitScript.GetControllingUnit().rotationScript.SetIsMe(inc_int);
			}
		}
		
		// Input is cleared so a change of owner does not keep turning with stale input.
		HInput = 0;
		LastHInput = 0;
		
		SetIsMeChildren(inc_int);
		
		if( isMe != 1 ) {
			if( (!MasterConnect.isServer) || (this.unitScript.isPrimary == 1) ) { useUpdate = 0; } else { useUpdate = 1; }
		} else { useUpdate = 1; }
	}
	
	/// <summary>
	/// Sets isMe here and on every child locked to this unit's rotation, recursively.
	/// </summary>
	public void SetIsMeChildren( int inc_int ) {
		isMe = inc_int;

		foreach(KeyValuePair<int, GameObject> child in unitScript.children)
		{
			Unit subunit = MasterUnits.GetUnit( child.Key );
			if( subunit.parentLockRot == 1 ) {
				subunit.rotationScript.SetIsMeChildren(inc_int);
			}
		}
	}
	
	
	
	
	public void SetupControlling() {
		
		if( unitScript.controlling > -1 ) { controllingRot = MasterUnits.GetUnit( unitScript.controlling ).rotationScript; } else { controllingRot = null; }
	}
	
	public void SetupControlledBy() {
		
		HInput = 0;
		LastHInput = 0;
		
		// When control is released, the target snaps to the current heading so RotateOther does
		// not swing back to an old angle.
		if( unitScript.controlledBy > -1 ) { controlledByRot = MasterUnits.GetUnit( unitScript.controlledBy ).rotationScript; } else { controlledByRot = null; destinationRot = thisTransform.eulerAngles.y; }
		

	}
	
	
	
	/// <summary>
	/// Maps 0–360 to -180–180, e.g. 270 → -90.
	/// </summary>
	public float RelYRot(float incYrot) {
		if( incYrot > 180 ) { return -360.0f + incYrot; } else { return incYrot; }
	}
	/// <summary>
	/// Wraps into 0–360: -30 → 330, -400 → 320, 725 → 5; exactly 360 is returned unchanged.
	/// </summary>
	public static float ClampAngle(float angle)
	{
	    if( angle < 0)
	        return angle + 360f * Mathf.Ceil(-angle/360f);
	    else
	    if(angle > 360)
	        return angle - 360f * ((int)angle/360);
	    return angle;
	}
	
	
	public static Quaternion QuatY( float inc_float ) {
		Quaternion rot = Quaternion.identity;
		rot.eulerAngles = new Vector3(0, inc_float, 0);
		return rot;
	}
	
	public static Quaternion QuatEul( Vector3 inc_vec ) { return QuatEul( inc_vec.x, inc_vec.y, inc_vec.z ); }
	
	public static Quaternion QuatEul( float inc_x, float inc_y, float inc_z ) {
		Quaternion rot = Quaternion.identity;
		rot.eulerAngles = new Vector3( inc_x, inc_y, inc_z );
		return rot;
	}

	/// <summary>
	/// Adds to the yaw through Euler angles and keeps the x and z angles.
	/// </summary>
	public static Quaternion QuatAddY( Quaternion inc_quat, float inc_float ) {
		Quaternion rot = inc_quat;
		rot.eulerAngles = new Vector3(rot.eulerAngles.x, rot.eulerAngles.y+inc_float, rot.eulerAngles.z);
		return rot;
	}
	
	
}
