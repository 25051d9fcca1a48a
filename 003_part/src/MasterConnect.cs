/*
 * Runs the Unity legacy-networking connection for both host and client. It tracks connection state
 * in static fields and carries typed messages as JSON strings over two RPCs: CmdClientJson (client
 * to server) and RpcServerJson (server to clients). Each message's "msg" key picks a public
 * ReceiveJson<msg> method by reflection. Login follows a chain: the server sends TokenRequest, the
 * client answers with ServerToken, and the server later reports AuthStatus. Awake must run before
 * any static Send method, because those go through thisScript and thisNetView.
 */
using UnityEngine;

using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Linq;

public class MasterConnect : MonoBehaviour
{

	/// <summary>
	/// Set from a server listing's "off" entry and reset to 0 on disconnect.
	/// </summary>
	public static int connectOfficial;

	public static string connectID = string.Empty;
	public static string connectIP = "127.0.0.1";
	public static int connectPort = 25001;
	public static string connectSID = string.Empty;
	public static string connectToGUID = string.Empty;
	public static HostData connectToHostData;
	/// <summary>
	/// A default NetworkMessageInfo used when a handler is called locally instead of through an
	/// RPC, so its sender is not a real remote player.
	/// </summary>
	public static NetworkMessageInfo infohack;
	public static bool isConnected = false;

	public static string localIP = string.Empty;
	public static int isPublicServer = 1;

	public static int isDedicatedServer = 0;
	public static bool isServer = false;
	public static float clientLatency = 1f;
	public static string gameName = string.Empty;
	public static NetworkView thisNetView;
	public static MasterConnect thisScript;

	private static DelegateGameObject gt;

	/// <summary>
	/// The only message names a client may trigger on the server; CmdClientJson rejects any other
	/// name before the reflection lookup.
	/// </summary>
	private static readonly string[] clientJsonMessages = { "ServerToken", "ServerSettings" };

	/// <summary>
	/// Stores the static instance and network view that the static send helpers depend on, and
	/// falls back to a fixed name when no hostname preference is stored.
	/// </summary>
	public void Awake()
	{
		thisScript = this;
		thisNetView = GetComponent<NetworkView>();
		infohack = default(NetworkMessageInfo);
		gameName = PlayerPrefs.GetString("set_hostname");
		if(gameName == string.Empty){ gameName = "Nameless Server"; }
	}
	
	/// <summary>
	/// A client sends the JSON to the server over RPC. Otherwise the handler runs in-process with
	/// infohack, so a host's own messages take the same path as remote ones.
	/// </summary>
	public static void SendClientJson(Dictionary<string, object> inc_params)
	{
		if(IsClient())
		{
			thisNetView.RPC("CmdClientJson", RPCMode.Server, MiniJSON.Json.Serialize(inc_params));
		}
		else { thisScript.CmdClientJson(MiniJSON.Json.Serialize(inc_params), infohack); }
	}
	/// <summary>
	/// Server-side entry point for client messages. The JSON is parsed, "msg" is checked against
	/// clientJsonMessages, and the matching public ReceiveJson method is invoked with the sender's
	/// id and the full argument dictionary.
	/// </summary>
	[RPC]
	public void CmdClientJson(string inc_json, NetworkMessageInfo info)
	{
		if(!isServer){ return; }

		Dictionary<string, object> args = JsonToDict(inc_json);
		if(!args.ContainsKey("msg")) { MasterConsole.Log("CmdPlayerAction no msg:" + inc_json, 1); return; }
		string msg = (string)args["msg"];
		// The sender id is the integer parse of the NetworkPlayer's string form, so it matches the
		// ids used by MasterPlayers.
		int player_id = int.Parse( (info.sender + string.Empty) );

		if(Array.IndexOf(clientJsonMessages, msg) < 0)
		{
			MasterConsole.Log("Couldnt invoke ClientJson msg " + msg + " from player:" + player_id, 2);
			return;
		}

		MethodInfo mInfo = thisScript.GetType().GetMethod("ReceiveJson" + msg);
		if(mInfo != null) { mInfo.Invoke(this, new object[]{ player_id, args }); }
		else { MasterConsole.Log("Couldnt invoke ClientJson msg " + msg + " from player:" + player_id, 2); }
	}

