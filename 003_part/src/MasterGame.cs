using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's core, on the master object: the scene roots, the physics layers, and a game's life. MasterConnect
/// calls InitServer when a server starts and InitClient when a connection is made, EndGame on leaving. The zone:
/// ServerSetupZone loads mapID from DataZones on every peer (the SetupZone RPC), SetupZoneForPlayer sends it to
/// a joining player; the zone's SubZone hooks are called from here (spawning players, triggers, zone messages).
/// The RPCs go through a NetworkView beside this script (added if the object has none).
/// </summary>
public class MasterGame : MonoBehaviour
{
	public static MasterGame thisScript;
	public static NetworkView thisNetView;
	public static int version = 1;
	public static int isQuitting = 0;      // above 0 from EndGame until the next game starts, and when the program quits
	public static string mapID = string.Empty;
	public static SubZone loadedZone;
	public static GameObject zoneObject;

	public static Transform masterTrans;
	public static Transform effectsTrans;
	public static Transform soundsTrans;
	public static Transform utilsTrans;
	public static GameObject effectsDebrisOb;
	public static Dictionary<string, int> phys_layers = LayerTable("unit", "util", "wall", "debris", "only_debris", "projectile", "ui", "map");

	public GameObject introOceanFab;
	public GameObject introScapeFab;

	private static NetworkViewID zoneViewID;
	private const double respawnDelay = 5.0;
	private static readonly string[] teamNames = { "Red", "Blue", "Green", "Yellow", "Purple", "Orange", "Cyan", "Pink" };
	private static readonly Vector3[] teamColors = {
		new Vector3(0.9f, 0.15f, 0.15f), new Vector3(0.15f, 0.35f, 0.95f), new Vector3(0.15f, 0.8f, 0.2f), new Vector3(0.95f, 0.85f, 0.1f),
		new Vector3(0.6f, 0.2f, 0.85f), new Vector3(0.95f, 0.5f, 0.1f), new Vector3(0.1f, 0.85f, 0.9f), new Vector3(0.95f, 0.4f, 0.7f) };

	void Awake()
	{
		thisScript = this;
		thisNetView = GetComponent<NetworkView>();
		if (thisNetView == null) { thisNetView = gameObject.AddComponent<NetworkView>(); }
		masterTrans = transform;
		effectsTrans = NewRoot("effects");
		soundsTrans = NewRoot("sounds");
		utilsTrans = NewRoot("utils");
		effectsDebrisOb = new GameObject("debris");
		effectsDebrisOb.transform.parent = effectsTrans;
		UnitDebris.effectsDebrisTrans = effectsDebrisOb.transform;
	}

	private Transform NewRoot(string inc_name)
	{
		Transform root = new GameObject(inc_name).transform;
		root.parent = transform;
		return root;
	}

	private static Dictionary<string, int> LayerTable(params string[] inc_names)
	{
		Dictionary<string, int> table = new Dictionary<string, int>();
		foreach (string name in inc_names) { table[name] = LayerMask.NameToLayer(name); }
		return table;
	}

	// The unit and utility data load once every script has woken, then the title backdrop shows.
	void Start()
	{
		MasterUtils.Init();
		if (DataUnits.thisScript != null) { MasterUnits.Init(); }
		BeginIntro();
	}

	// Server: a player on a team without a unit is spawned by the zone, respawnDelay after dying.
	void Update()
	{
		UnitDebris.HandleCuts();   // the pieces of destroyed units' models, cut on worker threads
		if (!Network.isServer || loadedZone == null || loadedZone.callbackSpawnPlayer == null || MasterTime.updates % 15 != 0) { return; }
		foreach (SubPlayer player in MasterPlayers.GetPlayersReal())
		{
			if (player.unitScript == null && player.teamID > 0 && player.dieTime + respawnDelay < MasterTime.gameTime)
			{
				loadedZone.callbackSpawnPlayer(player);
			}
		}
	}

	void OnApplicationQuit()
	{
		isQuitting = 1;
	}

	private static void BeginIntro()
	{
		if (MasterConnect.isDedicatedServer < 1 && thisScript != null && thisScript.introOceanFab != null) { IntroOcean.Begin(); }
	}

