/*
 * Holds the per-player state for one player: identity, team, class, score counters, permissions,
 * items, and which units are relevant to it. When this player is the local one, the team, class
 * and colour setters also update the local globals (MasterPlayers.myTeam, myType, player colour
 * UI). ServerSetAlias, ServerSetPermission, SetSteamID and CreditScorePoints push changes to other
 * peers through RPCs or server messages. CheckUnitsRelavancy compares unit positions with this
 * player's position, or with the position of the player it is spectating, and asks each unit to
 * switch its relevancy for this player on or off. relevant_units is changed only through
 * SetRelevantUnit, RemoveRelevantUnit and CleanRelevantUnits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class SubPlayer : MonoBehaviour {

	public string playerName;
	public int playerID;
	public int teamID;
	/// <summary>
	/// IsNetworked compares this against 1. A value of 1 makes the player count as not networked
	/// whatever its playerID.
	/// </summary>
	public int isVirtual;
	public int hidden;

	public SubTeam teamScript;

	public Vector3 color;
	public UIPlayerListItem uiPlayerListItem;
	
	//network
	public NetworkPlayer netPlayer;
	public double timeInputPrev;
	public double relevancyCheckPrev;

	public SubPlayer spectatingPlayer;

	//primary or first unit
	public Unit unitScript;

	//stats
	public double dieTime;

	public double joinTime;

	//identifier
	public string userID = string.Empty;

	public string steamID = string.Empty;

	public string publicIP = string.Empty;

	public Vector3 position = Vector3.zero;
	//permissions the player has
	public Dictionary<string, int> permissions = new Dictionary<string, int>();
	public string serverToken = string.Empty;
	/// <summary>
	/// ServerSetPermission persists changes only when this is above 0, so both the -1 default and 0
	/// skip saving.
	/// </summary>
	public int authenticated = -1;
	public double authCheckPrev = -1;
	public double authCheckFreq = 600;

	//when spawning persistent unit
	public Dictionary<string, object> items = new Dictionary<string, object> ();

	[HideInInspector]
	public double relevancyCheckFreq = -1;
	/// <summary>
	/// Maps unit id to a relevancy level. CheckUnitsRelavancy treats values below 1 as not relevant
	/// and never drops entries whose value is 2.
	/// </summary>
	public Dictionary<int, int> relevant_units = new Dictionary<int, int> ();
	public Dictionary<string,float> scores = new Dictionary<string, float> ();

	public string unitType = string.Empty;
	public string classPref = string.Empty;

	//AWAKE
	public void Awake()
	{
		// Seeds the five score keys before anything can credit them. CreditScoreDamage,
		// CreditScoreKills and CreditScoreDeaths index those keys directly, with no ContainsKey
		// check.
		ClearScore ();
	}
	
	//refresh
	public void Start()
	{
		joinTime = MasterTime.realTime;
		timeInputPrev = MasterTime.realTime;
		// Resolves the team only if none was assigned before Start. SetTeam also applies the local
		// spectate mode and UI changes when this is the local player.
		if (teamScript == null) {
			SetTeam( teamID );
		}
		
		// Random.Range with floats includes both ends, so with relevancyFreq 0.5 the result lies
		// between 0.49 and 0.601. Players sharing one base frequency therefore get slightly
		// different values.
		relevancyCheckFreq = MasterUnits.relevancyFreq + UnityEngine.Random.Range( -0.01f, 0.101f );

		// items starts as an empty dictionary, so base items are fetched only if something has set
		// it to null before Start.
		if ( items == null ) {
			items = MasterLogin.GetBaseItems();
		}
	}

	/// <summary>
	/// Unknown types give 0 rather than throwing. The empty default key is not one of the five
	/// seeded by ClearScore.
	/// </summary>
	public float GetScore( string incType = "" )
	{
		if (scores.ContainsKey (incType)) 
		{
			return scores[incType];
		}
		return 0;
	}

	public void SetScore( string incType = "", float incScore = 0)
	{
		scores [incType] = incScore;

		// Only the point score is mirrored to the player list item.
		if (incType == "point" && uiPlayerListItem != null) 
		{
			uiPlayerListItem.SetScore( incScore );
		}
	}

	/// <summary>
	/// Adds to an existing entry or creates it. For example, point 10 credited with 5 goes through
	/// SetScore as 15, which also refreshes the list item.
	/// </summary>
	public void CreditScore( string incType = "", float incAmount = 0 )
	{
		if( scores.ContainsKey( incType ) )
		{
			SetScore( incType, scores[incType]+incAmount );
		}
		else
		{
			SetScore( incType, incAmount );
		}
	}

	public void CreditScorePoints( float incPoints )
	{
		CreditScore( "point", incPoints );

		if (Network.isServer) {
			// Sends the accumulated total, not incPoints, so receivers get the full value.
			MasterPlayers.thisNetView.RPC( "SetPlayerScore", RPCMode.Others, playerID, "point", scores["point"] );		
		}
	}

	public void CreditScoreDamage( float incDamage )
	{
		// Negative damage counts as healing: -20 adds 20 to heal, while 0 and positive values go
		// to dam. Neither branch passes through SetScore.
		if (incDamage >= 0) {
			scores ["dam"] += incDamage;
		} else {
			scores ["heal"] -= incDamage;
		}
	}

	public void CreditScoreKills( int incKills )
	{
		scores ["kill"] += incKills;
	}

	public void CreditScoreDeaths( int incDeaths )
	{
		scores ["death"] += incDeaths;
	}

	public void ClearScore()
	{
		// A new dictionary replaces the old one, so any extra keys created through CreditScore are
		// dropped as well.
		scores = new Dictionary<string,float> () {
			{ "point", 0f },
			{ "dam", 0f },
			{ "heal", 0f },
			{ "kill", 0f },
			{ "death", 0f }
		};
	}

	public Transform GetUnitTrans()
	{
		if (unitScript == null) {
			Debug.Log("GetUnitTrans but doesnt have unit");
			return null;
		}

		return unitScript.transform;
	}

	public int GetPrimaryUnitID()
	{
		if (unitScript != null) {
			return unitScript.unitID;
		}

		// -2 is what this returns when there is no primary unit.
		return -2;
	}

	public Unit GetPrimaryUnit()
	{
		if (unitScript != null) {
			return unitScript;
		}
		
		return null;
	}

	public void SetPrimaryUnit( Unit incUnitScript )
	{
		unitScript = incUnitScript;
		// Assigning a primary unit ends spectating, so later relevancy checks stop copying another
		// player's position.
		spectatingPlayer = null;
	}

	public void SetPosition( Vector3 inc_pos )
	{
		position = inc_pos;
	}

	public void SetTeam( int incTeamID )
	{
		teamID = incTeamID;

		teamScript = MasterPlayers.GetTeam (incTeamID);

		// Local-player side effects. Team 0 switches to spectate mode 1 and shows the join helper.
		// Moving to a different non-zero team uses mode 2. Re-setting the same team changes no
		// mode. myTeam is written after the comparison, so the check sees the previous team.
		if (playerID == MasterPlayers.myID) {
			if (teamID == 0) {
				Viewer.SpectateMode (1);
				UIJoinHelper.Show();
			}
			else if( MasterPlayers.myTeam != teamID ) 
			{
				Viewer.SpectateMode (2);
			}
			
			MasterPlayers.myTeam = teamID;

			MasterUI.SetPlayerColor(); 
		}
	}

	public int GetTeamID()
	{
		return teamID;
	}

	public SubTeam GetTeam()
	{
		return MasterPlayers.GetTeam (teamID);
	}

	public Color GetTeamColor()
	{
		// Looks the team up again instead of using teamScript. White is returned when no team
		// exists for the id.
		SubTeam incTeamScript = MasterPlayers.GetTeam (teamID);
		if (incTeamScript != null) {
			return incTeamScript.GetColor();
		}
		return Color.white;
	}

	public string GetClassAssigned()
	{
		return unitType;
	}

	public string GetClass()
	{
		return unitType;
	}

	public void SetUnitClass( string incTypeID )
	{
		unitType = incTypeID;

		if( playerID == MasterPlayers.myID )
		{
			MasterPlayers.myType = unitType;
		}
	}

	public string GetClassPref()
	{
		return classPref;
	}

	public void SetClassPref( string inc_class )
	{
		classPref = inc_class;
	}

	public void SetColor( Vector3 incColorVec )
	{
		color = incColorVec;

		if (playerID == MasterPlayers.GetMyID ()) 
		{
			MasterUI.SetPlayerColor(); 
		}
	}

	public void ServerSetAlias( string incAlias )
	{
		SetAlias (incAlias);

		// Broadcasts the whole player record (id, name, colour, team, hidden flag) to every other
		// peer, not just the name.
		MasterPlayers.thisNetView.RPC ("AddPlayer", RPCMode.Others, playerID, playerName, color, teamID, hidden );
	}

	public string GetAlias()
	{
		return playerName;
	}

	public void SetAlias( string incAlias )
	{
		// Only the empty string is replaced by the default name.
		if (incAlias == string.Empty) {
			incAlias = "Noob";
		}
		playerName = incAlias;

		if (uiPlayerListItem != null) {
			uiPlayerListItem.SetName(playerName);
		}
	}

	public int GetID()
	{
		return playerID;
	}

	public string GetName()
	{
		return playerName;
	}

	public string GetIpAddressPublic()
	{
		return publicIP;
	}

	public string GetIpAddress()
	{
		return netPlayer.ipAddress;
	}

	/// <summary>
	/// Any positive admin level overrides the requested permission and is returned as it stands.
	/// For example, admin 3 makes GetPermission("ban") return 3 even when ban is 0. Permissions
	/// that are absent give 0.
	/// </summary>
	public int GetPermission( string inc_permission = "" )
	{
		//admin gets all permissions
		if (permissions.ContainsKey("admin") && permissions["admin"] > 0) 
		{
			return permissions["admin"];
		}

		else if (permissions.ContainsKey(inc_permission)) 
		{
			return permissions[inc_permission];
		}

		return 0;
	}

	public void ServerSetPermission( string inc_permission, int inc_value = 1, int save_setting = 1  )
	{
		if (MasterConnect.isServer == false) {
			return;
		}

		// Read before the change so the client message below goes out only on a change. Because
		// GetPermission folds in admin, a player with admin 1 who is given ban 1 gets prev_value 1
		// and sees no message.
		int prev_value = GetPermission (inc_permission);


		SetPermission (inc_permission, inc_value);
		// a player given the ban permission (or admin, which holds it) gets the server's ban list (ban_dict, which MenuHost's Edit Ban List shows)
		if ((inc_permission == "ban" || inc_permission == "admin") && GetPermission ("ban") > 0) { MasterPlayers.SendBanList (playerID); }

		if( IsConnected ())
		{
			//send permission change to client
			Dictionary<string, object> array = new Dictionary<string, object>();
			array["msg"] = "PlayerPerm";
			array["perm"] = inc_permission;
			array["val"] = inc_value;
			array["p"] = playerID;
			
			// This JSON update carries the raw value to the player whether or not the level
			// changed.
			MasterConnect.SendServerJson(array, playerID);

			//notify client
			if (prev_value != inc_value) {
				array = new Dictionary<string, object> ();
				array ["i"] = MasterTime.realTime;
				array ["t"] = "Your " + inc_permission + " permission is set to level: " + inc_value.ToString ();
				MasterConsole.ServerSendMessage (array, playerID);
			}


		}

		//save to local db
		if (save_setting == 1 && authenticated > 0) {
			MasterSettings.SetUserPermission (userID, inc_permission, inc_value);
		}
	
	}

	public void SetPermission( string inc_permission, int inc_value = 1 )
	{
		permissions [inc_permission] = inc_value;		     
	}

	public void SetServerToken( string inc_token )
	{
		serverToken = inc_token;
	}

	public void SetSteamID( string inc_id )
	{
		// Returning early on an unchanged id stops the same id being broadcast to every client
		// again.
		if (steamID == inc_id) {
			return;
		}

		steamID = inc_id;

		//server has to notify all clients
		if (MasterConnect.isServer == true)
		{
			Dictionary<string,object> array = new Dictionary<string,object> ();
			array ["act"] = "SetPlayerSID";
			array ["pid"] = playerID;
			array ["sid"] = steamID;
			//notify connected players of id
			foreach (SubPlayer incPlayer in MasterPlayers.GetPlayersConnected()) {
				MasterPlayers.SendPlayerAction (array, incPlayer.playerID);
			}
		}
	}

	public string GetItem( string inc_item_id )
	{
		if (items.ContainsKey (inc_item_id)) {
			// A present item whose value prints as empty is reported as "1", and an absent item
			// gives the empty string. For example, "" yields "1" and 5 yields "5".
			if( items[inc_item_id].ToString() != string.Empty )
			{
				return items [inc_item_id].ToString();
			}

			return "1";
		}
		return string.Empty;
	}

	public void SetSpectatingPlayer( SubPlayer inc_player )
	{
		spectatingPlayer = inc_player;
	}

	public void CheckUnitsRelavancy()
	{
		relevancyCheckPrev = MasterTime.realTime;

		CleanRelevantUnits ();

		if (spectatingPlayer != null) {
			// This overwrites the player's own position, and the copied value stays until
			// SetPosition is called, even after spectating ends.
			position = spectatingPlayer.position;
		}

		Dictionary<int,Unit> inc_rel_units = new Dictionary<int,Unit> ();

		//set new relevancy
		foreach (Unit incUnit in MasterUnits.GetUnitsAll()) {
			if (incUnit == null) {
				continue;
			}

			//check x and z first.  smaller space
			if (Mathf.Abs( incUnit.transform.position.x - position.x ) > MasterUnits.relevancyRange || Mathf.Abs( incUnit.transform.position.z - position.z ) > MasterUnits.relevancyRange) {
				continue;
			}

			//check distance sqr for improved performance
			if( (incUnit.transform.position-position).sqrMagnitude < MasterUnits.relevancyRangeSqr )
			{
				inc_rel_units[incUnit.GetID() ] = incUnit;
			}
		}
		
		//send relevancy to players units
		foreach (KeyValuePair<int,Unit> kvp in inc_rel_units) {			
			// Only units not already marked relevant (missing, or level below 1) are notified, so
			// repeated checks do not resend.
			if( !relevant_units.ContainsKey(kvp.Key) || relevant_units[kvp.Key] < 1)
			{
				kvp.Value.SetPlayerRelevancy( this, 1 );
			}
		}

		//remove outlilers
		List<int> outliers = new List<int> ();
		foreach (KeyValuePair<int,int> kvp in relevant_units) {
			// Entries at level 2 are kept regardless of distance.
			if(kvp.Value == 2 )
			{
				continue;
			}

			if( inc_rel_units.ContainsKey( kvp.Key ) == false ) 
			{
				outliers.Add( kvp.Key );			
			}
		}

		//remove ousiders
		foreach (int incKey in outliers) {
			Unit inc_unit = MasterUnits.GetUnit( incKey );
			//skip over player unit
			if( inc_unit.GetControllerPlayerID() == playerID )
			{
				continue;
			}
			inc_unit.SetPlayerRelevancy( this, 0 );
		}

	}

	public void SetRelevantUnit( int inc_id, int inc_rel )
	{
		relevant_units[ inc_id ] = inc_rel;
	}

	public void RemoveRelevantUnit( int inc_id )
	{
		relevant_units.Remove( inc_id );
	}

	public void CleanRelevantUnits()
	{
		// Ids are collected first because removing from a Dictionary while enumerating it throws.
		List<int> invalids = new List<int>();
		foreach (KeyValuePair<int,int> kvp in relevant_units) {
			if( MasterUnits.GetUnit(kvp.Key) == null )
			{
				invalids.Add( kvp.Key );
			}
		}

		foreach (int incInt in invalids) {
			relevant_units.Remove( incInt );
		}
	}

	public bool IsConnected()
	{
		return IsNetworked ();
	}

	public bool IsNetworked()
	{
		// Ids below 1 and virtual players count as not networked, so IsConnected is false for them
		// too.
		if (playerID >= 1 && isVirtual != 1) {
			return true;
		} else {
			return false;
		}
	}

	public void OpenMenu()
	{
		MenuPlayer.OpenPlayer (this);
	}

	public void OnDestroy() {
		if( uiPlayerListItem != null ) {
			// Removes this player's list entry from the UI along with the component.
			Destroy( uiPlayerListItem.gameObject );
		}
	}

}