	/// <summary>
	/// The target id picks the route. -2 sends to all others and also runs the handler locally; 0
	/// runs it locally only; any other id goes to that player's connection. The message is dropped
	/// if that player is unknown.
	/// </summary>
	public static void SendServerJson(Dictionary<string, object> inc_params, int inc_player_id = -2)
	{
		if(!isServer){ return; }
		if(inc_player_id == -2)
		{
			thisNetView.RPC("RpcServerJson", RPCMode.Others, MiniJSON.Json.Serialize(inc_params));
			thisScript.RpcServerJson(MiniJSON.Json.Serialize(inc_params), infohack);
		}
		else if(inc_player_id == 0)
		{
			thisScript.RpcServerJson(MiniJSON.Json.Serialize(inc_params), infohack);
		}
		else
		{
			SubPlayer player = MasterPlayers.GetPlayer(inc_player_id);
			if(player == null) { return; }
			thisNetView.RPC("RpcServerJson", player.netPlayer, MiniJSON.Json.Serialize(inc_params));
		}
	}
	/// <summary>
	/// Client-side counterpart of CmdClientJson. There is no name list here, so any public
	/// ReceiveJson method whose name matches "msg" can be invoked.
	/// </summary>
	[RPC]
	public void RpcServerJson(string inc_json, NetworkMessageInfo info)
	{
		Dictionary<string, object> args = JsonToDict(inc_json);
		if(!args.ContainsKey("msg")) { MasterConsole.Log("CmdPlayerAction no msg:" + inc_json, 1); return; }
		string msg = (string)args["msg"];
		int player_id = int.Parse( (info.sender + string.Empty) );

		MethodInfo mInfo = thisScript.GetType().GetMethod("ReceiveJson" + msg);
		if(mInfo != null) { mInfo.Invoke(this, new object[]{ player_id, args }); }
	}

	/// <summary>
	/// Runs only on clients and needs all three keys. "p" names the player whose permission
	/// changes, not the sender.
	/// </summary>
	public static void ReceiveJsonPlayerPerm(int inc_player_id, Dictionary<string, object> inc_params)
	{
		if(isServer){ return; }
		if(!inc_params.ContainsKey("perm") || !inc_params.ContainsKey("val") || !inc_params.ContainsKey("p")){ return; }
		SubPlayer player = MasterPlayers.GetPlayer((int)inc_params["p"]);
		if(player == null){ return; }
		player.SetPermission((string)inc_params["perm"], (int)inc_params["val"]);
	}

	/// <summary>
	/// Clears the server id and session id so the token handshake for this server starts from
	/// scratch.
	/// </summary>
	public void OnConnectedToServer()
	{
		MasterConsole.Log("Established connection to game server.", 1);
		isConnected = true;
		connectID = string.Empty;
		connectSID = string.Empty;
		localIP = Network.player.ipAddress;

		MasterGame.InitClient();
	}

	/// <summary>
	/// Throttled per player: if authCheckPrev is 10 and realTime is 13, then 10 &gt; 13 - 4, so no
	/// request is sent until realTime passes 14.
	/// </summary>
	public static void SendTokenRequest(int inc_player_id)
	{
		SubPlayer player = MasterPlayers.GetPlayer(inc_player_id);
		if(player == null || player.authCheckPrev > MasterTime.realTime - 4f){ return; }
		player.authCheckPrev = MasterTime.realTime;

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("msg", "TokenRequest");
		dict.Add("ser_id", connectID + string.Empty);
		SendServerJson(dict, inc_player_id);
	}
	/// <summary>
	/// Accepted only on a client when the sender id is below 1 and "ser_id" is present. In that
	/// case the id is stored and a server token is requested for it; in every other case connectID
	/// becomes "-1".
	/// </summary>
	public static void ReceiveJsonTokenRequest(int inc_player_id, Dictionary<string, object> inc_params)
	{
		if(!isServer && inc_player_id < 1 && inc_params.ContainsKey("ser_id"))
		{
			connectID = inc_params["ser_id"].ToString();
			MasterLogin.GetServerToken(connectID);
		}
		else { connectID = "-1"; }
	}

