/*
 * Holds one game unit's identity, team, owner, class-based physics settings and its links to other
 * units, and keeps the sibling components on the same GameObject in step with that state. Awake
 * caches those siblings, and SetClass later copies a UnitClass's values into them, so SetClass
 * needs Awake to have run first. Units refer to each other by integer IDs resolved through
 * MasterUnits. Team, collisions, kinematics, jointed mass, relevancy and activation walk the
 * children dictionary recursively or climb to the parent. Visibility and deactivation requests are
 * stored in flags during the frame and applied in LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
public class Unit : MonoBehaviour {
	/// <summary>
	/// Registry key used with MasterUnits.GetUnit and stored in other units' children,
	/// entered_units, controlledBy and controlling fields; -1 until assigned.
	/// </summary>
	public int unitID = -1;
	/// <summary>
	/// Owning player's ID; Update, SetPlayer and GetTooltipText treat only values above -1 as
	/// owned.
	/// </summary>
	public int playerID = -1;
	public string typeID = string.Empty;
	public UnitClass unitClass;
	public SubPlayer unitPlayer;
	public int teamID = -1;
	/// <summary>
	/// -2 means no team has been set yet; the first SetTeam call copies its team here, so
	/// GetOriginalTeamID keeps returning that first team.
	/// </summary>
	public int teamIDInit = -2;
	public string unitName = string.Empty;
	/// <summary>
	/// When 1, GetNameLabel falls back to the player's name; any value above 0 makes DestroyUnit
	/// send the kill feed and credit a death to the player.
	/// </summary>
	public int isPrimary = 0;
	/// <summary>
	/// Set to 1 by SetPrimary only for the local player's primary unit; IsMine returns it and
	/// SetControlledBy checks it.
	/// </summary>
	public int isMe = 0;
	public float bounty;
	public AudioClip destroySound;
	public float destroySoundVol = 0.888f;
	public float destroySoundPitch = 0.899f;
	/// <summary>
	/// SetDestroyer keeps only the first value it receives, so the first recorded killer is the one
	/// credited.
	/// </summary>
	[HideInInspector]
	public GameObject destroyer;
	[HideInInspector]
	public string destroyMode = string.Empty;
	// joint/parent related
		public int parent = -1;
		/// <summary>
		/// When 1, SetupParentJoint makes a TransFollower copy the parent's rotation, offset by
		/// parentRelRot.
		/// </summary>
		public int parentLockRot	= -1;
		/// <summary>
		/// 1 locks the unit to the parent with a ConfigurableJoint and counts it in the parent's
		/// jointed mass; 2 makes a TransFollower copy the parent's position instead.
		/// </summary>
		public int parentLockPos	= -1;
		[HideInInspector]
		public Vector3 parentRelPos	= Vector3.zero;
		public string parentObLabel;
		public GameObject parentOb;
		public Rigidbody parentRigid;
		[HideInInspector]
		public float parentRelRot;
		[HideInInspector]
		public ConfigurableJoint parentJoint;
		[HideInInspector]
		public TransFollower parentFollower;
		[HideInInspector]
		public Unit parentScript;
		public int parentLinkHull = 1;
		/// <summary>
		/// Copied from the class by SetClass; in this class only childrenLinkHull is read, by
		/// DestroyUnit, where a value above 0 destroys child units along with this one.
		/// </summary>
		public int childrenLinkHull = 2;
		public int enteredLinkHull = 1;
		/// <summary>
		/// CanUnitEnter allows entry only when this is 1; enterableSeats caps how many units
		/// entered_units may hold.
		/// </summary>
		public int enterable = -1;
		/// <summary>
		/// ID of the unit this one is sitting inside, or -1 when not inside any unit.
		/// </summary>
		public int enteredIn = -1;
		public int enterableSeats = -1;
		/// <summary>
		/// controlledBy is the unit steering this one and controlling is the unit this one steers;
		/// -1 means none for both.
		/// </summary>
		public int controlledBy = -1;
		public int controlling = -1;
	public int displayName = 1;
	public Vector3 unitColor;
	// physics related
		public float massMod;
		/// <summary>
		/// Total mass of the rigid group this unit belongs to (the root plus children locked with
		/// parentLockPos 1); -1 until first computed.
		/// </summary>
		public float massJointed = -1;
		/// <summary>
		/// Real time of the last click on this unit's tooltip; reset to 0 once a double click is
		/// handled, so a third click starts a new pair.
		/// </summary>
		private double clickPrev = 0.0;
		[HideInInspector]
		public Dictionary<int, int> player_relevancy = new Dictionary<int, int>();
		/// <summary>
		/// -1 until relevancy is first checked, then 0 after Deactivate and 1 after
		/// SetRelevancyLocal(1).
		/// </summary>
		public int isOnScreen = -1;
		/// <summary>
		/// 1 shown, 0 hidden, and a negative value means IsVisibleTo decides per viewer using team
		/// and visibleRange.
		/// </summary>
		public int visible = 1;
		[HideInInspector]
		public int uninvisThisFrame = 1;
		/// <summary>
		/// Radius used by IsVisibleTo while visible is negative; SetVisible(1) resets it to -1.
		/// </summary>
		public float visibleRange = -1f;
		[HideInInspector]
		public int visibleLocal = 1;
		[HideInInspector]
		public int visiblePrev = 1;
		/// <summary>
		/// Deactivate sets this to 1 and LateUpdate then switches the GameObject off; Activate sets
		/// it to 0 to cancel a pending switch.
		/// </summary>
		private int deactivateThisFrame = -1;
		[HideInInspector]
		public int kinematic = 0;
		[HideInInspector]
		public UnitMovement movementScript;
		[HideInInspector]
		public UnitRotation rotationScript;
		[HideInInspector]
		public UnitRotation unitRotation;
		[HideInInspector]
		public UnitHull hullScript;
		[HideInInspector]
		public UnitEnergy energyScript;
		[HideInInspector]
		public UnitWall wallScript;
		[HideInInspector]
		public Rigidbody thisRigid;
	// unit label related
		[HideInInspector]
		public UnitLabel unitLabel;
	// unit hud related 
		[HideInInspector]
		public UnitInput inputScript;
		[HideInInspector]
		public UtilSlotManager slotMan;
		[HideInInspector]
		public UnitModel modelScript;
		[HideInInspector]
		public UnitStatBar statbar;
	// control variables
		public Dictionary<int, GameObject> entered_units = new Dictionary<int, GameObject>();
		/// <summary>
		/// Child units keyed by unit ID; the recursive methods resolve each key through MasterUnits
		/// rather than using the stored GameObject.
		/// </summary>
		public Dictionary<int, GameObject> children = new Dictionary<int, GameObject>();
		/// <summary>
		/// Utility objects keyed by their Utility.ID, not by type; GetUtil and GetUtils filter by
		/// type.
		/// </summary>
		public Dictionary<int, GameObject> utils_dict = new Dictionary<int, GameObject>();
		public List<UtilAffector> affectors = new List<UtilAffector>();
		[HideInInspector]
		public UITooltipWorld tooltipWorld;
		[HideInInspector]
		public NetworkView netView;
		[HideInInspector]
		public int colliderShape = -1;
		[HideInInspector]
		public float colliderRadius = -1;
		[HideInInspector]
		public float colliderHeight = -1;
		[HideInInspector]
		public Vector3 colliderCenter = Vector3.zero;
	// time control variables
		[HideInInspector]
		public int birthFrame = -1;

	
	// call
		public void Awake () {
			// Records the spawn frame before anything else runs.
			this.birthFrame = MasterTime.frameNo;
			
			// Caches sibling components that SetClass, SetupCollider and the other methods reach
			// through these fields without null checks.
			this.movementScript = this.gameObject.GetComponent<UnitMovement>();
			this.rotationScript = this.gameObject.GetComponent<UnitRotation>();
			this.unitRotation 	= this.gameObject.GetComponent<UnitRotation>();
			this.inputScript 	= this.gameObject.GetComponent<UnitInput>();
			this.slotMan 		= this.gameObject.GetComponent<UtilSlotManager>();
			this.netView 		= this.gameObject.GetComponent<NetworkView>();
			this.modelScript 	= this.gameObject.GetComponent<UnitModel>();
			this.hullScript 	= this.gameObject.GetComponent<UnitHull>();
			this.energyScript 	= this.gameObject.GetComponent<UnitEnergy>();
			// UnitWall is added rather than looked up, so every Unit gets its own new UnitWall;
			// SetupCollider later fetches this same component again.
			this.wallScript 	= this.gameObject.AddComponent<UnitWall>();
			this.statbar 		= this.gameObject.GetComponent<UnitStatBar>();
			this.unitLabel 		= this.gameObject.GetComponent<UnitLabel>();
			this.thisRigid 		= this.gameObject.GetComponent<Rigidbody>();	
		}	

		/// <summary>
		/// Only the server switches its NetworkView to unreliable state sync and pushes the unit
		/// out of any wall it spawned inside.
		/// </summary>
		public void Start () {
			if (MasterConnect.isServer) {
				if (this.netView != null) {
					this.netView.stateSynchronization = NetworkStateSynchronization.Unreliable;
				}
				this.CheckInWall();
			}
		}

		public void Update () {
			// With visible at -1 this arms LateUpdate to restore full visibility, so a -1 state
			// only lasts while SetVisible with a non-1 value is called after this Update and
			// before LateUpdate.
			if (this.visible == -1) {
				this.uninvisThisFrame = 1;
			}

			// On the server the primary unit's rigidbody position is copied to its player, and
			// CheckPlayersRelevancy measures distances from that player position.
			if (MasterConnect.isServer && this.IsPrimary() > 0 && this.playerID > -1) {
				this.unitPlayer.position = this.thisRigid.position;
			}
		}

		private void LateUpdate () {
			// Order matters: the forced restore runs first, then visibility is applied, and the
			// deferred deactivation runs last.
			if (this.uninvisThisFrame == 1) {
				this.SetVisible(1);
			}
			// A negative visible is re-evaluated every frame because team and range results can
			// change; fixed values are applied only when they differ from the last applied value.
			if (this.visible < 0 || this.visible != this.visiblePrev) {
				this.ApplyVisibility();
			}

			if (this.deactivateThisFrame == 1) {
				this.gameObject.SetActive(false);
			}
		}
		
	// get/set
		
		public UnityEngine.NetworkView GetNetView () {
			return this.netView;
		} 

		public NetworkViewID GetViewID () {
			// Needs a NetworkView on the object; GetNetView returns the cached view.
			return this.netView.viewID;
		}
		
		public int GetID () {
			return this.unitID;
		}
		public int GetIDInt () {
			return this.unitID;
		}
		public void SetID (int inc_id) {
			this.unitID = inc_id;
		}
			
	// player
		// team
			public SubTeam GetTeam () {
				return MasterPlayers.GetTeam(this.teamID);
			}
			public int GetTeamID () {
				return this.teamID;
			}
			public int GetOriginalTeamID () {
				return this.teamIDInit;
			}

		public int GetPlayerID () {
			return this.playerID;
		}

		public SubPlayer GetPlayer () {
			return this.unitPlayer;
		}

		public int GetControllerPlayerID () {
			// Resolves the top of the controlledBy chain first, so a unit steered by a player's
			// unit reports that player; -1 when the controller is not registered.
			Unit controlling_unit = MasterUnits.GetUnit(this.GetController());
			if (controlling_unit != null) {
				return controlling_unit.GetPlayerID();
			}
			return -1;
		}
		public SubPlayer GetControllerPlayer () {
			// Falls back to whatever MasterPlayers returns for ID -1 when no controlling unit is
			// found.
			Unit controlling_unit = MasterUnits.GetUnit(this.GetController());
			if (controlling_unit != null) {
				return controlling_unit.GetPlayer();
			}
			return MasterPlayers.GetPlayer(-1);
		}
			
		public void ServerSetName (string incName) {
			// Renames locally first, then asks MasterUnits to push the new name out by unit ID.
			this.SetName(incName);
			MasterUnits.ServerRefreshName(this.unitID);
		}

	// transform
		public void SetName (string incName) {
			this.unitName = incName;
			this.RefreshLabel();
		}
		public string GetName () {
			return this.GetNameLabel();
		}

		public string GetNameLabel () {
				// Priority: explicit name, then the owning player's name for a primary unit, then
				// the occupants' names, then the class name, then "unnamed".
				if (unitName != string.Empty) {
					return this.unitName;
				} else if (this.isPrimary == 1) {
					return this.GetPlayer().GetName();
				} else {
					// special
					if (this.entered_units.Count > 0) {
						// Each occupant's name is followed by a newline, so occupants named A and
						// B give "A\nB\n".
						string output = string.Empty;
						foreach (KeyValuePair<int,GameObject> entered_unit in entered_units) {
							Unit u = MasterUnits.GetUnit(entered_unit.Key);
							output += u.GetName()+"\n";
						}
						return output;
					} else if (this.unitClass != null && this.unitClass.GetName() != string.Empty) {
						return this.unitClass.GetName();
					} else {
						return "unnamed";
					}
				}
		}

		public void RefreshLabel () {
			// The label is blank for the unit the local player controls, for units inside another
			// unit, for classes with displayName below 1 and for units not locally visible; the
			// stat bars are refreshed either way.
			if (this.IsControlledByMe() > 0 || this.enteredIn > -1 || this.displayName < 1 || this.visibleLocal < 1) {
				this.unitLabel.SetText(string.Empty); 
			} else {
				this.unitLabel.SetText(this.GetName());
				// unit color label
					this.unitLabel.SetTextColor();
			}
			// unit damage/health bar
				this.statbar.RefreshBars();
		}

		public UtilSlotManager GetSlotManager () {
			return this.slotMan;
		}

		public void SetCanPickupUtil (string inc_label, int inc_pickable = 1) {
			// The label overload resolves the util ID through MasterUtils and defers to the
			// integer overload.
			this.SetCanPickupUtil(MasterUtils.GetUtilID(inc_label), inc_pickable);
		}
		public void SetCanPickupUtil (int inc_util_id, int inc_pickable = 1) {
			this.slotMan.canPickupUtils[inc_util_id] = inc_pickable;
		}
		
		public Color GetColor () {
			// Builds an opaque Color from the team's color vector; unitColor is not read here.
			Color teamColor = new Color(this.GetTeam().color.x , this.GetTeam().color.y , this.GetTeam().color.z , 1.0f);
			return teamColor;
		}
		public void SetColor (Vector3 inc_vec) {
			this.unitColor = inc_vec;
		}
		
		public string GetClassID () {
			return this.typeID;
		}

		public UnitClass GetClass () {
			return this.unitClass;
		}

		public void SetClass (string incType) {
			// An unknown class is logged and the method returns before typeID or any component is
			// changed, leaving the previous class settings in place.
			this.unitClass = MasterUnits.GetClass(incType);
			if (this.unitClass == null) {
				MasterConsole.Log("couldnt get set class "+incType,1);
				return;
			}
			this.typeID = incType;
			this.displayName = this.unitClass.displayName;
			// Passing 0 leaves massMod unchanged and only resets the rigidbody mass to the new
			// class mass plus the modifier already accumulated.
			this.ApplyMassMod(0);
			this.colliderHeight = this.unitClass.colliderHeight;
			this.colliderRadius = this.unitClass.colliderRadius;
			this.colliderCenter = this.unitClass.colliderCenter;
			this.kinematic 		= this.unitClass.kinematic;

			// wall/colliders
			this.wallScript.wallAA = this.unitClass.wallAA;
			this.wallScript.wallUnit = this.unitClass.wallUnit;
			this.wallScript.wallUtil = this.unitClass.wallUtil;
			// Needs kinematic and the collider sizes copied above; it also sets up the tooltip,
			// wall and debris collider.
			this.SetupCollider();

			// Recomputed after the mass change so every unit in the rigid group stores the new
			// total.
			this.SetMassJointed(this.CalculateMassJointed());

			// movement/rotation
			this.movementScript.thrustRating = this.unitClass.thrustRating;
			this.movementScript.friction = this.unitClass.friction;
			this.movementScript.bounceRatio = this.unitClass.bounceRatio;
			this.rotationScript.SetRotRating(this.unitClass.rotationRating);
			this.hullScript.SetMaxHull(this.unitClass.maxHull);
			this.parentLinkHull = this.unitClass.parentLinkHull;
			this.childrenLinkHull = this.unitClass.childrenLinkHull;
			this.enteredLinkHull = this.unitClass.enteredLinkHull;
			this.energyScript.SetMaxEnergy(this.unitClass.maxEnergy);
			this.energyScript.SetChargeRate(this.unitClass.chargeRate);
			// The class can only turn entering on here; a class value of -1 leaves the unit's
			// current enterable setting untouched.
			if (this.unitClass.enterable > -1) {
				this.SetEnterable(this.unitClass.enterable);
			}

			// A new dictionary is built from the class's resistances, so changes to this unit's
			// resistances do not reach the class.
			this.hullScript.resistances = new Dictionary<string,float>(this.unitClass.resistances);
			this.modelScript.SetModelID(this.unitClass.modelID);

			// Merges the class's pickup permissions into the slot manager; keys the class does not
			// list keep their current values.
			foreach (KeyValuePair<int,int> util_pickup_data in this.unitClass.canPickupUtils) {
				this.slotMan.canPickupUtils[util_pickup_data.Key] = util_pickup_data.Value;
			}

			// A class statbarRadius of -1 means the bar uses the collider radius instead.
			if (this.unitClass.statbarRadius == -1) {
				this.statbar.SetRadius(this.colliderRadius);
			} else {
				this.statbar.SetRadius(this.unitClass.statbarRadius);
			}
			this.RefreshLabel();
		}

		public void SetupCollider () {
			// Only switches kinematic on; a class value other than 1 leaves the rigidbody's
			// current setting as it is.
			if (this.kinematic == 1) {
				this.thisRigid.isKinematic = true; 
			}
			this.colliderShape = this.unitClass.colliderShape;
			
			// Shape 3 sizes the CapsuleCollider from the class values and copies the movement
			// bounce ratio to its physics material when they differ.
			if (this.colliderShape == 3) {
				CapsuleCollider CC = this.transform.GetComponent<CapsuleCollider>();
				CC.radius = this.colliderRadius;
				CC.height = this.colliderHeight;
				CC.center = this.colliderCenter;
				if (CC.material.bounciness != this.movementScript.bounceRatio) {
					CC.material.bounciness = this.movementScript.bounceRatio;
				}
			}
			this.SetupTooltip();
			// Requires UnitWall, added in Awake, and a UnitDebrisCollider component on the same
			// object.
			this.gameObject.GetComponent<UnitWall>().SetupWall();
			this.gameObject.GetComponent<UnitDebrisCollider>().SetupCollider();
		}
		public void DisableCollider () {
			// Only this unit's capsule and debris collider are turned off; DisableColliderChildren
			// does the same for the whole child tree.
			CapsuleCollider CC = this.transform.GetComponent<CapsuleCollider>();
			if (CC != null) {
				CC.enabled = false;
			}
			this.gameObject.GetComponent<UnitDebrisCollider>().DisableCollider();
		}
		public void DisableColliderChildren () {
			// Recurses through every child regardless of lock mode, so the whole attached tree
			// stops colliding.
			CapsuleCollider CC = this.transform.GetComponent<CapsuleCollider>();
			if (CC != null) {
				CC.enabled = false;
			}
			this.gameObject.GetComponent<UnitDebrisCollider>().DisableCollider();
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				CU.DisableColliderChildren();
			}
		}
		public void EnableCollider () {
			// Counterpart of DisableCollider, affecting this unit only.
			CapsuleCollider CC = this.transform.GetComponent<CapsuleCollider>();
			if (CC != null) {
				CC.enabled = true;
			}
			this.gameObject.GetComponent<UnitDebrisCollider>().EnableCollider();
		}
		public void EnableColliderChildren () {
			// Counterpart of DisableColliderChildren, walking the whole child tree.
			CapsuleCollider CC = this.transform.GetComponent<CapsuleCollider>();
			if (CC != null) {
				CC.enabled = true;
			}
			this.gameObject.GetComponent<UnitDebrisCollider>().EnableCollider();
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				CU.EnableColliderChildren();
			}
		}
		public void DisableCollisions () {
			// Turns off collision detection on the rigidbody of this unit and every descendant,
			// while colliders stay enabled.
			this.thisRigid.detectCollisions = false;
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				CU.DisableCollisions();
			}
		}
		public void EnableCollisions () {
			// Re-enables collision detection for this unit and every descendant.
			this.thisRigid.detectCollisions = true;
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				CU.EnableCollisions();
			}
		}
		public void DisableKinematicParent () {
			// Climbs to the root of the parent chain and starts from there, so the whole attached
			// group leaves kinematic mode together.
			if (this.parent > -1) {
				this.GetParent().DisableKinematicParent();
			} else {
				this.DisableKinematic();
			}
		}
		public void DisableKinematic () {
			// Interpolation is turned back on, but a class-kinematic body stays kinematic; only
			// children with parentLockPos above 0 (joint or follower) are updated in turn.
			this.thisRigid.interpolation = RigidbodyInterpolation.Interpolate;
			if (this.kinematic != 1) {
				this.thisRigid.isKinematic = false;
			}
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU.parentLockPos > 0) {
					CU.DisableKinematic();
				}
			}
		}
		public void EnableKinematicParent () {
			// Climbs to the root so the whole group becomes kinematic from the top down.
			if (this.parent > -1) {
				this.GetParent().EnableKinematicParent();
			} else {
				this.EnableKinematic();
			}
		}
		public void EnableKinematic () {
			// A unit without a rigidbody is skipped, and so is its child tree.
			if (!this.thisRigid) {
				return ;
			}
			// Interpolation is turned off and every child becomes kinematic, whatever its lock
			// mode.
			this.thisRigid.interpolation = RigidbodyInterpolation.None;
			this.thisRigid.isKinematic = true;
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				CU.EnableKinematic();
			}
		}

		public void SetupTooltip () {
			// Reuses an existing UITooltipWorld or adds one, so calling this again from
			// SetupCollider does not stack components.
			if (this.tooltipWorld == null) {
				this.tooltipWorld = this.gameObject.GetComponent<UITooltipWorld>();
				if (this.tooltipWorld == null) {
					this.tooltipWorld = this.gameObject.AddComponent< UITooltipWorld >();
				}
			}
			// The tooltip text is rebuilt each time the cursor enters, so team, hull and player
			// details are current when shown.
			this.tooltipWorld.callbackEnter = delegate(GameObject inc_ob) {
				this.tooltipWorld.text = this.GetTooltipText();
			};
			this.tooltipWorld.text = this.GetName();
			this.tooltipWorld.callbackClick = delegate(GameObject inc_ob) {
				// Two clicks closer together than MasterUI.doubleClickThresh, with CursorAim not
				// held, open the unit menu; with a 0.3 threshold, clicks at 10.0 and 10.2 open it,
				// while a click at 10.5 only records a new first click.
				if (this.clickPrev > MasterTime.realTime - MasterUI.doubleClickThresh && !cInput.GetKey("CursorAim")) {
					this.clickPrev = 0;
					MasterUI.cursorMove = 0;
					MenuUnit.Open(this.gameObject);
				} else {
					this.clickPrev = MasterTime.realTime;
				}
			};
		}

		public string GetTooltipText () {
			// Builds a rich-text string from up to four parts: class name, team relation with
			// hull, player line, admin ID and an entering hint, each later part starting on a new
			// line when text already exists.
			string incText = string.Empty;
			string color_neutral = "<color=#"+MaterialHelper.ColorToHex(MenuMain.colorClose)+"CC>";
			string team_color = "<color=#"+MaterialHelper.ColorToHex(this.GetTeam().GetColor())+">";
			if (this.unitClass != null && this.unitClass.GetName() != string.Empty) {
				incText += this.unitClass.GetName();
			}
			// Units with team 0 or below get no relation tag; otherwise the tag reads Enemy, Yours
			// or Ally, framed by brackets in the team color.
			if (teamID > 0) {
				incText += " "+team_color+"[</color>"+color_neutral;
				if (teamID != MasterPlayers.GetMyTeamID()) {
					incText += "Enemy";
				} else {
					if (GetControllerPlayerID() == MasterPlayers.GetMyID()) {
						incText += "Yours";
					} else {
						incText += "Ally";
					}
				}
				incText += "</color>"+team_color+"]</color>";
				// Hull is shown only to the same team and only while positive; "{0:0.}" rounds it
				// to a whole number, so 57.6 prints as 58.
				if (this.teamID == MasterPlayers.GetMyTeamID() && this.hullScript.GetHull() > 0) {
					incText += " "+string.Format("{0:0.}",this.hullScript.GetHull())+"<color=#"+MaterialHelper.ColorToHex(this.hullScript.GetHullColor())+">hp</color>";
				}
			}
			// Owned units show their owner; unowned units show the player who controls them
			// through the controlledBy chain, if any.
			if (this.playerID > -1) {
				if (incText.Length > 0) { incText += "\n"; } 
				incText += team_color + "Player:</color> ";
				incText += this.GetControllerPlayer().GetName();
				if (this.playerID == MasterPlayers.GetMyID()) {
					incText += team_color+" [</color>"+color_neutral+"You</color>"+team_color+"]</color>";
				}
			} else if (this.GetControllerPlayerID() > -1) {
				if (incText.Length > 0) { incText += "\n"; } 
				incText += color_neutral + "Player:</color> ";
				incText += this.GetControllerPlayer().GetName();
				if (this.playerID == MasterPlayers.GetMyID()) {
					incText += team_color+" [</color>"+color_neutral+"You</color>"+team_color+"]</color>";
				}
			}
			// Players with admin permission also see the unit ID.
			if (MasterPlayers.GetMyPlayer().GetPermission("admin") > 0) {
				incText += color_neutral+" id:"+this.unitID+"</color>";
			}
			Unit my_unit = MasterUnits.GetMyUnit();
			// The hint only appears when the local player's unit could enter this one right now,
			// and shows the key bound to TeamMenu.
			if (my_unit != null && this.CanUnitEnter(my_unit) > 0) {
				if (incText.Length > 0) { incText += "\n"; } 
				incText += "Enterable (Press "+MasterSettings.GetNiceKeystroke(cInput.GetText("TeamMenu"))+")";
			}
			return incText;
		}

		public void ApplyMassMod (float inc_mass_mod) {
			// The modifier accumulates across calls and the rigidbody mass is recomputed from the
			// class mass; the group total that CalculateMassJointed returns is not stored here,
			// and SetClass stores it separately through SetMassJointed.
			this.massMod += inc_mass_mod;
			thisRigid.mass = this.unitClass.mass + this.massMod;
			this.CalculateMassJointed();
		}

		public void SetMassJointed (float inc_mass) {
			// A child locked with parentLockPos 1 passes the value up to its parent, so it reaches
			// the root and then spreads down through locked children, leaving every unit in the
			// rigid group holding the same total.
			this.massJointed = inc_mass;
			if (this.parentLockPos == 1 && this.parent > -1) {
				GetParent().SetMassJointed(inc_mass);
			} else {
				this.SetMassJointedChildren( inc_mass );
			}
		}
		
		public void SetMassJointedChildren (float inc_mass) {
			// Only children locked with parentLockPos 1 share the group total; followers and free
			// children keep their own value.
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU.parentLockPos == 1) {
					CU.massJointed = inc_mass;
					CU.SetMassJointedChildren(inc_mass);
				}
			}
		}

		public float GetMassJointed () {
			// Logs the unit when its group mass is exactly zero.
			if (this.massJointed == 0.0f) {
				Debug.Log("0 mass");
				Debug.Log(gameObject);
			}
			return this.massJointed;
		}

		public float CalculateMassJointed () {
			// Climbs to the root of the rigid group and sums from there; for a root of 10 with a
			// locked child of 3 that has a locked grandchild of 2, plus a follower child of 5,
			// every member gets 15.
			if (this.parentLockPos == 1 && this.parent > -1) {
				return this.GetParent().CalculateMassJointed();
			} else {
				return this.GetMassJointedChildren();
			}
		}
		
		public float GetMassJointedChildren () {
			// Starts from this rigidbody's mass and adds only locked children, skipping IDs that
			// no longer resolve to a unit.
			float outMass = this.thisRigid.mass;
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU != null && CU.parentLockPos == 1) {
					outMass += CU.GetMassJointedChildren();
				}
			}
			return outMass;
		}
		
	// parent related
		public void SetChild (int inc_id) {
			// The child must already be registered; the group mass is recomputed because a locked
			// child adds weight.
			Unit child_unit = MasterUnits.GetUnit(inc_id);
			this.children[inc_id] = child_unit.gameObject;
			this.SetMassJointed(this.CalculateMassJointed());
		}
		public void RemoveChild (int inc_id) {
			// The child's parentScript is cleared before RemoveFromParent, so that call does not
			// call back into this RemoveChild and loop.
			if (this.children.ContainsKey(inc_id) && this.children[inc_id] != null) {
				Unit child_unit = this.children[inc_id].GetComponent<Unit>();
				if (child_unit != null && child_unit.parent == this.unitID) {
					child_unit.parentScript = null;
					child_unit.RemoveFromParent();
				}
			}
			// The key is removed even when its object is gone, then the group mass is recomputed
			// without it.
			this.children.Remove(inc_id);
			this.SetMassJointed(this.CalculateMassJointed());
		}
		public List<GameObject> GetChildrenList () {
			// Returns a new list, so callers can change children while walking it.
			return new List<GameObject>(this.children.Values);
		}
		public void CleanChildren () {
			// Dead keys are collected first and removed afterwards, because removing from a
			// Dictionary while enumerating it throws.
			List<int> removals = new List<int>();
			foreach (KeyValuePair<int,GameObject> child_data in this.children) {
				if (child_data.Value == null) {
					removals.Add(child_data.Key);
				}
			}
			foreach (int removal in removals) {
				this.RemoveChild(removal);
			}
		}

		public Unit GetParent () {
			return this.parentScript;
		}
		public GameObject GetParentOb () {
			return this.parentOb;
		}
		public void RemoveFromParent () {
			// Detaches from the parent unit's children, but parentScript itself is not cleared
			// here.
			if (this.parentScript != null) { 
				this.parentScript.RemoveChild(this.unitID);
			}
			this.parent = -1;
			this.parentOb = null;
		}
		public void SetParent (int inc_parent) {
			// Detaches from any current parent first, then registers with the new one before the
			// joint is rebuilt.
			this.RemoveFromParent();
			this.parent = inc_parent;
			if (inc_parent > -1) {
				Unit thatUnit = MasterUnits.GetUnit(inc_parent);
				this.parentScript = thatUnit;
				this.parentOb = thatUnit.gameObject;
				thatUnit.SetChild(this.unitID);
			} else {
				this.parentOb = null;
			}
			this.SetupParentJoint();
		}
		public void SetParentOb (GameObject inc_parent_ob) {
			// -2 marks a parent that is not a unit; no children entry is made, so mass and team
			// propagation do not reach it.
			this.RemoveFromParent();
			this.parent = -2;
			this.parentOb = inc_parent_ob;
			SetupParentJoint();
		}

		public void SetupParentJoint () {
			// Any existing joint or follower is destroyed before the attachment is rebuilt from
			// the current lock settings.
			if (this.parentJoint != null) {
				Destroy(this.parentJoint);
			}
			if (this.parentFollower != null) {
				Destroy(this.parentFollower);
			}
			// With no parent only the group mass is refreshed, since this unit is now its own
			// root.
			if (this.parentOb == null || this.parent == -1) {
				this.SetMassJointed(this.CalculateMassJointed());
				return ;
			}
			this.parentRigid = this.parentOb.GetComponent<Rigidbody>();
			if (!this.parentOb.active) {
				Debug.Log("parent j deactive");
			}
			if (!this.gameObject.active) { 
				Debug.Log("child j deactive");
			}
			// Lock mode 1 fixes all six axes to the parent's rigidbody, placing the anchor
			// explicitly at parentRelPos in the parent's local space, with projection pulling back
			// drift in position and rotation.
			if (this.parentLockPos == 1) {
				this.parentJoint = this.gameObject.AddComponent< ConfigurableJoint >();
				this.parentJoint.connectedBody = this.parentRigid;
				this.parentJoint.xMotion = ConfigurableJointMotion.Locked;
				this.parentJoint.yMotion = ConfigurableJointMotion.Locked;
				this.parentJoint.zMotion = ConfigurableJointMotion.Locked;
				this.parentJoint.angularXMotion = ConfigurableJointMotion.Locked;
				this.parentJoint.angularYMotion = ConfigurableJointMotion.Locked;
				this.parentJoint.angularZMotion = ConfigurableJointMotion.Locked;
				this.parentJoint.autoConfigureConnectedAnchor = false;
				this.parentJoint.connectedAnchor = this.parentRelPos;
				this.parentJoint.projectionMode = JointProjectionMode.PositionAndRotation;
			}
			// A TransFollower is needed for positional lock 2 or for rotation lock; each use flag
			// is switched on or off below to match the settings.
			if (this.parentLockPos == 2 || this.parentLockRot == 1) { 
				if (this.parentFollower == null) {
					this.parentFollower = this.gameObject.AddComponent< TransFollower >();
				}
				this.parentFollower.thatTrans = this.parentOb.transform;
			}
			if (this.parentLockRot == 1) {
				this.parentFollower.relRot = this.parentRelRot;
				this.parentFollower.useRot = 1;
			} else {
				if (this.parentFollower != null) {
					this.parentFollower.useRot = 0;
				}
			}
			if (this.parentLockPos == 2) {
				this.parentFollower.relPos = this.parentRelPos;
				this.parentFollower.usePos = 1;
			} else {
				if (this.parentFollower != null) {
					this.parentFollower.usePos = 0;
				}
			}
			// Recomputed last, because attaching with lock 1 changes the rigid group.
			this.SetMassJointed(this.CalculateMassJointed());
		}
		public void OnEnable () {
			// Reconnects a locked joint's body each time the object is enabled again, such as
			// after Deactivate and Activate.
			if (this.parentJoint != null && this.parentLockPos == 1 && this.parentRigid != null) {
				this.parentJoint.connectedBody = this.parentRigid;
			}
		}

		public void SetEnterable (int inc_int) {
			this.enterable = inc_int;
			// Guarantees at least one seat, since CanUnitEnter needs more seats than occupants.
			if (this.enterableSeats < 1) {
				this.enterableSeats = 1;
			}
		}


		public int IsPrimary () {
			return this.isPrimary;
		}
		public int SetPrimary (int incActive) {
			// isPrimary is stored even when no player is attached, though the method then returns
			// 0 and skips the rest.
			this.isPrimary = incActive;
			if (!this.unitPlayer) {
				return 0;
			}
			this.unitPlayer.SetPrimaryUnit(this);
			
			// Only the local player's primary unit takes the camera, the HUD hull and energy
			// readouts, an aimer and the isMe flag.
			if (MasterPlayers.myID == this.unitPlayer.playerID && this.isPrimary == 1) {
				Viewer.SetSpectateMode(0);
				Viewer.SetTarget(this.transform);
				UIHullText.SetMyHull(this.hullScript);
				UIEnerText.SetMyHull(this.gameObject.GetComponent<UnitEnergy>());
				this.createAimer();
				this.isMe = 1;
				MasterPlayers.myType = this.typeID;
				MasterUI.NewPrimary();
			}
			this.RefreshLabel();

			return 1;
		}

		public void SetProperty (string inc_prop, string inc_value) {
			int parsed = 0;
			// Only "team" is handled; a value that does not parse as an integer is ignored.
			if (inc_prop == "team" && int.TryParse(inc_value, out parsed)) {
				SetTeam(parsed);
			}
		}

		[RPC] public void SetPlayer (int incplayer) {
			// playerID is stored even when the player is unknown, which is only logged; on the
			// server a real owner is marked with relevancy 2.
			playerID = incplayer;
			if (MasterPlayers.GetPlayer(incplayer) != null) {
				unitPlayer = MasterPlayers.GetPlayer(incplayer);
				if (incplayer > -1 && MasterConnect.isServer) {
					SetPlayerRelevancy(unitPlayer, 2);
				}
			} else {
				MasterConsole.Log("unit "+unitID+" assigned a missing player "+incplayer,1);
			}
			RefreshLabel();
		}

		public void SetTeam (int inc_team) {
			// The first call records the original team; later calls remove the unit from the old
			// team's list before joining the new one.
			if (this.teamIDInit == -2) {
				this.teamIDInit = inc_team;
			} else {
				this.RemoveFromTeam();
			}
			this.teamID = inc_team;
			if (this.wallScript.wallScript != null) {
				this.wallScript.wallScript.team = this.teamID;
			}
			SubTeam curTeam = MasterPlayers.GetTeam(this.teamID);
			// The unit ID is added only once, and only when the team exists.
			if (curTeam != null && !curTeam.units.Contains(this.unitID)) {
				curTeam.units.Add(this.unitID);
			}
			if (this.modelScript != null && this.modelScript.modelOb != null) {
				this.modelScript.modelOb.SendMessage("SetTeam",inc_team, SendMessageOptions.DontRequireReceiver);
			}
			this.gameObject.BroadcastMessage("OnTeamSet", inc_team, SendMessageOptions.DontRequireReceiver);
			this.SetupColor();
			// Team changes spread down to children and up to the parent; the equality checks stop
			// the spread, so when a parent sets team 2 its child sets 2 and then finds the parent
			// already on 2.
			foreach (KeyValuePair<int,GameObject> child_data in this.children) {
				Unit U = MasterUnits.GetUnit(child_data.Key);
				if (U.GetTeamID() != this.teamID) {
					U.SetTeam(inc_team);
				}
			}
			if (this.parent > -1) {
				Unit T = MasterUnits.GetUnit(this.parent);
				if (T.GetTeamID() != this.teamID) {
					T.SetTeam(inc_team);
				}
			}
		}

		public void RemoveFromTeam () {
			SubTeam curTeam = MasterPlayers.GetTeam(this.teamID);
			if (curTeam != null && curTeam.units.Contains(this.unitID)) {
				curTeam.units.Remove(this.unitID);
			}
		}

		public void SetupColor () {
			// Requires the team to exist, as its color is read directly.
			this.SetColor( MasterPlayers.GetTeam(this.teamID).color);
		}
		
		public int IsOnScreen () {
			return this.isOnScreen;
		}
		
	// Utility shenanigans
		public void AddUtil (GameObject incOb) {
			int incId = incOb.GetComponent<Utility>().ID;
			
			// A utility whose ID is already present is ignored.
			if (this.utils_dict.ContainsKey(incId)) {
				return ;
			}
			this.utils_dict.Add(incId, incOb);
		}

		public void RemoveUtil (int inc_id) {
			this.utils_dict.Remove(inc_id);
		}

		public void RemoveUtil (GameObject incOb) {
			int incID = incOb.GetComponent<Utility>().ID;
			this.utils_dict.Remove(incID);
		}

		public Dictionary<int, GameObject> GetUtils (string inc_label) {
			return GetUtils(MasterUtils.GetUtilID(inc_label));
		}
		public Dictionary<int, GameObject> GetUtils (int inc_type) {
			// Returns a new dictionary with only the utilities whose type matches, keyed like
			// utils_dict.
			Dictionary<int, GameObject> outDict = new Dictionary<int, GameObject>();
			foreach (KeyValuePair<int, GameObject> p in this.utils_dict) {
				Utility u = p.Value.GetComponent<Utility>();
				if (u != null && u.GetTypeID() == inc_type) {
					outDict[p.Key] = p.Value;
				}
			}
			return outDict;		
		}

		public GameObject GetUtil (string inc_label) {
			return GetUtil(MasterUtils.GetUtilID(inc_label));
		}
		public GameObject GetUtil (int inc_type) {
				// Returns the first utility of the type in dictionary enumeration order, or null.
				foreach (KeyValuePair<int, GameObject> p in this.utils_dict) {
					Utility u = p.Value.GetComponent<Utility>();
					if (u != null && u.GetTypeID() == inc_type) {
						return p.Value;
					}
				}
			return null;
		}
		
		public void AddAffector (UtilAffector inc_affector) {
			this.affectors.Add(inc_affector);
			// The UI entry is added only when the local player controls this unit.
			if (this.IsControlledByMe() == 1) {
				UIAffector.AddAffector(inc_affector);
			}
		}
		public void RemoveAffector (UtilAffector inc_affector) {
			if (inc_affector.uiAffector != null) {
				inc_affector.uiAffector.Remove(inc_affector);
			}
			this.affectors.Remove(inc_affector);
		}
		
		public void SetDestroyer (GameObject incOb) {
			// Later calls are ignored once a destroyer is set.
			if (this.destroyer != null) { return ; }
			this.destroyer = incOb;
		}
		public GameObject GetDestroyer () {
			return this.destroyer;
		}
		public string GetDestroyMode () {
			return this.destroyMode;
		}
		public Utility GetDestroyerUtil () {
			if (this.destroyer != null) {
				return this.destroyer.GetComponent<Utility>();
			}
			return null;
		}
		public int GetDestroyerUnitID () {
			if (this.destroyer != null) {
				return this.destroyer.GetComponent<Utility>().GetUnitID();
			}
			return -1;
		}
		public int GetDestroyerTeamID () {
			if (this.destroyer != null) {
				return this.destroyer.GetComponent<Utility>().GetTeamID();
			}
			return -1;
		}

		public int GetDestroyerPlayerID () {
			if (this.destroyer != null) {
				return this.destroyer.GetComponent<Utility>().GetPlayerID();
			}
			// Returns -2 when no destroyer is known, unlike the unit and team getters, which
			// return -1.
			return -2;
		}

	// self destruct
		[RPC] public void DestroyMe (string inc_mode = "") {
			// The server destroys the unit through the server path; clients destroy it locally
			// through MasterUnits.
			if (Network.isServer) {
				MasterUnits.ServerDestroyUnit(this.unitID, inc_mode);
			} else {
				MasterUnits.thisScript.DestroyUnit(this.unitID, inc_mode);
			}
		}

		public void DestroyUnit (string inc_mode = "") {
			// An empty mode keeps any mode already stored.
			if (inc_mode != string.Empty) {
				destroyMode = inc_mode;
			}
			if (this.affectors.Count > 0) {
				foreach (UtilAffector affector in this.affectors) {
					if (affector != null && affector.uiAffector != null) {
						affector.uiAffector.Remove(affector);
					}
				}
			}
			this.DisableCollider();
			// While the game is quitting, the notifications to components, utilities and the zone
			// are skipped.
			if (MasterGame.isQuitting < 1) {
				this.gameObject.SendMessage("Destroying", this.destroyMode, SendMessageOptions.DontRequireReceiver);
				// Walks a copy of the keys, so changes to utils_dict during the UnitDestroying
				// calls do not break the loop.
				List<int> CL = new List<int>(this.utils_dict.Keys);
				foreach (int key in CL) {
					GameObject CO = this.utils_dict[key];
					if (CO == null) {continue;}
					CO.GetComponent<Utility>().UnitDestroying();
				}
				MasterGame.zoneObject.SendMessage("OnUnitDestroy", this.gameObject, SendMessageOptions.DontRequireReceiver);
			}
			// Releases this unit from the unit it sat in, releases the unit it steered and tells
			// its own controller it no longer steers anything.
			if (this.enteredIn > -1) {
				Unit otherU = MasterUnits.GetUnit(this.enteredIn);
				if (otherU != null) {
					otherU.UnitExit(this);
				}
			}
			this.RemoveFromParent();
			if (this.controlling > -1) {
				Unit otherU = MasterUnits.GetUnit(this.controlling);
				if (Network.isServer) {
					MasterUnits.ServerSetControlledBy(this.controlling, -1);
				} else {
					MasterUnits.thisScript.SetControlledBy(this.controlling, -1);
				}
			}
			if (this.controlledBy > -1) {
				Unit otherU = MasterUnits.GetUnit(this.controlledBy);
				otherU.SetControlling(-1);
			}
			if (MasterConnect.isServer) {
				// Kill feed: "t" is killer name, three spaces, victim name; for killer "Ann" and
				// victim "Bo", the text "Ann   Bo" gets the killer's team color at 0, "0" at 3,
				// and the victim's color at 6, player links at 0 and 6, the weapon icon over the
				// 3-character gap at 3, and its team marker at 4.
				if (this.destroyer != null && this.IsPrimary() > 0) {
					Utility deUtil = this.destroyer.GetComponent<Utility>();
					if (deUtil != null) {
						if (deUtil.playerID > -1) {
							Dictionary<string,object> sendParams;
							sendParams = new Dictionary<string,object>();
							sendParams.Add("i", MasterTime.realTime );
							sendParams["t"] = deUtil.GetPlayer().GetName()+"   "+this.GetPlayer().GetName();
							sendParams["c"] = new Dictionary<string,object>{
								{"0",MaterialHelper.ColorToHex(deUtil.GetPlayer().GetTeam().GetColor())},
								{(deUtil.GetPlayer().GetName().Length).ToString(),"0"},
								{(deUtil.GetPlayer().GetName().Length+3).ToString(),MaterialHelper.ColorToHex(this.GetPlayer().GetTeam().GetColor())},
							};
							sendParams["p"] = new Dictionary<string,object>{
								{"0",new Dictionary<string,object>{ {"id",deUtil.GetPlayer().playerID},{"c",deUtil.GetPlayer().GetName().Length}}},
								{(deUtil.GetPlayer().GetName().Length+3).ToString(),new Dictionary<string,object>{{"id",this.GetPlayer().playerID},{"c",this.GetPlayer().GetName().Length}}},
							};
							sendParams["util"] = new Dictionary<string,object>{
								{deUtil.GetPlayer().GetName().Length.ToString(),new Dictionary<string,object>{ {"u",deUtil.GetTypeID()},{"c",3}}}
							};
							sendParams["utili"] = new Dictionary<string,object>{
								{(deUtil.GetPlayer().GetName().Length+1).ToString(),new Dictionary<string,object>{ {"u",deUtil.GetTypeID()},{"t",deUtil.GetPlayer().GetTeamID()}}},
							};
							MasterConsole.ServerSendMessage(sendParams, -2);
							if (deUtil.playerScript != null) {
								deUtil.playerScript.CreditScoreKills(1);
							}
						} else {
							Unit parentUnit = deUtil.GetUnit();
							if (parentUnit != null) {
								Dictionary<string,object> sendParams;
								sendParams = new Dictionary<string,object>();
								sendParams.Add("i", MasterTime.realTime );
								SubPlayer killerPlayer = this.GetPlayer();
								string t1 = parentUnit.GetName();
								string t2 = killerPlayer.GetName();
								sendParams["t"] = t1+"   "+t2;
								sendParams["c"] = new Dictionary<string,object>{
									{"0",MaterialHelper.ColorToHex(parentUnit.GetTeam().GetColor())},
									{(t1.Length).ToString(),"0"},
									{(t1.Length+3).ToString(),MaterialHelper.ColorToHex(killerPlayer.GetTeam().GetColor())},
								};
								sendParams["p"] = new Dictionary<string,object>{
									{ (t1.Length+3).ToString(),
										new Dictionary<string,object>{ 
											{"id",killerPlayer.playerID},
											{"c",t2.Length}
										}
									}
								};
								sendParams["unit"] = new Dictionary<string,object>{
									{ "0" ,
										new Dictionary<string,object>{
											{"id",parentUnit.GetID()},
											{"c",t1.Length}
										}
									}
								};
								sendParams["util"] = new Dictionary<string,object>{
									{t1.Length.ToString(),new Dictionary<string,object>{ {"u",deUtil.GetTypeID()},{"c",3}}}
								};
								sendParams["utili"] = new Dictionary<string,object>{
									{(t1.Length+1).ToString(),new Dictionary<string,object>{ {"u",deUtil.GetTypeID()},{"t",parentUnit.GetTeamID()}}},
								};
								foreach (SubPlayer pl in MasterPlayers.GetPlayersReal()) {
									if (pl.teamID == killerPlayer.GetTeamID() || pl.teamID == parentUnit.GetTeamID()) {
										MasterConsole.ServerSendMessage(sendParams, pl.playerID);
									}
								}
							}
						}
					}
				}
				// Occupants are destroyed with this unit and credited to the same destroyer.
				List<GameObject> obs = new List<GameObject>(this.entered_units.Values);
				foreach (GameObject obj in obs) {
					Unit ou = obj.GetComponent<Unit>();
					ou.SetDestroyer(this.destroyer);
					ou.DestroyMe(inc_mode);
				}
				// Children are detached, and when childrenLinkHull is above 0 they are also
				// destroyed on the server with the same destroyer.
				if (this.children.Count > 0) {
					List<GameObject> cObs = new List<GameObject>(this.children.Values);
					foreach (GameObject o in cObs) {
						if (o != null) {
							Unit u = o.GetComponent<Unit>();
							if (u != null) {
								if (u.parent == this.GetID()) {
									u.RemoveFromParent();
								}
								if (this.childrenLinkHull > 0) {
									u.SetDestroyer(this.destroyer);
									MasterUnits.ServerDestroyUnit(u.unitID, inc_mode);
								}
							}
						}
					}
				}
			}
			// A primary unit's death records the time and adds one death to its player.
			if (this.isPrimary > 0) {
				this.unitPlayer.dieTime = MasterTime.gameTime;
				this.unitPlayer.CreditScoreDeaths(1);
			}

			this.RemoveFromTeam();
			// Team removal and registry deletion come last, after every step that looks up this
			// unit's ID.
			MasterUnits.DeleteUnit(this.unitID);
		}

		public void createAimer () {
			GameObject aimerOb;
			// Spawns the aimer effect as a child two units below and one ahead of the unit, with
			// no local rotation.
			aimerOb  = Instantiate(Resources.Load("1prefabs/unit/playerAimer")) as GameObject;
			aimerOb.transform.parent = this.transform;
			aimerOb.transform.localPosition = new Vector3(0 , -2 , 1);
			aimerOb.transform.localRotation = Quaternion.identity;
			aimerOb.GetComponent<ParticleSystem>().Play();
		}

	// pass-through
		public GameObject GetModelOb () {
			return this.modelScript.modelOb;
		}
		public Vector3 GetPosition () {
			return this.thisRigid.position;
		}
		public Quaternion GetRotation () {
			return this.thisRigid.rotation;
		}
		public float GetYRot () {
			return this.thisRigid.rotation.eulerAngles.y;
		}
		public Vector3 GetVelocity () {
			return this.movementScript.GetVelocity();
		}
		public int IsMine () {
			return isMe;
		}

		public void UnitExit (Unit inc_unit) {
			// Updates both sides: the occupant list here and the exiting unit's enteredIn, then
			// relabels.
			this.entered_units.Remove(inc_unit.GetID());
			inc_unit.SetEnteredIn(-1);
			this.RefreshLabel();
		}

		public void UnitEnter (Unit inc_unit) {
			this.entered_units[inc_unit.GetID()] = inc_unit.gameObject;
			inc_unit.SetEnteredIn(this);
			this.RefreshLabel();
		}
		
		public void SetEnteredIn (Unit inc_unit) {
			this.SetEnteredIn(inc_unit.GetID());
		}

		public void SetEnteredIn (int inc_id) {
			// A unit inside another loses its collider, is hidden and stops; leaving restores
			// collider and visibility.
			this.enteredIn = inc_id;
			if (inc_id > -1) {
				this.DisableCollider();
				this.SetVisible(0);
				this.movementScript.SetVelocity(Vector3.zero);
			} else {
				this.EnableCollider();
				this.SetVisible(1);
			}
			this.RefreshLabel();
		}

	// wall
		public void CheckInWall () {
			// Checks a 0.5 radius around the unit on the wall layer; only Wall components with
			// affUnit above 0 count.
			Collider[] hitColliders = Physics.OverlapSphere(GetPosition(), 0.5f , MasterGame.GetLayerMask("wall"));
			int hitQty = hitColliders.Length;
			Vector3 outVec = this.GetPosition();
			
			foreach (Collider col in hitColliders) {
				Wall WA = col.gameObject.GetComponent<Wall>();
				if (WA != null && WA.affUnit > 0) {
					// The push direction is the offset from the last counted wall's center; a unit
					// exactly at the center is pushed left instead.
					outVec = GetPosition() - col.transform.position;
				} else {
					hitQty += -1;
				}
			}
				if (hitQty > 0) {
					if (outVec == Vector3.zero) {
						outVec = Vector3.left;
					}
					// Scales the offset by 0.0001, a small nudge rather than a full push out.
					this.movementScript.ApplyForce(outVec * 0.0001f, Vector3.zero);
				}
		}


	// unit relevancy
		public void CheckLocalRelevancy () {
			// Units controlled by the local player always stay active; others are deactivated when
			// farther from the local player than relevancyRangeSqr allows, so with a 100 range
			// (10000) a unit 120 away (14400) is deactivated.
			if (this.GetControllerPlayerID() != MasterPlayers.GetMyID()) {
				if ((MasterPlayers.GetMyPlayer().position - this.GetPosition()).sqrMagnitude > MasterUnits.relevancyRangeSqr) {
					this.SetRelevancyLocal(-1);
					return ;
				}
			}
			this.SetRelevancyLocal(1);
		}

		public void CheckPlayersRelevancy () {
			// For each connected player, relevancy is 1 within range or when that player controls
			// the unit, else 0.
			foreach (SubPlayer player_data in MasterPlayers.GetPlayersConnected()) {
				if (this.GetControllerPlayerID() != player_data.playerID) {
					if ((player_data.position - this.GetPosition()).sqrMagnitude > MasterUnits.relevancyRangeSqr) {
						this.SetPlayerRelevancy(player_data, 0);
						continue;
					}
				}
				this.SetPlayerRelevancy(player_data, 1);
			}
		}

		public void SetPlayerRelevancy (SubPlayer inc_player, int inc_relevancy) {
			// Units attached to a parent unit with ID above 0 are skipped, since the parent's
			// update reaches them, and so are player IDs below 1.
			if ((this.parentOb != null && this.parent > 0)
				|| inc_player.playerID < 1) {
				return ;
			}
			// Network updates are sent only when either side's stored value differs; a unit
			// becoming relevant gets its position sent before the relevancy change.
			if (!inc_player.relevant_units.ContainsKey(this.unitID) || inc_player.relevant_units[this.unitID] != inc_relevancy 
				|| !this.player_relevancy.ContainsKey(inc_player.GetID()) || this.player_relevancy[inc_player.GetID()] != inc_relevancy) {
				if (inc_relevancy > 0) {
					MasterUnits.ServerSendPositionUpdate(this.unitID, inc_player, this.GetPosition());
				}
				MasterUnits.ServerSendRelevancyUpdate(this.unitID, inc_player, inc_relevancy);
			}
			this.SetPlayerRelevancyChildren(inc_player, inc_relevancy);
		}

		public void SetPlayerRelevancyChildren (SubPlayer inc_player, int inc_relevancy) {
			// NetworkView scope decides whether state sync reaches that player; player 0 is never
			// scoped out.
			if (this.netView != null && inc_player.playerID != 0) {
				if (inc_relevancy < 1) {
					this.netView.SetScope(inc_player.netPlayer, false);
				} else {
					this.netView.SetScope(inc_player.netPlayer, true);
				}
			}
			inc_player.SetRelevantUnit(this.unitID, inc_relevancy);
			this.player_relevancy[inc_player.GetID()] = inc_relevancy;
			foreach (KeyValuePair<int,GameObject> child_data in this.children) {
				Unit U = MasterUnits.GetUnit(child_data.Key);
				if (U != null) {
					U.SetPlayerRelevancyChildren(inc_player, inc_relevancy);
				}
			}
		}

		public int GetPlayerRelevancy (SubPlayer inc_player) {
			// Player 0 and the controlling player always get 2.
			if (inc_player.playerID == 0 || this.GetControllerPlayerID() == inc_player.GetID() || inc_player.GetID() == this.GetControllerPlayerID()) {
				return 2;
			}
			if (this.player_relevancy.ContainsKey(inc_player.GetID())) {
				return this.player_relevancy[inc_player.GetID()];
			}
			return 0;
		}

		public List<SubPlayer> GetRelevantPlayers () {
			List<SubPlayer> out_players = new List<SubPlayer>();
			foreach (KeyValuePair<int,int> relevant_data in this.player_relevancy) {
				// Players stored with relevancy below 1 are left out.
				if (relevant_data.Value < 1) { continue; }
				SubPlayer relevant_player = MasterPlayers.GetPlayer(relevant_data.Key);
				if (relevant_player != null) {
					out_players.Add(relevant_player);
				}
			}
			return out_players;
		}

		public void SetRelevancyLocal (int inc_relevancy) {
			if (inc_relevancy < 1) {
				// Deactivation itself waits for LateUpdate, while movement states are blanked at
				// once.
				this.Deactivate();
				this.movementScript.CreateBlankStates();
			}
			if (inc_relevancy > 0) {
				this.isOnScreen = 1;
				this.Activate();
			}
		}

		public void Activate () {
			// Activation is immediate and cancels any pending deactivation; child objects without
			// a registered Unit are switched on directly.
			if (!this.gameObject.active) {
				this.gameObject.SetActive(true);
			}
			this.deactivateThisFrame = 0;
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU != null) {
					CU.Activate();
				} else if (CO.Value != null && !CO.Value.active) {
					CO.Value.SetActive(true);
				}
			}
		}

		public void Deactivate () {
			// This object is only flagged for LateUpdate, while child objects without a registered
			// Unit are switched off at once.
			this.isOnScreen = 0;
			this.deactivateThisFrame = 1;
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU != null) {
					CU.Deactivate();
				} else if (CO.Value != null && CO.Value.active) { 
					CO.Value.SetActive(false);
				}
			}
		}
	
	// visibility
		public int GetVisible () {
			return this.visible;
		}

		public void SetVisible (int inc_set) {
			// Also writes uninvisThisFrame, so any value other than 1 stops LateUpdate from
			// forcing visibility back on.
			this.visible = inc_set;
			this.uninvisThisFrame = inc_set;
			if (this.visible == 1) {
				this.visibleRange = -1.0f;
			}
		}

		public void ApplyVisibility () {
			// A negative visible resolves against the local player's unit each call; off-screen
			// units stay hidden.
			this.visibleLocal = this.visible;
			if (this.visible < 0) {
				Unit my_unit = MasterUnits.GetMyUnit();
				if (this.IsOnScreen() < 1 || this.IsVisibleTo(my_unit) < 1) {
					this.visibleLocal = -1;
				} else {
					this.visibleLocal = 1;
				}
			}
			// Model, stat bar, tooltip and debug particle are switched only when the resolved
			// state changes.
			if (this.visibleLocal != this.visiblePrev) {
				if (this.visibleLocal > 0) {
					this.modelScript.SetVisible(1);
					this.statbar.EnableBar();
					if (this.tooltipWorld != null) {
						this.tooltipWorld.Disable(0);
					}
					if (MasterSettings.debugPartEnabled) {
						this.movementScript.debugPart.gameObject.SetActive(true);
					}
				} else {
					this.modelScript.SetVisible(0);
					this.statbar.DisableBar();
					if (this.tooltipWorld != null) {
						this.tooltipWorld.Disable(1);
					}
					if (MasterSettings.debugPartEnabled) {
						this.movementScript.debugPart.gameObject.SetActive(false);
					}
				}
				this.RefreshLabel();
			}
			this.visiblePrev = this.visibleLocal;
		}

		public int IsVisibleTo (Unit inc_unit) {
			// Fixed values answer directly; for negative visible, a missing viewer sees nothing
			// and a teammate always sees the unit.
			if (this.visible > 0) {
				return 1;
			} else if (this.visible == 0) {
				return 0;
			}
			if (inc_unit == null) {
				return 0;
			}
			if (inc_unit.GetTeamID() == this.GetTeamID()) {
				return 1;
			}
			// Range test on squared distance; with visibleRange 20 a viewer 25 away gives 625 over
			// 400 and returns -1.
			if ((this.transform.position - inc_unit.transform.position).sqrMagnitude > this.visibleRange * this.visibleRange) {
				return -1;
			}
			return 1;
		}
		
		public int IsControlledByMe () {
			// Compares against the top of the controlledBy chain, so a unit steered by the local
			// unit counts as controlled by the local player.
			if (this.GetController() == MasterUnits.myUnitID) {
				return 1;
			}
			return 0;
		}

		public int GetControlledBy () {
			return this.controlledBy;
		}
		public int GetController () {
			// Follows controlledBy to the top: if A is controlled by B and B by C, which has no
			// controller, A returns C's ID; an unregistered link returns that link's ID.
			if (this.controlledBy < 0) {
				return this.unitID;
			}
			Unit controlling_unit = MasterUnits.GetUnit(this.controlledBy);
			if (controlling_unit != null) {
				return controlling_unit.GetController();
			}
			return this.controlledBy;
		}		

		public void ServerSetControlledBy (int inc_id) {
			if (Network.isServer) {
				MasterUnits.ServerSetControlledBy(this.unitID, inc_id);
			}
		}

		public void SetControlledBy (int inc_id) {
			// controlledBy is stored before the checks below, which rely on the new chain.
			Unit controller = MasterUnits.GetUnit(inc_id);
			this.controlledBy = inc_id;
			this.hullScript.SetHull(this.hullScript.hull);
			// When the local player ends up controlling, clients release kinematics on the whole
			// group and input, rotation, movement and HUD switch to this unit; otherwise they are
			// switched off unless this is the local player's own unit.
			if (controller != null && controller.GetController() == MasterUnits.GetMyUnitID()) {
				if (Network.isClient) {
					this.DisableKinematicParent();
				}
				this.rotationScript.SetIsMe(1);
				this.movementScript.SetIsMe(1);
				this.statbar.EnableBar();
				this.slotMan.SetIsMe(1);
				UIHullText.SetMyHull(this.hullScript);
				UIEnerText.SetMyHull(this.gameObject.GetComponent<UnitEnergy>());
			} else if (this.IsMine() != 1) {
				this.rotationScript.SetIsMe(0);
				this.movementScript.SetIsMe(0);
				this.slotMan.SetIsMe(0);
			}
			this.inputScript.DisableNotMe();
			this.rotationScript.SetupControlledBy();
			this.hullScript.GenHullColor();
			this.RefreshLabel();
		}
		public void SetControlledBy (Unit inc_unit) {
			this.SetControlledBy(inc_unit.GetID());
		}
				
		public Unit GetControllingUnit() {
			return MasterUnits.GetUnit(this.controlling);
		}
		public int GetControlling () {
			return this.controlling;
		}
		public void SetControlling (int inc_id) {
			this.controlling = inc_id;
			// When the local player's unit stops steering another, the HUD readouts return to this
			// unit.
			if (this.IsControlledByMe() == 1 && inc_id == -1) {
				UIHullText.SetMyHull(this.hullScript);
				UIEnerText.SetMyHull(this.gameObject.GetComponent<UnitEnergy>());
			}
			this.inputScript.SetupControlledInput();
			this.rotationScript.SetupControlling();
		}
		public void SetControlling (Unit inc_unit) {
			this.SetControlling(inc_unit.GetID());
		}

		public int IsEmpty () {
			// Empty means no occupants anywhere in the attached tree; a child climbs to its
			// parent, and the root checks its whole child tree.
			if (this.GetEnteredQty() > 0) {
				return 0;
			}
			Unit thatUnit = MasterUnits.GetUnit(this.parent);
			if (thatUnit != null) {
				return thatUnit.IsEmpty();
			}
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU.IsChildrenEmpty() == 0) {
					return 0;
				}
			}
			return 1;
		}
		
		public int IsChildrenEmpty () {
			// Checks occupants of this unit and its descendants only, without climbing to the
			// parent.
			if (this.GetEnteredQty() > 0) {
				return 0;
			}
			foreach (KeyValuePair<int,GameObject> CO in this.children) {
				Unit CU = MasterUnits.GetUnit(CO.Key);
				if (CU.IsChildrenEmpty() == 0) {
					return 0;
				}
			}
			return 1;
		}
		
		public int GetEnteredQty () {
			return this.entered_units.Count;
		}
		
		public int CanUnitEnter (Unit inc_unit) {
			// Entry needs enterable 1, a free seat and either no team (-1) or the same team; with
			// 2 seats and 1 occupant a teammate may enter.
			if (this.enterable == 1) {
				int enteredQty = this.entered_units.Count;
				if (this.enterableSeats > enteredQty && (this.GetTeamID() == -1 || inc_unit.GetTeamID() == this.GetTeamID())) {
					return 1;
				}
			}
			return 0;
		}
		public int CanUnitExit () {
			// True while this unit sits inside another.
			if (this.enteredIn > -1) {
				return 1;
			}
			return 0;
		}
		public int CanUnitExit (Unit inc_unit) {
			if (this.entered_units.ContainsKey(inc_unit.GetID())) {
				return 1;
			}
			return 0;
		}
		
	// interact
		public void InteractMsg (GameObject inc_ob) {
		}

		public void PerformInteract () {
				// A unit inside another first asks to leave; the server calls the handler directly
				// while clients send an RPC.
				if (this.CanUnitExit() == 1) {
					if (Network.isServer) {
						MasterUnits.thisScript.RequestExit(this.enteredIn, this.unitID, MasterConnect.infohack);
					} else {
						MasterUnits.thisNetView.RPC("RequestExit", RPCMode.Server,this.enteredIn, this.unitID);
					}
				}
				
				RaycastHit hit;
				hit = new RaycastHit();
				// Then casts 4 units forward on the unit layer and asks to enter the first
				// enterable unit hit, so one call can request both an exit and an entry.
				if (Physics.Raycast(this.transform.position, this.transform.forward, out hit, 4.0f, MasterGame.GetLayerMask("unit"))) {
					Unit hitUnit = hit.collider.gameObject.GetComponent<Unit>();
					if (hitUnit != null && hitUnit.CanUnitEnter(this) > 0) {
						if (Network.isServer) {
							MasterUnits.thisScript.RequestEnter(hitUnit.unitID, this.unitID, MasterConnect.infohack);
						} else {
							MasterUnits.thisNetView.RPC("RequestEnter", RPCMode.Server, hitUnit.unitID, this.unitID);
						}
						return ;
					}
				}
		}
}
