/*
 * Builds the settings menu: an alias input, buttons that open the controls and graphics submenus,
 * and Save and Cancel on one row. The alias being edited lives in the static aliasText. Open seeds
 * it from the Steam name when MasterLogin reports a Steam login, and otherwise from the stored
 * alias. Only Save commits it, through SaveMenu. Cancel just closes the frame, and the next Open
 * overwrites any unsaved edit.
 */
using UnityEngine;
using System.Collections;										//Coroutines
using Hashtable = System.Collections.Hashtable;
using System.Collections.Generic;  								//KeyValuePair

public class MenuSettings : MonoBehaviour
{	
	public static Color color = new Color(0.8f,0.99f,0.8f,1);
	public static UIMenuFrame menuFrame;
	public static UIMenuFrame menuFrameControls;
	public static MenuSettings thisScript;
	public static string aliasText = string.Empty;

	void Start()
	{

	}
	
	void Update()
	{

	}

	/// <summary>
	/// Applies the alias first, then calls UploadSettings; the Save button is its only caller here.
	/// </summary>
	public static void SaveMenu()
	{
		MasterSettings.SetPlayerAlias(aliasText);
		MasterSettings.UploadSettings();
	}


	
	public static void Open()
	{
		//Close last menu
		if( menuFrame != null)
		{
			menuFrame.Close();
		}
		
		menuFrame = UIMenuFrame.CreateFrame("MenuSettings",1); 
		thisScript = menuFrame.gameObject.AddComponent<MenuSettings>();
		menuFrame.gridWidth = 380;

		//Title
		UIMenuItem item = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		item.SetSelected(-2);
		item.createBg = 0;
		item.SetTextColor(new Color(0.8f,0.99f,0.8f,1));
		item.gridHeight = 1.0f;
		item.SetText("Settings Menu");
		menuFrame.AddItemBottom(item);
		
		//Alias Text
		UIMenuItem UIAliasText = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		UIAliasText.SetSelected(-2);
		UIAliasText.createBg = 0;
		UIAliasText.gridWidth = 0.38f;
		UIAliasText.SetTextAnchor(TextAnchor.MiddleLeft);
		UIAliasText.SetText("<color=#bbbbbb>Player Alias:</color>");
		menuFrame.AddItemBottom(UIAliasText);
		//Input Alias
		UIMenuItem UIAlias = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		//Steam check
		if(MasterLogin.IsLoggedInSteam())
		{
			aliasText = MasterSettings.SanitizeAlias( MasterLogin.GetSteamName() );
		}
		else
		{
			aliasText = MasterSettings.GetAlias();
		}
		// Takes its row from GetMaxY instead of AddItemBottom. An x of 0.38 and a width of 0.62
		// fill the rest of the row beside the 0.38-wide label.
		UIAlias.gridY = menuFrame.GetMaxY();
		UIAlias.gridX = 0.38f;
		UIAlias.gridWidth = 0.62f;
		UITextInput inputAlias = UIAlias.gameObject.AddComponent<UITextInput>();
		inputAlias.placeholder = "<color=#cc1111>Enter Alias</color>";
		UIAlias.SetTextAnchor(TextAnchor.MiddleLeft);
		inputAlias.SetText(aliasText);
		inputAlias.callbackInput = delegate(string inc_string) 
		{
			// Every typed value passes through SanitizeAlias before it is kept, so SaveMenu sends
			// the sanitized form.
			aliasText = MasterSettings.SanitizeAlias(inc_string);
		};
		
		//Controls
		UIMenuItem UIControls = menuFrame.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		UIControls.callbackPress = delegate(System.Object inc_str) 
		{
			MenuControls.Open();
		};
		UIControls.SetText("Controls");
		UIControls.SetTextColor(color);

		
		//Graphics
		UIMenuItem UIGraphics = menuFrame.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		UIGraphics.callbackPress = delegate(System.Object inc_str) 
		{
			MenuSettingsGraphics.Open();
		};
		UIGraphics.SetText("Graphics");
		UIGraphics.SetTextColor(color);

		//Save
		UIMenuItem itemSave = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		itemSave.callbackPress = delegate(System.Object inc_str)
		{
			SaveMenu();
			menuFrame.Close();
		};
		itemSave.gridWidth = 0.5f;
		itemSave.SetText("Save");		
		menuFrame.AddItemBottom(itemSave);

		//Close
		UIMenuItem itemClose = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		itemClose.callbackPress = delegate(System.Object inc_str) 
			{
				menuFrame.Close();
			};
		// Copies Save's row and takes the right half (x 0.5, width 0.5) beside Save's left half.
		// It is attached with SetMenuFrame rather than added at the bottom.
		itemClose.gridY = itemSave.gridY;
		itemClose.gridX = 0.5f;
		itemClose.gridWidth = 0.5f;
		itemClose.SetText("Cancel");
		itemClose.SetTextColor(new Color(0.62f,0.62f,0.62f,1));
		itemClose.SetMenuFrame(menuFrame);

	}
	
	
}