	/// <summary>
	/// Sends the client's login token, user id, public IP and class preference to the server, and
	/// sets the intro timer to 24 seconds.
	/// </summary>
	public static void SendServerToken()
	{
		IntroScape.SetTimer(24f);
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("msg", "ServerToken");
		dict.Add("token", MasterLogin.clientServerToken);
		dict.Add("userid", MasterLogin.userID);
		dict.Add("public_ip", MasterLogin.myPublicIP);
		dict.Add("class_pref", MasterPlayers.GetClassPref());
		SendClientJson(dict);
	}
	/// <summary>
	/// Runs only when both "token" and "userid" are present. It copies the client's identity onto
	/// its SubPlayer, then starts MasterLogin.GetPlayerData for that player.
	/// </summary>
	public static void ReceiveJsonServerToken(int inc_player_id, Dictionary<string, object> inc_params)
	{
		if(inc_params.ContainsKey("token") && inc_params.ContainsKey("userid"))
		{
			SubPlayer player = MasterPlayers.GetPlayer(inc_player_id);
			player.userID = inc_params["userid"].ToString();
			player.publicIP = inc_params["public_ip"].ToString();
			player.SetServerToken(inc_params["token"].ToString());
			player.SetClassPref(inc_params["class_pref"].ToString());
			MasterLogin.GetPlayerData(inc_player_id);
		}
	}

