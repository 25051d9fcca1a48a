/*
 * Builds an admin-only spawn toolbar whose buttons, text fields and hotkeys all read and write one
 * set of static spawn settings: type label, team, player, unit, position, rotation and parameter
 * string. Open lays the toolbar out as a row, adds a MenuSpawn component so Update can listen for
 * the Interact key and Alt-arrow rotation, and stores refreshPos so later spawns can rewrite the
 * coordinate fields. SpawnUtilAimer copies the aim cursor into the settings and then calls
 * SpawnUtil, which resolves unspecified team and player IDs and creates the utility. OpenTypeUtil
 * and SetParamsConsole change the settings without spawning anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuSpawn : MonoBehaviour {
	public static UIMenuFrame topFrame;
	public static UIMenuFrame menuFrameSelUt;

	/// <summary>
	/// Label of the utility type to spawn; SpawnUtil turns it into a type ID with
	/// MasterUtils.GetTypeID, and OpenTypeUtil highlights the entry whose label matches it.
	/// </summary>
	public static string spawnTypeUtil = "util_pickup";
	/// <summary>
	/// For both this and spawnPlayerID, -2 means unspecified: SpawnUtil then takes the ID from the
	/// unit in spawnUnitID, or falls back to -1 when no unit is found.
	/// </summary>
	public static int spawnTeamID = -2;
	public static int spawnPlayerID = -2;
	/// <summary>
	/// -1 means no unit; it is set by aiming at a unit in SpawnUtilAimer or by the Unit key of the
	/// console command.
	/// </summary>
	public static int spawnUnitID = -1;
	/// <summary>
	/// Parameter text passed unchanged to CreateUtil; the console command can fill it with an
	/// object re-serialized to JSON.
	/// </summary>
	public static string spawnParam = string.Empty;

	/// <summary>
	/// Ground-plane position; SpawnUtil uses these as the X and Z of the spawn point, with the
	/// height fixed at 10.
	/// </summary>
	public static float spawnPosX = 0;
	public static float spawnPosZ = 0;
	public static float spawnRot = 0;
	/// <summary>
	/// Assigned by Open to rewrite the X, Z and angle fields of that frame from the statics; Update
	/// and SpawnUtil call it.
	/// </summary>
	public static DelegateGameObject refreshPos;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Interact spawns at the current aim point, the same as pressing the aim button.
		if (cInput.GetKeyDown ("Interact")) {
			SpawnUtilAimer();
		}

		// Holding Alt with Left or Right turns the spawn angle at 180 degrees per second of
		// MasterTime.GetRealDelta, so at 60 frames per second each frame moves it about 3 degrees,
		// and the fields are refreshed to show the new angle.
		if (Input.GetKey (KeyCode.LeftAlt) || Input.GetKey (KeyCode.RightAlt)) {
			if (cInput.GetKey ("Left")) {
				spawnRot += -180f * (float)MasterTime.GetRealDelta ();
				refreshPos (null);
			}
		}
		if (Input.GetKey (KeyCode.LeftAlt) || Input.GetKey (KeyCode.RightAlt)) {
			if (cInput.GetKey ("Right")) {
				spawnRot += 180f * (float)MasterTime.GetRealDelta ();
				refreshPos (null);
			}
		}
	}
	/// <summary>
	/// Opens a six-column picker of the utility prefabs in MasterUtils.util_fabs; pressing an entry
	/// sets spawnTypeUtil to its label and closes the picker.
	/// </summary>
	public static UIMenuFrame OpenTypeUtil(){
		menuFrameSelUt = UIMenuFrame.CreateFrame ("MenuSpawn", 1);

		menuFrameSelUt.gridWidth = 130;
		menuFrameSelUt.gridSizeX = 6;
		menuFrameSelUt.gridHeight -= 4;

		// i starts at -1 so the first prefab lands in column 0; it advances before the skip check,
		// so a skipped prefab still uses up a column and leaves that cell empty.
		int i = -1;
		foreach (KeyValuePair<int, GameObject> entry in MasterUtils.util_fabs) {
			i = (i + 1) % 6;
			Utility utilScript = entry.Value.GetComponent<Utility> ();
			// Prefabs without a Utility component, or with hidden above 1, get no entry.
			if(utilScript == null || utilScript.hidden > 1){
				continue;
			}


			UIMenuItem utilObItemUt = menuFrameSelUt.CreateMenuItem (0);
			// The type that is currently selected gets a translucent grey background.
			if(spawnTypeUtil == utilScript.label) {
				utilObItemUt.bgColors [0] = new Color(0.3f, 0.3f, 0.3f, 0.3f);
			}
			// Column 0 starts a new row at the bottom; the other columns go onto the current last
			// row at gridX = i.
			if (i == 0) {
				menuFrameSelUt.AddItemBottom (utilObItemUt);
			} else {
				utilObItemUt.gridX = i;
				utilObItemUt.gridY = menuFrameSelUt.GetMaxY();
				menuFrameSelUt.AddItem (utilObItemUt);
			}
			utilObItemUt.SetTextAnchor (TextAnchor.MiddleRight);
			utilObItemUt.SetText (utilScript.label);
			GameObject utilIcon = utilScript.GetIcon();
			if(utilIcon != null){
				utilObItemUt.AddContent (utilIcon);
				utilIcon.transform.localPosition = new Vector3(-5.2f, 0.0f, -0.4f) + utilObItemUt.GetLocalCenter();
				utilIcon.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
				utilIcon.transform.localScale = Vector3.one * 2.618f;
				// Tints the icon for the chosen spawn team, if anything on the icon handles
				// SetTeam.
				utilIcon.SendMessage ("SetTeam", spawnTeamID, SendMessageOptions.DontRequireReceiver);
			}

			// utilScript is declared inside the loop, so each entry's closure keeps its own
			// prefab's label.
			utilObItemUt.callbackPress = delegate (object inc_string) { 
				spawnTypeUtil = utilScript.label;
				menuFrameSelUt.Close();
			};
		}
		UIMenuItem utilObItemUn = menuFrameSelUt.CreateMenuItem (0);
		// The close button spans all six columns of the picker.
		utilObItemUn.gridWidth = menuFrameSelUt.gridSizeX;
		utilObItemUn.SetText ("Close Menu");
		utilObItemUn.callbackPress = delegate (object inc_str) {
			menuFrameSelUt.Close();
		};
		utilObItemUn.SetTextColor (MenuMain.colorClose);
		menuFrameSelUt.AddItemBottom (utilObItemUn);

		return menuFrameSelUt;
	}
	/// <summary>
	/// Returns null and opens nothing unless the local player exists and has admin permission of at
	/// least 1.
	/// </summary>
	public static UIMenuFrame Open(){
		SubPlayer myself = MasterPlayers.GetMyPlayer ();
		if (myself == null) {
			return null;
		}
		if (myself.GetPermission ("admin") < 1) {
			return null;
		}
		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame ("MenuSpawn", 1);
		MenuSpawn.topFrame = menuFrame;
		// Enabling the frame again builds a fresh toolbar and closes this one, so the new fields
		// show the current statics.
		menuFrame.callbackEnable = delegate (GameObject inc_ob) {
			MenuSpawn.Open();
			menuFrame.Close();
		};
		// Enter spawns at the aim point only when the cursor aim type is UTILITY, returning 0; for
		// any other aim type it returns 1.
		menuFrame.callbackEnter = delegate(GameObject inc_gob) { 
			if(MasterUI.cursorAim == (int)MasterUI.CursorType.UTILITY){
				SpawnUtilAimer();
				return 0;
			}
			return 1;
		};
		MasterUI.DisableInput (0);
		// This component's Update supplies the Interact and Alt-arrow hotkeys for as long as the
		// frame's GameObject exists.
		menuFrame.gameObject.AddComponent<MenuSpawn> ();

		// Set frame size
		menuFrame.gridWidth = MasterConsole.GetWidth ();
		menuFrame.gridHeight = MasterConsole.GetRowHeight()+6;
		menuFrame.alignY = 0.0f;
		menuFrame.alignX = 0.0f;

		menuFrame.offsetY = menuFrame.gridHeight;

		// Item widths below are multiplied by the reciprocal of the frame width; each item after
		// the first is placed at GetExtentX so the items line up left to right.
		float scaleGrid = 1 / menuFrame.gridWidth;

		// Spawn button
		UIMenuItem utilItemNext = menuFrame.CreateMenuItem (1);
		utilItemNext.gridWidth = 74 * scaleGrid;
		utilItemNext.textAnchor = TextAnchor.MiddleLeft;
		utilItemNext.SetText ("Spawn");
		utilItemNext.gameObject.AddComponent<UITooltipHover> ().text = "Spawn at coord";
		utilItemNext.callbackPress = delegate (object inc_ob) {
			MenuSpawn.SpawnUtil ();
		};

		// Util type
		UIMenuItem itemUtilType = menuFrame.CreateMenuItem (0);
		itemUtilType.gridWidth = 70 * scaleGrid;
		itemUtilType.gridX = menuFrame.GetExtentX ();
		itemUtilType.textAnchor = TextAnchor.MiddleLeft;
		itemUtilType.SetText ("Util");
		itemUtilType.callbackPress = delegate (object inc_ob) {
			OpenTypeUtil();
		};

		// When the label resolves to a Utility, the Util button shows its title as a tooltip and
		// its icon tinted for the spawn team.
		Utility utilScript = MasterUtils.GetUtilScript (spawnTypeUtil);
		if (utilScript == null) {
			utilScript = MasterUtils.GetUtilScript (spawnTypeUtil);
		}
		if (utilScript != null) {
			itemUtilType.gameObject.AddComponent<UITooltipHover> ().text = utilScript.GetTitle ();
			GameObject utilHud = utilScript.GetIcon ();
			if (utilHud != null) {
				itemUtilType.AddContent (utilHud);
				utilHud.transform.localPosition = new Vector3 (5f, -1.2f, -0.8f);
				utilHud.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
				utilHud.transform.localRotation = Trans.QuatEul (-90f, 0f, 0f);
				utilHud.SendMessage ("SetTeam", spawnTeamID, SendMessageOptions.DontRequireReceiver);
			}
		}

		// Team
		SubTeam teamer = MasterPlayers.GetTeam (spawnTeamID);

		UIMenuItem itemTeam = menuFrame.CreateMenuItem (0);
		itemTeam.gridWidth = 70 * scaleGrid;
		itemTeam.gridX = menuFrame.GetExtentX ();
		itemTeam.textAnchor = TextAnchor.MiddleLeft;
		itemTeam.gameObject.AddComponent<UITooltipHover> ().text = "Team";
		// Without a team the label is plain, for example "T -2"; with one, the ID is wrapped in
		// parentheses coloured with the team colour through rich-text tags.
		string cText = "T " + spawnTeamID;
		if(teamer != null){
			cText = "T <color=#" + MaterialHelper.ColorToHex (teamer.GetColor()) + ">(</color>" + spawnTeamID + "<color=#" + MaterialHelper.ColorToHex (teamer.GetColor()) + ">)</color>";
		}
		itemTeam.SetText (cText);
		itemTeam.callbackPress = delegate (object inc_str) {
			// Every team is listed, not only joinable ones, and the picked ID is written straight
			// to spawnTeamID.
			MenuTeam.OpenSelect(delegate (int inc_team_id) {
				spawnTeamID = inc_team_id;
			}, spawnTeamID, false);
		};

		UIMenuItem itemPosArrowX = menuFrame.CreateMenuItem (0);
		itemPosArrowX.textAnchor = TextAnchor.MiddleLeft;
		itemPosArrowX.gridWidth = 74 * scaleGrid;
		itemPosArrowX.gridX = menuFrame.GetExtentX ();
		itemPosArrowX.textAnchor = TextAnchor.MiddleLeft;
		itemPosArrowX.gameObject.AddComponent<UITooltipHover> ().text = "X Coord";
		UITextInput gotInputX = itemPosArrowX.gameObject.AddComponent<UITextInput>();
		gotInputX.maxChars = 10;
		// The X, Z and angle fields share characterMode 3 and a 10-character limit; each edit is
		// parsed with MaterialHelper.ParseFloat into its static.
		gotInputX.characterMode = 3;
		// Shows at most one decimal: 12.34 appears as 12.3 and 5 as 5.
		gotInputX.SetText (string.Format("{0:0.#}",spawnPosX));
		gotInputX.callbackInput = delegate (string inc_string) {
			spawnPosX = MaterialHelper.ParseFloat(inc_string);
		};

		UIMenuItem itemPosArrowZ = menuFrame.CreateMenuItem (0);
		itemPosArrowZ.textAnchor = TextAnchor.MiddleLeft;
		itemPosArrowZ.gridWidth = 74 * scaleGrid;
		itemPosArrowZ.gridX = menuFrame.GetExtentX ();
		itemPosArrowZ.textAnchor = TextAnchor.MiddleLeft;
		// This field edits spawnPosZ, the Z of the spawn point.
		itemPosArrowZ.gameObject.AddComponent<UITooltipHover> ().text = "Y Coord";
		UITextInput gotInputZ = itemPosArrowZ.gameObject.AddComponent<UITextInput>();
		gotInputZ.maxChars = 10;
		gotInputZ.characterMode = 3;
		gotInputZ.SetText (string.Format("{0:0.#}",spawnPosZ));
		gotInputZ.callbackInput = delegate (string inc_string) {
			spawnPosZ = MaterialHelper.ParseFloat(inc_string);
		};

		UIMenuItem itemPosArrowR = menuFrame.CreateMenuItem (0);
		itemPosArrowR.textAnchor = TextAnchor.MiddleLeft;
		itemPosArrowR.gridWidth = 56 * scaleGrid;
		itemPosArrowR.gridX = menuFrame.GetExtentX ();
		itemPosArrowR.textAnchor = TextAnchor.MiddleLeft;
		itemPosArrowR.gameObject.AddComponent<UITooltipHover> ().text = "Angle";
		UITextInput gotInputR = itemPosArrowR.gameObject.AddComponent<UITextInput>();
		gotInputR.maxChars = 10;
		gotInputR.characterMode = 3;
		// The angle is normalised with ClampAngle and shown as a whole number.
		gotInputR.SetText (string.Format("{0:0.}",Trans.ClampAngle(spawnRot)));
		gotInputR.callbackInput = delegate (string inc_string) {
			spawnRot = MaterialHelper.ParseFloat(inc_string);
		};

		// Parameter editor
		UIMenuItem itemParam = menuFrame.CreateMenuItem (0);
		itemParam.textAnchor = TextAnchor.MiddleLeft;
		itemParam.gridWidth = 144 * scaleGrid;
		itemParam.gridX = menuFrame.GetExtentX ();
		itemParam.textAnchor = TextAnchor.MiddleLeft;
		itemParam.textOverflow = 2;
		itemParam.gameObject.AddComponent<UITooltipHover> ().text = "Parameters";
		UITextInput gotInput = itemParam.gameObject.AddComponent<UITextInput>();
		// Parameter text may be up to 2048 characters and is stored exactly as typed.
		gotInput.maxChars = 2048;
		gotInput.SetText (spawnParam);
		gotInput.callbackInput = delegate (string inc_string) {
			spawnParam = inc_string;
		};

		// aim point
		UIMenuItem itemAim = menuFrame.CreateMenuItem (0);
		itemAim.gridWidth = 36 * scaleGrid;
		itemAim.gridX = menuFrame.GetExtentX ();
		itemAim.textAnchor = TextAnchor.MiddleLeft;
		itemAim.SetText ("");
		itemAim.callbackPress = delegate (object inc_ob) {
			MenuSpawn.SpawnUtilAimer();
		};
		itemAim.gameObject.AddComponent<UITooltipHover> ().text = "Spawn at Aim ("+MasterSettings.GetNiceKeystroke(cInput.GetText ("Interact"))+")";
		// The aim button's icon comes from MasterUI and is tinted for the spawn team like the type
		// icons.
		GameObject aimIcon = MasterUI.GetIcon ("cursor_aim");
		itemAim.AddContent (aimIcon);
		aimIcon.transform.localPosition = new Vector3 (1.9f, -1.2f, -0.8f);
		aimIcon.transform.localScale = new Vector3 (1.6f, 1.6f, 1.6f);
		aimIcon.transform.localRotation = Trans.QuatEul (-90f, 0f, 0f);
		aimIcon.SendMessage ("SetTeam", spawnTeamID, SendMessageOptions.DontRequireReceiver);

		// Captures this frame's three input fields; it normalises spawnRot before writing it back,
		// so the angle the next spawn uses matches what the field shows.
		MenuSpawn.refreshPos = delegate(GameObject inc_ob) {
			gotInputX.SetText (string.Format("{0:0.#}",spawnPosX));

			gotInputZ.SetText (string.Format("{0:0.#}",spawnPosZ));

			spawnRot = Trans.ClampAngle (spawnRot);

			gotInputR.SetText (string.Format("{0:0.}",spawnRot));
		};
		return menuFrame;
	}
	/// <summary>
	/// Copies the aim cursor's X and Z, takes its yaw only when cursorAim is above 0, and takes a
	/// unit ID only when aiming at an object with a Unit, resetting spawnUnitID to -1 otherwise;
	/// then it spawns.
	/// </summary>
	public static void SpawnUtilAimer(){
		// update coords
		spawnPosX = MasterUI.cursorAimTrans.position.x;
		spawnPosZ = MasterUI.cursorAimTrans.position.z;
		if (MasterUI.cursorAim > 0) {
			spawnRot = MasterUI.cursorAimTrans.eulerAngles.y;
		}
		spawnUnitID = -1;
		if (MasterUI.cursorAim == (int)MasterUI.CursorType.UNIT) {
			if (MasterUI.cursorAimTarget != null) {
				Unit gotUnit = MasterUI.cursorAimTarget.GetComponent<Unit> ();
				if (gotUnit) {
					spawnUnitID = gotUnit.GetID ();
				}
			}
		}
		SpawnUtil ();
	}
	/// <summary>
	/// Resolves -2 team and player IDs from the unit in spawnUnitID, and any still at -2 become -1.
	/// Example: team -2 and player 4 with a unit on team 2 give team 2 and player 4; if GetUnit
	/// finds no unit, team becomes -1.
	/// </summary>
	public static void SpawnUtil(){
		int pid = spawnPlayerID;
		int tid = spawnTeamID;

		// if either are unspecified, get it from spawned unit
		// if the unit is unspecified, they will be specifying this anyhow, so whatever
		if (tid == -2 || pid == -2) {
			Unit gotUnit = MasterUnits.GetUnit (spawnUnitID);
			if (gotUnit) {
				if (tid == -2) {
					tid = gotUnit.GetTeamID ();
				}
				if (pid == -2) {
					pid = gotUnit.GetPlayerID ();
				}
			}
		}
		// if either are STILL unspecified (because the spawned unit is -1), use global id
		if (tid == -2) {
			tid = -1;
		}
		if (pid == -2) {
			pid = -1;
		}
		// Spawns on the current frame number at height 10, then refreshes the fields so aimed
		// coordinates appear in them.
		MasterUtils.CreateUtil (MasterTime.frameNo, MasterUtils.GetTypeID (spawnTypeUtil), tid, pid, spawnUnitID, new Vector3 (spawnPosX, 10f, spawnPosZ), spawnRot, Vector3.zero, spawnParam);
		MenuSpawn.refreshPos (null);
	}
	/// <summary>
	/// Ignores commands under 10 characters and drops the first 7, so the remaining pack always has
	/// at least 3 characters and reading its first one stays in range. A pack starting with { is
	/// read as JSON; anything else becomes the parameter of a util_pickup.
	/// </summary>
	public static void SetParamsConsole(string inc_command){
		if (inc_command.Length < 10) {
			return;
		}
		string thePack = inc_command.Substring (7, inc_command.Length - 7);
		if (thePack [0] == '{') {
			// expected json object, unpack to dic
			if (thePack.Length < 4) {
				return;
			}
			Dictionary<string, object> gotPack = MasterConnect.JsonToDict(thePack);
			if(gotPack == null){
				return;
			}
			// Only keys present in the object overwrite settings; Team and Unit values are unboxed
			// straight to int.
			if(gotPack.ContainsKey("Util")){
				spawnTypeUtil = (string)gotPack["Util"];
			}
			if(gotPack.ContainsKey("Team")){
				spawnTeamID = (int)gotPack["Team"];
			}
			if(gotPack.ContainsKey("Unit")){
				spawnUnitID = (int)gotPack["Unit"];
			}
			if(gotPack.ContainsKey("Param")){
				// A nested object is turned back into a JSON string, so spawnParam always holds
				// text.
				if(gotPack["Param"] is Dictionary<string,object>){
					// it's a dictionary, convert to json string
					spawnParam = MasterConnect.DictToJson((Dictionary<string,object>)gotPack["Param"]);
				}else{
					spawnParam = gotPack["Param"].ToString();
				}

			}
		} else {
			// not a json object, so use the whole pack as the parameter of a pickup
			spawnTypeUtil = "util_pickup";
			// For example a pack of abc gives type util_pickup with parameter abc.
			spawnParam = thePack;
		}
	}
}
