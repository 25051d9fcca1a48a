/*
 * Builds and drives the host-server menu: a main frame made by Open, plus child frames for picking
 * the zone, picking the team count and removing bans. The chosen values live in static fields
 * (selectedZone, numTeams, gameName, hostPort, timeScale and the dedicated and public flags),
 * which input callbacks fill in. Nothing reaches the game until the start button runs. When not
 * connected, or connected as server, it calls SaveHostSettings, which copies those values into
 * MasterGame, MasterPlayers and MasterConnect and stores them; otherwise it calls
 * SendHostSettings. SetZone must run before the teams button is labelled, because it rebuilds
 * numTeamsList and numTeamsString, which that label and OpenMenuTeams read.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Timers;
using System.Collections.Generic;
using System.Net.Sockets;


public class MenuHost : MonoBehaviour
{
	/// <summary>
	/// Main host frame. Open closes it before building a new one, so only one copy is kept.
	/// </summary>
	public static UIMenuFrame themenuFrame = null;
	/// <summary>
	/// Zone and team picker frames. OpenMenuZone and OpenMenuTeams each close their earlier frame
	/// before replacing it.
	/// </summary>
	public static UIMenuFrame menuFrameZone = null;
	public static UIMenuFrame menuFrameTeams = null;
	public static MenuHost thisScript;
	/// <summary>
	/// Buttons on the main frame whose labels SetZone and the team picker rewrite. SetZone checks
	/// itemZoneButton for null before writing to it.
	/// </summary>
	public static UIMenuItem itemZoneButton;
	public static UIMenuItem itemTeamsButton;
	public static Color color = new Color(0.1f,0.9f,0.1f,1f);

	/// <summary>
	/// Kept as the text typed into the port input. It is parsed to an int only in SaveHostSettings.
	/// </summary>
	public static string hostPort = "25001";
	/// <summary>
	/// Text from the time scale input. SetTimeScale parses it when the value is applied.
	/// </summary>
	public static string timeScale = "1.0";
	public static int numTeams = 0;
	/// <summary>
	/// These 0/1 flags are toggled by buttons in Open. Any value above 0 counts as on.
	/// </summary>
	public static int isDedicatedServer = 0;
	public static int isPublicServer = 1;

	/// <summary>
	/// Label shown for numTeams. It comes from numTeamsList through SetZone, or from the entry
	/// picked in the team picker.
	/// </summary>
	public static string numTeamsString = string.Empty;
	public static string selectedZone = string.Empty;
	public static string gameName = string.Empty;
	public static string gameNameDefault = "Noob Server";

	public static Dictionary<string, int> zoneStringRelation = new Dictionary<string, int>();
	/// <summary>
	/// Maps a team count to its label for the current zone. Key -2 is used when the zone's first
	/// allowed value is -2, and it is labelled "Predefined".
	/// </summary>
	public static Dictionary<int, string> numTeamsList = new Dictionary<int, string>();

	void Awake()
	{
		// Static methods reach the component through this. Open replaces it with the component it
		// adds to each new frame.
		thisScript = this;
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}

	public static void StartHost()
	{
	}



	/// <summary>
	/// Copies the menu's static values into the game and connection classes and stores them. Zone,
	/// team count, dedicated flag and host name go to PlayerPrefs; the public flag and port go
	/// through MasterSettings.SetSetting. The start button calls this before LaunchServer or
	/// ServerSetupZone.
	/// </summary>
	public static void SaveHostSettings()
	{
		MasterGame.mapID = selectedZone;
		PlayerPrefs.SetString("set_host_zone",selectedZone);
		PlayerPrefs.SetString("set_host_teams",numTeams.ToString());
		MasterPlayers.numTeams = numTeams;

		MasterConnect.isDedicatedServer = isDedicatedServer;
		PlayerPrefs.SetString("set_dedserver",isDedicatedServer.ToString());

		MasterConnect.isPublicServer = isPublicServer;
		MasterSettings.SetSetting("set_pubserver",isPublicServer.ToString());

		// The port text is parsed with MaterialHelper.ParseInt for MasterConnect, while the raw
		// text is what gets stored.
		MasterConnect.SetPort(MaterialHelper.ParseInt(hostPort));
		MasterSettings.SetSetting("set_host_port",hostPort);

		// An empty name becomes "Noob Server" for this session but is not written to PlayerPrefs,
		// so the stored hostname keeps its earlier value.
		if(gameName == string.Empty){
			gameName = "Noob Server";
		}else{
			PlayerPrefs.SetString("set_hostname",gameName);
		}

		MasterConnect.gameName = gameName;
		// Writes the PlayerPrefs changes made above to disk.
		PlayerPrefs.Save();
	}


	/// <summary>
	/// Used when connected but not acting as server: MasterConnect sends the server settings, then
	/// the time scale is requested.
	/// </summary>
	public static void SendHostSettings()
	{
		MasterConnect.SendServerSettings();
		SetTimeScale();
	}


	/// <summary>
	/// Parses the timeScale text and requests it through MasterPlayers only when it differs from
	/// MasterTime.timeScaleFloat. Examples: "2" gives 2.0, "0" or "150" gives 0.0001, and empty
	/// text gives 1.
	/// </summary>
	public static void SetTimeScale()
	{
		float timeScaleFloat = MaterialHelper.ParseFloat(timeScale);


		// This check comes after parsing, so it overrides whatever ParseFloat returned for empty
		// text.
		if(timeScale == string.Empty){
			timeScaleFloat = 1;
		}

		// Zero, negatives and values of 99 or more all become 0.0001. Entering 0, as the tooltip
		// suggests for pausing, therefore gives a near-stopped clock rather than exactly zero.
		if(timeScaleFloat <= 0 || timeScaleFloat >= 99){
			timeScaleFloat = 0.0001f;
		}

		// An unchanged value sends no request and rewrites no setting.
		if(timeScaleFloat == MasterTime.timeScaleFloat){
			return;
		}

		MasterPlayers.RequestTimeScale(timeScaleFloat);

		// Only the server stores the text under set_host_timescale, which Open reads back when not
		// connected.
		if(MasterConnect.isServer){
			MasterSettings.SetSetting("set_host_timescale",timeScale);
		}
	}



	/// <summary>
	/// Selects a zone, falling back to "asteroidea" when DataZones reports it not loaded, and saves
	/// the choice. It then rebuilds numTeamsList from the zone's allowed counts, makes numTeams
	/// valid for the zone and relabels the zone button.
	/// </summary>
	public static void SetZone(string inc_map)
	{
		selectedZone = inc_map;

		if(DataZones.IsZoneLoaded(selectedZone) < 1){
			selectedZone = "asteroidea";
		}

		SubZone mapCurrent = DataZones.GetSubZone(selectedZone);
		
		PlayerPrefs.SetString("set_host_zone",selectedZone);

		numTeamsList = new Dictionary<int, string>();
		// Default counts 1 to 9, kept when the zone's teamsAllowed is empty.
		List<int> numTeamsAllowed = new List<int>(new int[]{1, 2, 3, 4, 5, 6, 7, 8, 9});

		// Because of the break, only the first element is examined. A non-empty teamsAllowed
		// replaces the default list; a first element of -2 empties the list and adds only the
		// "Predefined" entry. Example: {2, 4} gives labels "2" and "4", while {-2} gives just -2 →
		// "Predefined".
		foreach(int item in mapCurrent.teamsAllowed){
			numTeamsAllowed = mapCurrent.teamsAllowed;

			if(item == -2){
				numTeamsAllowed = new List<int>();
				numTeamsList[item] = "Predefined";
			}

			break;
		}

		foreach(int item in numTeamsAllowed){
			numTeamsList[item] = item.ToString();
		}

		// A count outside the allowed list resets to the zone's defaultTeams, and with -2 the list
		// is empty, so the default is always taken. Example: numTeams 3 with {2, 4} becomes
		// defaultTeams.
		if(numTeamsAllowed.Contains(numTeams) == false){
			numTeams = mapCurrent.defaultTeams;
		}

		// This is a lookup by key, so numTeams, and therefore defaultTeams when it was applied,
		// must be a key of numTeamsList.
		numTeamsString = numTeamsList[numTeams];

		if(itemZoneButton != null){
			// Grey "Zone:" prefix followed by the zone title, written in the zone's own colour
			// with rich-text colour tags.
			itemZoneButton.SetText("<color=#aaaaaa>Zone: </color><color=#"+MaterialHelper.ColorToHex(mapCurrent.color)+">" + mapCurrent.title +"</color>");
		}
	}

	/// <summary>
	/// Stores the name only. It reaches MasterConnect when SaveHostSettings runs.
	/// </summary>
	public static void SetGameName(string inc_name)
	{
		gameName = inc_name;
    }

    /// <summary>
    /// Lists numTeamsList. Picking an entry sets numTeams and numTeamsString and relabels
    /// itemTeamsButton, so this relies on Open having created that button.
    /// </summary>
    public static void OpenMenuTeams()
	{
		if(menuFrameTeams != null){
			menuFrameTeams.Close();
		}


		menuFrameTeams = UIMenuFrame.CreateFrame("MenuHost_teams",1);
		menuFrameTeams.gridHeight = menuFrameTeams.gridHeight-8;
		menuFrameTeams.gridWidth = menuFrameTeams.gridWidth-55;

		UIMenuItem itemTeam = menuFrameTeams.CreateMenuItem(0);
		itemTeam.SetSelected(-2);
		itemTeam.createBg = 0;
		itemTeam.SetText("Select Teams");
		itemTeam.SetTextColor(color);
		itemTeam.gridHeight = 1;
		menuFrameTeams.AddItemBottom(itemTeam);


		foreach(KeyValuePair<int, string> entry in numTeamsList) {

			UIMenuItem numteamsItem = menuFrameTeams.CreateMenuItem(0);
			numteamsItem.SetText(entry.Value );

			// The callback reads these per-entry copies, so each button applies its own key and
			// label.
			int tempKey = entry.Key;
			string tempString = entry.Value;

			numteamsItem.callbackPress = delegate(object inc_str) {
				numTeams = tempKey;
				numTeamsString = tempString;
				itemTeamsButton.SetText("<color=#aaaaaa>Teams: </color>"+tempString);
				menuFrameTeams.Close();
			};

			// The current count is highlighted with a dark green background and SetSelected(1).
			if(numTeams == entry.Key){
				numteamsItem.bgColors[0] = new Color(0.1f,0.3f,0.1f,0.33f);
				numteamsItem.SetSelected(1);
			}

			menuFrameTeams.AddItemBottom(numteamsItem);
		}

		UIMenuItem itemClose = menuFrameTeams.CreateMenuItem(0);
		itemClose.SetText("Close Menu");
		
		itemClose.callbackPress = delegate(object inc_str) {
			menuFrameTeams.Close();
		};

		itemClose.SetTextColor(new Color(0.66f,0.66f,0.66f,1.0f));
		menuFrameTeams.AddItemBottom(itemClose);
	}


	/// <summary>
	/// Lists every entry of DataZones.zoneObjects by its SubZone title. Picking one passes its id
	/// to SetZone, which rebuilds the team list and relabels the zone button.
	/// </summary>
	public static void OpenMenuZone()
	{
		if(menuFrameZone != null){
			menuFrameZone.Close();
		}

		menuFrameZone = UIMenuFrame.CreateFrame("MenuHost_zone",1);
		menuFrameZone.gridHeight = menuFrameZone.gridHeight-8;

		UIMenuItem itemZone = menuFrameZone.CreateMenuItem(0);
		itemZone.SetSelected(-2);
		itemZone.createBg = 0;
		itemZone.SetText("Select Zone");
		itemZone.SetTextColor(color);
		itemZone.gridHeight = 1;
		menuFrameZone.AddItemBottom(itemZone);


		foreach(KeyValuePair<string, GameObject> entry in DataZones.zoneObjects) {
			GameObject readOb = entry.Value;
			SubZone tempmap = readOb.GetComponent<SubZone>();

			UIMenuItem itemsMap = menuFrameZone.CreateMenuItem(0);
			itemsMap.SetText(tempmap.title );
			
			itemsMap.callbackPress = delegate(object inc_str) {

				SetZone(tempmap.id);

				menuFrameZone.Close();
			};

			// The current zone gets a grey highlight.
			if(tempmap.id == selectedZone){
				itemsMap.bgColors[0] = new Color(0.6f,0.6f,0.6f,0.43f);
				itemsMap.SetSelected(1);
			}

			// The second background colour is the zone's own colour at 0.33 alpha.
			itemsMap.bgColors[1] = new Color(tempmap.color.r,tempmap.color.g,tempmap.color.b,0.33f);

			menuFrameZone.AddItemBottom(itemsMap);
		}

		UIMenuItem itemClose = menuFrameZone.CreateMenuItem(0);
		itemClose.SetText("Close Menu");
		
		itemClose.callbackPress = delegate(object inc_str) {
			menuFrameZone.Close();
		};

		itemClose.SetTextColor(new Color(0.66f,0.66f,0.66f,1.0f));
		menuFrameZone.AddItemBottom(itemClose);
	}


	/// <summary>
	/// Lists each key of MasterPlayers.ban_dict with its reason from MasterSettings. Returns the
	/// frame and keeps no static reference to it, unlike the zone and team pickers.
	/// </summary>
	public static UIMenuFrame OpenBanList()
	{
		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame("MenuBanList",1);
		menuFrame.gridWidth = menuFrame.gridWidth+140;
		SubTeam masterTeam = MasterPlayers.GetTeam(MasterPlayers.GetMyTeamID());

		UIMenuItem itemBanTitle = menuFrame.CreateMenuItem(0);
		itemBanTitle.SetSelected(-2);
		itemBanTitle.createBg = 0;
		itemBanTitle.gridHeight = 1;
		itemBanTitle.SetText("Remove Bans");
		menuFrame.AddItemBottom(itemBanTitle);

		menuFrame.itemsDict["title"] = itemBanTitle;

		foreach(KeyValuePair<string, System.Object> entry in MasterPlayers.ban_dict){
			UIMenuItem itemNewBan = menuFrame.CreateMenuItem(0);
			// Extra 24 of height gives room for two text lines: the key and its reason.
			itemNewBan.gridHeight = itemNewBan.gridHeight+24;
			itemNewBan.SetText(entry.Key+"\r\n"+MasterSettings.GetBanReason(entry.Key));
			itemNewBan.SetTextAnchor(TextAnchor.MiddleLeft);
			
			itemNewBan.callbackPress = delegate(object inc_str) {

				// On confirm, the key is unbanned, then this list is closed and a fresh one is
				// built from ban_dict.
				UIMenuFrame confirmFrame = MenuConfirm.Open(delegate(bool inc_bool) {
					if (inc_bool)
					{
					    MasterPlayers.RequestUnban(entry.Key);
	                    menuFrame.Close();
	                    OpenBanList();
					}
				}, "Are you sure you want to remove ban?\r\n\r\n"+entry.Key+"\r\n"+MasterSettings.GetBanReason(entry.Key), "Unban","Cancel");

				// Widened by the same 140 as the list, then refreshed so the new width takes
				// effect.
				confirmFrame.gridWidth = confirmFrame.gridWidth+140;
				confirmFrame.Refresh(true);
			};            

			menuFrame.AddItemBottom(itemNewBan);
		}

		UIMenuItem itemClose = menuFrame.CreateMenuItem(0);
		itemClose.SetText("Close Menu");
		
		itemClose.callbackPress = delegate(object inc_str) {
			menuFrame.Close();
		};

		itemClose.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(itemClose);

		return menuFrame;
	}


	/// <summary>
	/// Builds the main host frame and returns it. The dedicated and public toggles appear only when
	/// not connected or when acting as server. The Set Time Scale button appears only when
	/// connected, and the port field only when not connected.
	/// </summary>
	public static UIMenuFrame Open()
	{
		if(themenuFrame != null){
			themenuFrame.Close();
		}

		// An empty selection is filled from the stored set_host_zone before SetZone validates it.
		if(selectedZone == string.Empty){
			selectedZone = PlayerPrefs.GetString("set_host_zone");
		}

		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame("MenuHost",1);
		themenuFrame = menuFrame;

		// Re-enabling the frame rebuilds it through Open, which closes this frame first and reads
		// the connection state again.
		menuFrame.callbackEnable = delegate(GameObject inc_ob) {
			Open();
		};

		thisScript = menuFrame.gameObject.AddComponent<MenuHost>();
		menuFrame.gridWidth = 380;

		UIMenuItem itemFrameTitle = menuFrame.CreateMenuItem(0);
		itemFrameTitle.SetSelected(-2);
		itemFrameTitle.createBg = 0;
		itemFrameTitle.SetText("Host Server Menu");
		itemFrameTitle.SetTextColor(new Color(0.02f,0.98f,0.02f,1.0f));

		itemFrameTitle.gridHeight = 1;
		menuFrame.AddItemBottom(itemFrameTitle);

		UIMenuItem itemGameName = menuFrame.CreateMenuItem(1);
		UITextInput textNameInput = itemGameName.gameObject.AddComponent<UITextInput>();
		textNameInput.placeholder = "<color=#"+MaterialHelper.ColorToHex(MenuMain.colorError)+">Enter Server Name</color>";
		textNameInput.SetText(MasterConnect.gameName);
		itemGameName.SetTooltip("Game Name");

		// Typing only updates gameName. SaveHostSettings applies it.
		textNameInput.callbackInput = delegate(string inc_string) {
			gameName = inc_string;
		};


//Zone
		itemZoneButton = menuFrame.CreateMenuItem(1);
		// Runs after itemZoneButton exists, so the label is set, and before the teams button, so
		// numTeamsString is current.
		SetZone(selectedZone);

		itemZoneButton.callbackPress = delegate(object inc_str) {
			OpenMenuZone();
		};

		//Teams
		itemTeamsButton = menuFrame.CreateMenuItem(1);
		itemTeamsButton.SetText("<color=#aaaaaa>Teams: </color>"+numTeamsString);
		itemTeamsButton.callbackPress = delegate(object inc_str) {
			OpenMenuTeams();
		};



		if(MasterConnect.isConnected == false || MasterConnect.isServer){
			UIMenuItem itemPure = menuFrame.CreateMenuItem(1);
			itemPure.gridWidth = 0.5f;
			itemPure.gridX = 0;

			// Toggle state starts from MasterConnect each time the menu opens. Clicks change only
			// the static field until SaveHostSettings copies it back.
			isDedicatedServer = MasterConnect.isDedicatedServer;

			if(isDedicatedServer > 0){
				itemPure.SetText("Dedicated Server");
			}else{
				itemPure.SetText("Playing Server");
			}

			itemPure.callbackPress = delegate(object inc_str) {

				if(isDedicatedServer > 0){
					isDedicatedServer = 0;
					itemPure.SetText("Playing Server");
				}else{
					isDedicatedServer = 1;
					itemPure.SetText("Dedicated Server");
				}
			};
			menuFrame.AddItem(itemPure);


			UIMenuItem itemPublic = menuFrame.CreateMenuItem(0);
			itemPublic.gridWidth = 0.5f;
			itemPublic.gridX = 0.5f;
			// Takes its row from GetMaxY and the right half of the width, beside the dedicated
			// toggle.
			itemPublic.gridY = menuFrame.GetMaxY();


			isPublicServer = MasterConnect.isPublicServer;

			if(isPublicServer > 0){
				itemPublic.SetText("Public Server");
			}else{
				itemPublic.SetText("Unlisted Server");
			}

			itemPublic.callbackPress = delegate(object inc_str) {

				if(isPublicServer > 0){
					isPublicServer = 0;
					itemPublic.SetText("Unlisted Server");
				}else{
					isPublicServer = 1;
					itemPublic.SetText("Public Server");
				}
			};
			menuFrame.AddItem(itemPublic);
		}



		// Time scale row: label at 0–0.3, input at 0.3–0.6 and, when connected, a Set Time Scale
		// button at 0.6–1.0, all on the row from GetMaxY.
		UIMenuItem itemTimescaleLabel1 = menuFrame.CreateMenuItem(1);
		itemTimescaleLabel1.SetSelected(-2);
		itemTimescaleLabel1.createBg = 0;
		itemTimescaleLabel1.gridX = 0;
		itemTimescaleLabel1.gridWidth = 0.3f;
		itemTimescaleLabel1.SetTextAnchor(UnityEngine.TextAnchor.MiddleRight);
		itemTimescaleLabel1.SetText("Time Scale:");
		itemTimescaleLabel1.SetTextColor(MenuMain.colorClose);

		UIMenuItem itemTimescale = menuFrame.CreateMenuItem(0);
		itemTimescale.gridY = menuFrame.GetMaxY();
		itemTimescale.gridX = 0.3f;
		itemTimescale.gridWidth = 0.3f;
		itemTimescale.SetTooltip("Speed of the game. Enter 0 to pause.");
		UITextInput timeInput = itemTimescale.gameObject.AddComponent<UITextInput>();

		timeInput.characterMode = 3;
		timeInput.placeholder = "<color=#666666>1.0</color>";
		timeInput.callbackInput = delegate(string inc_string) {
			timeScale = inc_string;
		};

		// Starts from the running time scale with at most three decimals; for example, 1.5 gives
		// "1.5" and 1.0 gives "1".
		timeScale = string.Format("{0:0.###}", MasterTime.timeScaleFloat);

		if(MasterConnect.isConnected){
			UIMenuItem itemDedicated = menuFrame.CreateMenuItem(0);
			itemDedicated.gridWidth = 0.4f;
			itemDedicated.gridX = 0.6f;
			itemDedicated.gridY = menuFrame.GetMaxY();
			itemDedicated.SetText("Set Time Scale");
			itemDedicated.SetTextColor(color);
			itemDedicated.SetTooltip("Set the game's time Scale to this value.");
			
			itemDedicated.callbackPress = delegate(object inc_str) {
				SetTimeScale();
			};
		}else{
			// When not connected, a stored port setting is taken as the test for reading back the
			// stored time scale text, which then replaces the running value.
			if(MasterSettings.GetSetting("set_host_port") != string.Empty){
				timeScale = MasterSettings.GetSetting("set_host_timescale");
			}
		}

		// Set after the branch so the input shows whichever value was chosen.
		timeInput.SetText(timeScale);

		if(MasterConnect.isConnected == false){
			UIMenuItem itemPortLabel = menuFrame.CreateMenuItem(0);
			itemPortLabel.SetSelected(-2);
			itemPortLabel.createBg = 0;
			itemPortLabel.gridX = 0.5f;
			itemPortLabel.gridWidth = 0.25f;
			itemPortLabel.gridY = menuFrame.GetMaxY();
			itemPortLabel.SetTextAnchor(UnityEngine.TextAnchor.MiddleRight);
			itemPortLabel.SetText("Port:");
			itemPortLabel.SetTextColor(MenuMain.colorClose);

			UIMenuItem itemPort = menuFrame.CreateMenuItem(0);
			itemPort.gridY = menuFrame.GetMaxY();
			itemPort.gridX = 0.75f;
			itemPort.gridWidth = 0.25f;
			itemPort.SetTooltip("TCP/IP Port");
			if(MasterConnect.isConnected){
				itemPort.SetTooltip("(requires server end to change)");
			}
			UITextInput portInput = itemPort.gameObject.AddComponent<UITextInput>();

			portInput.characterMode = 3;
			portInput.placeholder = "<color=#666666>25001</color>";

			// Reloaded from settings on every opening, defaulting to "25001", so an earlier
			// unsaved edit is replaced.
			hostPort = MasterSettings.GetSetting("set_host_port");

			if(hostPort == string.Empty){
				hostPort = "25001";
			}

			portInput.SetText(hostPort);
			portInput.callbackInput = delegate(string inc_string) {
				hostPort = inc_string;
			};

		}

		UIMenuItem itemBanList = menuFrame.CreateMenuItem(0);
		itemBanList.gridWidth = 0.5f;
		itemBanList.SetText("Edit Ban List");
		itemBanList.SetTextColor(MenuMain.colorClose);

		itemBanList.callbackPress = delegate(object inc_str) {
			OpenBanList();
		};

		menuFrame.AddItemBottom(itemBanList);


		UIMenuItem itemClear = menuFrame.CreateMenuItem(0);
		itemClear.gridWidth = 0.5f;
		itemClear.gridX = 0.5f;
		itemClear.gridY = menuFrame.GetMaxY();
		// The admin count is read once, when the menu is built.
		itemClear.SetText("Clear Admins ("+MasterSettings.permlist.Count+")");
		itemClear.SetTextColor(MenuMain.colorClose);

		itemClear.callbackPress = delegate(object inc_str) {
			MenuConfirm.Open(delegate(bool inc_bool) {
				if (inc_bool)
				{
					MasterSettings.ClearPermissionList();
				}
			}, "Are you sure you want to clear all user permissions from your local settings?", "Delete","Cancel");
		};

		menuFrame.AddItem(itemClear);




		UIMenuItem itemStart = menuFrame.CreateMenuItem(0);

		if(MasterConnect.isConnected == false){
			itemStart.SetText("Start Server");
		}else{
			itemStart.SetText("Restart Game");
		}

		// Not connected: save and launch. Connected as server: save and set the zone up again.
		// Connected as client: send the settings. SetTimeScale then runs after each path.
		itemStart.callbackPress = delegate(object inc_str) {
			if(MasterConnect.isConnected == false){
				SaveHostSettings();
				MasterConnect.LaunchServer();
			}else{
				if(MasterConnect.isServer){
					SaveHostSettings();
					MasterGame.ServerSetupZone();
				}else{
					SendHostSettings();
				}
			}

			SetTimeScale();
		};

		itemStart.SetTextColor(new Color(0.02f,0.98f,0.02f,1.0f));

		menuFrame.AddItemBottom(itemStart);

		UIMenuItem itemCloseLogin = menuFrame.CreateMenuItem(0);
		itemCloseLogin.SetText("Close Menu");
		
		itemCloseLogin.callbackPress = delegate(object inc_str) {
			menuFrame.Close();
		};

		itemCloseLogin.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(itemCloseLogin);

		return menuFrame;
	}

}			
