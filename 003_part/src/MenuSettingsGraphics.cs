/*
 * Builds the graphics settings menu and commits it through SaveMenu. Each setting is kept as a
 * string in a static field: Open loads it, input callbacks and toggle buttons change it, and
 * SaveMenu writes all eight under their set_ keys before calling SaveSettings and LoadGraphics.
 * Fullscreen, anti-alias and debris start from stored settings. Resolution, UI scale and view
 * adjust distance start from live values read from MasterCamera and MasterUI. Cancel only closes
 * the frame, so unsaved edits stay in the fields until the next Open reloads them. setDebugPart
 * has no control in this menu; it is read and written back unchanged.
 */
using UnityEngine;
using System.Collections;										//Coroutines
using Hashtable = System.Collections.Hashtable;
using System.Collections.Generic;  								//KeyValuePair

public class MenuSettingsGraphics : MonoBehaviour
{	
	public static UIMenuFrame menuFrame;
	public static string setDebris;
	public static string setDebugPart;
	public static string setFullscreen;
	public static string setResX;
	public static string setResY;
	public static string setAntiAlias;
	public static string setUIScale;
	public static string setAdjustDist;
	
	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
	
	/// <summary>
	/// All values are stored before SaveSettings, and LoadGraphics runs last, after the new values
	/// are in place.
	/// </summary>
	public static void SaveMenu()
	{
		MasterSettings.SetSettingString("set_debris",setDebris);
		MasterSettings.SetSettingString("set_fullscreen",setFullscreen);
		MasterSettings.SetSettingString("set_resx",setResX);
		MasterSettings.SetSettingString("set_resy",setResY);
		MasterSettings.SetSettingString("set_debug_part",setDebugPart);
		MasterSettings.SetSettingString("set_anti_alias",setAntiAlias);
		MasterSettings.SetSettingString("set_ui_scale",setUIScale);
		MasterSettings.SetSettingString("set_adjust_dist",setAdjustDist);
		MasterSettings.SaveSettings();
		MasterSettings.LoadGraphics();
	}
	
	
	
