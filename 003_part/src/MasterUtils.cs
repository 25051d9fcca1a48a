/*
 * Keeps a registry of utility prefabs, keyed by a numeric type ID and by label, and of live
 * utility instances keyed by ID. It spawns, updates and destroys those instances over Unity's
 * legacy networking. Spawning goes through the CreateUtil overloads, which fill in the type, start
 * frame and view ID. Each one creates the object locally through SpawnUtil; a server then sends
 * SpawnUtil RPCs to relevant players, while a client asks the server to relay it. Destroy, owner,
 * lifetime and message changes follow the same pattern of a local call plus RPCs. Every static
 * member that spawns or sends relies on Awake having stored the instance and its NetworkView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MasterUtils : MonoBehaviour
{
	public static MasterUtils thisScript;
	//
	public static Dictionary<int, Utility> util_dict = new Dictionary<int, Utility>();
	/// <summary>
	/// Prefabs by type ID; AddUtilFab hands out IDs in load order, starting at 0.
	/// </summary>
	public static Dictionary<int, GameObject> util_fabs = new Dictionary<int, GameObject>();
	/// <summary>
	/// Label to type ID; a repeated label points at the most recently added prefab.
	/// </summary>
	public static Dictionary<string, int> util_labels = new Dictionary<string, int>();
	//
	public static NetworkView thisNetView;
	//
	public void Awake()
	{
		// The static spawn, destroy and RPC helpers all go through these two fields, so none of
		// them work before this component has awoken.
		thisScript = this;
		thisNetView = GetComponent<NetworkView>();
	}
	public static void Init()
	{
		// Runs before the dictionaries are replaced, so instances still listed in util_dict are
		// destroyed (and on the server, removed from clients) rather than left behind.
		ClearUtils();
		util_dict = new Dictionary<int, Utility>();
		util_fabs = new Dictionary<int, GameObject>();
		util_labels = new Dictionary<string, int>();
		DataUtils.InitData();
	}
	public static Transform CreateUtil(string incType, int incTeam, int incPlayer, int incUnit, Vector3 incLocVec, float incRot, Vector3 incVelVec = default(Vector3), string incParam = "")
	{
		// Resolves the label and stamps the current frame; an unknown label becomes -1, which
		// SpawnUtil rejects as not loaded, so this returns null.
		Transform new_util = MasterUtils.CreateUtil(MasterTime.frameNo, GetUtilID(incType), incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam);
		return new_util;
	}
	public static Transform CreateUtil(int incStartFrame, string incType, int incTeam, int incPlayer, int incUnit, Vector3 incLocVec, float incRot, Vector3 incVelVec = default(Vector3), string incParam = "")
	{
		Transform new_util = MasterUtils.CreateUtil(incStartFrame, GetUtilID(incType), incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam);
		return new_util;
	}
	public static Transform CreateUtil(int incStartFrame, int incType, int incTeam, int incPlayer, int incUnit, Vector3 incLocVec, float incRot, Vector3 incVelVec = default(Vector3), string incParam = "")
	{
		// The allocated view ID travels unchanged in every spawn message, so all peers' copies
		// share it.
		NetworkViewID netViewID = Network.AllocateViewID();
		Transform new_util = CreateUtil(incStartFrame, incType, incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam, netViewID);
		return new_util;
	}
	public static Transform CreateUtil(int incStartFrame, int incType, int incTeam, int incPlayer, int incUnit, Vector3 incLocVec, float incRot, Vector3 incVelVec, string incParam, NetworkViewID incViewID)
	{
		// No spawning while the game is shutting down.
		if (MasterGame.isQuitting > 0) {return null;}
		//
		Transform new_util = thisScript.SpawnUtil(incStartFrame, incType, incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam, incViewID, MasterConnect.infohack);
		if (new_util == null) {return null;}
		//
		if (Network.isServer)
		{
			Utility script = new_util.GetComponent<Utility>();
			// serverOnly 1 keeps the spawn on the server, 2 sends it only to the owning player,
			// and any other value goes to every relevant player.
			if (script.serverOnly != 1)
			{
				List<SubPlayer> tmp_player_list = MasterPlayers.GetPlayersConnected();
				// Send to each player except me (server)
				foreach (SubPlayer mySubPlayer in tmp_player_list)
				{
					if (script.serverOnly == 2 && mySubPlayer.playerID != incPlayer) {continue;}
					//
					bool isRelevant = false;
					// netRange -2 forces relevance for everyone; the owning player always receives
					// it.
					if (script.netRange == -2f || mySubPlayer.playerID == incPlayer) {isRelevant = true;}
					// relevancy
					if (!isRelevant)
					{
						float tmp_range = MasterUnits.relevancyRangeSqr;;
						// A positive netRange replaces the shared squared range: netRange 10 gives
						// 100, so a player 8 units away (64) receives the spawn and one 11 units
						// away (121) does not.
						if (script.netRange > 0.0f){tmp_range = script.netRange * script.netRange;}
						if (tmp_range > (mySubPlayer.position - incLocVec).sqrMagnitude) {isRelevant = true;}
					}
					//
					if (isRelevant){thisNetView.RPC ("SpawnUtil", mySubPlayer.netPlayer, new object[] {incStartFrame, incType, incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam, incViewID}); }
					//
				}
			}
		}
		//
		// If client, message server to send out the goods
		if (Network.isClient)
		{
			// The client has already spawned its own copy above, which is why the server skips the
			// sender when relaying.
			thisNetView.RPC("RequestSpawnUtil", RPCMode.Server, new object[] { incStartFrame, incType, incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam, incViewID } );
		}
		//
		if (new_util.GetComponent<UtilCloner>())
		{
			// Clones are made only on the peer that called CreateUtil; the SpawnUtil RPC path
			// never reaches this code.
			UtilCloner[] tmpScripts = new_util.GetComponents<UtilCloner>();
			foreach(UtilCloner script in tmpScripts)
			{
				script.CreateClone();
			}
		}
		return new_util;
	}
    [RPC]
	public void RequestSpawnUtil (int incStartFrame, int incType, int incTeam, int incPlayer, int incUnit, Vector3 incLocVec, float incRot, Vector3 incVelVec, string incParam, NetworkViewID incViewID, NetworkMessageInfo info)
	{
		//
		// Check if I am the server and can rebroadcast the message to all clients
		if (!Network.isServer) {return;}
		//
		// Grab a reference to who sent this
		int tmp_player_no = int.Parse(info.sender+string.Empty);
		// A sender number below 1 is ignored.
		if (tmp_player_no < 1){return;}
		//
		// Call the local function again
		Transform new_util = thisScript.SpawnUtil(incStartFrame, incType, incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam, incViewID, MasterConnect.infohack);
		if (new_util == null) {return;}
		//
		Utility script = new_util.GetComponent<Utility>();
		// Only serverOnly 0 or below is relayed here, so a client-requested serverOnly 2 spawn
		// exists only on that client and the server.
		if (script.serverOnly < 1)
		{
			List<SubPlayer> tmp_player_list = MasterPlayers.GetPlayersConnected();
			// Send to each player except me (server)
			foreach (SubPlayer mySubPlayer in tmp_player_list)
			{
				// The requesting client spawned its copy already.
				if (tmp_player_no == mySubPlayer.playerID){continue;}// Dont send to player
				//
				bool isRelevant = false;
				if (script.netRange == -2f) {isRelevant = true;}
				// relevancy
				if (!isRelevant)
				{
					// Default of 162 units, squared below; a positive netRange of 20 compares 400
					// against the squared distance.
					float tmp_range = 162f;
					if (script.netRange > 0.0f){tmp_range = script.netRange;}
					if (tmp_range*tmp_range > (mySubPlayer.position - incLocVec).sqrMagnitude) {isRelevant = true;}
				}
				//
				if (isRelevant){thisNetView.RPC ("SpawnUtil", mySubPlayer.netPlayer, new object[] {incStartFrame, incType, incTeam, incPlayer, incUnit, incLocVec, incRot, incVelVec, incParam, incViewID}); }
				//
			}
		}
    }
	
    [RPC]
	public Transform SpawnUtil(int incStartFrame, int incType, int incTeam, int incPlayer, int incUnitID, Vector3 incLocVec, float incRot, Vector3 incVelVec, string incParam, NetworkViewID incViewID, NetworkMessageInfo info) {
		if (MasterGame.isQuitting > 0) {return null;}
		//
		if (!util_fabs.ContainsKey(incType)){MasterConsole.Log("util type not loaded: "+incType, 1); return null;}
		//
		Quaternion newRot = Trans.QuatY(incRot); 
		GameObject new_ob = (GameObject)Instantiate(util_fabs[incType], incLocVec, newRot);
		// Copies the prefab's name so the clone suffix Unity adds on Instantiate is dropped.
		new_ob.name = util_fabs[incType].name;
		Transform ob_trans = new_ob.transform;
		ob_trans.parent = MasterGame.utilsTrans;
		//
		NetworkView netView = new_ob.GetComponent<NetworkView>();
		// Prefabs without a NetworkView get one so the shared view ID can always be assigned.
		if (netView == null){netView = new_ob.AddComponent<NetworkView>();}
		netView.viewID = incViewID;
		// The view ID text after its first 13 characters is parsed as the instance ID; int.Parse
		// throws if that part is not a plain number.
		int tmpViewID = int.Parse(incViewID.ToString().Substring(13));
		//
		Utility ob_script = new_ob.GetComponent<Utility>();
		if (ob_script != null)
		{
			ob_script.SetID(tmpViewID);
			ob_script.setType(incType);
			ob_script.SetStartFrame(incStartFrame, true);
			ob_script.SetParameters(incParam);
			ob_script.SetTeam(incTeam);
			ob_script.SetPlayer(incPlayer);
			ob_script.SetOwner(incUnitID);
			ob_script.setVelocity(incVelVec);
			ob_script.SetRotationInit(incRot);
			ob_script.SetPositionInit(incLocVec);
			// An empty title falls back to the prefab name.
			if (ob_script.title == string.Empty){ob_script.title = new_ob.name;}
		}
		else
		{
			Debug.Log("this util has no util script!"+new_ob.name);
		}
		
		// The zone is told about every spawned object, including ones lacking a Utility.
		MasterGame.loadedZone.OnUtilSpawn(new_ob);
		
		
		return ob_trans;
    }
	
	
	public static void Clear()
	{
		ClearUtils();
	}
	public static void ClearUtils()
	{
		// Keys are copied because DestroyUtil removes entries, and changing a Dictionary while
		// enumerating it throws.
		List<int> tmp_list = new List<int>(util_dict.Keys);
		foreach(int tmp_int in tmp_list)
		{
			// The server also tells clients; a client only removes its own copies.
			if (Network.isServer)
			{
				ServerDestroyUtil(tmp_int, "silent");
			}
			else
			{
				thisScript.DestroyUtil(tmp_int, "silent");
			}
		}
	}
	
    [RPC]
    public int DestroyUtil(int inc_id, string param) {
		// -1 means the ID is not registered.
		if (!util_dict.ContainsKey(inc_id)){return -1;}
		//
		Utility script = util_dict[inc_id];
		//
		Unit parentScript = script.GetUnit();
		// Detaches from the owning unit before the object goes away.
		if (parentScript != null){parentScript.RemoveUtil(inc_id);}
		//
		if (script != null)
		{
			if (script.activatable == 1 && script.slotScript != null){script.slotScript.Deactivate();}
			// Handlers get the Destroying message before Destroy; DontRequireReceiver avoids
			// errors on objects without one.
			script.gameObject.SendMessage("Destroying", param, SendMessageOptions.DontRequireReceiver);
			Destroy(script.gameObject);
		}
		else
		{
			// -2 when the entry holds a destroyed object; the entry is left in place on this path.
			return -2;
		}
		//
		util_dict.Remove(inc_id);
		return 1;
	}
	/// <summary>
	/// For objects outside util_dict: sends Destroying and destroys locally, with no RPC or
	/// registry change.
	/// </summary>
	public static void DestroyUtilObject(GameObject inc_ob, string param = "fiz")
	{
		if (inc_ob == null){return;}
		inc_ob.SendMessage("Destroying", param, SendMessageOptions.DontRequireReceiver);
		Object.Destroy(inc_ob);
	}
    public static int ServerDestroyUtil(int inc_id, string param = "fiz")
	{
		Utility tmpScript = GetUtil(inc_id);
		if (tmpScript == null){return -1;}
		//
		if (tmpScript.lifetime != 0.0f && tmpScript.serverOnly != 1)
		{
			// Send to everybody, except apparently yourself
			foreach (DictionaryEntry tmp_ent in MasterPlayers.playerTable)
			{
				SubPlayer tmp_p_player = (SubPlayer)tmp_ent.Value;
				if (tmp_p_player.isVirtual == 0 && tmp_p_player.playerID != MasterPlayers.myID)
				{
					thisNetView.RPC("DestroyUtil", tmp_p_player.netPlayer, new object [] {inc_id,param});
				}
			}
		}
		//
		thisScript.DestroyUtil(inc_id,param);
		return 1;
	}
	
	
    [RPC]
    public void RefreshProj (int incUtilID, int incFrameNo, Vector3 incPos, float incRot, Vector3 incVelVec, NetworkMessageInfo info) {
		//
		GameObject objScript = GetUtilOb(incUtilID);
		if (objScript == null) {return;}
		//
		UtilityProjectile utilScript = objScript.GetComponent<UtilityProjectile>();
		if (utilScript == null) {return;}
		//
		utilScript.RefreshProj(incFrameNo, incPos, incRot, incVelVec);
		
    }
	
    [RPC]
    public void RefreshLifetime (int incUtilID, float incLifetime, NetworkMessageInfo info)
    {
		//
		GameObject objScript = GetUtilOb(incUtilID);
		if (objScript == null) {return;}
		//
		Utility utilScript = objScript.GetComponent<Utility>();
		if (utilScript == null) {return;}
		//
		utilScript.SetLifetime(incLifetime, 0);
    }
	/// <summary>
	/// Applies the change locally first, then RPCMode.Others sends it to every other peer.
	/// </summary>
	public static void ServerRefreshOwner (int incUtilID, int incOwnerID, int incTeamID, int incPlayerID)
	{
		// My shit
		thisScript.RefreshOwner(incUtilID, incOwnerID, incTeamID, incPlayerID, MasterConnect.infohack);
		// Their shit
		thisNetView.RPC("RefreshOwner", RPCMode.Others, new object[] {incUtilID, incOwnerID, incTeamID, incPlayerID});
	}
    [RPC]
    public void RefreshOwner (int incUtilID, int incOwnerID, int incTeam, int incPlayerID, NetworkMessageInfo info)
    {
		//
		GameObject objScript = GetUtilOb(incUtilID);
		if (objScript == null) {return;}
		//
		Utility utilScript = objScript.GetComponent<Utility>();
		utilScript.SetTeam(incTeam);
		utilScript.SetOwner(incOwnerID);
		utilScript.SetPlayer(incPlayerID);
	}
	public static void SendUtilMessage (int inc_util_id, string inc_func_name, string inc_message)
	{
		// Local
		thisScript.UtilMessage(inc_util_id, inc_func_name, inc_message);
		// Remote
		List<SubPlayer> tmp_player_list = MasterPlayers.GetPlayersListConnected();
		// The local copy is handled above; each player in this list then gets the RPC.
		foreach (SubPlayer mySubPlayer in tmp_player_list)
		{
			thisNetView.RPC("UtilMessage", mySubPlayer.netPlayer, new object[] {inc_util_id,inc_func_name,inc_message});
		}
	}
    [RPC]
    public void UtilMessage (int inc_util_id, string inc_func_name, string inc_message)
    {
		Utility tmp_util = GetUtil(inc_util_id);
		if (tmp_util != null)
		{
		tmp_util.UtilMessage(inc_func_name,inc_message);
		}
	}

	// Instance Get Commands
	// _______________________________________________________________________________________________________________________________
	public static GameObject GetUtilOb(int inc_id)
	{
		if (!util_dict.ContainsKey(inc_id)){return null;}// Master Is just telling you about something that happened
		// Destroyed Unity objects compare equal to null, so stale entries are pruned here and
		// reported as missing.
		if (util_dict[inc_id] == null){util_dict.Remove(inc_id); return null;}
		return util_dict[inc_id].gameObject;
	}
	public static Utility GetUtil(int inc_id)
	{
		if (!util_dict.ContainsKey(inc_id)){return null;}// Master Is just telling you about something that happened
		if (util_dict[inc_id] == null){util_dict.Remove(inc_id); return null;}
		return util_dict[inc_id];
	}
	//
	public static int GetTypeID(string inc_label)
	{
		return GetUtilID(inc_label);
	}
	public static int GetUtilID (string inc_label)
	{
		// -1 for an unknown label, which every type lookup treats as not loaded.
		if (util_labels.ContainsKey(inc_label)) {return util_labels[inc_label];}
		Debug.Log ("Couldnt Lookup util label: "+inc_label);
		return -1;
	}
	public static string GetUtilLabel (int inc_int)
	{
		// The argument is a type ID, not an instance ID.
		if (GetUtilScript(inc_int) != null) {return GetUtilScript(inc_int).label;}
		else{ return null; }
	}
	public static void AddUtilFab (GameObject inc_ob)
	{
		// The new type ID is the current count: with three prefabs loaded, the next one gets 3.
		int len = util_fabs.Count;
		Utility inc_script = inc_ob.GetComponent<Utility>();
		if (inc_script)
		{
			if (inc_script.label == string.Empty){inc_script.label = inc_ob.name;}
			// A duplicate label is remapped to the new ID; the older prefab stays reachable by its
			// number.
			util_labels[inc_script.label] = len;
			util_fabs[len] = inc_ob;
		}
		else
		{
			// Objects without a Utility are not registered and get no ID.
			Debug.Log("Unable to add object with no Utility Component");
			return;
		}
	}
	public static GameObject GetFab(int incType)
	{
		return GetUtilFab(incType);
	}
	public static GameObject GetUtilFab (int incType)
	{
		if (!util_fabs.ContainsKey(incType)){return null;}
		return util_fabs[incType];
	}
	public static GameObject GetUtilFab (string inc_label)
	{
		if (util_labels.ContainsKey(inc_label)){return GetUtilFab(util_labels[inc_label]);}
		return null;
	}
	public static Utility GetUtilType (int incType)
	{
		return GetUtilScript(incType);
	}
	public static GameObject GetIcon(string incLabel)
	{
		return GetIcon(GetTypeID(incLabel));
	}
	public static GameObject GetIcon(int incType)
	{
		// Null when the type is unknown.
		if (GetUtilType(incType) != null){return GetUtilType(incType).GetIcon();}
		return null;
	}
	//
	//
	//
	public static Utility GetUtility(string inc_label)
	{
		return GetUtilScript(inc_label);
	}
	public static Utility GetUtilScript (string inc_label)
	{
		return GetUtilScript(GetUtilID(inc_label));
	}
	public static Utility GetUtilScript (int incType)
	{
		GameObject tmpOb = GetUtilFab(incType);
		// Unknown IDs, including -1 from a failed label lookup, are logged and give null.
		if (tmpOb) {return tmpOb.GetComponent<Utility>();}
		Debug.Log("Could not load script for util type id: "+incType);
		return null;
	}
}
