/*
 * Holds the state of one util: owner unit, team and player, start time and lifetime, a parameter
 * dictionary and named message delegates, plus its ID entry in MasterUtils.util_dict. Awake
 * records start time, frame and initial pose; Start, on the server, allocates a network view ID
 * for a util whose ID is still -1, then applies the lifetime without sending it and builds the
 * tooltip. Update destroys the util once its lifetime has passed or its owner object is gone.
 * Destruction goes through DestroyMe, which hands off to MasterUtils on server or client and falls
 * back to destroying the object directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// Utility.
/// </summary>
public class Utility : MonoBehaviour
{
	public int activatable;
	public int startActivated;
	public int holdActive;
	
	public double triggerDelay;
	public int triggerMoving = -1;
	
	public int stackable;
	public int hidden;
	public int maxQty;
	
	public int droppable = -1;
	
	public Vector3 relativePosition;
	public float relativeRot;
	public float cd = -1;
	public float cdGlobal = -1;
	public int usesGlobal = -1;
	public float energyDrain;
	public float energyRequired;
	public float reloadTime = -1;
	
	public int serverOnly = 0;
	public int destroyWithOwner = 0;
	public float netRange = -1;

	/// <summary>
	/// A negative value means no expiry, since Update only checks when lifetime is 0 or more;
	/// SetLifetime turns -2 into 0.
	/// </summary>
	public float lifetime = -1;

	public string title = string.Empty;
	public string label = string.Empty;
	public string description = string.Empty;

	public GameObject iconOb;

	/// <summary>
	/// -1 means no ID yet; any other value given to SetID is registered in MasterUtils.util_dict.
	/// </summary>
	public int ID = -1;
	[HideInInspector]
	public int utilID = -1;

	[HideInInspector]
	public GameObject slotOb;
	[HideInInspector]
	public UtilSlot slotScript;
	[HideInInspector]
	public int ownerID = -1;
	public GameObject ownerOb;
	public int teamID = -1;
	[HideInInspector]
	public int playerID = -1;
	public string parameter = string.Empty;
	/// <summary>
	/// Awake replaces this dictionary with a new empty one, so entries added before Awake are lost.
	/// </summary>
	public Dictionary<string,object> parameters = new Dictionary<string,object>();
	[HideInInspector]
	public Dictionary<string,List<DelegateString>> utilMessageDeleagates = new Dictionary<string,List<DelegateString>>();
	[HideInInspector]
	public SubPlayer playerScript;

	[HideInInspector]
	public UtilityProjectile projScript;
	[HideInInspector]
	public UITooltipWorld utilTooltip;
	
	[HideInInspector]
	public double utilStartTime;
	[HideInInspector]
	public double utilEndTime;
	[HideInInspector]
	public int utilStartFrame;
	[HideInInspector]
	public int utilSpawnFrame;
	[HideInInspector]
	public int utilStartDate;
	
	[HideInInspector]
	public float initx;			//used to store initial positions
	[HideInInspector]
	public float initz;			//used to store initial positions
	[HideInInspector]
	public float initrot;		//used to store initial positions
	[HideInInspector]
	public float initvx;		//used to store initial velocity
	[HideInInspector]
	public float initvz;		//used to store initial velocity


	

	protected void Awake(){
		parameters = new Dictionary<string, object>();
		
		// A start time or frame already at 1 or above is kept; otherwise the current game time and
		// frame are used.
		if (utilStartTime < 1) {utilStartTime = MasterTime.gameTime;}
		if (utilStartFrame < 1) {utilStartFrame = MasterTime.frameNo;}
		utilStartDate = MasterTime.updates;
		initx = transform.position.x;				//used to store initial positions
		initz = transform.position.z;				//used to store initial positions
		initrot = transform.rotation.eulerAngles.y;	//used to store initial positions
		// IDs below -2 are registered right away; -1 waits for the server path in Start.
		if (ID < -2)
		{
			SetID(ID);
		}
		//set layer
		if (gameObject.layer == 0)
		{
			// Only objects still on layer 0 are moved to the util layer.
			gameObject.layer = MasterGame.GetLayer("util");
		}
	}

	protected void Start(){
		if (Network.isServer == true && ID == -1)
		{
			SetupNetworkView();
		}
		// Position is read again here, so it reflects any move made after Awake; initrot keeps its
		// Awake value.
		initx = transform.position.x;				//used to store initial positions
		initz = transform.position.z;				//used to store initial positions
		
		//set lifetime
		SetLifetime(lifetime, 0);
		
		//setup tooltip
		SetupTooltip();
	}
	
	void Update()
	{
		// With start time 10 and lifetime 5, the util is destroyed on the first Update where game
		// time exceeds 15.
		if (lifetime >= 0 && MasterTime.gameTime > utilEndTime ) { DestroyMe("fiz"); }
		if (destroyWithOwner == 1 && ownerOb == null) { DestroyMe("fiz"); }
	}
	
	//--ownerUnit Functions
	public GameObject GetUnitOb(){ return ownerOb; }
	public UtilSlot GetUtilSlot(){ return slotScript; }
	public int GetUnitID(){ return ownerID; }
	public Unit GetUnit(){ return MasterUnits.GetUnit(ownerID); }
	
	/// <summary>
	/// Returns 1 when the owning unit is controlled locally, 2 when only the player ID matches the
	/// local player, and 0 otherwise.
	/// </summary>
	public int IsMyUtil()
	{
		if (GetOwner() != null &&  GetOwner().IsControlledByMe() > 0) {return 1;}
		else if (playerID == MasterPlayers.myID) {return 2;}
		
		return 0;
	}
	
	//--player funcitons
	public SubPlayer GetPlayer(){ return MasterPlayers.GetPlayer(playerID); }
	public int GetPlayerID(){ return playerID; }
	public void SetPlayer(int inc_id)
	{
		playerID = inc_id;
		playerScript = MasterPlayers.GetPlayer(playerID);
	}
	
	//--team funcitons
	public SubTeam GetTeam(){ return MasterPlayers.GetTeam(teamID); }
	public int GetTeamID(){ return teamID; }
	public void SetTeam(int inc_teamID)
	{
		
		teamID = inc_teamID;
		// Lets other components on this object react to the new team; having no receiver is not an
		// error.
		gameObject.SendMessage("OnTeamSet", teamID, SendMessageOptions.DontRequireReceiver);
	}
	public void setTeam(int inc_teamID)
	{
		SetTeam (inc_teamID);
	}
	
	//--owner functions
	public void setOwnerSlot(GameObject incOb)
	{
		slotOb = incOb;
		slotScript = slotOb.transform.GetComponent<UtilSlot>();
	}
	
	public int GetOwnerID(){ return ownerID; }
	public Unit GetOwner(){ return MasterUnits.GetUnit(ownerID); }
	public GameObject GetOwnerOb(){ return ownerOb; }
	public void SetOwner(int inc_int)
	{
		// The ID is kept even when no unit is found; only ownerOb is cleared then, and a found
		// unit also has this util added to it.
		ownerID = inc_int;
		
		Unit ownerScript = MasterUnits.GetUnit(inc_int);
		if (ownerScript != null)
		{
			ownerOb = ownerScript.gameObject;
			ownerScript.AddUtil(gameObject);
		}
		else
		{
			ownerOb = null;
		}
	}
	
	public void ServerRefreshOwner(int incOwnerID, int incTeamID, int incPlayerID)
	{
		if (Network.isServer)
		{
			// Server only; forwards the new owner, team and player together with this util's ID.
			MasterUtils.ServerRefreshOwner(GetIDInt(), incOwnerID, incTeamID, incPlayerID);
		}
	}
	
	//--position and orientation
	public void SetRotationInit(float inc_rot)
	{
		// Unlike SetRotation, the projectile is not re-initialised here.
		initrot = inc_rot;

		if (projScript != null)
		{
			projScript.thisRigid.rotation = Trans.QuatY(inc_rot);
		}
	}
	
	public void SetRotation(float inc_rot)
	{
		// A projectile is turned through its rigidbody and re-initialised; any other util turns
		// its transform.
		if (projScript != null)
		{
			projScript.thisRigid.rotation = Trans.QuatY(inc_rot);
			projScript.Init();
		}
		else
		{
			transform.rotation = Trans.QuatY(inc_rot);
		}
	}
	public void SetPositionInit(Vector3 incPos)
	{
		// Only projectiles are moved; other utils ignore this call.
		if (projScript != null)
		{
			projScript.thisRigid.position = incPos;
			projScript.Init();
		}
	}

	//--time access functions
	public double GetStartTime()
	{
		return utilStartTime;
	}
	
	public void SetStartTime(double incStartTime)
	{
		utilStartTime = incStartTime;
		// With lifetime -1 the end time lands before the start, which Update ignores because
		// lifetime is negative.
		utilEndTime = utilStartTime + lifetime;
	}
	
	public void SetStartFrame( int incStartFrame, bool setTime= true)
	{
		utilStartFrame = incStartFrame;
		
		if (projScript != null)
		{
			projScript.projFrameNo = incStartFrame;
		}
		
		if (setTime)
		{
			// The start time becomes the current game time, not a time derived from the given
			// frame.
			SetStartTime(MasterTime.gameTime);
		}
	}
	
	//set lifetime and update end time
	//set incRefresh to 0 to prevent a server send for this command
	public void SetLifetime(float incDuration, int incRefresh = 1)
	{
		// A value of 0 (also reached from -2) means the util is destroyed as soon as game time
		// passes its start time.
		lifetime = incDuration;
		if (lifetime == -2)
		{
			lifetime = 0;
		}
		utilEndTime = utilStartTime + lifetime;
		if (MasterConnect.isServer == true && incRefresh > 0)
		{
			ServerSendLifetime();
		}
	}
	
	public void ServerSendLifetime()
	{
		if(Network.isServer == false){return;}
		// Sends this util's ID and lifetime to every other peer.
		MasterUtils.thisNetView.RPC ("RefreshLifetime", RPCMode.Others, ID, lifetime);
	}
	
	public void UtilMessage(string inc_func_name, string inc_message)
	{
		// An unknown name does nothing; null entries are skipped, and delegates run in the order
		// they were added.
		if (utilMessageDeleagates.ContainsKey(inc_func_name))
		{
			foreach (DelegateString thisDelegate in utilMessageDeleagates[inc_func_name])
			{   
				if (thisDelegate == null)
				{
					continue;
				}
				thisDelegate(inc_message);
			}
		}
	}
	
	public void AddUtilMessageDelegate(string inc_func_name, DelegateString inc_del)
	{
		if (utilMessageDeleagates.ContainsKey(inc_func_name) == false)
		{
			utilMessageDeleagates[inc_func_name] = new List<DelegateString>();
		}
		
		// Duplicates are not filtered, so a delegate added twice runs twice per message.
		utilMessageDeleagates[inc_func_name].Add(inc_del);
	}
	
	//--velocity functions
	public Vector3 GetVelocity()
	{
		return new Vector3(initvx, 0, initvz);
	}
	
	public void setVelocity(Vector3 incVec)
	{
		initvz = incVec.z;
		initvx = incVec.x;
	}
	
	public void setVelocity(float incvx, float incvz)
	{
		initvz = incvz;
		initvx = incvx;
	}
	
	public void SetParameters(string incParam)
	{
		parameter = incParam;
		// Text starting with '{' is parsed as a JSON object and merged key by key, overwriting
		// matching keys and keeping others; failed parsing logs and leaves parameters unchanged.
		// Any other text, empty included, goes under "Param", so "abc" gives parameters["Param"] =
		// "abc".
		if (parameter.Length > 0 && parameter [0] == '{') {
			Dictionary<string, object> ht = MiniJSON.Json.Deserialize(parameter) as Dictionary<string, object>;
			if (ht == null) {
				MasterConsole.Log("Unable to parse json:"+parameter, 1);
			} else {
				foreach (KeyValuePair<string, object> pair in ht) {
					parameters [pair.Key] = pair.Value;
				}
			}
		} else {
			parameters["Param"] = parameter;
		}
	}
	
	public void SetParameter(string inc_key, object inc_value)
	{
		parameters[inc_key] = inc_value;
	}
	

	public string GetParameterString(string inc_key = "Param")
	{
		string param = string.Empty;
		if (parameters.ContainsKey (inc_key))
		{
			// A stored value that is not a string yields null from the cast and so comes back as
			// an empty string.
			param = parameters[inc_key] as string;
		}

		if (param != null)
		{
			return param;
		} 
		else
		{
			return string.Empty;
		}
	}

	public int GetParameterInt(string inc_key)
	{
		if (parameters.ContainsKey (inc_key)) 
		{
			if (parameters [inc_key] is string) 
			{
				int result = 0;
				// Unparsable text yields 0. Types other than string, int or long also yield 0.
				int.TryParse ((string)parameters [inc_key], out result);

				return result;
			}
			else if (parameters [inc_key] is int) 
			{
				return (int)parameters [inc_key];
			}
			else if (parameters [inc_key] is long) 
			{
				// Values outside the int range are truncated by the cast.
				return (int)(long)parameters [inc_key];
			}
		}
		return 0;
	}

	public double GetParameterDouble(string inc_key)
	{
		if (parameters.ContainsKey (inc_key)) 
		{
			// Numeric strings are not parsed here, unlike GetParameterInt; a missing key or any
			// other type returns NaN, which callers must test with double.IsNaN.
			if (parameters [inc_key] is double) 
			{
				return (double)parameters [inc_key];
			}
			else if (parameters [inc_key] is long)
			{
				return (long)parameters [inc_key];
			}
			else if (parameters[inc_key] is int)
			{
				return (int)parameters[inc_key];
			}
			else if (parameters [inc_key] is float) 
			{
				return (float)parameters [inc_key];
			}
		}
		
		return double.NaN;
	}

	public float GetParameterFloat(string inc_key)
	{
		if (parameters.ContainsKey (inc_key)) 
		{
			if (parameters [inc_key] is double)
			{
				// Same rules as GetParameterDouble, narrowed to float.
				return (float)(double)parameters [inc_key];
			}
			else if (parameters [inc_key] is long)
			{
				return (long)parameters [inc_key];
			}
			else if (parameters[inc_key] is int)
			{
				return (int)parameters[inc_key];
			}
			else if (parameters [inc_key] is float)
			{
				return (float)parameters [inc_key];
			}
		}

		return float.NaN;
	}
	
	public Dictionary<string,object> GetParameterDict(string inc_key)
	{
		if (parameters.ContainsKey (inc_key) && parameters [inc_key] is Dictionary<string,object>) 
		{
			return (Dictionary<string,object>) parameters [inc_key];
		}
		// A miss returns a new dictionary each time, so writing to it does not change parameters.
		return new Dictionary<string,object>();
	}

	public object GetParameter(string inc_key)
	{
		if (parameters.ContainsKey (inc_key)) 
		{
			return parameters[inc_key];
		}
		
		return null;
	}

	public bool HasParameter(string inc_param)
	{
		if (parameters.ContainsKey(inc_param))
		{
			return true;
		}
		
		return false;
		
	}

	//get param string
	public string getParameter()
	{
		// After a JSON SetParameters there is no "Param" key unless the JSON had one, so the raw
		// string is returned.
		if (parameters.ContainsKey("Param"))
		{
			return (string)parameters["Param"];
		}
		return parameter;
	}

	//MasterUtils.util_dict
	public void SetID(int inc_id)
	{
		// Registering overwrites any util already stored under that ID, and an entry under the
		// previous ID is not removed.
		ID = inc_id;
		
		if (ID != -1)
		{
			MasterUtils.util_dict[ID] = this;
		}
	}
	
	//--lifetime functions
	//duration of lifetime
	public float GetLifetimeDuration(){return lifetime;}
	//duraion of cd
	public float GetCooldownDuration(){return cd;}
	//    reloadTime
	public float GetReloadDuration(){return reloadTime;}
	
	//access the id
	public int GetType(){ return utilID; }
	public int GetTypeID()
	{
		// With no stored type, the label is resolved through MasterUtils.
		if (utilID == -1 && label != string.Empty)
		{
			return MasterUtils.GetTypeID(label);
		}
		return utilID;
	}
	
	//old methods
	public int getType(){ return utilID; }
	public int setType(int incUtilID)
	{
		utilID = incUtilID;
		return utilID;
	}
	
	//get NetID
	public NetworkViewID GetNetID(){ return GetComponent<NetworkView>().viewID; }
	public int GetID(){ return ID; }
	public int GetIDInt(){ return GetID(); }
	
	public void SetupNetworkView()
	{
		NetworkView tempView = gameObject.GetComponent<NetworkView>();
		if (tempView == null)
		{
			tempView = gameObject.AddComponent<NetworkView>();
		}
		
		// The view ID's text from index 13 on is parsed as a number; 0 means no ID yet, so one is
		// allocated and that number becomes this util's ID.
		if (int.Parse(tempView.viewID.ToString().Substring(13)) == 0)
		{
				
			NetworkViewID viewID = Network.AllocateViewID();
			
			tempView.viewID = viewID;
			
			SetID(int.Parse(viewID.ToString().Substring(13)));
		}
		

		// The view is disabled whether it was just created or already existed.
		tempView.enabled = false;
		
	}
	
	
	public void SetupTooltip()
	{
		// Hidden utils get no tooltip and lose any existing one.
		if (hidden > 0)
		{
			if (utilTooltip != null) {Destroy(utilTooltip);}
			return;
		}
		
		if (utilTooltip == null) 
		{
			utilTooltip = gameObject.GetComponent<UITooltipWorld>();
			if (utilTooltip == null) 
			{
				utilTooltip = gameObject.AddComponent<UITooltipWorld>();
			}
		}
		
		// The counter is captured by the click callback and starts at 0 on every SetupTooltip
		// call; every second click opens the util menu.
		int uclicked = 0;
		utilTooltip.callbackClick = (GameObject inc_ob) => 
		{
			uclicked++;
			if (uclicked > 1)
			{
				uclicked = 0;
				MenuUtil.Open (gameObject, -2);
			}
		};
		
		utilTooltip.callbackEnter = (GameObject inc_ob) =>
		{
			// The title is read at hover time, so later SetTitle calls show up.
			utilTooltip.text = GetTitle();
		};
	}
	
	public GameObject GetFab()
	{
		return MasterUtils.GetUtilFab(label);
	}
	
	public GameObject GetIcon()
	{
		// A copy of iconOb is preferred; otherwise the "icon" child of the prefab found by label
		// is copied, else null. The caller receives a new active object.
		if (iconOb)
		{
			GameObject icon = (GameObject) (GameObject.Instantiate(iconOb));
			icon.SetActive(true);
			return icon;
		}
		
		GameObject fab = MasterUtils.GetUtilFab(label);
		if (fab != null)
		{
			Transform ico = fab.transform.Find("icon");
			if (ico != null)
			{
				GameObject icon = ((GameObject) (GameObject.Instantiate(ico.gameObject)));
				icon.name = label + "_icon";
				icon.SetActive(true);
				return icon;
			}
		}
		
		return null;
	}
	
	public void SetTitle(string inc_title)
	{
		title = inc_title;
	}
	
	public string GetTitle()
	{
		// An empty title falls back to the label.
		if (title == string.Empty)
		{
			return label;
		}
		return title;
	}
	
	public string GetDescription()
	{
		return description;
	}
	
	
//--calls from other scripts which will trigger a destroy
	[RPC]
	public void DestroyMe(string param = "")
	{
		if (Network.isServer)
		{
			// A negative result from MasterUtils falls back to destroying this object directly
			// through DestroyUtilObject.
			if (MasterUtils.ServerDestroyUtil(ID, param) < 0) { MasterUtils.DestroyUtilObject(gameObject, param); }
		}
		else
		{
			if (MasterUtils.thisScript.DestroyUtil(ID, param) < 0) { MasterUtils.DestroyUtilObject (gameObject, param);}
		}
	}
	
	public int GetMaxQty()
	{
		return maxQty;
	}
	
	public void UnitDestroying()
	{
		// Unlike Update, this path destroys with an empty mode rather than "fiz".
		if (destroyWithOwner ==  1)
		{
			DestroyMe();
		}
	}
	
}
