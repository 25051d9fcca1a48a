/*
 * Builds the server browser and the join-by-IP menu from UIMenuFrame items, and routes every
 * choice to MasterConnect. Open closes any previous browser frame, builds a new one and attaches a
 * MenuServers component to it, whose Update polls MasterLogin.CheckServerList while that frame's
 * object is active. Each listed server comes from MasterLogin.serverList and is labelled by
 * GetListingText. Refresh rebuilds the browser only when it is visible, and enabling the frame
 * again also rebuilds it. The IP and port typed in OpenJoinIP live in static fields, so they
 * survive closing and reopening the menu.
 */
using UnityEngine;
using System.Collections;										//Coroutines
using Hashtable = System.Collections.Hashtable;
using System.Collections.Generic;  								//KeyValuePair

public class MenuServers : MonoBehaviour
{	
	public static Color color = new Color(0.4f,0.4f,1f,1);
	public static UIMenuFrame menuFrame;
	public static UIMenuFrame menuFrameJoinIP;
	public static MenuServers menuServers;
	public static string joinIP = "127.0.0.1";
	public static string joinPort = "25001";

	void Start()
	{
	}
	
	void Update()
	{
		// Runs every frame on the component attached in Open, so the server list check only
		// happens while a browser frame exists and is active.
		MasterLogin.CheckServerList();
	}
	
	public static void OpenJoinIP()
	{
		//Close last menu
		if( menuFrameJoinIP != null)
		{
			menuFrameJoinIP.Close();
		}
		
		menuFrameJoinIP = UIMenuFrame.CreateFrame("MenuServersJoinIP",1); 
		
		//Title
		UIMenuItem item = menuFrameJoinIP.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		item.SetSelected(-2);
		item.createBg = 0;
		item.SetText("Join By IP Menu");
		item.SetTextColor(color);
		menuFrameJoinIP.AddItemBottom(item);
		
		UIMenuItem UIAlias = menuFrameJoinIP.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		UITextInput input = UIAlias.gameObject.AddComponent<UITextInput>();
		input.placeholder = "Enter IP Address";
		input.SetText(joinIP);
		DelegateString inputString = delegate(string inc_string) 
		{
			joinIP = inc_string;
		};
		input.callbackInput = inputString;
		
		UIMenuItem UIPort = menuFrameJoinIP.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		UITextInput input2 = UIPort.gameObject.AddComponent<UITextInput>();
		input2.placeholder = "Port Number (25001)";
		input2.SetText(joinPort);
		DelegateString inputString2 = delegate(string inc_string) 
		{
			joinPort = inc_string;
		};
		input2.callbackInput = inputString2;
		
		//Connect
		UIMenuItem songItem = menuFrameJoinIP.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		songItem.callbackPress = delegate(System.Object inc_str) 
		{
			//Connect
			if(joinPort == string.Empty)
			{
				// An empty port falls back to 25001 and is written back to joinPort, so reopening
				// this menu shows 25001 in the port field.
				joinPort = "25001";
			}
			MasterConnect.ConnectToIP(joinIP,joinPort);
		};
		songItem.SetText("Connect");
		songItem.SetTextColor(color);
		
		//Close Button
		UIMenuItem itemClose = menuFrameJoinIP.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		itemClose.SetText("Close Menu");
		itemClose.callbackPress = delegate(System.Object inc_str) 
		{
			menuFrameJoinIP.Close();
		};
		itemClose.SetTextColor(MenuMain.colorClose);
		menuFrameJoinIP.AddItemBottom(itemClose);
		
	}
	
	public static void Refresh()
	{
		if(menuFrame != null && menuFrame.gameObject.active)
		{
			Open();
		}		
	}
	
	public static void Open()
	{
		//Close last menu
		if( menuFrame != null)
		{
			menuFrame.Close();
		}
		
		menuFrame = UIMenuFrame.CreateFrame("MenuServers",1); 
		menuFrame.callbackEnable = delegate(GameObject inc_ob) 
		{
			Open();
		};
		
		menuFrame.gridHeight += 4f;
		
		menuServers = menuFrame.gameObject.AddComponent<MenuServers>();
		
		//Title
		UIMenuItem item = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		item.SetSelected(-2);
		item.createBg = 0;
		item.SetText("Join Servers Menu");
		item.SetTextColor(color);
		menuFrame.AddItemBottom(item);

		//Server Entries
		int showMax = 12;
		int ind = 0;
		foreach (KeyValuePair<string,object> DictEntry in MasterLogin.serverList)
		{ 
			ind += 1;
			// Each entry's value must be a Dictionary<string,object>, or the cast throws. Because
			// listingData is declared inside the loop, each button's delegate captures its own
			// listing.
			Dictionary<string,object> listingData = (Dictionary<string,object>)DictEntry.Value;
			if(showMax < ind)
			{
				break;
			}
			UIMenuItem itemButton = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);		
			itemButton.callbackPress = delegate(System.Object inc_str) {
				MasterConnect.ConnectToListing(listingData);
			};
			itemButton.gridHeight = 1.5f;
			menuFrame.AddItemBottom(itemButton);
			//Button Text
			itemButton.SetText(GetListingText(listingData));

		}

		
		//Join Button
		UIMenuItem itemButtonJoin = menuFrame.CreateMenuItem((int)UIMenuItem.Type.BUTTON);
		itemButtonJoin.callbackPress = delegate(System.Object inc_str) 
		{
			OpenJoinIP();
		};
		itemButtonJoin.SetText("Join by IP");
		
		
		//Close Button
		UIMenuItem itemClose = menuFrame.CreateMenuItem((int)UIMenuItem.Type.TEXT);
		itemClose.SetText("Close Menu");
		itemClose.callbackPress = delegate(System.Object inc_str) 
		{
			menuFrame.Close();
		};
		itemClose.SetTextColor(MenuMain.colorClose);
		menuFrame.AddItemBottom(itemClose);
		
	}
	
	
	/// <summary>
	/// Joins the title, a newline, the zone title in its colour when DataZones finds the zone, the
	/// player count, and a separate Official line when off parses above zero. The title, zone, off
	/// and plays keys must all exist, or the dictionary indexer throws.
	/// </summary>
	public static string GetListingText(Dictionary<string,object> listingData)
	{
		string strOff = string.Empty;
		
		string strRet = listingData["title"].ToString() + "\n";
		
		//Zone
		SubZone zoneData = DataZones.GetSubZone(listingData["zone"].ToString());
		if(zoneData != null)
		{
			strRet += "<color=#bbb>Zone:</color> <color=#"+MaterialHelper.ColorToHex(zoneData.color)+">"+zoneData.title+"</color> ";
		}
		
		if(Trans.ParseInt(listingData["off"]) > 0)
		{
			strOff = "\n<color=#bbb>*</color>Official<color=#bbb>*</color>";
		}
		
		strRet += "<color=#bbb> Players:</color> "+listingData["plays"]+strOff;
		
		return strRet;
	}
	
	
}