	public static void Open()
	{
		//Close last menu
		if( menuFrame != null)
		{
			menuFrame.Close();
		}
		
		menuFrame = UIMenuFrame.CreateFrame("MenuSettingsGraphics",1); 
		menuFrame.gridWidth = 420;
		
		//Title
		UIMenuItem item = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		item.SetSelected(-2);
		item.createBg = 0;
		item.SetTextColor(MenuSettings.color);
		item.gridHeight = 1.0f;
		item.SetText("Graphics Settings");
		menuFrame.AddItemBottom(item);

		setFullscreen = MasterSettings.GetSettingString("set_fullscreen");
		// A missing fullscreen setting counts as 0, so the button starts on Windowed.
		if(setFullscreen == string.Empty)
		{setFullscreen = "0";}
		//FULLSCREEN

		UIMenuItem fullscreenItem = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		fullscreenItem.gridWidth = 0.5f;
		if(setFullscreen == "1")
		{
			fullscreenItem.SetText("Fullscreen");
		}
		else
		{
			fullscreenItem.SetText("Windowed");
		}
		fullscreenItem.AddToBottom();
			
		//RESOLUTION
		
		//SET RESOLUTION WIDTH
		UIMenuItem resYItem = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		resYItem.gridY = menuFrame.GetMaxY();
		resYItem.gridX = 0.5f;
		resYItem.gridWidth = 0.25f;
		// Formats the current pixel width with no fractional digits, so the field shows a whole
		// number.
		setResX = string.Format("{0:0.}",MasterCamera.GetPixelWidth());
		resYItem.gameObject.AddComponent<UITooltipHover>().text = "Resolution Width";
		UITextInput resXInput = resYItem.gameObject.AddComponent<UITextInput>();
		resXInput.characterMode = (int)UITextInput.CharacterMode.NUM;
		resXInput.placeholder = "<color=#cccccc>X default</color>";
		resXInput.SetText(setResX);
		// Keeps the raw typed text; nothing converts or checks it before SaveMenu stores it under
		// set_resx.
		resXInput.callbackInput = delegate(string inc_string) 
			{
				setResX = inc_string;
			};

		//SET RESOLUTION HEIGHT
		UIMenuItem resYItemH = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		resYItemH.gridY = menuFrame.GetMaxY();
		resYItemH.gridX = 0.75f;
		resYItemH.gridWidth = 0.25f;
		resYItemH.gameObject.AddComponent<UITooltipHover>().text = "Resolution Height";
		// Uses the same whole-number formatting as the width, taken from the current pixel height.
		setResY = string.Format("{0:0.}",MasterCamera.GetPixelHeight());
		UITextInput resYInput = resYItemH.gameObject.AddComponent<UITextInput>();
		resYInput.characterMode = (int)UITextInput.CharacterMode.NUM;
		resYInput.placeholder = "<color=#cccccc>Y default</color>";
		resYInput.SetText(setResY);
		resYInput.callbackInput = delegate(string inc_string) 
		{
			setResY = inc_string;
		};

		// This is wired only after both resolution inputs exist, because it rewrites them. Each
		// press flips setFullscreen between 0 and 1. If the newly chosen mode matches
		// Screen.fullScreen, the fields get the current Screen.width and Screen.height; otherwise
		// both are cleared. Example: running windowed at 1280 by 720 with setFullscreen 0, a press
		// selects 1, Screen.fullScreen is false, and both fields are emptied.
		fullscreenItem.callbackPress = delegate(System.Object inc_str) 
		{
			if(setFullscreen == "0")
			{
				setFullscreen = "1";
				fullscreenItem.SetText("Fullscreen");
				if(Screen.fullScreen)
				{
					resXInput.SetText(Screen.width.ToString());
					resYInput.SetText(Screen.height.ToString());
				}
				else
				{
					resYInput.SetText(string.Empty);
					resXInput.SetText(string.Empty);
				}
			}
			else
			{
				setFullscreen = "0";
				fullscreenItem.SetText("Windowed");
				if(!Screen.fullScreen)
				{
					resXInput.SetText(Screen.width.ToString());
					resYInput.SetText(Screen.height.ToString());
				}
				else
				{
					resYInput.SetText(string.Empty);
					resXInput.SetText(string.Empty);
				}
			}
		};
		
		//UI SCALE
		setUIScale = string.Format("{0:0.###}",MasterUI.GetUIScale());
		//Title
		UIMenuItem resUIScale = menuFrame.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		resUIScale.SetSelected(-2);
		resUIScale.createBg = 0;
		resUIScale.gridX = 0.0f;
		resUIScale.gridWidth = 0.25f;
		resUIScale.SetTextAnchor(TextAnchor.MiddleLeft);
		resUIScale.SetText("<color=#cccccc>UI Scale:</color>");
		UIMenuItem resYItemUI = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		resYItemUI.gridY = menuFrame.GetMaxY();
		resYItemUI.gridX = 0.25f;
		resYItemUI.gridWidth = 0.25f;
		UITextInput resYInputUI = resYItemUI.gameObject.AddComponent<UITextInput>();
		resYInputUI.characterMode = (int)UITextInput.CharacterMode.NUM;
		resYInputUI.placeholder = "<color=#cc1111>dpi default</color>";
		resYInputUI.SetText(setUIScale);
		resYInputUI.callbackInput = delegate(string inc_string) 
		{
			// Kept as text only; nothing is stored until Save.
			setUIScale = inc_string;
		};
		
		//Title
		UIMenuItem antiAliasText = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		antiAliasText.SetSelected(-2);
		antiAliasText.createBg = 0;
		antiAliasText.gridWidth = 0.25f;
		antiAliasText.gridX = 0.5f;
		// Placed at x 0.5 on the row from GetMaxY, next to the UI scale input, with the cycle
		// button at x 0.75.
		antiAliasText.gridY = menuFrame.GetMaxY();
		antiAliasText.SetTextAnchor(TextAnchor.MiddleLeft);
		antiAliasText.SetText("<color=#cccccc>Anti Alias:</color>");
		menuFrame.AddItem(antiAliasText);
		
		setAntiAlias = MasterSettings.GetSettingString("set_anti_alias");
		// A missing value counts as 0, which shows Disabled.
		if(setAntiAlias == string.Empty)
		{setAntiAlias = "0";}
		//ANTI ALIAS
		UIMenuItem antiAliasButItem = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		antiAliasButItem.gridY = menuFrame.GetMaxY();
		antiAliasButItem.gridX = 0.75f;
		antiAliasButItem.gridWidth = 0.25f;
		if(setAntiAlias == "0")
		{
			antiAliasButItem.SetText("Disabled");
		}
		else
		{
			antiAliasButItem.SetText(setAntiAlias+"x");
		}
		// Cycles 0, 2, 4, 8 and back to 0. Any other stored value, such as 16, shows as 16x on
		// open and resets to 0 on the next press.
		antiAliasButItem.callbackPress = delegate(System.Object inc_str) 
		{
			if(setAntiAlias == "0")
			{
				setAntiAlias = "2";
				antiAliasButItem.SetText("2x");
			}
			else
			if(setAntiAlias == "2")
			{
				setAntiAlias = "4";
				antiAliasButItem.SetText("4x");
			}
			else
			if(setAntiAlias == "4")
			{
				setAntiAlias = "8";
				antiAliasButItem.SetText("8x");
			}
			else
			{
				setAntiAlias = "0";
				antiAliasButItem.SetText("Disabled");
			}
			
		};


		//DEBRIS
		UIMenuItem debrisText = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		debrisText.SetSelected(-2);
		debrisText.createBg = 0;
		debrisText.gridWidth = 0.25f;
		debrisText.SetTextAnchor(TextAnchor.MiddleLeft);
		debrisText.SetText("<color=#cccccc>Debris:</color>");
		menuFrame.AddItemBottom(debrisText);
		
		setDebris = MasterSettings.GetSettingString("set_debris");
		setDebugPart = MasterSettings.GetSettingString("set_debug_part");
		UIMenuItem debrisButItem = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		debrisButItem.gridY = menuFrame.GetMaxY();
		debrisButItem.gridX = 0.25f;
		debrisButItem.gridWidth = 0.25f;
		debrisButItem.SetTooltip("Disabling debris effects will significantly increase performance.");
		// Only the exact string 0 means disabled, so an empty or missing debris setting shows
		// Enabled and the first press stores 0.
		if(setDebris == "0")
		{
			debrisButItem.SetText("Disabled");
		}
		else
		{
			debrisButItem.SetText("Enabled");
		}
		debrisButItem.callbackPress = delegate(System.Object inc_str) 
		{
			if(setDebris == "0")
			{
				setDebris = "1";
				debrisButItem.SetText("Enabled");
			}
			else
			{
				setDebris = "0";
				debrisButItem.SetText("Disabled");
			}
			
		};
		
		//VIEW ADJUST DIST
		setAdjustDist = string.Format("{0:0.#}",MasterCamera.adjustDistanceDefault);
		UIMenuItem adjyText = menuFrame.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		adjyText.SetSelected(-2);
		adjyText.createBg = 0;
		adjyText.gridX = 0.0f;
		adjyText.gridWidth = 0.25f;
		adjyText.SetTextAnchor(TextAnchor.MiddleLeft);
		adjyText.SetText("<color=#cccccc>View Adj. Distance:</color>");
		UIMenuItem adjyButItem = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		adjyButItem.gridY = menuFrame.GetMaxY();
		adjyButItem.gridX = 0.25f;
		adjyButItem.gridWidth = 0.25f;
		adjyButItem.SetTooltip("Default distance to shift camera in front of your sub.");
		UITextInput inputAdjustDist = adjyButItem.gameObject.AddComponent<UITextInput>();
		inputAdjustDist.characterMode = (int)UITextInput.CharacterMode.NUM;
		inputAdjustDist.placeholder = "<color=#111111>6</color>";
		inputAdjustDist.SetText(setAdjustDist);
		inputAdjustDist.callbackInput = delegate(string inc_string) 
		{
			setAdjustDist = inc_string;
		};

		
		//Save
		UIMenuItem itemSave = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		// Save writes and applies everything through SaveMenu before closing.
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
		// Shares Save's row and takes its right half. Closing here leaves the static fields edited
		// but unsaved.
		itemClose.gridY = itemSave.gridY;
		itemClose.gridX = 0.5f;
		itemClose.gridWidth = 0.5f;
		itemClose.SetText("Cancel");
		itemClose.SetTextColor(MenuMain.colorClose);
		itemClose.SetMenuFrame(menuFrame);
		
	}
	
	
	
}