	// The title backdrop goes and the camera leaves its orbit for the game's view.
	private static void EndIntro()
	{
		IntroOcean.End();
		MasterCamera.rotationMode = 0;
		MasterCamera.rotationY = 0f;
		MasterCamera.DisableThirdPerson();
		MasterCamera.SetZoom(MasterCamera.defaultZoom);
	}

	public static void InitServer()
	{
		isQuitting = 0;
		EndIntro();
		if (MasterLogin.thisScript != null) { MasterLogin.thisScript.InitGame(); }
		MasterPlayers.InitServer();
		if (DataZones.IsZoneLoaded(mapID) < 1) { mapID = PlayerPrefs.GetString("set_host_zone"); }
		if (DataZones.IsZoneLoaded(mapID) < 1) { mapID = "asteroidea"; }
		ServerSetupZone();
	}

	// The server then sends the teams, the players and the zone (MasterPlayers.OnPlayerConnect).
	public static void InitClient()
	{
		isQuitting = 0;
		EndIntro();
		if (MasterLogin.thisScript != null) { MasterLogin.thisScript.InitGame(); }
		MasterPlayers.InitClient();
	}

	/// <summary>
	/// Leaves the game: disconnects, clears units, utilities, the zone and the players, and shows the title again.
	/// </summary>
	public static void EndGame()
	{
		isQuitting = 1;
		if (Network.isServer) { MasterLogin.DeregisterServer(); }
		Network.Disconnect();
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		ClearZone();
		MasterPlayers.Init();
		Viewer.SetTarget(null);
		Viewer.SetSpectatePlayer(-1);
		MasterTime.SetTimeScale(1f);
		BeginIntro();
	}

	/// <summary>
	/// Server: starts the zone mapID afresh on every peer. Units and utilities go, the zone teams are made again:
	/// the numbered teams (ids 2 and up, as many as the host chose if the zone allows it, else its default) unless
	/// the zone makes its own (teamsAllowed starting with -2).
	/// </summary>
	public static void ServerSetupZone()
	{
		SubZone zone = DataZones.GetSubZone(mapID);
		if (zone == null) { MasterConsole.Log("Zone not found: " + mapID, 1); return; }
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		MasterPlayers.ClearZoneTeams();
		if (zone.teamsAllowed.Count == 0 || zone.teamsAllowed[0] != -2)
		{
			int teams = MasterPlayers.numTeams;
			if (teams < 1 || (zone.teamsAllowed.Count > 0 && !zone.teamsAllowed.Contains(teams))) { teams = zone.defaultTeams; }
			MasterPlayers.numTeams = teams;
			for (int i = 0; i < teams; i++)
			{
				MasterPlayers.ServerCreateTeam(i + 2, teamNames[i % teamNames.Length], teamColors[i % teamColors.Length], 1);
			}
		}
		zoneViewID = Network.AllocateViewID();
		SendTime(null);
		// here first: the teams the zone makes as it loads (OnMapLoaded) reach the clients before the zone that looks them up
		thisScript.SetupZone(mapID, zoneViewID);
		thisNetView.RPC("SetupZone", RPCMode.Others, mapID, zoneViewID);
	}

	/// <summary>
	/// Every peer: replaces the zone with a new copy of the zone prefab, its network view set to the server's id,
	/// and sends it OnMapLoaded before its Start. Scores are cleared and the dead respawn at once.
	/// </summary>
	[RPC]
	public void SetupZone(string inc_map_id, NetworkViewID inc_view_id)
	{
		GameObject zoneFab;
		if (!DataZones.zoneObjects.TryGetValue(inc_map_id, out zoneFab)) { MasterConsole.Log("Zone not found: " + inc_map_id, 1); return; }
		ClearZone();
		mapID = inc_map_id;
		zoneViewID = inc_view_id;
		// zone scripts change unit classes in OnMapLoaded, so every zone starts from the game's own classes
		if (DataUnits.thisScript != null) { DataUnits.InitData(); }
		MasterPlayers.ClearScores();
		if (MasterPlayers.thisScript != null) { MasterPlayers.thisScript.InitGame(); }

		zoneObject = (GameObject)Instantiate(zoneFab);
		zoneObject.name = inc_map_id;
		NetworkView zoneView = zoneObject.GetComponent<NetworkView>();
		if (zoneView == null) { zoneView = zoneObject.AddComponent<NetworkView>(); }
		zoneView.viewID = inc_view_id;
		loadedZone = zoneObject.GetComponent<SubZone>();
		zoneObject.SendMessage("OnMapLoaded", null, SendMessageOptions.DontRequireReceiver);
	}

