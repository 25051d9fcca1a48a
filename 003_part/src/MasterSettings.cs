/*
 * Loads player settings from PlayerPrefs into static fields when the component starts, and writes
 * them back through Unity's PlayerPrefs. Start calls init, which registers default cInput bindings
 * and reads the command line. It then loads the launch counter, key preferences, ban list,
 * permission list and graphics options. The command-line step can schedule a delayed connect or
 * dedicated-server launch. The keys listed in syncSettings are uploaded to the account server, and
 * each upload is followed by a download that overwrites the local copies and reloads key
 * preferences and the alias.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

using Pathfinding.Ionic.Zip;
using MiniJSON;


/// <summary>
/// Every member but init and Start is static, so thisScript must be set by init before
/// DownloadSettings can start its coroutine.
/// </summary>
public class MasterSettings : MonoBehaviour {

	///private variables
	public static MasterSettings thisScript;
	/// <summary>
	/// Maps a bind label to a JSON list of integer key codes, stored under "set_ukeyprefs".
	/// </summary>
	public static Dictionary<string, object> key_prefs;
	/// <summary>
	/// Maps a ban key to its reason string; CheckBanIP looks only at keys of the form "ip:" plus
	/// the address.
	/// </summary>
	public static Dictionary<string, object> banlist;
	/// <summary>
	/// Maps a user id to a nested dictionary of permission name to integer value.
	/// </summary>
	public static Dictionary<string, object> permlist;
	/// <summary>
	/// Filled by LoadLaunchArguements; GetLaunchParameter reads it, so it stays null until that
	/// method has run.
	/// </summary>
	public static string[] launch_args;

	public static string playerAlias;
	/// <summary>
	/// PlayerPrefs keys whose values are copied to and from the account server.
	/// </summary>
	public static List<string> syncSettings = new List<string>();

	//key definitions
	public static int const_max_keys = 15;
	public static int const_max_slots = 64;
	/// <summary>
	/// Length of the array GetKeyBind returns, and so the most binds SetKeyBind keeps per label.
	/// </summary>
	public static int const_max_keyprefs = 4;
	/// <summary>
	/// Names registered through SetDefaultKey or SetDefaultAxis, each mapped to 1; HasKey reads it.
	/// </summary>
	public static Dictionary<string,object> inputKeys = new Dictionary<string,object>();

	public static bool debrisEnabled = true;
	public static bool debugPartEnabled = false;
	public static bool damageNotificationsEnabled = true;
	public static int launches = 0;

	//__________//delegates//__________//

	static DelegateGameObject void_ga;
	static DelegateGameObject void_gb;
	static DelegateDictionary void_d;

	public void Start () {
		init();
	}

	public void init () {
		
		thisScript = this;

		// The order matters: launch arguments must be read before anything calls
		// GetLaunchParameter, and key preferences are loaded after the defaults are registered.
		PopSyncSettings();
		SetDefaultKeys();
		LoadLaunchArguements();
		LoadFirstTime();
		LoadKeyPrefs();
		LoadBanList();
		LoadPermissionList();
		LoadGraphics();

		//always save the version that we are launching the program with
		PlayerPrefs.SetString("set_prevver",MasterGame.version.ToString());

		Application.runInBackground = true;
	}

	public void LoadLaunchArguements () {
		//get command line arguements
		launch_args = Environment.GetCommandLineArgs();
		// Starts at -1 so the first increment makes it 0, which skips entry 0 of the argument
		// array.
		int loopcount = -1;
		foreach (string launch_arg in launch_args) {
			loopcount++; //skip the first entry of the arguement list
			if(loopcount == 0) {
				continue;
			}
			//display the launch arguments
			MasterConsole.Log("Launch parameter: "+launch_arg.ToString(),1,0);
		}

		if(GetLaunchParameter("connect") != string.Empty) {
			//connect to remote IP
			MasterConsole.Log("Attempting to join server in ~5 seconds.",1,0);
			// The delegate runs after the 6 second delay and reads the argument again then. For
			// "connect-abc:123", the host is the text between the first '-' and the last ':'
			// ("abc"), and the port is everything after the last ':' ("123").
			ObjectDelegator.DelegateDelay(delegate(GameObject inc_ob) {
				string launch_param = GetLaunchParameter("connect");
				int ip_start_index = launch_param.IndexOf('-')+1;
				int ip_length = launch_param.LastIndexOf(':') - (launch_param.IndexOf('-')+1);
				int port_start_index = launch_param.LastIndexOf(':') + 1;
				int port_length = launch_param.Length - (launch_param.LastIndexOf(':') + 1);
				string remote_host = launch_param.Substring(ip_start_index,ip_length);
				string remote_port = launch_param.Substring(port_start_index,port_length);
				MasterConnect.ConnectToIP(remote_host,remote_port);
			},6.0f);
		}

		if(GetLaunchParameter("autohost") != string.Empty) {
			//host a dedicated server
			MasterConsole.Log("Auto-Hosting server in ~20 seconds.",1,0);
			// After 20 seconds the game is flagged as a dedicated server before the server is
			// launched.
			ObjectDelegator.DelegateDelay(delegate(GameObject inc_ob) {
				MasterConnect.SetDedicatedServer(1);
				MasterConnect.LaunchServer();
			},20.0f);
		}
	}

	public void PopSyncSettings () {
		syncSettings.Add("set_alias");
		syncSettings.Add("set_controls");
		syncSettings.Add("set_ukeyprefs");
	}

	public void SetDefaultKeys () {

		SetDefaultKey("Left","LeftArrow","Q");
		SetDefaultKey("Right","RightArrow","E");
		SetDefaultKey("Up","UpArrow","UpArrow");
		SetDefaultKey("Down","DownArrow","DownArrow");

		SetDefaultKey("Forward","W","W");
		SetDefaultKey("StrafeL","A","A");
		SetDefaultKey("Backpedal","S","S");
		SetDefaultKey("StrafeR","D","D");

		// An axis combines two key names already registered above; Horizontal, for example, is
		// built from Left and Right.
		SetDefaultAxis("Horizontal","Left","Right");
		SetDefaultAxis("Vertical","Down","Up");
		SetDefaultAxis("Strafe","StrafeL","StrafeR");

		SetDefaultKey("CursorMove","Mouse0",string.Empty);
		SetDefaultKey("CursorAim","Mouse1",string.Empty);

		SetDefaultKey("Interact","BackQuote","Backslash");

		SetDefaultKey("Use1","LeftControl","Space");
		SetDefaultKey("Use2","LeftShift","Alpha2");
		SetDefaultKey("Use3","R","Alpha3");
		SetDefaultKey("Use4","F","Alpha4");
		SetDefaultKey("Use5","C","Alpha5");
		SetDefaultKey("Use6","X","Alpha6");
		SetDefaultKey("Use7","Z","Alpha7");
		SetDefaultKey("Use8","T","Alpha8");
		SetDefaultKey("Use9","G","Alpha9");
		SetDefaultKey("Use10","V","Alpha0");
		SetDefaultKey("Use11","Tab","Tab");
		SetDefaultKey("Use12","RightControl","RightControl");
		SetDefaultKey("Use13","RightShift","RightShift");
		SetDefaultKey("Use14","J","J");
		SetDefaultKey("Use15","K","K");
		SetDefaultKey("Use16","L","L");

		SetDefaultKey("Enter","Return","KeypadEnter");
		SetDefaultKey("Escape","Escape","F1");
		SetDefaultKey("MapMenu","M","M");
		SetDefaultKey("TeamMenu","Period","Period");
		SetDefaultKey("ClassMenu","Comma","Comma");

		SetDefaultKey("ZoomOut","Minus","Mouse Wheel Down");
		SetDefaultKey("ZoomIn","Equals","Mouse Wheel Up");
		SetDefaultKey("RotateCC","LeftBracket","LeftBracket");
		SetDefaultKey("RotateCW","RightBracket","RightBracket");
	}

	public static void SetDefaultKey (string inc_name, string inc_primary, string inc_secondary) {
		inputKeys[inc_name] = 1;
		cInput.SetKey(inc_name,inc_primary,inc_secondary);
	}

	public static void SetDefaultAxis (string inc_name, string inc_primary, string inc_secondary) {
		inputKeys[inc_name] = 1;
		cInput.SetAxis(inc_name,inc_primary,inc_secondary);
	}

	/// <summary>
	/// Returns 1 for any name registered as a default key or axis, and 0 otherwise.
	/// </summary>
	public static int HasKey (string inc_name) {
		if(inputKeys.ContainsKey(inc_name)) {
			return (int)inputKeys[inc_name];
		}
		return 0;
	}

	//__________//settings access//__________//

	public static string GetSetting (string inc_field) {
		return PlayerPrefs.GetString(inc_field);
	}

	public static string GetSettingString (string inc_field) {
		return GetSetting(inc_field);
	}

	public static int GetSettingInt (string inc_field) {
		// Values are stored as strings and parsed on read, so integer settings share the string
		// API.
		return MaterialHelper.ParseInt(PlayerPrefs.GetString(inc_field));
	}

	public static void SetSetting (string inc_field, string inc_value) {
		PlayerPrefs.SetString(inc_field,inc_value);
	}

	public static void SetSettingString (string inc_field, string inc_value) {
		SetSetting(inc_field,inc_value);
	}

	public static void SaveSettings () {
		PlayerPrefs.Save();
	}

	//__________//account sync//__________//

	public static void UploadSettings () {
		// Does nothing when not logged in; otherwise it sends every sync key's current value, even
		// an empty one.
		if(MasterLogin.loggedIn < 1) {
			return;
		}
		Dictionary<string,object> send_dict = new Dictionary<string,object>();
		send_dict.Add("act","set_settings");
		foreach (string sync_field in syncSettings) {
			if(sync_field == null) {
				continue;
			}
			send_dict[sync_field] = PlayerPrefs.GetString(sync_field);
		}
		// Once the server replies, the settings are downloaded again so local prefs match what the
		// server holds.
		MasterLogin.SendAction(send_dict,delegate(Dictionary<string,object> inc_response_dict) {
			DownloadSettings();
		},-1);
	}

	public static void DownloadSettings () {
		thisScript.StartCoroutine(DownloadSettingsCo());
	}

	/// <summary>
	/// Runs as a coroutine on thisScript; it returns early when not logged in.
	/// </summary>
	public static IEnumerator DownloadSettingsCo () {
		if(MasterLogin.loggedIn < 1) {
			yield break;
		}
		WWWForm form = new WWWForm();
		form.AddField("act","get_settings");
		WWW w = new WWW(MasterLogin.masterURL,form.data,MasterLogin.wpHeader);
		yield return w;
		if(!string.IsNullOrEmpty(w.error)) {
			MasterConsole.Log("Couldnt download user settings "+w.error,3,0);
		} else if(w.text.Length > 0 && w.text[0] == '{') {
			Dictionary<string,object> parsedJSON = MasterConnect.JsonToDict(w.text);
			foreach (string sync_field in syncSettings) {
				if(sync_field != null && parsedJSON.ContainsKey(sync_field)) {
					// Only sync keys present in the response are overwritten; any missing key
					// keeps its local value.
					PlayerPrefs.SetString(sync_field,(string)parsedJSON[sync_field]);
				}
			}
			PlayerPrefs.Save();
			// Reloads the in-memory binds and alias from the prefs just written, so the downloaded
			// values take effect at once.
			LoadKeyPrefs();
			SetPlayerAlias(PlayerPrefs.GetString("set_alias"));
		} else {
			MasterConsole.Log("Couldnt parse user settings "+w.text,3,0);
		}
	}

	public static void SetPlayerAlias (string incStringName) {
		// The raw value, even an empty one, is what gets stored; only the in-memory playerAlias
		// falls back to "Nameless Noob".
		PlayerPrefs.SetString("set_alias",incStringName);
		if(incStringName == null || incStringName == string.Empty) {
			incStringName = "Nameless Noob";
		}
		playerAlias = incStringName;
	}

	//__________//key binds//__________//

	public static string GetNiceKeystroke (string incStroke) {
		// Bracket names are replaced before "Left" and "Right" are stripped, or "LeftBracket"
		// would become "Bracket". For example, "RightShift" becomes "Rshft" and "LeftControl"
		// becomes "ctrl".
		incStroke = incStroke.Replace("LeftBracket","[");
		incStroke = incStroke.Replace("RightBracket","]");
		incStroke = incStroke.Replace("Left",string.Empty);
		incStroke = incStroke.Replace("Right","R");
		incStroke = incStroke.Replace("Shift","shft");
		incStroke = incStroke.Replace("Control","ctrl");
		incStroke = incStroke.Replace("Space","space");
		incStroke = incStroke.Replace("BackQuote","`~");
		incStroke = incStroke.Replace("Backslash","\\");
		incStroke = incStroke.Replace("Comma",",");
		incStroke = incStroke.Replace("Period",".");
		return incStroke;
	}

	/// <summary>
	/// Returns an array of const_max_keyprefs codes, filled in order from the stored list, with
	/// zeros where there are no entries; an unknown label gives all zeros.
	/// </summary>
	public static int[] GetKeyBind (string inc_label) {
		int[] key_binds = new int[const_max_keyprefs];
		if(key_prefs.ContainsKey(inc_label)) {
			List<object> stored_binds = (List<object>)key_prefs[inc_label];
			int bind_index = 0;
			foreach (object stored_bind in stored_binds) {
				int bind_value = Convert.ToInt32(stored_bind);
				key_binds[bind_index] = bind_value;
				bind_index++;
			}
		}
		return key_binds;
	}

	/// <summary>
	/// Key -1 clears the label. Any other key is pushed to the front and the oldest entry is
	/// dropped: [5,7,0,0] with key 9 becomes [9,5,7,0]. The result is saved immediately.
	/// </summary>
	public static string SetKeyBind (string inc_label, int key) {
		if(key == -1) {
			key_prefs[inc_label] = new List<object>();
		} else {
			int[] key_binds = GetKeyBind(inc_label);
			for(int i = key_binds.Length - 1; i > 0; i--) {
				key_binds[i] = key_binds[i - 1];
			}
			key_binds[0] = key;
			List<object> stored_binds = new List<object>();
			for(int i = 0; i < key_binds.Length; i++) {
				stored_binds.Add(key_binds[i]);
			}
			key_prefs[inc_label] = stored_binds;
		}
		SaveKeyPrefs();
		return inc_label;
	}

	public static void LoadKeyPrefs () {
		string json_string = PlayerPrefs.GetString("set_ukeyprefs");
		// With no stored string, binds start as an empty dictionary.
		if(json_string != string.Empty) {
			key_prefs = Json.Deserialize(json_string) as Dictionary<string,object>;
		} else {
			key_prefs = new Dictionary<string,object>();
		}
	}

	public static void SaveKeyPrefs () {
		string json_string = Json.Serialize(key_prefs);
		PlayerPrefs.SetString("set_ukeyprefs",json_string);
		PlayerPrefs.Save();
	}

	//__________//permissions//__________//

	public static void LoadPermissionList () {
		string json_string = PlayerPrefs.GetString("set_permlist");
		if(json_string != string.Empty) {
			permlist = Json.Deserialize(json_string) as Dictionary<string,object>;
			// If the stored JSON is not an object, an empty list replaces it.
			if(permlist == null) {
				permlist = new Dictionary<string,object>();
			}
		} else {
			permlist = new Dictionary<string,object>();
		}
	}

	public static void ClearPermissionList () {
		permlist = new Dictionary<string,object>();
		SavePermissionList();
	}

	public static void SavePermissionList () {
		string json_string = Json.Serialize(permlist);
		if(json_string != string.Empty) {
			PlayerPrefs.SetString("set_permlist",json_string);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Creates the user's entry on first use, sets one permission and saves the whole list.
	/// </summary>
	public static void SetUserPermission (string inc_user_id, string inc_permission, int inc_value) {
		if(!permlist.ContainsKey(inc_user_id)) {
			permlist[inc_user_id] = new Dictionary<string,object>();
		}
		((Dictionary<string,object>)permlist[inc_user_id])[inc_permission] = inc_value;
		SavePermissionList();
	}

	/// <summary>
	/// An unknown user gets a fresh empty dictionary that is not added to permlist.
	/// </summary>
	public static Dictionary<string,object> GetUserPermissions (string inc_user_id) {
		if(permlist.ContainsKey(inc_user_id)) {
			return (Dictionary<string,object>)permlist[inc_user_id];
		}
		return new Dictionary<string,object>();
	}

	//__________//bans//__________//

	public static void LoadBanList () {
		string json_string = PlayerPrefs.GetString("set_banlist");
		if(json_string != string.Empty) {
			banlist = Json.Deserialize(json_string) as Dictionary<string,object>;
			if(banlist == null) {
				banlist = new Dictionary<string,object>();
			}
		} else {
			banlist = new Dictionary<string,object>();
		}
	}

	public static List<string> GetBanList () {
		// Returns a copy of the keys, so callers can change the list without touching banlist.
		return new List<string>(banlist.Keys);
	}

	public static void SaveBanList () {
		string json_string = Json.Serialize(banlist);
		if(json_string != string.Empty) {
			PlayerPrefs.SetString("set_banlist",json_string);
			PlayerPrefs.Save();
		}
	}

	public static void AddBan (string inc_address, string inc_reason) {
		// The address is used as the key exactly as given; an IP ban is only found by CheckBanIP
		// if it is stored as "ip:" plus the address.
		banlist[inc_address] = inc_reason;
		SaveBanList();
	}

	public static void Unban (string inc_address) {
		banlist.Remove(inc_address);
		SaveBanList();
	}

	/// <summary>
	/// Returns 1 when the address is banned and 0 otherwise.
	/// </summary>
	public static int CheckBanIP (string inc_ip) {
		if(banlist.ContainsKey("ip:"+inc_ip)) {
			return 1;
		}
		return 0;
	}

	public static string GetBanReason (string inc_key) {
		if(banlist.ContainsKey(inc_key)) {
			return (string)banlist[inc_key];
		}
		return string.Empty;
	}

	//__________//startup//__________//

	public static void LoadFirstTime () {
		// Counts launches: the first run stores 1, and every later run stores the previous count
		// plus one.
		string launch_string = GetSettingString("set_launches");
		if(launch_string == string.Empty) {
			launches = 1;
		} else {
			launches = MaterialHelper.ParseInt(launch_string) + 1;
		}
		SetSettingString("set_launches",launches.ToString());
	}

	public static void LoadGraphics () {
		LoadDebrisSetting();

		if(GetSettingString("set_debug_part") == "1") {
			debugPartEnabled = true;
		} else {
			debugPartEnabled = false;
		}

		// An empty value or "0" turns anti-aliasing off; any other value is parsed and passed to
		// QualitySettings.
		if(GetSettingString("set_anti_alias") == string.Empty || GetSettingString("set_anti_alias") == "0") {
			QualitySettings.antiAliasing = 0;
		} else {
			QualitySettings.antiAliasing = MaterialHelper.ParseInt(GetSettingString("set_anti_alias"));
		}

		// An empty value or "0" leaves the UI scale to the DPI check; any other value is parsed as
		// a float scale.
		if(GetSettingString("set_ui_scale") == string.Empty || GetSettingString("set_ui_scale") == "0") {
			MasterUI.CheckDPIScale();
		} else {
			MasterUI.SetUIScale(MaterialHelper.ParseFloat(GetSettingString("set_ui_scale")));
		}

		// With no saved distance, the camera uses 6.0.
		if(GetSettingString("set_adjust_dist") == string.Empty) {
			MasterCamera.SetAdjustDistance(6.0f,1);
		} else {
			MasterCamera.adjustDistanceDefault = MaterialHelper.ParseFloat(GetSettingString("set_adjust_dist"));
			MasterCamera.SetAdjustDistance(MasterCamera.adjustDistanceDefault,1);
		}

		//cap the frame rate at the highest refresh rate available
		int target_framerate = 100;
		// Finds the highest refresh rate among the listed resolutions. It lowers the 100 cap only
		// on a client and only when that rate is above 2 and below 100: at 60 Hz the target
		// becomes 60, while at 144 Hz it stays 100.
		int max_refresh = 0;
		foreach (Resolution resolution in Screen.resolutions) {
			if(max_refresh < resolution.refreshRate) {
				max_refresh = resolution.refreshRate;
			}
		}
		if(!MasterConnect.IsDedicatedServer() && max_refresh < target_framerate && max_refresh > 2) {
			target_framerate = max_refresh;
		}

		int res_x = MaterialHelper.ParseInt(GetSettingString("set_resx"));
		int res_y = MaterialHelper.ParseInt(GetSettingString("set_resy"));
		if(GetSettingString("set_fullscreen") == "1") {
			// A saved size smaller than 100 in either dimension counts as unset and is replaced
			// before switching.
			if(res_y < 100 || res_x < 100) {
				res_x = 2222222;
				res_y = 2222222;
			}
			Screen.SetResolution(res_x,res_y,true,target_framerate);
		} else {
			if(res_y < 100 || res_x < 100) {
				// Windowed fallback: 200 pixels narrower and 100 pixels shorter than the current
				// display.
				res_x = Screen.currentResolution.width - 200;
				res_y = Screen.currentResolution.height - 100;
			}
			Screen.SetResolution(res_x,res_y,false,target_framerate);
		}
		Application.targetFrameRate = target_framerate;
	}

	public static void LoadDebrisSetting () {
		// A dedicated server always disables debris and damage notifications, whatever is stored;
		// a stored "0" also disables them.
		if(GetSettingString("set_debris") == "0" || MasterConnect.IsDedicatedServer()) {
			debrisEnabled = false;
		} else {
			debrisEnabled = true;
		}
		if(GetSettingString("set_dam_notify") == "0" || MasterConnect.IsDedicatedServer()) {
			damageNotificationsEnabled = false;
		} else {
			damageNotificationsEnabled = true;
		}
	}

	//__________//alias//__________//

	public static string SanitizeAlias (string inc_alias) {
		string clean_alias = string.Empty;
		foreach (char alias_char in inc_alias) {
			// Keeps only letters, digits, whitespace and underscores, so "a-b c!" becomes "ab c".
			if(char.IsLetterOrDigit(alias_char) || char.IsWhiteSpace(alias_char) || alias_char == '_') {
				clean_alias += alias_char;
			}
		}
		return clean_alias;
	}

	public static string GetAlias () {
		string alias = PlayerPrefs.GetString("set_alias");
		return alias;
	}

	/// <summary>
	/// Returns the first argument that begins with the given prefix, checking entry 0 too, or an
	/// empty string when none matches. Math.Min keeps Substring in range for arguments shorter than
	/// the prefix.
	/// </summary>
	public static string GetLaunchParameter (string inc_begin) {
		foreach (string launch_arg in launch_args) {
			if(launch_arg.Substring(0,Math.Min(launch_arg.Length,inc_begin.Length)) == inc_begin) {
				return launch_arg;
			}
		}
		return string.Empty;
	}
}
