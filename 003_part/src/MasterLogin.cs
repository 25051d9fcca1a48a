/*
 * Keeps the client's session with a master web server and sends every master-server action through
 * one helper. Most operations build a dictionary with an "act" entry and pass it to SendAction,
 * whose coroutine posts the string values with the stored cookie header, counts in-flight requests
 * per act in loading, logs returned errors and notes, and hands the parsed JSON to the caller's
 * delegate. Login, account creation, logout and login checks post their own forms and set
 * loggedIn, userID and the cookie that later requests reuse. Start must run first, because it sets
 * thisScript, the object that hosts every coroutine. On a game server the class also authenticates
 * joining players, registers the server and uploads awarded tokens in batches with a retry copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

using Steamworks; // steam

public class MasterLogin : MonoBehaviour
{
	// master url handler and subscape urls
	public static string							masterURL = "https://master.example/wwwhandler/";
	
	// steam login
	public static byte[] steam_ticket_bytes;
	/// <summary>
	/// Handle of the current Steam session ticket, cancelled by EndServerToken and ClearUserData.
	/// </summary>
	public static HAuthTicket steam_hauthticket;

	public static Transform thisTrans;
	/// <summary>
	/// Host for all coroutines, set in Start; SendAction returns without sending while it is unset.
	/// </summary>
	public static MasterLogin thisScript;

	// global emote urls
	public static string urlEmotes = "http://master.example/wp-content/plugins/subscapeMaster/apicache/twitcheglobal.json";

	// Authentication data
	public static string						userEmail = string.Empty;
	/// <summary>
	/// "0" means no user; set from login responses and reset by ClearUserData.
	/// </summary>
	public static string						userID = "0";
	public static int							loggedIn = -1; //-1 not checked, -2 checking, 0 not logged, 1 logged in
	/// <summary>
	/// Request headers sent by SendActionCo and LoginCheckCo; only "Cookie" is used here, filled in
	/// Start from PlayerPrefs and later by SetCookie.
	/// </summary>
	public static Dictionary<string,string>		wpHeader = new Dictionary<string,string>();
	/// <summary>
	/// Byte count Steam wrote into steam_ticket_bytes; IsLoggedInSteam treats 0 as no Steam
	/// session, and ClearUserData sets it back to 0.
	/// </summary>
	public static uint steam_ticket_length = 0;
	public static string						loginResponse = string.Empty;
	/// <summary>
	/// In-flight request counts keyed by act name; SendActionCo raises and lowers them, while the
	/// direct coroutines use the keys "login_user", "logout", "login_check" and "create_user" as
	/// 0/1 flags.
	/// </summary>
	public static Dictionary<string,int>		loading = new Dictionary<string,int>();
	/// <summary>
	/// Replaced by the "stk" string of any master response that carries one.
	/// </summary>
	public static string						clientServerToken = string.Empty;
	public static Dictionary<string,object>		serverData = new Dictionary<string, object>();
	
	/// <summary>
	/// Replaced by GetMyUserData, or reset to the GetBaseItems defaults when logged out.
	/// </summary>
	public static Dictionary<string,object>		items = new Dictionary<string, object>();
	/// <summary>
	/// Token id mapped to a dictionary of counts by context key ("c", "t"), read by GetMyTokenQty
	/// and changed by AwardTokenLocal.
	/// </summary>
	public static Dictionary<string,object>		tokens = new Dictionary<string, object>();
	public static Dictionary<string,object>		classesData = new Dictionary<string, object>();
	/// <summary>
	/// Replaced wholesale by each get_servers reply, and emptied when the reply lacks "ser_list".
	/// </summary>
	public static Dictionary<string,object>		serverList = new Dictionary<string, object>();
	/// <summary>
	/// Holds "f" (friends keyed by user id, each with "stat" and "a") and "r" (pending requests),
	/// as read by the getters below.
	/// </summary>
	public static Dictionary<string,object>		friendsList = new Dictionary<string, object>();

	// server list / server tokens
	public static int							serverListQueries = 0;
	/// <summary>
	/// MasterTime.realTime stamps of the last attempt of each periodic task; ResetPrevChecks sets
	/// all of them to 0.
	/// </summary>
	public static double serverListPrev, checkLoginPrev, serverTokenPrev, registerServerPrev;
	public static double						serverTokenFreq = 600.0f + 1.0f;
	public static double						registerServerFreq = 900.0f + 0.0f;
	/// <summary>
	/// Public address reported back by the master server in register and token replies.
	/// </summary>
	public static string						myPublicIP = string.Empty;
	
	// player awarded tokens this session
	public static Dictionary<string,object>		awardedTokens = new Dictionary<string, object>();
	public static double awardedSendPrev = 0.0f;
	/// <summary>
	/// Copy of the batch last sent, kept until the server answers success or 409, and resent before
	/// any newer awards go out.
	/// </summary>
	public static Dictionary<string,object>		awardedTokensFail = new Dictionary<string, object>();
	/// <summary>
	/// Send time of the batch in awardedTokensFail, reused as its "time" field on every resend so
	/// that retries carry the same value.
	/// </summary>
	public static double awardedFailPrev = 0.0f;
	public static double 						awardedFreq = 45.0f + 10.0f;
	
	public void Start()
	{
		thisScript = this;
		thisTrans = transform;
		
		// Reads the saved email only when none is set yet, so a value assigned before Start is
		// kept.
		if (userEmail == string.Empty)
		{
			userEmail = PlayerPrefs.GetString("userEmail");
		}
		// After ClearUserData the saved value is "_", so the header then carries that placeholder
		// rather than a session cookie.
		wpHeader["Cookie"] = PlayerPrefs.GetString("cookie");
		
		items = GetBaseItems();
		ResetPrevChecks();
		
		// enable steam authentication support if available
		if (SteamManager.Initialized && loggedIn != 1) {
			// Only requests a ticket; loggedIn stays -2 until SteamLoginRespond's master reply
			// sets it.
			SteamLogin();
		} else {
			// Without Steam, asks the master server whether the saved cookie is still a valid
			// session.
			LoginCheck();
		}
	}
	
	public void InitGame() {
		// Resets timers and the server-list counter so that periodic checks fire again on the next
		// poll.
		ResetPrevChecks();
	}
	
	public void ResetPrevChecks() {
		serverListQueries = 0;
		// With every stamp at 0, each "realTime > prev + interval" test passes right away.
		checkLoginPrev = serverTokenPrev = registerServerPrev = serverListPrev = serverListPrev = awardedSendPrev = awardedFailPrev = 0.0f;
	}
	
	/// <summary>
	/// Fire-and-forget entry point; the callback runs later on the main thread when the coroutine
	/// finishes, and only for responses that reached the server.
	/// </summary>
	public static void SendAction(Dictionary<string,object> inc_params, DelegateDictionary inc_callback = null, int inc_max_loads = 0)
	{
		if (!thisScript) return;
		
		thisScript.StartCoroutine( SendActionCo(inc_params, inc_callback, inc_max_loads) );
	}
	
	public static IEnumerator SendActionCo(Dictionary<string,object> inc_params, DelegateDictionary inc_callback, int inc_max_loads = 0)
	{
		// invalid action
		if (inc_params == null || !inc_params.ContainsKey("act") || !(inc_params["act"] is string)) yield break;
		
		// The act name is the key for the in-flight count, so different acts never block each
		// other.
		string act = (string)inc_params["act"];
		
		if (loading.ContainsKey(act))
		{
			// Any positive inc_max_loads means one request at a time per act: with 2
			// (GetMyUserData), a second call while the first is pending ends here, while with 0
			// both run and the count reaches 2.
			if (inc_max_loads > 0 && loading[act] > 0) {
				yield break;
			} else {
				// Only reached with inc_max_loads 0, or a count already back at 0, so overlapping
				// requests are counted.
				loading[act]++;
			}
		}
		else
		{
			loading[act] = 1;
		}
		
		WWWForm form = new WWWForm();
		// Only string values become form fields, so numbers must be passed as strings, as
		// RegisterServer does with ToString.
		foreach (KeyValuePair<string,object> entry in inc_params) {
			if (entry.Value is string)
				form.AddField(entry.Key, (string)entry.Value);
		}
		WWW www = new WWW(masterURL, form.data, wpHeader);

		yield return www;

		// Decremented before the callback runs, so a callback may start another request for the
		// same act without being blocked; the award retry path relies on this.
		loading[act]--;
		if (loading[act] < 0) loading[act] = 0; // extra safetystop
		
		
		// A transport error only logs, and the callback is never invoked, so any caller state
		// waiting on the reply stays as it was.
		if (!string.IsNullOrEmpty(www.error)) {
			MasterConsole.Log("Issue sending " + act + ":" + www.error, 3);
		}
		else if (www.text.Length>0 && www.text[0]=='{')
		{
			// Only bodies beginning with '{' are parsed as JSON; the nested dictionaries are then
			// changed in place, so callbacks see them without the removed "~" keys.
			Dictionary<string,object> parsedJSON = (Dictionary<string,object>) MasterConnect.JsonToDict(www.text);
			
			if (parsedJSON.ContainsKey("~")) parsedJSON.Remove("~"); // obfusquation remove

			// print returned errors
			if (parsedJSON.ContainsKey("errors") && parsedJSON["errors"] is Dictionary<string,object>)
			{
				Dictionary<string,object> errorsDict = (Dictionary<string,object>)parsedJSON["errors"];
				if (errorsDict.ContainsKey("~")) errorsDict.Remove("~"); // obfusquation remove
				
				foreach (KeyValuePair<string,object> entry in errorsDict) {
					MasterConsole.Log(entry.Value.ToString(),3);
				}
			}
			
			// print notes
			if (parsedJSON.ContainsKey("notes") && parsedJSON["notes"] is Dictionary<string,object>)
			{
				Dictionary<string,object> notesDict = (Dictionary<string,object>)parsedJSON["notes"];
				if (notesDict.ContainsKey("~")) notesDict.Remove("~"); // obfusquation remove
				
				foreach (KeyValuePair<string,object> entry in notesDict) {
					MasterConsole.Log(entry.Value.ToString());
				}
			}
			
			// update persistant friends list
			if (parsedJSON.ContainsKey("friends") && parsedJSON["friends"] is Dictionary<string,object>) {
				// Any action's reply can refresh the friends list and any open friends menus.
				SetFriendsList( (Dictionary<string,object>)parsedJSON["friends"] );
			}

			// update server token every action- heartbeat
			if (parsedJSON.ContainsKey("stk") && parsedJSON["stk"] is string) {
				clientServerToken = (string)parsedJSON["stk"];
			}

			if (inc_callback != null)
			{
				// The request object is added under "WWW" so callbacks can read response headers,
				// as SteamLoginRespond does for the cookie.
				parsedJSON["WWW"] = www; // meta data for query
				
				inc_callback.Invoke(parsedJSON);
			}
		}
		else
		{
			// Logs at most the first 240 characters; callers then get an empty dictionary, so each
			// callback takes its missing-key branch.
			MasterConsole.Log("Server issue... could not parse " + act + ":" + www.text.Substring(0,Mathf.Min(www.text.Length,240)),3);
			
			if (inc_callback != null) {
				// For example, GetServerList then empties serverList, and SteamLoginRespond clears
				// user data.
				inc_callback.Invoke(new Dictionary<string,object>());
			}
		}
	}
	
	/// <summary>
	/// The first query always runs; later ones need a login, the server menu open or no game
	/// connection, more than 35 seconds since serverListPrev, and fewer than 35 queries. For
	/// example, with serverListPrev 100 a poll at 136 queries and one at 134 does not.
	/// </summary>
	public static void CheckServerList()
	{
		// first query OR bump up connected users or query server frequency
		if ( serverListQueries == 0 || ((loggedIn > 0 && (MenuServers.menuFrame != null || !MasterConnect.isConnected) && MasterTime.realTime > (serverListPrev + 35.0f) && serverListQueries < 35)) )
		{
			GetServerList();
		}
	}

	public static void GetServerList()
	{
		// Counted and stamped before sending, so a slow reply still delays the next
		// CheckServerList query.
		serverListQueries++;
		serverListPrev = MasterTime.realTime;

		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","get_servers");
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			// Stamped again on reply, so the 35-second gap is measured from the response.
			serverListPrev = MasterTime.realTime;
			
			if (inc_response_dict.ContainsKey("ser_list") && inc_response_dict["ser_list"] is Dictionary<string,object>) {
				serverList = (Dictionary<string,object>)inc_response_dict["ser_list"];
				MenuServers.Refresh();
				MenuMain.Refresh();
			}
			else { // empty server response from server
				// A reply without a valid list counts as no servers, and both menus are redrawn
				// either way.
				serverList = new Dictionary<string,object>();
				MenuServers.Refresh();
				MenuMain.Refresh();
			}
		},1);
	}

	public static void DeregisterServer()
	{
		if (loggedIn < 1) return;
		
		// Only queues the award upload; it is not awaited before the deregister request goes out.
		SendAwardedTokens();
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","deregister_server");
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			
		},1);
	}

	public static void RegisterServer()
	{
		// Stamped before the early return, so the periodic caller waits a full interval even when
		// nothing is sent.
		registerServerPrev = MasterTime.realTime;
		
		if (loggedIn < 1 || MasterConnect.isPublicServer == 0) return;
		
		int connections = Network.connections.Length;
		// A non-dedicated host counts itself as a player; 3 remote connections send "plays" as
		// "4".
		if (MasterConnect.isDedicatedServer < 1) connections++;

		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","register_server");
		inc_params.Add("port", MasterConnect.connectPort.ToString());
		inc_params.Add("plays", connections.ToString());
		inc_params.Add("maxplay", "32");
		inc_params.Add("zone", MasterGame.loadedZone.id);
		inc_params.Add("title", MasterConnect.gameName);
		inc_params.Add("local", MasterConnect.localIP);
		inc_params.Add("pure", MasterConnect.isDedicatedServer.ToString());
		
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("ser_data") && inc_response_dict["ser_data"] is Dictionary<string,object>) {
				serverData = (Dictionary<string,object>)inc_response_dict["ser_data"];
				// ser_data must carry "ip", "id" and "title"; "off" is applied only when it parsed
				// as an int.
				myPublicIP = serverData["ip"].ToString();
				
				MasterConnect.connectID = serverData["id"].ToString(); // just in case, but shouldn't have been blank.
				MasterConnect.connectIP = myPublicIP;
				if ( serverData["off"] is int ) MasterConnect.connectOfficial = (int)serverData["off"];
				MenuHost.gameName = serverData["title"].ToString();
				
				// After a successful registration, pending awards are uploaded at once.
				SendAwardedTokens();
			}
		},1);
	}

	public static void GetServerToken(string inc_server_id) {
		// Stamped before the login check, for the same reason as in RegisterServer.
		serverTokenPrev = MasterTime.realTime;

		if (loggedIn < 1) return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","get_server_token");
		inc_params.Add("ser_id",inc_server_id);
		// inc_max_loads 0 lets token requests overlap.
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("public_ip")) {
				myPublicIP = inc_response_dict["public_ip"].ToString();
				
				// The server token is pushed only after the master server has reported this
				// client's public address.
				MasterConnect.SendServerToken();
				
				if (inc_response_dict.ContainsKey("server_data")) {
					serverData = (Dictionary<string,object>)inc_response_dict["server_data"];
				}
			} else {
				MasterConsole.Log ("GetServerToken did not recieve public_ip");
			}
		},0);

		// steam master server advertisement
		if (IsLoggedInSteam()) {
			// NonSteamGS is used when connectSID is empty; otherwise connectSID is parsed as a
			// 64-bit Steam id.
			CSteamID connectSteamID = CSteamID.NonSteamGS;
			if (MasterConnect.connectSID != string.Empty) {
				connectSteamID = new CSteamID(ulong.Parse(MasterConnect.connectSID));
			}
			// Runs as soon as the request is queued, without waiting for the reply, using the
			// current connectIP and connectPort.
			SteamUser.AdvertiseGame( connectSteamID, MasterConnect.IPToUint( MasterConnect.connectIP ), (ushort)MasterConnect.connectPort );
			
			bool ret;
			ret = SteamFriends.SetRichPresence("connect","connect-\""+MasterConnect.connectIP+":"+MasterConnect.connectPort+"\"");
			
			string cur_status = "In Game. ";
			if (MasterGame.loadedZone != null) cur_status = cur_status + " Zone: " + MasterGame.loadedZone.title;
			SteamFriends.SetRichPresence("status",cur_status);
		}
	}
	
	/// <summary>
	/// Undoes GetServerToken's Steam advertisement and presence, then tells the master server the
	/// token is blank.
	/// </summary>
	public static void BlankServerToken() {
		if (IsLoggedInSteam()) {
			// clear steam master server advertisement
			SteamUser.AdvertiseGame( CSteamID.Nil, 0, 0 );
			SteamFriends.ClearRichPresence();
		}
		
		if (loggedIn < 1) return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","blank_server_token");
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			
		},0);
	}
	
	public static void EndServerToken() {
		if (SteamManager.Initialized) {
			// The ticket is cancelled whenever Steam is up, even when the master-server request
			// below is skipped.
			SteamUser.CancelAuthTicket( steam_hauthticket );
		}
		
		if (loggedIn < 1) return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","end_server_token");
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			
		},0);
	}
	
	/// <summary>
	/// Server-side check of a connected player: posts their token, user id and public IP, and on a
	/// valid reply sets alias, items, permissions and authenticated.
	/// </summary>
	public static void GetPlayerData(int inc_player_id) {
		if (loggedIn < 1) return;
		
		SubPlayer subPlayer = MasterPlayers.GetPlayer(inc_player_id);
		if (subPlayer == null) return;
		// Stamped before the remaining checks, so a player who is skipped here still counts as
		// checked.
		subPlayer.authCheckPrev = MasterTime.realTime;
		
		if (subPlayer == null || subPlayer.GetIpAddressPublic() == string.Empty || subPlayer.serverToken == string.Empty) return;
		if (subPlayer.GetIpAddressPublic() != subPlayer.GetIpAddress() && subPlayer.GetIpAddressPublic() != MasterConnect.connectIP) {
			MasterConsole.Log ("client ip spoofing attempt? play:"+subPlayer.playerID+" ip:"+subPlayer.GetIpAddress(),1,1);
			return;
		}
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","get_player_data");
		inc_params.Add("cli_token",subPlayer.serverToken);
		inc_params.Add("cli_userid",subPlayer.userID);
		inc_params.Add("cli_ip",subPlayer.GetIpAddressPublic());
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			subPlayer.authCheckPrev = MasterTime.realTime;
			
			// A reply counts as valid only when it has both "alias" and "items".
			if (inc_response_dict.ContainsKey("alias") && inc_response_dict.ContainsKey("items")) {
				
				subPlayer.ServerSetAlias( inc_response_dict["alias"].ToString() );
				
				// just authenticated?
				if (subPlayer.authenticated == -1) {
					// The join announcement goes out only on the first success, while
					// authenticated is still -1; re-checks stay silent.
					Dictionary<string,object>	announcement = new Dictionary<string, object>();
					announcement.Add("i",MasterTime.realTime);
					announcement.Add("t","Player "+subPlayer.GetName()+" has joined the game.");
					MasterConsole.ServerSendMessage(announcement,-2);
				}

				if (inc_response_dict.ContainsKey("steamid")) {
					if (subPlayer.steamID != (string)inc_response_dict["steamid"]) {
						subPlayer.SetSteamID( (string)inc_response_dict["steamid"] );
					}
				}
				
				// Set before the duplicate-user scan below, which compares only players with
				// authenticated above 0.
				subPlayer.authenticated = 1;
				subPlayer.items = (Dictionary<string,object>)inc_response_dict["items"];
				
				// grant player access from group permissions and set subscription
				Dictionary<string,object> permissions = MasterSettings.GetUserPermissions(subPlayer.userID);
				foreach (KeyValuePair<string,object> entry in permissions) {
					subPlayer.ServerSetPermission(entry.Key, (int)entry.Value);
				}
				
				// host authentication from current userID
				if (subPlayer.userID == MasterLogin.userID) {
					// On a listen server a client with the host's own user id only gets a message;
					// on a dedicated server that user is made admin.
					if (MasterConnect.isDedicatedServer < 1) {
						Dictionary<string,object>	announcement = new Dictionary<string, object>();
						announcement.Add("i",MasterTime.realTime);
						announcement.Add("t","You have been disconnected because another player is connected as your user.");
						MasterConsole.ServerSendMessage(announcement,subPlayer.playerID);
					}
					else
						subPlayer.ServerSetPermission("admin", 1);
				}
				
				// disconnect old players connected under your user
				foreach (SubPlayer connectedPlayer in MasterPlayers.GetPlayersConnected()) {
					// Any other authenticated player with the same user id is messaged and kicked,
					// so one session per user remains.
					if (connectedPlayer.playerID != subPlayer.playerID && connectedPlayer.authenticated > 0 && connectedPlayer.userID == subPlayer.userID) {
						Dictionary<string,object>	announcement = new Dictionary<string, object>();
						announcement.Add("i",MasterTime.realTime);
						announcement.Add("t","You have been disconnected because another player has connected as your user.");
						MasterConsole.ServerSendMessage(announcement,connectedPlayer.playerID);
						
						MasterPlayers.RequestKick(connectedPlayer.playerID);
					}
				}
				
				MasterConnect.SendAuthStatus(subPlayer.playerID);
			}
			else {
				// On failure, a retry 15 seconds later asks the client for its token again, unless
				// it has been authenticated by then.
				subPlayer.authenticated = 0;
				MasterConsole.Log("Unable to authenticate Player "+inc_player_id);
				ObjectDelegator.DelegateDelay( delegate(GameObject inc_ob) { // retry in 15 seconds if unable
					if (subPlayer.authenticated > 0) return;
					MasterConnect.SendAuthStatus( inc_player_id );
					MasterConnect.SendTokenRequest( inc_player_id );
				}, 15.0f);
			}
			
			// Runs after both success and failure, so a pending class preference is requested
			// either way.
			if (subPlayer.GetClassPref() != subPlayer.GetClassAssigned()) {
				MasterPlayers.ServerRequestClass(subPlayer.GetClassPref(),subPlayer.playerID);
			}

		},0);
	}

	/// <summary>
	/// inc_max_loads 2 keeps this to one request in flight.
	/// </summary>
	public static void GetMyUserData()
	{
		if (loggedIn < 1)
			return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","get_my_user_data");
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("items") && inc_response_dict["items"] is Dictionary<string,object>) {

				items = (Dictionary<string,object>)inc_response_dict["items"];
				if (MasterConnect.isServer)
				{
					// On a host, its own player shares the same items dictionary object.
					MasterPlayers.GetMyPlayer().items = items;
				}
				
				// These casts are unchecked, so a reply with "items" must also carry dictionaries
				// under "tokens" and "classes".
				tokens = (Dictionary<string,object>)inc_response_dict["tokens"];
				classesData = (Dictionary<string,object>)inc_response_dict["classes"]; //yeah i went to town on this name.
				
				if (MenuClass.menuFrameClassTop != null && MenuClass.menuFrameClassTop.gameObject.activeInHierarchy) {
					// Deactivating and reactivating an open frame reruns its enable handlers, so
					// it redraws with the new data.
					MenuClass.menuFrameClassTop.gameObject.SetActive(false);
					MenuClass.menuFrameClassTop.gameObject.SetActive(true);
				}
				
				if (MenuUtil.topFrame != null && MenuUtil.topFrame.gameObject.activeInHierarchy) {
					MenuUtil.topFrame.gameObject.SetActive(false);
					MenuUtil.topFrame.gameObject.SetActive(true);
				}
			}
			else {
				MasterConsole.Log("Unable to get your user data");
			}
		},2);
	}
	
	/// <summary>
	/// Returns to the logged-out state: Steam ticket cancelled, cookie removed, default items,
	/// userID "0", loggedIn 0.
	/// </summary>
	public static void ClearUserData()
	{
		// cancel steam authticket on clear user data;
		if (IsLoggedInSteam()) {
			SteamUser.CancelAuthTicket( steam_hauthticket );
			steam_ticket_length = 0;
		}

		// Stores "_" rather than an empty string, and Start later loads that value into the
		// header.
		PlayerPrefs.SetString("cookie", "_");
		PlayerPrefs.Save();
		wpHeader["Cookie"] = string.Empty;
		items = GetBaseItems();
		userID = "0";
		loggedIn = 0;
		// Reloads the saved email, which replaces the Steam persona text set by SteamLoginRespond.
		userEmail = PlayerPrefs.GetString("userEmail");
	}

	public static void SetFriendsList(Dictionary<string,object> inc_dict) {
		// The dictionary is kept by reference, and any friends or request menu that is open is
		// reopened to redraw.
		friendsList = inc_dict;
		
		if (MenuFriends.menuFrame != null && MenuFriends.menuFrame.gameObject.activeInHierarchy)
		{
			MenuFriends.Open();
		}
		if (MenuFriendRequests.menuFrame != null && MenuFriendRequests.menuFrame.gameObject.activeInHierarchy)
		{
			MenuFriendRequests.Open();
		}
	}
	
	public static void SendFriendRequest(string inc_alias)
	{
		if (loggedIn < 1)
			return;

		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","send_friend_request");
		inc_params.Add("alias",inc_alias);
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
		},1);
	}
	
	public static void AcceptFriendRequest(string inc_user_id)
	{
		if (loggedIn < 1)
			return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","accept_friend_request");
		inc_params.Add("uid",inc_user_id);
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
		},1);
	}
	
	public static void DenyFriendRequest(string inc_user_id)
	{
		if (loggedIn < 1)
			return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","deny_friend_request");
		inc_params.Add("uid",inc_user_id);
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
		},1);
	}

	public static void RemoveFriend(string inc_user_id) {
		if (loggedIn < 1)
			return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","remove_friend");
		inc_params.Add("uid",inc_user_id);
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
		},1);
	}
	
	/// <summary>
	/// Returns null when the id is not a friend.
	/// </summary>
	public static Dictionary<string,object> GetFriend(string inc_friend_id) {
		if (GetFriends().ContainsKey(inc_friend_id)) {
			return (Dictionary<string,object>)GetFriends()[inc_friend_id];
		}
		return null;
	}
	
	/// <summary>
	/// When "f" is absent, a new empty dictionary is returned, so writes to it do not reach
	/// friendsList.
	/// </summary>
	public static Dictionary<string,object> GetFriends() {
		if (friendsList.ContainsKey("f")) {
			return (Dictionary<string,object>)friendsList["f"];
		}
		return new Dictionary<string,object>();
	}

	/// <summary>
	/// Ids of friends whose "stat" is present and not "off", in dictionary enumeration order; no
	/// sorting is done, and "stat" must be a string.
	/// </summary>
	public static List<string> GetFriendsOrderList() {
		List<string> retList = new List<string>();
		if (friendsList.ContainsKey("f")) {
			foreach (KeyValuePair<string,object> entry in (Dictionary<string,object>)friendsList["f"]) {
				Dictionary<string,object> thisEntry = (Dictionary<string,object>)entry.Value;
				if (thisEntry.ContainsKey("stat") && (string)thisEntry["stat"] != "off") {
					retList.Add(entry.Key);
				}
			}
		}
		return retList;
	}
	
	public static int GetFriendsOnlineCount() {
		int ret = 0;
		if (friendsList.ContainsKey("f")) {
			foreach (KeyValuePair<string,object> entry in (Dictionary<string,object>)friendsList["f"]) {
				Dictionary<string,object> thisEntry = (Dictionary<string,object>)entry.Value;
				// Same filter as GetFriendsOrderList, but it uses ToString, so non-string status
				// values are counted too.
				if (thisEntry.ContainsKey("stat") && thisEntry["stat"].ToString() != "off") {
					ret++;
				}
			}
		}
		return ret;
	}
	
	public static Dictionary<string,object> GetFriendRequests() {
		if (friendsList.ContainsKey("r")) {
			return (Dictionary<string,object>)friendsList["r"];
		}
		return new Dictionary<string,object>();
	}
	
	/// <summary>
	/// Counts pending requests under "r", 0 when absent.
	/// </summary>
	public static int GetFriendRequestCount() {
		if (friendsList.ContainsKey("r")) {
			Dictionary<string,object> str = (Dictionary<string,object>)friendsList["r"];
			
			return str.Count;
		}
		return 0;
	}
	
	/// <summary>
	/// Returns the id of the first friend whose alias "a" matches exactly, or an empty string.
	/// </summary>
	public static string GetFriendIDByAlias(string inc_alias) {
		if (friendsList.ContainsKey("f")) {
			foreach (KeyValuePair<string,object> entry in (Dictionary<string,object>)friendsList["f"]) {
				Dictionary<string,object> thisEntry = (Dictionary<string,object>)entry.Value;
				if (thisEntry.ContainsKey("a") && thisEntry["a"].ToString() == inc_alias) {
					return entry.Key;
				}
			}
		}
		return string.Empty;
	}

	public static Dictionary<string,object> GetBaseItems() {
		// A new dictionary is built on each call, so callers that change the defaults do not
		// affect later logouts.
		Dictionary<string,object> baseMap = new Dictionary<string, object>();
		baseMap.Add("battlefish", "init");
		baseMap.Add("runaboat", "init");
		baseMap.Add("lancast", "init");
		baseMap.Add("grenadier", "init");
		return baseMap;
	}

	/// <summary>
	/// Reads one count from a token entry. If tokens["dem"] is {"c":5,"t":9}, ("dem") gives 5 and
	/// ("dem","t") gives 9; missing or non-int values give 0.
	/// </summary>
	public static int GetMyTokenQty(string inc_token_id, string inc_context = "c") {
		if (!tokens.ContainsKey(inc_token_id)) {
			return 0;
		}
		if (!(tokens[inc_token_id] is Dictionary<string,object>)) {
			return 0;
		}
		Dictionary<string,object> itemDict = (Dictionary<string,object>)tokens[inc_token_id];

		if (itemDict.ContainsKey(inc_context) && itemDict[inc_context] is int) {
			return (int)itemDict[inc_context];
		}
		
		return 0;
	}
	
	public static void RedeemItem(string inc_item_id)
	{
		if (loggedIn < 1)
			return;
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","redeem_item");
		inc_params.Add("item",inc_item_id);
		MasterLogin.SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("success")) {
				GetMyUserData();
				MasterConnect.SendServerToken(); // update server permissions
			}
			else {
				// error
			}
		},1);
	}

	public static void AwardTokenLocal(string inc_token_id, int inc_qty) {

		// Only changes the local "c" count; nothing is sent to the master server.
		if ( !tokens.ContainsKey(inc_token_id) ) tokens[inc_token_id] = new Dictionary<string,object>{{"c",0},{"t",0}};
		
		Dictionary<string,object> ret = (Dictionary<string,object>)tokens[inc_token_id];
		if ( !ret.ContainsKey("c") ) ret["c"] = 0;
		
		// For an existing entry {"c":2}, adding 3 stores 5; "c" must already hold an int.
		ret["c"] = (int)ret["c"] + inc_qty;
	}

	public static void AwardToken(int inc_player_id, string inc_token_id, int inc_qty=1, Vector3 inc_pos=default(Vector3)) {
		// only award if user is kill/dm official and authenticated
		if ( !MasterConnect.isServer || MasterConnect.connectOfficial < 1 || loggedIn < 1) return;

		SubPlayer subPlayer = MasterPlayers.GetPlayer(inc_player_id);
		
		// The player must be authenticated and have a user id, since awards are keyed by user id.
		if (subPlayer == null || subPlayer.playerID < 0 || subPlayer.authenticated < 1 || subPlayer.userID == string.Empty) return; // id 0 is world / no one
		if (inc_token_id == "dem") {
			// For "dem" these five classes get 2 extra, so a quantity of 1 becomes 3.
			if (subPlayer.GetClass()==("crymzyn") || subPlayer.GetClass()==("waspring") || subPlayer.GetClass()==("demolith") || subPlayer.GetClass()==("vagyr") || subPlayer.GetClass()==("fleming")) {
				inc_qty = (int)inc_qty + 2;
			}
		}
		
		// Accumulates per user and token, e.g. awardedTokens["42"]["dem"] going from 3 to 4 after
		// one more.
		if (!awardedTokens.ContainsKey(subPlayer.userID)) awardedTokens[subPlayer.userID] = new Dictionary<string,object>();
		
		Dictionary<string,object> theirTokens = (Dictionary<string,object>)awardedTokens[subPlayer.userID];
		
		if (!theirTokens.ContainsKey(inc_token_id)) theirTokens[inc_token_id] = 0;
		
		theirTokens[inc_token_id] = inc_qty + (int)theirTokens[inc_token_id];

		// A zero vector means "use the player's position", so a real award at the origin is also
		// moved.
		if (inc_pos == default(Vector3)) inc_pos = subPlayer.position;

		Utility sharedUtil = MasterUtils.GetUtility("token_"+inc_token_id);
		// The chat message and pickup object need a utility named "token_<id>" with a valid type
		// id; without one the award is still recorded but nothing is shown.
		if (sharedUtil != null && sharedUtil.GetTypeID() > -1) {
			string displayMessage = "You collected "+inc_qty+" "+sharedUtil.GetTitle()+"\u00A0\u00A0";
			// For title "Gem" and quantity 3 the message has 21 characters; 21 - (3+1+2) = 15, the
			// space before the title, and "c" = 6 covers that space, the title and the two
			// no-break spaces, while "utili" is keyed at 20, the last character.
			int tokenTitleSpaces = displayMessage.Length - (sharedUtil.GetTitle().Length + 1 + 2); // plus two non break spaces
			
			// game chat announcement
			Dictionary<string,object>	announcement = new Dictionary<string, object>() {
				{"i",MasterTime.realTime},
				{"t",displayMessage},
				{"util",new Dictionary<string,object>{ // on load
					{ tokenTitleSpaces.ToString(), new Dictionary<string,object>() {
						{"u",sharedUtil.GetTypeID()},
						{"c",sharedUtil.GetTitle().Length + 1+2} // plus two non break spaces
					} }
				}},
				{"utili",new Dictionary<string,object>{ // on reveal
					{ (displayMessage.Length - 1).ToString(), new Dictionary<string,object>() {
						{"u",sharedUtil.GetTypeID()}
					} }
				}},
				{"a",new Dictionary<string,object>{{"c","c"},{"v",0.55}}} // stop any alert sound
			};
			
			MasterConsole.ServerSendMessage(announcement,inc_player_id);
			
			// The quantity is passed as a small JSON string for the spawned pickup.
			Transform utilTrans = MasterUtils.CreateUtil(MasterTime.frameNo,sharedUtil.GetTypeID(),subPlayer.teamID,subPlayer.playerID,subPlayer.GetPrimaryUnitID(),inc_pos,0.0f,Vector3.zero,"{\"qty\":"+inc_qty+"}");
		}
	}
	
	/// <summary>
	/// Uploads awards with a resend copy: a pending failed batch is always resent first, and new
	/// awards stay queued until it clears.
	/// </summary>
	public static void SendAwardedTokens() {
		awardedSendPrev = MasterTime.realTime;

		// FAIL Tokens
		if (awardedTokensFail.Count > 0) {
			// New awards are held back while an earlier batch is unconfirmed, so batches reach the
			// server one at a time.
			SendAwardedTokensFail();
			return;
		}
		// SEND Tokens
		if (loggedIn < 1 || MasterConnect.connectOfficial < 1 || awardedTokens.Count == 0) return;

		// The failed-batch time is set equal to this send's time, so a resend of this batch
		// carries the same "time" value.
		awardedFailPrev = awardedSendPrev;
		// Shallow copy kept for resends; awardedTokens is then replaced, so later awards go into
		// new dictionaries.
		awardedTokensFail = new Dictionary<string, object>(awardedTokens);

		string awardLoadout = MasterConnect.DictToJson(awardedTokens);
		awardedTokens = new Dictionary<string,object>();

		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","award_tokens");
		inc_params.Add("awards",awardLoadout);
		// The time is sent as a whole number, e.g. 1234.7 becomes "1234".
		inc_params.Add("time",Mathf.Floor((float)awardedSendPrev).ToString());
		
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("success"))
			{
				awardedTokensFail = new Dictionary<string, object>();
			}
			else if (inc_response_dict.ContainsKey("error") && (string)inc_response_dict["error"]== "409")
			{
				 // 409 error - duplicate entry, remove it, dup
				awardedTokensFail = new Dictionary<string, object>();
			}
			else
			{
				// Any other reply resends the batch at once; a transport error runs no callback
				// and leaves the batch for the next call.
				SendAwardedTokensFail();
			}
		},1);
	}
	
	public static void SendAwardedTokensFail()
	{
		// Also needs loggedIn and an official server, so the batch waits while either is missing.
		if (loggedIn < 1 || MasterConnect.connectOfficial < 1 || awardedTokensFail.Count == 0) return;
		
		string awardLoadout = MasterConnect.DictToJson(awardedTokensFail);
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","award_tokens");
		inc_params.Add("awards",awardLoadout);
		inc_params.Add("time",Mathf.Floor((float)awardedFailPrev).ToString());

		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			
			if (inc_response_dict.ContainsKey("success"))
			{
				awardedTokensFail = new Dictionary<string, object>();
				
				// Once the old batch is confirmed, any awards gathered meanwhile are sent.
				if (awardedTokens.Count > 0) SendAwardedTokens();
			}
			else if (inc_response_dict.ContainsKey("error") && (string)inc_response_dict["error"]== "409")
			{
				// 409 error - duplicate entry, remove it, dup
				awardedTokensFail = new Dictionary<string, object>();
				
				// The server's 409 is treated as already recorded, so the batch is dropped like a
				// success.
				if (awardedTokens.Count > 0) SendAwardedTokens();
			}
			else
			{
				// error
			}
			
		},1);
	}

	/// <summary>
	/// Unlike most actions, this needs no login.
	/// </summary>
	public static void ForgotPassword(string inc_email)
	{
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","forgot_pass");
		inc_params.Add("em",inc_email);
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			string succResponse = string.Empty;
			// print returned notes
			if (inc_response_dict.ContainsKey("notes") && inc_response_dict["notes"] is Dictionary<string,object>)
			{
				// Notes then errors are joined into one prompt, each preceded by a space;
				// SendActionCo has already logged them too.
				foreach (KeyValuePair<string,object> entry in (Dictionary<string,object>)inc_response_dict["notes"]) {
					succResponse = succResponse + " " + entry.Value.ToString();
				}
			}
			
			// print returned errors
			if (inc_response_dict.ContainsKey("errors") && inc_response_dict["errors"] is Dictionary<string,object>)
			{
				foreach (KeyValuePair<string,object> entry in (Dictionary<string,object>)inc_response_dict["errors"]) {
					succResponse = succResponse + " " + entry.Value.ToString();
				}
			}
			
			MenuLogin.PromptLoginResponse(succResponse);
		},1);
	}

	public static void CreateUser(string incEmail, string incPass, string incPassConf) {
		// Starts on thisScript directly, so Start must already have run.
		thisScript.StartCoroutine( CreateUserCo(incEmail, incPass, incPassConf) );
	}
	
	public static IEnumerator CreateUserCo(string incEmail, string incPass, string incPassConf)
	{
		string act = "create_user";
		// Blocks only while a create request is in flight with flag 1.
		if (loading.ContainsKey(act) && loading[act] == 1) yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("ss_action","CreateUser");
		form.AddField("email",incEmail);
		form.AddField("pass",incPass);
		form.AddField("passconf",incPassConf);
		
		// The email is saved before the request, whatever the outcome.
		SetEmail(incEmail);
		
		// Posts without wpHeader, so no session cookie is sent.
		WWW www = new WWW(masterURL, form);

		loading[act] = 1;
		yield return www;
		loading[act] = 0;
		
		if (!string.IsNullOrEmpty(www.error)) {
			loginResponse = www.error;
		}
		else if ( www.text.Length > 0 && www.text[0] == '1') {
			loginResponse = www.text;
			
			// A body starting with '1' means success, and the raw text is replaced by a fixed
			// message.
			loginResponse = "User Created. Manage at master.example";
		}
		else {
			loginResponse = www.text;
		}
		
		MenuLogin.PromptLoginResponse(loginResponse);
		
		Debug.Log(loginResponse);
	}
	
	public static void LoginUser(string incEmail, string incPass) {
		thisScript.StartCoroutine( LoginUserCo(incEmail, incPass) );
	}
	
	/// <summary>
	/// Posts email and password, then reads the body as a user id, where a positive number means
	/// logged in.
	/// </summary>
	public static IEnumerator LoginUserCo(string incEmail, string incPass)
	{
		if (loading.ContainsKey("login_user") && loading["login_user"] == 1) yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("ss_action","LoginUser");
		form.AddField("email",incEmail);
		form.AddField("pass",incPass);
		SetEmail(incEmail);
		
		WWW www = new WWW(masterURL, form);

		loading["login_user"] = 1;
		// -2 marks a login in progress until the reply arrives.
		loggedIn = -2;
		yield return www;
		loading["login_user"] = 0;
		
		if (!string.IsNullOrEmpty(www.error)) {
			loginResponse = www.error;
			loggedIn = 0;
		} else {
			// The cookie is taken from the headers before the result is known; on failure
			// ClearUserData below removes it again.
			SetCookie(www);
			
			int tid = -1;
			// TryParse gives 0 for non-numeric text, so any non-numeric body counts as a failed
			// login.
			int.TryParse(www.text, out tid);
			if (tid > 0) {
				loggedIn = 1;
				loginResponse = "Logged In";
				
				userID = tid.ToString();
				if (MasterConnect.isServer) { // set host user to logged in player
					// When hosting, the local player takes the new user id and is marked
					// authenticated without a server check.
					MasterPlayers.GetMyPlayer().userID = userID;
					MasterPlayers.GetMyPlayer().authenticated = 1;
				}
				
				MasterSettings.DownloadSettings();
				GetMyUserData();//调取道具数据接口
			}
			else {
				loggedIn = 0;
				loginResponse = www.text;
				
				Debug.Log(loginResponse);
				
				ClearUserData();
			}
		}
		
		// A plain "0" body is shown as readable text.
		if (loginResponse == "0")
			loginResponse = "Not Logged In";
		
		MenuLogin.PromptLoginResponse(loginResponse);
	}
	
	// check for steam playername
	public static string GetSteamName() {
		if (SteamManager.Initialized) {
			return SteamFriends.GetPersonaName();
		}
		return string.Empty;
	}
	
	// for purchasing unique camo -
	public static bool IsLoggedInSteam() {
		// A Steam session needs a master login, Steam running and a ticket that was not cleared.
		if (loggedIn > 0 && SteamManager.Initialized && steam_ticket_length > 0) {
			return true;
		}
		return false;
	}

	// get the currently logged in steam id
	public static string GetSteamID() {
		if (SteamManager.Initialized) {
			return SteamUser.GetSteamID().ToString();
		}
		return string.Empty;
	}

    public static void SteamLogin() {
        // loggedIn -2 marks the login as pending; nothing is sent to the master server here.
        loggedIn = -2;
        MasterConsole.Log("Attempting Steam login...");

        steam_ticket_bytes = new byte[1024];
        // Steam writes the ticket into the 1024-byte buffer and its real size into
        // steam_ticket_length, which SteamLoginRespond needs.
        steam_hauthticket = SteamUser.GetAuthSessionTicket(steam_ticket_bytes, 1024, out steam_ticket_length);
    }

    public static void SteamLoginRespond()
	{
		MasterConsole.Log("Completing Steam login...");
		// Trims the buffer to the length Steam reported, so only ticket bytes are encoded.
		Array.Resize (ref steam_ticket_bytes, (int)steam_ticket_length);

		var sb = new StringBuilder();
		foreach (var b in steam_ticket_bytes) {
			// Two lowercase hex digits per byte: bytes 0x0A, 0xFF become "0aff".
			sb.AppendFormat ("{0:x2}", b);
		}
		string hex = sb.ToString();

		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","login_steam");
		inc_params.Add("persona",GetSteamName());
		inc_params.Add("ast",hex);
		MasterLogin.SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("WWW")) {
				// The cookie is kept in memory only (save_pref false), so a Steam session is not
				// written to PlayerPrefs.
				SetCookie((WWW)inc_response_dict["WWW"],false);
			}
			if (inc_response_dict.ContainsKey("uid") && inc_response_dict["uid"] is string) {
				loggedIn = 1;
				userID = inc_response_dict["uid"].ToString(); // should receive publicip from auth response
				
				// The display name shows the persona with a grey "(Steam)" tag through the email
				// field.
				userEmail = GetSteamName() + "<color=#999999> (Steam)</color>"; // we'll store it :)
				
				MasterSettings.DownloadSettings();
				GetMyUserData();
				MenuMain.Refresh();
			}
			else {
				loggedIn = 0;
				MasterConsole.Log("Steam authentication with master server failed.");
				
				ClearUserData();
			}
		},1);
	}

	/// <summary>
	/// The reply is ignored; purchase completion comes through SteamPurchaseRespond.
	/// </summary>
	public static void SteamPurchase(string item_sku, int inc_qty = 1) {
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","steam_purch");
		inc_params.Add("sid",GetSteamID());
		inc_params.Add("sku",item_sku);
		inc_params.Add("qty",inc_qty.ToString());
		MasterLogin.SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			
		},1);
	}
	
	/// <summary>
	/// Sends at most three attempts (retry 0, 1 and 2) per order.
	/// </summary>
	public static void SteamPurchaseRespond(ulong m_ulOrderID, byte m_bAuthorized, int inc_retry = 0) {
		if (inc_retry > 2) return; // sanity
		
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","steam_purch_final");
		inc_params.Add("oid",m_ulOrderID.ToString());
		inc_params.Add("auth", m_bAuthorized.ToString() );
		MasterLogin.SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {
			if (inc_response_dict.ContainsKey("success")) { // refresh items inventory after purchase is approved
				// A success value of 1 refreshes inventory, -1 retries, and other values do
				// nothing.
				if (MaterialHelper.ParseInt(inc_response_dict["success"])==1) {
					GetMyUserData();
				}
				else if (MaterialHelper.ParseInt(inc_response_dict["success"])==-1) {
					SteamPurchaseRespond(m_ulOrderID,m_bAuthorized,inc_retry+1);
				}
			}
			else { // error
				// A reply without "success", including an unparseable one, also retries; a
				// transport error runs no callback and so no retry.
				SteamPurchaseRespond(m_ulOrderID,m_bAuthorized,inc_retry+1); // call again
			}
		},1);
	}

	public static void SteamOpenProfile(string inc_sid) {
		// The id must be a decimal 64-bit number, or ulong.Parse throws.
		SteamFriends.ActivateGameOverlayToUser("steamid",new CSteamID(ulong.Parse(inc_sid)));
	}
	
	public static void SendLogoutAll()
	{
		Dictionary<string,object> inc_params = new Dictionary<string, object>();
		inc_params.Add("act","logout_all");
		SendAction (inc_params, delegate(Dictionary<string, object> inc_response_dict) {

			// Local data is cleared for any reply, but not after a transport error, since the
			// callback does not run then.
			ClearUserData();
			
			MenuLogin.PromptLoginResponse("All Sessions Logged Out");
		},1);
	}
	
	public static void LogoutUser() {
		if (MasterConnect.isConnected)
		{
			// Leaves the game server before the master session ends.
			MasterConnect.DisconnectFromServer();
		}
		thisScript.StartCoroutine( LogoutUserCo() );
	}
	
	public static IEnumerator LogoutUserCo()
	{
		if (loading.ContainsKey("logout") && loading["logout"] > 0) yield break;

		WWWForm form = new WWWForm();
		form.AddField("ss_action","LogoutUser");
		// Posts without wpHeader, like CreateUserCo.
		WWW www = new WWW(masterURL, form);

		loading["logout"] = 1;
		yield return www;
		loading["logout"] = 0;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			loginResponse = www.error;
		}
		else
		{
			loginResponse = "Logged Out";
		}
		
		// Local data is cleared even when the request failed.
		ClearUserData();
		
		MenuLogin.PromptLoginResponse(loginResponse);
		
		Debug.Log(loginResponse);
	}
	
	// this should be called by any global variable were not sure of the status of yet
	public static void LoginCheck() {
		thisScript.StartCoroutine( LoginCheckCo() );
	}
	
	/// <summary>
	/// Asks the master server whether the cookie in wpHeader is a live session; any body not
	/// starting with '0' counts as logged in.
	/// </summary>
	public static IEnumerator LoginCheckCo()
	{
		if (loading.ContainsKey("login_check") && loading["login_check"] > 0) yield break;
		
		checkLoginPrev = MasterTime.realTime;
		
		WWWForm form = new WWWForm();
		form.AddField("ss_action","LoginCheck");
		// Unlike the login form, this one sends wpHeader, since the cookie is what is being
		// checked.
		WWW www = new WWW(masterURL, form.data, wpHeader);

		loading["login_check"] = 1;
		yield return www;
		loading["login_check"] = 0;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			loginResponse = www.error;
			loggedIn = 0;
		}
		else if ( www.text.Length > 0 && www.text[0] != '0')
		{
			// userID changes only when the body parses as a positive number; otherwise the old id
			// is kept.
			loggedIn = 1;
			int tid = -1;
			int.TryParse(www.text, out tid);
			
			if (tid > 0) {
				userID = tid.ToString();
			}
			loginResponse = "Logged In";
			MenuMain.Refresh();
			
			MasterSettings.DownloadSettings();
			
			GetMyUserData();
		}
		else
		{
			// An empty body or one starting with '0' logs out locally.
			ClearUserData();
			loggedIn = 0;
			loginResponse = www.text;
		}
		// Runs for every outcome, but SetCookie changes the header only when the response sets a
		// session cookie.
		SetCookie(www);
		
		if (loggedIn == 0)
		{
			// make a second attempt to login - issue with server: return blank server results if not mine rather than resetting login
			www = new WWW(masterURL, form.data, wpHeader);
			// One more identical request when the first found no session, using whatever wpHeader
			// holds now and the same rules.
			loading["login_check"] = 1;
			yield return www;
			loading["login_check"] = 0;
			
			if (!string.IsNullOrEmpty(www.error))
			{
				loginResponse = www.error;
				loggedIn = 0;
			}
			else if ( www.text.Length > 0 && www.text[0] != '0')
			{
				loggedIn = 1;
				int tid = -1;
				int.TryParse(www.text, out tid);
				
				if (tid > 0) {
					userID = tid.ToString();
				}
				loginResponse = "Logged In";
				MenuMain.Refresh();
				
				MasterSettings.DownloadSettings();
				
				GetMyUserData();
			}
			else
			{
				ClearUserData();
				loggedIn = 0;
				loginResponse = www.text;
			}
			SetCookie(www);
			
		}

		MenuLogin.PromptLoginResponse(loginResponse);
	}
	
	// splits the cookies wp adds to the headers when we login
	public static int SetCookie(WWW incWWW, bool save_pref = true)
	{
		// Accepts a Set-Cookie header only when it contains the logged-in cookie name, and then
		// uses the whole header value as the Cookie request header. Returns 1 when stored, 0
		// otherwise.
		if (incWWW.responseHeaders.ContainsKey("SET-COOKIE") && incWWW.responseHeaders["SET-COOKIE"].Contains("wordpress_logged_in_"))
		{
			wpHeader["Cookie"] = incWWW.responseHeaders["SET-COOKIE"];

			// Only saved to PlayerPrefs when save_pref is true, so the Steam path keeps its cookie
			// in memory.
			if (save_pref) {
				PlayerPrefs.SetString("cookie", incWWW.responseHeaders["SET-COOKIE"]);
				PlayerPrefs.Save();
			}

			return 1;
		}

		return 0;
	}
	
	/// <summary>
	/// Saves without calling PlayerPrefs.Save, so it is written whenever prefs are next flushed.
	/// </summary>
	public static void SetEmail(string incEmail)
	{
		userEmail = incEmail;
		PlayerPrefs.SetString("userEmail",incEmail);
	}
	
	public static string GetUsername()
	{
		return userEmail;
	}
	
	public static void OpenExternalURL(string inc_url) {
		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			// On WebGL the URL goes inside a double-quoted JavaScript string, so backslashes and
			// quotes are escaped first, and null becomes an empty string.
			string safeUrl = (inc_url ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
			Application.ExternalEval("window.open(\""+safeUrl+"\",\"_blank\")");
		}
		else
		{
			Application.OpenURL(inc_url);
		}
	}
}
