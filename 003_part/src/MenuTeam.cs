/*
 * Builds team menus on UIMenuFrame: OpenSelect lists teams as buttons and hands the picked team ID
 * to a caller-supplied delegate, and Open, OpenJoin and MenuSpawn reuse it with different
 * delegates and titles. Open leads from the list into OpenTeam, a detail frame with an optional
 * join request and a player roster, while OpenJoin sends a join request directly. Toggle closes
 * every open frame if any exist, otherwise it opens the join list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuTeam : MonoBehaviour {


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	public static void Toggle(){
		if (UIMenuFrame.openFrames.Count > 0) {
			UIMenuFrame.CloseFrames ();
		} else {
			OpenJoin ();
		}
	}
	public static void Open(){
		UIMenuFrame theFrame = MenuTeam.OpenSelect (
			delegate(int inc_selected_team){
			MenuTeam.OpenTeam (MasterPlayers.GetTeam(inc_selected_team));
			}, MasterPlayers.GetMyTeamID ());
		// OpenSelect stores its title item under itemsDict "title", which is how callers relabel
		// the list.
		theFrame.itemsDict ["title"].SetText ("Teams:");
	}
	public static void OpenJoin(){
		UIMenuFrame theFrame = MenuTeam.OpenSelect (
			delegate(int inc_selected_team){
				UIMenuFrame.CloseFrames();
				// The join picker closes all frames before requesting that the local player join
				// the chosen team.
				MasterPlayers.RequestJoin(MasterPlayers.GetMyID(), inc_selected_team, string.Empty);
			}, MasterPlayers.GetMyTeamID ());
		theFrame.itemsDict ["title"].SetText ("Join Team:");
	}
	/// <summary>
	/// hiddenTeams true lists only joinable teams; false lists every team in sorted order. The team
	/// whose ID equals current_id gets a leading star, a selected state and a tinted background.
	/// </summary>
	public static UIMenuFrame OpenSelect(DelegateInt inc_int_del, int current_id = -2, bool hiddenTeams = true){
		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame ("MenuTeams", 1);

		SubTeam myTeam = MasterPlayers.GetTeam (MasterPlayers.GetMyTeamID());

		// title
		UIMenuItem titleItem = menuFrame.CreateMenuItem (0);
		titleItem.SetSelected (-2);
		titleItem.createBg = 0;
		titleItem.gridHeight = 1f;
		titleItem.SetText ("Select Team");
		titleItem.SetTextColor (new Color (0.9f, 0.9f, 0.9f, 1f));
		menuFrame.AddItemBottom (titleItem);
		menuFrame.itemsDict ["title"] = titleItem;

		List<SubTeam> thelist;
		if(hiddenTeams){
			thelist = MasterPlayers.GetTeamsJoinable ();
		}else{
			thelist = MasterPlayers.GetTeamsSorted ();
		}
		foreach(SubTeam subTeam in thelist){
			UIMenuItem subItem = menuFrame.CreateMenuItem (0);
			string TeamText = subTeam.GetName() + " : " + subTeam.GetPlayerCount ();
			// Copied to a local so each button's closure passes its own team ID.
			int localTID = subTeam.GetID();
			subItem.callbackPress = delegate(object inc_obj) {
				inc_int_del(localTID);
				menuFrame.Close();
			};
			if(subTeam.GetID() == current_id){
				// Blends 60% from the team colour toward translucent grey for the current team;
				// the other background state blends 86% of the way, so little of the team colour
				// remains.
				subItem.bgColors[0] = Color.Lerp( subTeam.GetColor() ,new Color(0.3f, 0.3f, 0.3f, 0.33f), 0.6f);
				subItem.SetSelected(1);
				TeamText = "*"+TeamText;
			}
			subItem.SetText(TeamText);
			subItem.SetTextColor (subTeam.GetColor ());
			subItem.bgColors[1] = Color.Lerp( subTeam.GetColor() ,new Color(0.3f, 0.3f, 0.3f, 0.33f), 0.86f);
			menuFrame.AddItemBottom (subItem);
		}

		UIMenuItem subItemClose = menuFrame.CreateMenuItem (0);
		subItemClose.SetText("Close Menu");
		subItemClose.callbackPress = delegate(object inc_obj) {
			menuFrame.Close();
		};
		subItemClose.SetTextColor (new Color (0.66f, 0.66f, 0.66f, 1f));
		menuFrame.AddItemBottom (subItemClose);

		return menuFrame;
	}
	public static void OpenTeam(SubTeam inc_team){
		// The frame name includes the team ID, and its background is tinted 18% toward the team
		// colour.
		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame ("MenuTeam"+inc_team.teamID, 1);
		menuFrame.SetBgColor (Color.Lerp (menuFrame.bgColor, inc_team.GetColor (), 0.18f));

		// title
		UIMenuItem titleTitleItem = menuFrame.CreateMenuItem (0);
		titleTitleItem.SetSelected (-2);
		titleTitleItem.createBg = 0;
		titleTitleItem.gridHeight = 0.5f;
		if(inc_team.teamID == MasterPlayers.GetMyTeamID()){
			titleTitleItem.SetText ("(JOINED) Team:");
		}else{
			titleTitleItem.SetText ("Team:");
		}
		titleTitleItem.SetTextColor(inc_team.GetColor());
		menuFrame.AddItemBottom (titleTitleItem);

		UIMenuItem titleItem = menuFrame.CreateMenuItem (0);
		titleItem.SetSelected (-2);
		titleItem.createBg = 0;
		titleItem.gridHeight = 1f;
		titleItem.SetText (inc_team.GetName () );
		menuFrame.AddItemBottom (titleItem);
		// A join button appears only for a team other than the local player's whose IsJoinable
		// returns 1; pressing it closes all frames and then sends a team request.
		if (MasterPlayers.GetMyTeamID () != inc_team.teamID) {
			if(inc_team.IsJoinable() == 1){
				UIMenuItem requestItem = menuFrame.CreateMenuItem (1);
				requestItem.SetText ("Join Team");
				requestItem.bgColors[1] = inc_team.GetColor();
				requestItem.callbackPress = delegate (object inc_objing) {
					UIMenuFrame.CloseFrames();
					MasterPlayers.MakeTeamRequest (inc_team.teamID);
				};
			}
		}

		UIMenuItem rosterItem = menuFrame.CreateMenuItem (1);
		rosterItem.SetText ("Player Roster <color=#bbbbbb>("+inc_team.GetPlayerCount()+")</color>");
		rosterItem.callbackPress = delegate(object inc_objing) {
			// The roster list is retitled with the team name in its colour above a Players line.
			UIMenuFrame theListFrame = MenuPlayer.OpenPlayerList(inc_team.GetPlayers ());
			theListFrame.itemsDict["title"].SetText("<color=#" + MaterialHelper.ColorToHex (inc_team.GetColor ()) + ">" + inc_team.GetName () + "</color>\nPlayers:");
		};

		UIMenuItem closeItem = menuFrame.CreateMenuItem (1);
		closeItem.SetText ("Close Menu");
		closeItem.callbackPress = delegate(object inc_obj) {
			menuFrame.Close();
		};
		closeItem.SetTextColor (MenuMain.colorClose);

	}
}
