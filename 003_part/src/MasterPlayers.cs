/*
 * Keeps the game's roster of players and teams and carries player requests between clients and the
 * server over Unity's legacy networking. Each player and team is a component on its own child
 * GameObject, indexed in two static Hashtables and two matching dictionaries. Clients send JSON
 * requests through RequestPlayerAction, CmdPlayerAction runs on the server, and the server answers
 * through SendPlayerAction and RpcPlayerAction. These dispatchers call a method named "Action"
 * plus the request's act value through reflection, or fall back to built-in handlers. Init must
 * run after Start has set thisScript, since the container objects are parented to its transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Reflection;

public class MasterPlayers : MonoBehaviour
{
	/// <summary>
	/// Mirrors player_dict with the same IDs. AddPlayer and RemovePlayer keep the two in step, and
	/// TransmitAllPlayers walks this table when it sends the roster to a new client.
	/// </summary>
	public static Hashtable playerTable;
	/// <summary>
	/// Mirrors team_dict with the same IDs. CreateTeam and RemoveTeam keep the two in step, and
	/// TransmitAllTeams and TransmitAllPlayers walk this table.
	/// </summary>
	public static Hashtable teamTable;
	
	public static Dictionary<int, SubPlayer> player_dict = new Dictionary<int, SubPlayer>();
	public static Dictionary<int, SubTeam> team_dict = new Dictionary<int, SubTeam>();
	
	/// <summary>
	/// Holds the last ban list the server sent with the "bl" action. RecieveBanList replaces it and
	/// ignores null.
	/// </summary>
	public static Dictionary<string, object> ban_dict = new Dictionary<string, object>();
	
	/// <summary>
	/// Stays -2 until SetMyID, InitClient or InitServer gives the local player's network index.
	/// </summary>
	public static int myID = -2;
	public static int myTeam = -2;
	public static string myType = string.Empty;
	
	public static int numTeams = 2;
	
	public static GameObject playersobject;
	public static GameObject teamsobject;

	public static MasterPlayers thisScript;
	public static NetworkView thisNetView;
	
	/// <summary>
	/// Sets the static handles before Init, because Init and every static send path go through
	/// thisScript and thisNetView.
	/// </summary>
	void Start()
	{
		thisScript = this;
		thisNetView = GetComponent<NetworkView>();
		Init();
	}
	
	/// <summary>
	/// Resets both registries and rebuilds the "players" and "teams" container objects, so anything
	/// created afterwards is parented under fresh objects.
	/// </summary>
	public static void Init(){

		player_dict = new Dictionary<int, SubPlayer>();
		team_dict = new Dictionary<int, SubTeam>();

		playerTable = new Hashtable();
		teamTable = new Hashtable();
		
		if(playersobject != null) Destroy(playersobject);
		playersobject = new GameObject();
		playersobject.transform.parent = thisScript.transform;
		playersobject.name = "players";
		
		if(teamsobject != null) Destroy(teamsobject);
		teamsobject = new GameObject();
		teamsobject.transform.parent = thisScript.transform;
		teamsobject.name = "teams";
		
		UIPlayerList.ClearList();
	}
	
	/// <summary>
	/// On the server, runs the timed checks for each connected player and the login upkeep timers.
	/// On a client, it only refreshes the server token. Each check fires once its previous time
	/// plus its interval has passed.
	/// </summary>
	void Update()
	{
		if(MasterConnect.isConnected)
		{
			if(MasterConnect.isServer)
			{
				List<SubPlayer> players = GetPlayersConnected();
				foreach(SubPlayer p in players)
				{
					// check relev
					if(p.relevancyCheckPrev + p.relevancyCheckFreq < MasterTime.realTime)
					{
						p.CheckUnitsRelavancy();
					}
					if(p.authCheckPrev + p.authCheckFreq < MasterTime.realTime)
					{
						MasterConnect.SendTokenRequest(p.playerID);
					}
					// A player with a team above 0 and a unit, and no input for 225 seconds of
					// real time, is told why, loses their units and is moved to team 0.
					if(p.teamID > 0 && p.unitScript != null && p.timeInputPrev < MasterTime.realTime-225)
					{
						Dictionary<string, object> params_cmd = new Dictionary<string, object>();
						params_cmd.Add("i",MasterTime.realTime);
						params_cmd.Add("t","You have been sent to the spectator team due to inactivity.");
						MasterConsole.ServerSendMessage(params_cmd, p.playerID);
						
						MasterUnits.ClearPlayerUnits(p.playerID);
						ServerSetPlayerTeam(p.playerID, 0);
					}
				}
				if(MasterConnect.connectOfficial > 0 && MasterLogin.awardedFreq+MasterLogin.awardedSendPrev < MasterTime.realTime)
				{
					MasterLogin.SendAwardedTokens();
				}
				
				if(MasterLogin.registerServerPrev+MasterLogin.registerServerFreq < MasterTime.realTime)
				{
					MasterLogin.RegisterServer();
					
				}
		
			}
			else
			{
				if(MasterLogin.serverTokenPrev+MasterLogin.serverTokenFreq < MasterTime.realTime)
				{
					MasterLogin.GetServerToken(MasterConnect.connectID);
				}
			}
		}
	}

	// CREATION FUNCTIONS
	[RPC]
	public SubPlayer AddPlayer(int incPlayerID, string incName,Vector3 incColorVec = new Vector3(), int incTeamID=-1, int inc_hidden = 0 )
	{
		RemovePlayer(incPlayerID);
		
		GameObject playerobject = new GameObject();
		playerobject.transform.parent = playersobject.transform;
			
			
		SubPlayer subPlayerComponent = playerobject.AddComponent<SubPlayer>();
		playerTable.Add(incPlayerID, subPlayerComponent);
		player_dict[incPlayerID] = subPlayerComponent;
		
		subPlayerComponent.SetAlias(incName);
		subPlayerComponent.playerID = incPlayerID;
		
		playerobject.name = incPlayerID+" "+incName;
		
		subPlayerComponent.SetTeam(incTeamID);
		subPlayerComponent.SetColor(incColorVec);
		subPlayerComponent.hidden = inc_hidden;
		
		UIPlayerList.AddPlayer(subPlayerComponent);
		
		return subPlayerComponent;
	}
	
	public static SubPlayer GetPlayer(int incPlayerID)
	{
		if(player_dict.ContainsKey(incPlayerID))
			return player_dict[incPlayerID];
		return null;
	}
	
	public static List<SubPlayer> GetPlayersListReal()
	{
		return GetPlayersReal();
	}
	/// <summary>
	/// Returns every player whose isVirtual is 0. This leaves out the "Server" player that
	/// InitServer marks with 1 and a dedicated host marked with -1.
	/// </summary>
	public static List<SubPlayer> GetPlayersReal()
	{
		List<SubPlayer> result = new List<SubPlayer>();
		
		foreach(KeyValuePair<int, SubPlayer> kvp in player_dict)
		{
			SubPlayer p = kvp.Value;
			if(p.isVirtual == 0)
			{
				result.Add(p);
			}
		}
		
		return result;
	}
	public static List<SubPlayer> GetPlayersListConnected()
	{
		return GetPlayersConnected();
	}
	/// <summary>
	/// Also leaves out ID 0, which is the host's own player. For example, with IDs -1 (virtual
	/// Server), 0 (host) and 3, only player 3 is returned, so the Update checks never touch the
	/// host.
	/// </summary>
	public static List<SubPlayer> GetPlayersConnected()
	{
		List<SubPlayer> result = new List<SubPlayer>();
		
		foreach(KeyValuePair<int, SubPlayer> kvp in player_dict)
		{
			
			SubPlayer p = kvp.Value;
			if(p.isVirtual == 0 && p.playerID != 0)
			{
				result.Add(p);
			}
		}
		
		return result;
	}
	
	public static List<SubPlayer> GetPlayersConnectedSteam()
	{
		List<SubPlayer> result = new List<SubPlayer>();
		
		foreach(KeyValuePair<int, SubPlayer> kvp in player_dict)
		{
			
			SubPlayer p = kvp.Value;
			if(p.isVirtual == 0 && p.playerID != 0 && p.steamID != string.Empty)
			{
				result.Add(p);
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Takes virtual players too, so ServerRemoveTeam can move every member off the team.
	/// </summary>
	public static List<SubPlayer> GetPlayersListTeam(int inc_team_id)
	{
		List<SubPlayer> result = new List<SubPlayer>();
		foreach(KeyValuePair<int, SubPlayer> kvp in player_dict)
		{
			if(kvp.Value.teamID == inc_team_id)
				result.Add(kvp.Value);
		}
		return result;
	}
	
	
	public static List<SubPlayer> GetPlayersListTeamReal(int inc_team_id)
	{
		List<SubPlayer> result = new List<SubPlayer>();
		foreach(KeyValuePair<int, SubPlayer> kvp in player_dict)
		{
			if(kvp.Value.teamID == inc_team_id && kvp.Value.isVirtual == 0)
				result.Add(kvp.Value);
		}
		return result;
	}
	
	
	// permission ... specifically admin
	// Get a list of people with permission ... !ban !kick !teams, etc...
	public static List<SubPlayer> GetPlayersListPermission(string inc_perm = "admin")
	{
		List<SubPlayer> result = new List<SubPlayer>();
		foreach(SubPlayer a in GetPlayersListReal())
		{
			if(a.GetPermission(inc_perm) > 0)
				result.Add(a);
		}
		return result;
	}
	
	
	
	
	public static SubTeam GetTeam(int incTeamID)
	{
		if(!team_dict.ContainsKey(incTeamID))
			return null;
		return team_dict[incTeamID];
	}
	
	/// <summary>
	/// Matches the exact team name and returns the first match in dictionary order, or null.
	/// </summary>
	public static SubTeam GetTeam(string inc_team_name)
	{
		foreach(KeyValuePair<int, SubTeam> kvp in team_dict)
		{
			SubTeam team = kvp.Value;
			if(inc_team_name == team.teamName)
				return team;
		}
		return null;
		
	}
	
	
	/// <summary>
	/// Sorts by team ID. For example, keys 1, -1, 0 become -1, 0, 1. Entries whose Unity object was
	/// destroyed compare equal to null and are skipped.
	/// </summary>
	public static List<SubTeam> GetTeamsSorted()
	{
		List<int> team_keyss = new List<int>(team_dict.Keys);
		team_keyss.Sort();
		
		List<SubTeam> result = new List<SubTeam>();
		foreach(int indS in team_keyss)
		{
			if(team_dict[indS] == null)
				continue;
			result.Add(team_dict[indS]);
		}
		
		return result;
	}
	
	public static List<SubTeam> GetTeamsJoinable()
	{
		List<SubTeam> result = new List<SubTeam>();
		foreach(SubTeam indS in GetTeamsSorted())
		{
			if(indS.IsJoinable() > 0)
				result.Add(indS);
		}
		
		return result;
	}
	
	// My ID, and my Team
	public static int GetMyID()
	{
		return myID;
	}
	
	public static SubPlayer GetMyPlayer()
	{
		return GetPlayer(myID);
	}
	
	
	[RPC]
	public void SetMyID(int incPlayerID)
	{
		myID = incPlayerID;
	}
	
	/// <summary>
	/// Falls back to "battlefish" when no class has been saved. RequestClass saves the choice under
	/// the same key.
	/// </summary>
	public static string GetClassPref()
	{
		if(PlayerPrefs.GetString("set_sel_class") == string.Empty)
			return "battlefish";
		return PlayerPrefs.GetString("set_sel_class");
	}
	public static void SetMyClassID(string inc_classid)
	{
		myType = inc_classid;
	}
	public static string GetMyClassID()
	{
		return myType;
	}
	public static UnitClass GetMyClass()
	{
		return MasterUnits.GetClass(myType);
	}
	
	public static int GetMyTeamID()
	{
		return myTeam;
	}
	
	public static SubTeam GetMyTeam()
	{
		return GetTeam(myTeam);
	}
	
	/// <summary>
	/// Uses white when the local team ID has no team, for example while myTeam is still -2.
	/// </summary>
	public static Color GetMyColor()
	{
		SubTeam teamObj = GetTeam(myTeam);
		if(teamObj != null)
			return teamObj.GetColor();

		return Color.white;
	}
	
	
	
	
	/// <summary>
	/// The target -2 means everyone: it is sent to the other peers and also run here through the
	/// same handler. Your own ID runs only locally. Any other ID goes to that player's connection,
	/// and an unknown ID is dropped without an error.
	/// </summary>
	public static void SendPlayerAction(Dictionary<string, object> inc_params, int inc_to_player = -2)
	{
		string incAction = Json.Serialize(inc_params);
		
		if(inc_to_player == -2)
		{
			thisNetView.RPC("RpcPlayerAction", RPCMode.Others, new object[]{incAction});
			thisScript.RpcPlayerAction(incAction, MasterConnect.infohack);
		}
		else if(inc_to_player == GetMyID())
		{
			thisScript.RpcPlayerAction(incAction, MasterConnect.infohack);
		}
		else
		{
			SubPlayer gotPlayerObj = GetPlayer(inc_to_player);
			if(gotPlayerObj != null)
			{
				thisNetView.RPC("RpcPlayerAction", gotPlayerObj.netPlayer, new object[]{incAction});
			}
		}
		
		
	}
	
	
	/// <summary>
	/// Runs an action that the server sent. It goes ahead only when the sender index parses to 0,
	/// which is the server, so a client cannot trigger these handlers on its peers. The local call
	/// passes MasterConnect.infohack as its message info and is held to the same check.
	/// </summary>
	[RPC]
	public void RpcPlayerAction(string inc_json, NetworkMessageInfo info)
	{
		Dictionary<string, object> params_dict = MasterConnect.JsonToDict(inc_json);
		
		if(!params_dict.ContainsKey("act"))
		{
			MasterConsole.Log("CmdPlayerAction no act:"+inc_json, 1);
			return;
		}
		
		string incAction = (string)params_dict["act"];
		
		int requestingPlayer = int.Parse(info.sender+"");
		if(requestingPlayer != 0)
			return;
		
		// GetMethod looks up public instance and static members by name, so any public "Action..."
		// method can be reached. Here it gets one argument, so a matching handler such as
		// ActionSetSpec must take only the parameter dictionary.
		MethodInfo method = thisScript.GetType().GetMethod("Action"+incAction);
		if(method != null)
			method.Invoke(this, new object[]{params_dict});
		else
		{
			// The ban list is handled here by name because no ActionBl method exists. A list that
			// is not a string-keyed dictionary is ignored.
			if(incAction == "bl" && params_dict.ContainsKey("banlist") && params_dict["banlist"] is Dictionary<string, object>)
			{
				RecieveBanList( (Dictionary<string, object>)params_dict["banlist"] );
			}
		}
	}
	
	public static void SendBanList(int inc_player_id)
	{
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "bl";
		params_dict["banlist"] = MasterSettings.banlist;
		
		SendPlayerAction(params_dict, inc_player_id);
	}
	
	
	public static void RecieveBanList(Dictionary<string, object> inc_banlist)
	{
		if(inc_banlist != null)
		{
			ban_dict = inc_banlist;
		}
	}
	
	public static void RequestPlayerAction(Dictionary<string, object> inc_params)
	{
		if(MasterConnect.IsClient())
		{
			thisNetView.RPC("CmdPlayerAction", RPCMode.Server, new object[]{Json.Serialize(inc_params)});
		}
		else
		{
			thisScript.CmdPlayerAction(Json.Serialize(inc_params), MasterConnect.infohack);
		}
	}
	
	
	// we can route the actions based on name of action.
	[RPC]
	public void CmdPlayerAction(string inc_json, NetworkMessageInfo info)
	{
		Dictionary<string, object> params_dict = MasterConnect.JsonToDict(inc_json);
		
		if(!params_dict.ContainsKey("act"))
		{
			MasterConsole.Log("CmdPlayerAction no act:"+inc_json, 1);
			return;
		}
		
		string incAction = (string)params_dict["act"];
		
		int requestingPlayer = int.Parse(info.sender+"");
		SubPlayer requestingPlayerObj = GetPlayer(requestingPlayer);
		
		MethodInfo method = thisScript.GetType().GetMethod("Action"+incAction);
		
		if(method != null)
			method.Invoke(this, new object[]{params_dict, requestingPlayer});
		else
		{
			// Each fallback runs only when all its keys are present. The values are cast directly,
			// so a key with another type makes the cast throw instead of being skipped.
			if(incAction == "join" && params_dict.ContainsKey("pid") && params_dict.ContainsKey("tid") && params_dict.ContainsKey("pass"))
				ServerRequestJoin(requestingPlayer, (int)params_dict["pid"], (int)params_dict["tid"], (string)params_dict["pass"]);
				
			if(incAction == "ban" && params_dict.ContainsKey("pid") && params_dict.ContainsKey("reason"))
				ServerRequestBan(requestingPlayer, (int)params_dict["pid"], (string)params_dict["reason"]);
				
			if(incAction == "unban" && params_dict.ContainsKey("address"))
				ServerRequestUnban(requestingPlayer, (string)params_dict["address"]);
			
			if(incAction == "perm" && params_dict.ContainsKey("pid") && 
				params_dict.ContainsKey("perm") && params_dict.ContainsKey("level"))
				ServerRequestPermission(requestingPlayer, (int)params_dict["pid"], 
					(string)params_dict["perm"], (int)params_dict["level"]);
		}
	}
	
	
	
	
	
	public static void RequestTimeScale(float inc_time_scale)
	{
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "TimeScale";
		params_dict["timescale"] = inc_time_scale;
		
		RequestPlayerAction(params_dict);
	}
	
	/// <summary>
	/// Applies only on the server, for a requester with admin permission and a scale strictly
	/// between 0 and 99. Everyone gets a console message before the scale changes.
	/// </summary>
	public static void ActionTimeScale(Dictionary<string, object> inc_params, int inc_requestor)
	{
		if(!MasterConnect.isServer)
			return;
		
		string[] required = new string[]{"timescale"};
		foreach(string s in required)
		{
			if(!inc_params.ContainsKey(s))
				return;
		}
		
		float inc_time_scale = MaterialHelper.ParseFloat(inc_params["timescale"]); // a whole scale (2) comes as an int
		
		SubPlayer admin_player = GetPlayer(inc_requestor);
		if(admin_player != null && admin_player.GetPermission("admin") > 0 && inc_time_scale > 0 && inc_time_scale < 99)
		{
			string report_msg = admin_player.GetAlias()+" has set the time scale to "+string.Format("{0:0.###}",inc_time_scale);
			
			Dictionary<string, object> params_cmd = new Dictionary<string, object>();
			params_cmd.Add("i",MasterTime.realTime);
			params_cmd.Add("t",report_msg);
			MasterConsole.ServerSendMessage(params_cmd);
			
			MasterTime.SetTimeScale(inc_time_scale);
		}
		
		
	}
	
	public static void RequestPermission(int inc_player, string inc_permission, int inc_level = 1)
	{
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "perm";
		params_dict["pid"] = inc_player;
		params_dict["perm"] = inc_permission;
		params_dict["level"] = inc_level;
		
		RequestPlayerAction(params_dict);
	}
	
	/// <summary>
	/// Only a requester with admin permission can set another player's permission. The target must
	/// exist, and any permission name and level is accepted.
	/// </summary>
	public static void ServerRequestPermission(int inc_requestor, int inc_player, string inc_permission, int inc_level = 1)
	{
		SubPlayer player_requestor = GetPlayer(inc_requestor);
		SubPlayer player = GetPlayer(inc_player);
		
		// need permission manager.... simple in this case...
		if(player != null)
		{
			if(player_requestor != null && player_requestor != null &&player_requestor.GetPermission("admin") > 0)
			{
				player.ServerSetPermission(inc_permission, inc_level);
			}
		}
	}
	
	
	/// <summary>
	/// Builds the same request as RequestPlayerAction, but serializes and sends it inline.
	/// </summary>
	public static void RequestUnban(string inc_address)
	{
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "unban";
		params_dict["address"] = inc_address;
		
		if(MasterConnect.IsClient())
		{
			thisNetView.RPC("CmdPlayerAction", RPCMode.Server, new object[]{Json.Serialize(params_dict)});
		}
		else
		{
			thisScript.CmdPlayerAction(Json.Serialize(params_dict), MasterConnect.infohack);
		}
	}
	/// <summary>
	/// Requester 0 is the host and may always unban. Anyone else needs the ban permission. After
	/// the list changes, it is resent to each holder of that permission.
	/// </summary>
	public static void ServerRequestUnban(int inc_requestor, string inc_address = "")
	{
		SubPlayer player_requestor = GetPlayer(inc_requestor);
		
		if(inc_requestor == 0 || (player_requestor != null && player_requestor.GetPermission("ban") > 0))
		{
			MasterSettings.Unban(inc_address);
			
			// send new banlist to admins
			foreach(SubPlayer other_player in GetPlayersListPermission("ban"))
				SendBanList(other_player.playerID);
		}
	}
	
	
	
	public static void RequestBan(int inc_player, string inc_reason = "")
	{
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "ban";
		params_dict["pid"] = inc_player;
		params_dict["reason"] = inc_reason;
		
		RequestPlayerAction(params_dict);
	}
	
	/// <summary>
	/// Needs the ban permission. A player can't ban the host (ID 0), themselves, or a connection at
	/// the listed address. The IP is always banned, and the user ID is banned too if the player
	/// authenticated. The player is then disconnected, and the new list goes to ban holders.
	/// </summary>
	public static void ServerRequestBan(int inc_requestor, int inc_player, string inc_reason = "")
	{
		SubPlayer player_requestor = GetPlayer(inc_requestor);
		SubPlayer player = GetPlayer(inc_player);
		
		// need permission manager.... simple in this case...
		if(player != null && player_requestor != null && player_requestor.GetPermission("ban") > 0 &&
		inc_player != 0 && inc_player != inc_requestor && player.netPlayer.ipAddress != "127.0.2222.1")
		{
			MasterSettings.AddBan("ip:"+player.netPlayer.ipAddress, "Alias: "+player.GetName()+"; Date:"+System.DateTime.Now.ToString("yyyy/MM/dd hh:mm")+"; Reason:"+inc_reason);
			
			if(player.userID != string.Empty && player.authenticated > 0)
			{
				MasterSettings.AddBan("uid:"+player.userID, "Alias: "+player.GetName()+"; Date:"+System.DateTime.Now.ToString("yyyy/MM/dd hh:mm")+"; Reason:"+inc_reason);
			}
			
			DisconnectPlayer(inc_player);
			
			// send new banlist to admins
			foreach(SubPlayer other_player in GetPlayersListPermission("ban"))
				SendBanList(other_player.playerID);
		}
	}
	
	
	/// <summary>
	/// Sends at most one spectate request every 0.62 seconds of real time. The stamp is set before
	/// sending, so a failed request still starts the wait.
	/// </summary>
	public static void RequestSpectatePlayer(int inc_player_id)
	{
		if(Viewer.spectatePlayerSent > MasterTime.realTime-0.62)
			return;
		Viewer.spectatePlayerSent = MasterTime.realTime;
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "ReqSpec";
		params_dict["pid"] = inc_player_id;
		
		RequestPlayerAction(params_dict);
	}
	
	/// <summary>
	/// Runs on the server for the requester. A pid of -1 clears spectating, and any other ID that
	/// isn't known gives a null target. The SetSpec reply goes only to the requester, so only their
	/// viewer changes.
	/// </summary>
	public static void ActionReqSpec(Dictionary<string, object> inc_params, int inc_requestor)
	{
		string[] required = new string[]{"pid"};
		foreach(string s in required)
		{
			if(!inc_params.ContainsKey(s))
				return;
		}
		
		SubPlayer requestingPlayerObj = GetPlayer(inc_requestor);
		int set_spec_id = (int)inc_params["pid"];
		SubPlayer set_spec_player = GetPlayer(set_spec_id);
		if(set_spec_id == -1)
			set_spec_player = null;
		
		// request approved.... set requesting player spectate id
		requestingPlayerObj.SetSpectatingPlayer(set_spec_player);
		
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict.Add("act", "SetSpec");
		params_dict.Add("pid", set_spec_id);
		SendPlayerAction(params_dict, inc_requestor);
		
	}
	
	/// <summary>
	/// Runs on the client through RpcPlayerAction. Viewer gets the raw ID, and the resolved player
	/// is not used after the -1 check.
	/// </summary>
	public static void ActionSetSpec(Dictionary<string, object> inc_params)
	{
		string[] required = new string[]{"pid"};
		foreach(string s in required)
		{
			if(!inc_params.ContainsKey(s))
				return;
		}
		
		int set_spec_id = (int)inc_params["pid"];
		SubPlayer set_spec_player = GetPlayer(set_spec_id);
		if(set_spec_id == -1)
			set_spec_player = null;
		
		Viewer.SetSpectatePlayer(set_spec_id);
		
	}
	
	
	
	
	/// <summary>
	/// Sent by TransmitAllPlayers so a new client learns existing players' Steam IDs. It is dropped
	/// if the player is not known here.
	/// </summary>
	public static void ActionSetPlayerSID(Dictionary<string, object> inc_params)
	{
		string[] required = new string[]{"pid", "sid"};
		foreach(string s in required)
		{
			if(!inc_params.ContainsKey(s))
				return;
		}
		
		int indexPlayer = (int)inc_params["pid"];
		SubPlayer p = GetPlayer(indexPlayer);
		if(p == null)
		{
			return;
		}
		
		p.SetSteamID(
			(string)inc_params["sid"]
		);
		
	}
	
	

	// client RPC call

	public static void RequestJoin(int inc_player, int inc_team, string inc_pass = "")
	{
		Dictionary<string, object> params_dict = new Dictionary<string, object>();
		params_dict["act"] = "join";
		params_dict["pid"] = inc_player;
		params_dict["tid"] = inc_team;
		params_dict["pass"] = inc_pass;
		
		RequestPlayerAction(params_dict);
	}
	
	
	// server request
	public static void ServerRequestJoin(int inc_requestor, int inc_player, int inc_team, string inc_pass = "")
	{
		if(!MasterConnect.isConnected)
			return;
		
		if(inc_team == -2)
			inc_team = GetAutoJoinTeam();
		
		SubPlayer player_requestor = GetPlayer(inc_requestor);
		SubPlayer gotPlayer = GetPlayer(inc_player);
		if(gotPlayer == null)
			return;
		int origTeamID = gotPlayer.teamID;
		
		if(gotPlayer.isVirtual == -1)
			inc_team = -1;
		
		SubTeam team = GetTeam(inc_team);
		
		
		// allow change? is team possible?
		if(gotPlayer != null && player_requestor != null && team != null){
			// Valid requests reset both input timers even if the move is refused, which keeps the
			// Update inactivity check from firing.
			gotPlayer.timeInputPrev = MasterTime.realTime;
			player_requestor.timeInputPrev = MasterTime.realTime;
			if(gotPlayer.teamID != inc_team && team.IsJoinable() > 0)
			{
				if(team.password == inc_pass)
				{
					// this is the player changing their own team?
					if(inc_requestor == inc_player || player_requestor.GetPermission("players") > 0)
					{
						if(gotPlayer == null || team == null)
							return;
						
						string join_msg = "You have joined team: "+team.GetName()+".";
						
						Unit unit = gotPlayer.GetPrimaryUnit();
						// A damaged or not fully charged unit delays the move by 15 seconds. The
						// delayed step does nothing if the player's team has changed from
						// origTeamID in the meantime, so a newer move is not undone.
						if(unit != null && (unit.hullScript.GetHullPercent() < 0.99f || unit.energyScript.GetEnergy() < unit.energyScript.GetMaxEnergy()))
						{
							ObjectDelegator.DelegateDelay(
							(GameObject inc_ob)=>
							{
								if(gotPlayer.teamID != origTeamID) return;
								MasterUnits.ClearPlayerUnits(inc_player);
								ServerSetPlayerTeam(inc_player, inc_team);
							}, 15);
							
							join_msg += " You will be rejoined in 15 seconds.";
						}
						else
						{
							MasterUnits.ClearPlayerUnits(inc_player);
							ServerSetPlayerTeam(inc_player, inc_team);
						}
						
						Dictionary<string, object> params_msg = new Dictionary<string, object>();
						params_msg.Add("i",MasterTime.realTime);
						params_msg.Add("t", join_msg);
						// Key 22 is the length of "You have joined team: ", so the colour starts
						// at the team name, and the second key ends it after the name. For team
						// "Red", the keys are "22" and "25".
						params_msg.Add("c", new Dictionary<string, object>(){
							{22.ToString(),MaterialHelper.ColorToHex(team.GetColor())},
							{(team.GetName().Length+22).ToString(),"0"}
						});
						MasterConsole.ServerSendMessage(params_msg, inc_player);
					}
				}
			}
			
		}
		
		
	}
	
	
	
	
	
	// UI FUNCTIONS - make request
	public static void MakeTeamRequest(int incID)
	{
		RequestJoin(myID, incID);
	}
	
	public static void MakeTeamRequestAuto()
	{
		MakeTeamRequest(-2);
	}
	/// <summary>
	/// Returns team 0 when no zone is loaded, which puts auto-joining players with the spectators.
	/// </summary>
	public static int GetAutoJoinTeam()
	{
		if(MasterGame.loadedZone != null)
		{
			return MasterGame.loadedZone.GetAutoJoinTeam();
		}
		return 0;
		
	}
	
	
	
	// CLASSES
	[RPC]
	public void ClientRequestClass(string incTypeID, NetworkMessageInfo info)
	{
		int requestingPlayer = int.Parse(info.sender+"");
		ServerRequestClass(incTypeID, requestingPlayer);
	}
	
	/// <summary>
	/// Only a class listed in MasterUnits.classes is accepted. The preference is saved before the
	/// checks. While logged in, the player must own an item for the class, and asking for the class
	/// they already have only sends a notice.
	/// </summary>
	public static void ServerRequestClass(string incTypeID, int incPlayerID)
	{
		UnitClass gotClass = MasterUnits.GetClass(incTypeID);
		
		if(MasterUnits.classes.ContainsKey(incTypeID))
		{
			SubPlayer gotPlayer = GetPlayer(incPlayerID);
			gotPlayer.SetClassPref(incTypeID);
			
			// each player needs a class item, so check
			if(MasterLogin.loggedIn > 0 && gotPlayer.GetItem(incTypeID) ==  string.Empty)
			{
				Dictionary<string, object> params_cmd = new Dictionary<string, object>();
				params_cmd.Add("i",MasterTime.realTime);
				params_cmd.Add("t","You do not have the "+gotClass.GetName()+" class. (or there is a login issue, try reconnecting)");
				MasterConsole.ServerSendMessage(params_cmd, incPlayerID);
				
				return;
			}
			
			// already that class? forget it
			if(gotPlayer.unitType == incTypeID)
			{
				Dictionary<string, object> params_cmd = new Dictionary<string, object>();
				params_cmd.Add("i",MasterTime.realTime);
				params_cmd.Add("t","You are already assigned the "+gotClass.GetName()+" class...");
				MasterConsole.ServerSendMessage(params_cmd, incPlayerID);
				
				return;
			}
			
			ServerSetClass(incPlayerID, incTypeID);
		}
		else
		{
			MasterConsole.Log("Invalid Class request for "+incTypeID+"  player:"+incPlayerID, 1);
		}
	}
	
	
	
	
	/// <summary>
	/// Sets the class at once but clears the current unit only when it is full on hull and energy.
	/// Otherwise the clear is delayed 15 seconds, and it is skipped if the unit has been destroyed
	/// by then.
	/// </summary>
	public static void ServerSetClass(int incPlayerID, string incTypeID)
	{
		SubPlayer gotPlayer = GetPlayer(incPlayerID);
		UnitClass gotClass = MasterUnits.GetClass(incTypeID);
		
		if(gotPlayer == null || gotClass == null)
			return;
		
		string msg_send = "You have been assigned the "+gotClass.GetName()+" class.";
		
		
		// SET CLASS
		gotPlayer.SetUnitClass(incTypeID);
		Unit unit = gotPlayer.GetPrimaryUnit();
		
		// Clear player units, delegate to actually do it if we arnt dead.... otherwise launch a clear now
		if(unit != null)
		{
			if(unit.hullScript.GetHullPercent() < 0.99f || unit.energyScript.GetEnergy() < unit.energyScript.GetMaxEnergy())
			{
				ObjectDelegator.DelegateDelay(
					(GameObject inc_ob)=>{
						if(unit != null)
						MasterUnits.ClearPlayerUnits(incPlayerID);
					}, 15
				);
				msg_send += " You will be respawned in 15 seconds.";
			}
			else{
				MasterUnits.ClearPlayerUnits(incPlayerID);
			}
		}
		
		Dictionary<string, object> params_cmd = new Dictionary<string, object>();
		params_cmd.Add("i",MasterTime.realTime);
		params_cmd.Add("t",msg_send);
		MasterConsole.ServerSendMessage(params_cmd, incPlayerID);
	}
	
	
	
	
	public static void MakeClassRequest(string incTypeID)
	{
		RequestClass(incTypeID);
	}
	/// <summary>
	/// The class preference is saved even when not connected, so GetClassPref returns it the next
	/// time. The host resolves its own ID from Network.player and doesn't send an RPC.
	/// </summary>
	public static void RequestClass(string incTypeID)
	{
		if(MasterConnect.isConnected)
		{
			if(!Network.isServer)
			{
				thisNetView.RPC("ClientRequestClass", RPCMode.Server, new object[]{incTypeID} );
			}
			else
			{
			
				ServerRequestClass(incTypeID, int.Parse(Network.player+""));
			}
		}
		PlayerPrefs.SetString("set_sel_class", incTypeID.ToString());
	}
	
	/// <summary>
	/// A client asks the server, where ClientRequestKick checks admin permission. The server
	/// disconnects at once without a permission check.
	/// </summary>
	public static void RequestKick(int inc_player_id)
	{
		if(MasterConnect.IsClient())
		{
			thisNetView.RPC("ClientRequestKick", RPCMode.Server, new object[]{inc_player_id});
		}
		else if(MasterConnect.IsServer())
		{
			DisconnectPlayer(inc_player_id);
		}
	}
	
	[RPC]
	public void ClientRequestKick(int inc_player_id, NetworkMessageInfo info)
	{
		SubPlayer gotPlayerObj = GetPlayer( int.Parse(info.sender+"") );
		if(gotPlayerObj.GetPermission("admin") > 0)
		{
			DisconnectPlayer(inc_player_id);
		}
	}
	
	
	
	
	// CREATION of players and teams
	[RPC]
	public SubTeam CreateTeam(int incTeamID, string incName, Vector3 incColorVec, int incJoinable)
	{
		if(teamTable.ContainsKey(incTeamID))
			RemoveTeam(incTeamID);
		
		GameObject teamobject = new GameObject();
		teamobject.transform.parent = teamsobject.transform;
			
		SubTeam gotTeam = teamobject.AddComponent<SubTeam>();
		gotTeam.teamName = incName;
		gotTeam.teamID = incTeamID;
		gotTeam.allowJoin = incJoinable;
		
		teamobject.name = incTeamID+" - "+incName;
		
		gotTeam.color = incColorVec;
		
		teamTable.Add(incTeamID, gotTeam);
		team_dict[incTeamID] = gotTeam;
		
		UIPlayerList.AddTeam(gotTeam);
		
		return gotTeam;
	}
	
	
	
	/// <summary>
	/// An index of -2 takes the lowest free non-negative ID. The team is built here first, and then
	/// the stored values are sent to every other peer.
	/// </summary>
	public static SubTeam ServerCreateTeam(int ind, string incName, Vector3 incColorVec, int incJoinable = -1)
	{
		if(ind == -2)
		{
			ind = GetTeamIndex();
			
		}
		
		SubTeam gotTeam = thisScript.CreateTeam(ind, incName, incColorVec, incJoinable);
		
		thisNetView.RPC("CreateTeam", RPCMode.Others, new object[]{gotTeam.teamID, gotTeam.teamName, gotTeam.color, gotTeam.allowJoin});
		return gotTeam;
	}
	
	/// <summary>
	/// Members are moved to team 0 before the team is removed, so no player keeps a team ID that no
	/// longer exists.
	/// </summary>
	public static void ServerRemoveTeam(int inc_team_id)
	{
		if(!Network.isServer)
			return;
		
		List<SubPlayer> gotPlayers = GetPlayersListTeam(inc_team_id);
		foreach(SubPlayer subj in gotPlayers)
		{
			ServerSetPlayerTeam(subj.GetID(), 0);
		}
		
		thisScript.RemoveTeam(inc_team_id);
		thisNetView.RPC("RemoveTeam", RPCMode.Others, new object[]{inc_team_id});
	}
	
	/// <summary>
	/// Counts up from 0 and returns the first ID not in team_dict. For example, with -1, 0 and 1
	/// taken, it returns 2. Negative IDs are never chosen.
	/// </summary>
	public static int GetTeamIndex()
	{
		int resultID = -1;
		int checkID = 0;
		while(resultID < 0)
		{
			if(!team_dict.ContainsKey(checkID))
			{
				resultID = checkID;
				return resultID;
			}
			checkID++;
		}
		return -1;
	}

	
	
	
	
	//server only
	public static SubPlayer ServerCreatePlayer(NetworkPlayer player)
	{
		string newName = "_Guest_"+player+"";
		Vector3 newColor = new Vector3(Random.Range(0f,1f), Random.Range(0f,1f), Random.Range(0f,1f));
		while(newColor.x+newColor.y+newColor.z < 1.1f)
		{
			int colorind = Mathf.FloorToInt(Random.Range(0f, 2.99f));
			newColor[colorind] = 1-newColor[colorind];
		}
		
		// Adds the player locally and then on all other peers with team 0 and not hidden.
		// netPlayer is set only on the server's copy.
		thisScript.AddPlayer(int.Parse(player+""), newName, newColor, 0, 0);
		thisNetView.RPC("AddPlayer", RPCMode.Others, new object[]{int.Parse(player+""), newName, newColor, 0, 0});
		
		SubPlayer gotPlayer = GetPlayer(int.Parse(player+""));
		gotPlayer.netPlayer = player;
		
		return gotPlayer;
	}
	
	/// <summary>
	/// Server only. Closes the connection and removes the player's network objects if the player is
	/// known, then clears units and removes the record here and on the other peers.
	/// </summary>
	public static void DisconnectPlayer(int inc_player_id)
	{
		if(!MasterConnect.IsServer())
			return;
		
		SubPlayer gotSubPlayer = GetPlayer(inc_player_id);
		
		if(gotSubPlayer != null)
		{
			Network.CloseConnection(gotSubPlayer.netPlayer, true);
			Network.DestroyPlayerObjects(gotSubPlayer.netPlayer);
		}
		
		MasterUnits.ClearPlayerUnits(inc_player_id);
		
		
		
		thisScript.RemovePlayer(inc_player_id);
		thisNetView.RPC("RemovePlayer", RPCMode.Others, new object[]{inc_player_id});
		
	}
	
	
	// box players moves
	[RPC]
	public void PlayerSetAlias(int incPlayerID, string incName, NetworkMessageInfo info)
	{
		if(Network.isServer)
		{
			int requestingPlayer = int.Parse(info.sender+"");
			if(requestingPlayer != 0 && requestingPlayer != incPlayerID)
				return;
			thisNetView.RPC("PlayerSetAlias", RPCMode.Others, new object[]{incPlayerID, incName});
		}
		SubPlayer gotPlayer = GetPlayer(incPlayerID);
		if(gotPlayer == null)
			return;
		gotPlayer.SetAlias(incName);
	}
	
	public static void ServerSetPlayerTeam(int incPlayerID, int incTeamID)
	{
		thisScript.PlayerSetTeam(incPlayerID, incTeamID);
	}
	
	/// <summary>
	/// Only runs for sender 0, so only the server or a local call decides teams. The player's UI
	/// entry is removed and added again so it moves to the new team's group. The server also passes
	/// the change on and tells the zone object.
	/// </summary>
	[RPC]
	public void PlayerSetTeam(int incPlayerID, int incTeamID, NetworkMessageInfo info = default(NetworkMessageInfo))
	{
		if(int.Parse(string.Concat(info.sender,"")) != 0)
			return;
		SubPlayer gotPlayer = GetPlayer(incPlayerID);
		SubTeam gotTeam = GetTeam(incTeamID);
		gotPlayer.SetTeam(incTeamID);
		
		UIPlayerList.RemovePlayer(incPlayerID);
		UIPlayerList.AddPlayer(gotPlayer);
		
		if(Network.isServer)
		{
			thisNetView.RPC("PlayerSetTeam", RPCMode.Others, new object[]{incPlayerID, incTeamID});
			
			// zone notification
			MasterGame.zoneObject.SendMessage("OnPlayerTeamSet", incPlayerID, SendMessageOptions.DontRequireReceiver);
		}
		
	}
	
	/// <summary>
	/// Same server-only check as PlayerSetTeam. Utilities owned by this player are released with
	/// SetPlayer(-1) before the record is dropped. An unknown ID still clears the index entries
	/// without error.
	/// </summary>
	[RPC]
	public void RemovePlayer(int incPlayerID, NetworkMessageInfo info = default(NetworkMessageInfo))
	{
		if(int.Parse(string.Concat(info.sender,"")) != 0)
			return;
		SubPlayer gotPlayer = GetPlayer(incPlayerID);

		foreach(KeyValuePair<int, Utility> kvp in MasterUtils.util_dict)
		{
			Utility util = kvp.Value;
			if(util == null)
				continue;
			if(util.playerID == incPlayerID)
			{
				util.SetPlayer(-1);
			}
		}
		
		
		UIPlayerList.RemovePlayer(incPlayerID);
		
		
		playerTable.Remove(incPlayerID);
		player_dict.Remove(incPlayerID);
		if (gotPlayer != null)
			Destroy(gotPlayer.gameObject);
	}
	
	[RPC]
	public void RemoveTeam(int incTeamID)
	{
		UIPlayerList.RemoveTeam(incTeamID);
		
		if(team_dict.ContainsKey(incTeamID) && team_dict[incTeamID] != null)
			Destroy(team_dict[incTeamID].gameObject);
		
		team_dict.Remove(incTeamID);
		teamTable.Remove(incTeamID);
	}
	
	
	// server callback
	public static void OnPlayerConnect(NetworkPlayer player)
	{
		if(!Network.isServer)
			return;
		
		if(MasterSettings.CheckBanIP(player.ipAddress) > 0)
		{
			MasterConsole.Log("Banned connect attempt: "+player.ipAddress+"; "+MasterSettings.GetBanReason("ip:"+player.ipAddress), 1);
			Network.CloseConnection(player, false);
			return;
		}
		
		TransmitAllTeams(player);
		SubPlayer subj = ServerCreatePlayer(player);
		TransmitAllPlayers(subj);
		
		subj.items = MasterLogin.GetBaseItems();
		
		if(player != Network.player)
		{

			MasterConnect.SendTokenRequest(subj.playerID);
			MasterGame.SetupZoneForPlayer(subj);
			MasterUnits.TransmitAllUnits(player);
			
			// everyone is irrelevant initially, but will become relevant going forward
			MasterUnits.SetRelevancyAllUnits(subj, -1);
			
		}
	}
	
	// server callback
	public void OnPlayerDisconnected(NetworkPlayer player)
	{
		MasterUnits.ClearPlayerUnits(player);
		

		RemovePlayer(int.Parse(player+""));
		thisNetView.RPC("RemovePlayer", RPCMode.Others, new object[]{int.Parse(player+"")});
		
		// begin cleanup of network objects
		Network.DestroyPlayerObjects(player);
	}
	
	
	public static void InitClient()
	{
		myID = int.Parse(Network.player+"");
		myTeam = 0;
	}
	
	/// <summary>
	/// Creates the fixed teams -1 "Unteamed", 0 "Spectators" and 1 "Neutral" before any player
	/// exists. It then adds the hidden virtual "Server" player with ID -1 and the host's own
	/// player. A dedicated host is hidden, virtual and kept on team -1, and a playing host starts
	/// as a spectator.
	/// </summary>
	public static void InitServer()
	{
		ServerCreateTeam(-1, "Unteamed", new Vector3(1f,1f,1f)*.612f, -1);
		ServerCreateTeam(0, "Spectators", new Vector3(1f,1f,1f)*.612f, 1);
		ServerCreateTeam(1, "Neutral", new Vector3(1f,1f,1f), -1);
		SubPlayer serverPlayer = thisScript.AddPlayer(-1, "Server", new Vector3(1f,1f,1f)*.666f, -1, 1);
		serverPlayer.isVirtual = 1;
		serverPlayer.SetTeam(-1);
		
		
		
		myID = int.Parse(Network.player+"");
		SubPlayer gotPlayer = ServerCreatePlayer(Network.player);
		
		if(MasterConnect.isDedicatedServer > 0)
		{
			gotPlayer.isVirtual = -1;
			gotPlayer.hidden = 1;
			gotPlayer.SetTeam(-1);
		}
		else
		{
			gotPlayer.SetTeam(0);
		}
		
		gotPlayer.ServerSetPermission("admin", 1);
		
		
		// set login credentials
		gotPlayer.items = MasterLogin.items;
		if(MasterLogin.loggedIn > 0)
		{
			gotPlayer.authenticated = 1;
			gotPlayer.userID = MasterLogin.userID;
			if(MasterLogin.IsLoggedInSteam())
			{
				gotPlayer.SetSteamID(MasterLogin.GetSteamID());
			}
		}
		
		
		
		thisScript.PlayerSetAlias(myID, MasterSettings.GetAlias(), MasterConnect.infohack);
		
		
	}
	
	
	
	public void InitGame()
	{
		foreach(SubPlayer subj in player_dict.Values)
		{
			subj.dieTime = -1;
		}
		
		Viewer.spectatePlayerSent = 0;
	}
	
	
	public static void ClearScores()
	{
		foreach(KeyValuePair<int, SubTeam> kvp in team_dict)
		{
			if(kvp.Value == null)
				continue;
			kvp.Value.ClearScore();
		}
		
		foreach(KeyValuePair<int, SubPlayer> kvp in player_dict)
		{
			if(kvp.Value == null)
				continue;
			kvp.Value.ClearScore();
		}
	}
	
	/// <summary>
	/// The IDs are collected first because ServerRemoveTeam removes entries from team_dict, and
	/// changing a dictionary during foreach throws. Teams -1 and 0 remain, and team 1 is then
	/// created again as Neutral.
	/// </summary>
	public static void ClearZoneTeams()
	{
		List<int> ind_a = new List<int>();
		foreach(KeyValuePair<int, SubTeam> kvp in team_dict)
		{
			if(kvp.Key > 0)
				ind_a.Add(kvp.Key);
		}
		
		foreach(int ind in ind_a)
		{
			ServerRemoveTeam(ind);
		}
		
		// replace neut
		ServerCreateTeam(1, "Neutral", new Vector3(1f,1f,1f), -1);
		
	}
	
	public static void TransmitAllTeams(NetworkPlayer player)
	{
		if(player != Network.player)
		{
			foreach(DictionaryEntry o in teamTable)
			{
				SubTeam t = (SubTeam)o.Value;
				thisNetView.RPC("CreateTeam", player, new object[]{t.teamID, t.teamName, t.color, t.allowJoin});
				thisNetView.RPC("SetTeamScore", player, new object[]{t.teamID, string.Empty, t.GetScore("point")});
			}
		}
	}
	
	/// <summary>
	/// Sends teams too, then every player, including the new one, with its point score. Because
	/// CreateTeam replaces by ID, teams already sent by TransmitAllTeams are overwritten, not
	/// duplicated.
	/// </summary>
	public static void TransmitAllPlayers(SubPlayer inc_player)
	{
		NetworkPlayer player = inc_player.netPlayer;
		if(player != Network.player)
		{
			foreach(DictionaryEntry o in teamTable)
			{
				SubTeam t = (SubTeam)o.Value;
				thisNetView.RPC("CreateTeam", player, new object[]{t.teamID, t.teamName, t.color, t.allowJoin});
				thisNetView.RPC("SetTeamScore", player, new object[]{t.teamID, string.Empty, t.GetScore("point")});
			}
			
			foreach(DictionaryEntry o in playerTable)
			{
				SubPlayer p = (SubPlayer)o.Value;
				thisNetView.RPC("AddPlayer", player, new object[]{p.playerID, p.playerName, p.color, p.teamID, p.hidden});
				thisNetView.RPC("SetPlayerScore", player, new object[]{p.playerID, "point", p.GetScore("point")});
				
				if(p.steamID != string.Empty)
				{
					Dictionary<string, object> params_dict = new Dictionary<string, object>();
					params_dict.Add("act","SetPlayerSID");
					params_dict.Add("pid",p.playerID);
					params_dict.Add("sid",p.steamID);
					SendPlayerAction(params_dict, int.Parse(player+""));
				}
				
			}
			
		}
	}
	
	public void ExitGame()
	{
		playerTable = new Hashtable();
		teamTable = new Hashtable();
		
		player_dict = new Dictionary<int, SubPlayer>();
		team_dict = new Dictionary<int, SubTeam>();
	}
	
	
	// SCORE
	[RPC]
	public void SetPlayerScore(int incPlayerID, string incScoreType, float incScore)
	{
		SubPlayer gotPlayer = GetPlayer(incPlayerID);
		if(gotPlayer == null)
		{
			Debug.Log("couldnt set score player "+incPlayerID);
			return;
		}
		
		gotPlayer.SetScore(incScoreType, incScore);
	}
	
	/// <summary>
	/// An empty score type means "point", which matches the empty string TransmitAllTeams sends.
	/// </summary>
	[RPC]
	public void SetTeamScore(int incTeamID, string incScoreType, float incScore)
	{
		
		SubTeam gotTeam = GetTeam(incTeamID);
		if(gotTeam == null)
		{
			Debug.Log("couldnt get team");
			return;
		}
		
		if(incScoreType == string.Empty)
			incScoreType = "point";
		
		gotTeam.SetScore(incScoreType, incScore);
		
	}
	
	/// <summary>
	/// The height is always 10, and only the sender's own player can be moved.
	/// </summary>
	[RPC]
	public void CmdSendPosition(float inc_x, float inc_z, NetworkMessageInfo info)
	{
		int requestingPlayer = int.Parse(info.sender+"");
		SubPlayer reqPlayer = GetPlayer(requestingPlayer);
		if(reqPlayer == null)
			return;
		reqPlayer.SetPosition(new Vector3(inc_x, 10, inc_z));
	}
	
	public static int GetNumTeams()
	{
		return numTeams;
	}
}