	/// <summary>
	/// Reports the player's authenticated value to that player alone; does nothing if the player is
	/// not found.
	/// </summary>
	public static void SendAuthStatus(int inc_player_id)
	{
		SubPlayer player = MasterPlayers.GetPlayer(inc_player_id);
		if(player)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("msg", "AuthStatus");
			dict.Add("authenticated", player.authenticated);
			SendServerJson(dict, inc_player_id);
		}
	}
	/// <summary>
	/// Stores the reported value on the local player, then ends the intro screen whether or not the
	/// key was present.
	/// </summary>
	public static void ReceiveJsonAuthStatus(int inc_requestor_id, Dictionary<string, object> inc_params)
	{
		if(inc_params.ContainsKey("authenticated")) { MasterPlayers.GetMyPlayer().authenticated = (int)inc_params["authenticated"]; }
		IntroScape.End();
	}

	public static void SendServerSettings()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("msg", "ServerSettings");
		dict.Add("zone", MenuHost.selectedZone);
		dict.Add("num_teams", MenuHost.numTeams);
		SendClientJson(dict);
	}
	/// <summary>
	/// Applied only when the sender has an admin permission above 0. The team count is set
	/// directly. A zone change is broadcast to everyone as a console message and rebuilds the zone
	/// only if the zone name resolves.
	/// </summary>
	public static void ReceiveJsonServerSettings(int inc_player_id, Dictionary<string, object> inc_params)
	{
		SubPlayer player = MasterPlayers.GetPlayer(inc_player_id);
		if(player.GetPermission("admin") > 0)
		{
			if(inc_params.ContainsKey("num_teams")) { MasterPlayers.numTeams = (int)inc_params["num_teams"]; }
			if(inc_params.ContainsKey("zone"))
			{
				SubZone zone = DataZones.GetSubZone((string)inc_params["zone"]);
				if(zone != null)
				{
					Dictionary<string, object> dict = new Dictionary<string, object>();
					dict.Add("i", MasterTime.realTime);
					dict.Add("t", player.GetAlias() + " has changed the zone to " + zone.title);
					MasterConsole.ServerSendMessage(dict, -2);
					MasterGame.mapID = zone.id;
					MasterGame.ServerSetupZone();
				}
			}
		}
	}

	/// <summary>
	/// Resets connection, server and login state. EndGame is skipped while MasterGame.isQuitting is
	/// 1 or more.
	/// </summary>
	public static void DisconnectFromServer()
	{
		isConnected = false;
		if(MasterGame.isQuitting < 1) { MasterGame.EndGame(); }
		isServer = false;
		MasterLogin.serverListQueries = 0;
		connectOfficial = 0;
		MasterLogin.BlankServerToken();
		UILatencyText.thisScript.enabled = true;
		IntroScape.End();
	}
	/// <summary>
	/// The isConnected check keeps teardown from running twice. On a lost connection, a reconnect
	/// is scheduled at 20 / timeScale seconds, for example 10 seconds at a time scale of 2, and it
	/// is skipped if a connection was made in the meantime.
	/// </summary>
	public void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		MasterConsole.Log("Disconnected from server: " + info, 1);
		if(isConnected){ DisconnectFromServer(); }

		if(info == NetworkDisconnection.LostConnection)
		{
			MasterConsole.Log("Attempting reconnect in 20 seconds.", 1);
			ObjectDelegator.DelegateDelay(new DelegateGameObject
			(delegate(GameObject inc_ob)
			{
				if(isConnected) { return; }
				MasterConsole.Log("Attempting reconnect.", 1);
				ConnectToIP(connectIP, connectPort.ToString());
			}), (float)(20d / MasterTime.timeScale));
		}
	}
	
	public void OnFailedToConnect(NetworkConnectionError error)
	{
		MasterConsole.Log("Could not connect to " + connectIP + ". " + error, 1);
	}
	
	public void OnPlayerConnected(NetworkPlayer player)
	{
		MasterConsole.Log("Player connected from: " + player.ipAddress + ":" + player.port, 1, 1);
		MasterPlayers.OnPlayerConnect(player);
	}

	public void OnServerInitialized()
	{
		isConnected = true; isServer = true;
		localIP = Network.player.ipAddress;
		MasterGame.InitServer();
	}

	public void OnPlayerDisconnected(NetworkPlayer player)
	{
		Debug.Log("Player disconnected from: " + player.ipAddress + ":" + player.port);
	}

	public void OnFailedToConnectToMasterServer(NetworkConnectionError info)
	{
		Debug.Log("Could not connect to master server: " + info);
	}

	public void OnNetworkInstantiate (NetworkMessageInfo info)
	{
		Debug.Log("New object instantiated by " + info.sender);
	}

	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info){}

	// Server Util Methods
	public static bool IsClient()
	{
		return Network.isClient;
	}
	public static bool IsServer()
	{
		return Network.isServer;
	}
	/// <summary>
	/// When already connected, the user must confirm through a dialog before the current game is
	/// left.
	/// </summary>
	public static void ConnectToIPPrompt(string inc_ip, string inc_port)
	{
		if(isConnected)
		{
			MenuConfirm.Open(new DelegateBool(delegate(bool inc_bool)
			{
				if(inc_bool) { ConnectToIP(inc_ip, inc_port); }
			}), "Are you sure you want to leave the current game?", "Join", "Cancel");
		}
		else { ConnectToIP(inc_ip, inc_port); }
	}
	/// <summary>
	/// The port string must be a valid integer, because int.Parse is used here.
	/// </summary>
	public static void ConnectToIP(string inc_ip, string inc_port)
	{
		connectIP = inc_ip;
		connectPort = int.Parse(inc_port);
		MasterConsole.Log("Connecting to server at " + inc_ip, 1);
		Network.Connect(inc_ip, connectPort);
	}
	/// <summary>
	/// A "local" entry takes priority over "ip"; the port defaults to 25001. "off" is read only
	/// when it is stored as an int.
	/// </summary>
	public static void ConnectToListing(Dictionary<string, object> inc_listing)
	{
		string local_ip = "127.0.0.1";
		if(inc_listing.ContainsKey("ip")) { local_ip = inc_listing["ip"].ToString(); }
		if(inc_listing.ContainsKey("local")) { local_ip = inc_listing["local"].ToString(); }
		string port = "25001";
		if(inc_listing.ContainsKey("port")) { port = inc_listing["port"].ToString(); }
		if(inc_listing.ContainsKey("off") && inc_listing["off"] is int) { connectOfficial = (int)inc_listing["off"]; }
		MasterConnect.ConnectToIPPrompt(local_ip, port);
	}
	/// <summary>
	/// address is overwritten on each pass of the loop, so connectIP ends up as the last listed
	/// address followed by a space.
	/// </summary>
	public static void ConnectToHostData(HostData inc_host_data)
	{
		string address = string.Empty;
		for(int i = 0; i < inc_host_data.ip.Length; i ++) { address = inc_host_data.ip[i] + " "; }
		connectToHostData = inc_host_data;
		connectToGUID = inc_host_data.guid;
		connectIP = address;
		connectPort = inc_host_data.port;
		ConnectIt();
	}
	/// <summary>
	/// A host that uses NAT is joined by its GUID; otherwise it is joined directly through the
	/// HostData. The intro timer is set to 16 seconds.
	/// </summary>
	public static void ConnectIt()
	{
		IntroScape.Begin();
		IntroScape.SetTimer(16);
		if(connectToHostData.useNat) { Network.Connect(connectToHostData.guid); }
		else { Network.Connect(connectToHostData); }
	}
	/// <summary>
	/// The dedicated flag is only ever set to 1 here, never cleared. If the port preference does
	/// not parse, connectPort keeps its current value. The server allows 32 connections and uses
	/// NAT when there is no public address.
	/// </summary>
	public static void LaunchServer()
	{
		if(PlayerPrefs.GetString("set_dedserver") == "1") { isDedicatedServer = 1; }
		if(MasterSettings.GetSetting("set_pubserver") == "1") { isPublicServer = 1; }
		else { isPublicServer = 0; }
		string port_string = PlayerPrefs.GetString("set_host_port");
		int port_actual = 25001;
		if(int.TryParse(port_string, out port_actual))
		{
			connectPort = port_actual;
		}
		MasterPlayers.numTeams = MaterialHelper.ParseInt(PlayerPrefs.GetString("set_host_teams"));
		Network.InitializeServer(32, connectPort, !Network.HavePublicAddress());
	}
	public static string GetConnectionDetails()
	{
		return "ip:" + connectIP + "; port:" + connectPort + "; serverid:" + connectID;
	}
	public static bool IsDedicatedServer()
	{
		if(isDedicatedServer > 0) { return true; }
		return false;
	}
	/// <summary>
	/// Returns the raw dedicated setting, not a bool.
	/// </summary>
	public static int IsPureServer()
	{
		return isDedicatedServer;
	}
	/// <summary>
	/// Dedicated mode hides the viewer, adds an AudioListener muted at volume 0 and has the UI
	/// camera clear to a solid color. The other branch removes that listener and restores volume 1
	/// and depth-only clearing.
	/// </summary>
	public static void SetDedicatedServer(int inc_setting)
	{
		isDedicatedServer = inc_setting;
		if(isDedicatedServer > 0)
		{
			Viewer.theViewer.SetActive(false);
			thisScript.gameObject.AddComponent<AudioListener>();
			AudioListener.volume = 0f;
			MasterUI.UICam.clearFlags = CameraClearFlags.SolidColor;
			MasterSettings.LoadDebrisSetting();
		}
		else
		{
			Viewer.theViewer.SetActive(true);
			AudioListener listener = thisScript.gameObject.GetComponent<AudioListener>();
			if(listener != null) { GameObject.Destroy(listener); }
			AudioListener.volume = 1f;
			MasterUI.UICam.clearFlags = CameraClearFlags.Depth;
			MasterSettings.LoadDebrisSetting();
		}
	}
	/// <summary>
	/// Ports outside 1–65535 are ignored, leaving connectPort unchanged.
	/// </summary>
	public static void SetPort(int inc_port)
	{
		if(inc_port > 0 && inc_port <= 65535)
		{
			connectPort = inc_port;
		}
	}

	public static uint IPToUint(string inc_ip)
	{
        IPAddress ip_address = IPAddress.Parse(inc_ip);
        byte[] bytes = ip_address.GetAddressBytes();
    
        uint int_result = (uint)bytes[0] << 24;
        int_result += (uint)bytes[1] << 16;
        int_result += (uint)bytes[2] << 8;
        int_result += (uint)bytes[3];
    
        return int_result;
    }

    // JSON translation
    public static Dictionary<string, object> JsonToDict(string inc_json)
    {
    	// Input that is empty or not a JSON object yields an empty dictionary rather than null, so
    	// callers' ContainsKey("msg") checks fail and log instead of throwing.
    	if(inc_json.Length == 0 || inc_json[0] != '{'){ MasterConsole.Log("String not json:" + inc_json, 1); return new Dictionary<string, object>(); }
    	Dictionary<string, object> dict = MiniJSON.Json.Deserialize(inc_json) as Dictionary<string, object>;
    	if(dict == null) { Debug.Log("Unparsable json:" + inc_json); return new Dictionary<string, object>(); }
    	return dict;
    }
    public static string DictToJson(Dictionary<string, object> inc_dict)
    {
    	return MiniJSON.Json.Serialize(inc_dict);
    }
}