	private static void ClearZone()
	{
		DestroyWithZone.DestroyAll();
		if (zoneObject != null) { Destroy(zoneObject); }
		zoneObject = null;
		loadedZone = null;
	}

	/// <summary>
	/// Server: gives a player who just connected the game clock and the zone, then lets the zone send its state.
	/// </summary>
	public static void SetupZoneForPlayer(SubPlayer inc_player)
	{
		if (loadedZone == null) { return; }
		SendTime(inc_player);
		thisNetView.RPC("SetupZone", inc_player.netPlayer, mapID, zoneViewID);
		if (loadedZone.callbackNewPlayer != null) { loadedZone.callbackNewPlayer(inc_player.gameObject); }
	}

	/// <summary>
	/// Server: sends the game clock and time scale to one player, or to all with null.
	/// </summary>
	public static void SendTime(SubPlayer inc_player)
	{
		object[] args = { (float)MasterTime.gameTime, MasterTime.frameNo, MasterTime.timeScaleFloat };
		if (inc_player == null) { thisNetView.RPC("SyncTime", RPCMode.Others, args); }
		else { thisNetView.RPC("SyncTime", inc_player.netPlayer, args); }
	}

	// The server's clock, moved on by the time the message took.
	[RPC]
	public void SyncTime(float inc_game_time, int inc_frame_no, float inc_time_scale, NetworkMessageInfo info)
	{
		double transit = Math.Max(0.0, Network.time - info.timestamp) * inc_time_scale;
		MasterTime.SetTimeScale(inc_time_scale);
		MasterTime.gameTime = inc_game_time + transit;
		MasterTime.frameNo = inc_frame_no + (int)(transit / Time.fixedDeltaTime);
	}

	/// <summary>
	/// Server: hands a message (JSON with "act") to the zone's zoneMessageHandler on one player's machine, or on
	/// every peer including this one with -2.
	/// </summary>
	public static void SendZoneMessage(string inc_json, int inc_player_id = -2)
	{
		if (inc_player_id == -2)
		{
			thisNetView.RPC("ZoneMessage", RPCMode.Others, inc_json);
			thisScript.ZoneMessage(inc_json);
		}
		else if (inc_player_id == MasterPlayers.myID) { thisScript.ZoneMessage(inc_json); }
		else
		{
			SubPlayer player = MasterPlayers.GetPlayer(inc_player_id);
			if (player != null && player.IsConnected()) { thisNetView.RPC("ZoneMessage", player.netPlayer, inc_json); }
		}
	}

	public static void SendZoneMessage(Dictionary<string, object> inc_message, int inc_player_id = -2)
	{
		SendZoneMessage(MasterConnect.DictToJson(inc_message), inc_player_id);
	}

	[RPC]
	public void ZoneMessage(string inc_json)
	{
		if (loadedZone != null && loadedZone.zoneMessageHandler != null) { loadedZone.zoneMessageHandler(inc_json); }
	}

	/// <summary>
	/// Runs the zone's trigger callback registered under the id, handing it what set the trigger off.
	/// </summary>
	public static void ZoneTrigger(string inc_trigger_id, GameObject inc_ob)
	{
		DelegateObject trigger;
		if (loadedZone != null && loadedZone.callbackZoneTriggers.TryGetValue(inc_trigger_id, out trigger) && trigger != null) { trigger(inc_ob); }
	}

	/// <summary>
	/// Asks the pathfinding library to rebuild its graph from the walls now in place.
	/// </summary>
	public static void PathScan()
	{
		AstarPath.active.Scan();
	}

	public static GameObject GetZoneObject()
	{
		return zoneObject;
	}

	public static SubZone GetLoadedZone()
	{
		return loadedZone;
	}

	public static int GetLayer(string inc_name)
	{
		return LayerMask.NameToLayer(inc_name);
	}

	public static int GetLayerMask(params string[] inc_names)
	{
		return LayerMask.GetMask(inc_names);
	}
}
