/*
 * A static registry of team and player rows, kept in one ordered list plus two dictionaries keyed
 * by ID. Awake stores the instance whose transform becomes the parent of new rows, so it must run
 * before AddPlayer or AddTeam. A row is placed by inserting it into listItems at a computed index,
 * after which RefreshPositions renumbers every row from its index. CleanupList drops entries whose
 * objects have been destroyed and runs first in most operations.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPlayerList : MonoBehaviour
{
	public static List<UIPlayerListItem> listItems = new List<UIPlayerListItem>();
	public static Dictionary<int, UIPlayerListItem> players = new Dictionary<int, UIPlayerListItem>();
	public static Dictionary<int, UIPlayerListItem> teams = new Dictionary<int, UIPlayerListItem>();
	
	private static UIPlayerList thisScript;
	
	void Awake()
	{
		thisScript = this;
	}
	
	// Use this for initialization
	void Start ()
	{
		ClearList();
	}
	
	public static void AddPlayer(SubPlayer inc_player)
	{
		CleanupList();
		
		// Any existing row for this ID is removed first, so re-adding replaces the row. A hidden
		// player therefore just loses its row.
		RemovePlayer(inc_player.playerID);
		
		if(inc_player.hidden > 0) {return;}
		
		GameObject ob = new GameObject("listplayer" + inc_player.playerID);
		ob.Localize(thisScript.transform);
		
		players[inc_player.playerID] = ob.AddComponent<UIPlayerListItem>();
		
		players[inc_player.playerID].SetPlayer(inc_player);
		
		int pos = listItems.Count;
		
		// A player goes after its team's row plus the players already counted for that team. With
		// the team row at 3 and 2 players, pos is 5. Without a team row, the player goes at the
		// end.
		if(teams.ContainsKey(inc_player.teamID) && MasterPlayers.GetTeam(inc_player.teamID) != null)
			pos = teams[inc_player.teamID].pos + MasterPlayers.GetTeam(inc_player.teamID).GetPlayerCount();
			
		players[inc_player.playerID].pos = pos;
		listItems.Insert(pos, players[inc_player.playerID]);
		
		RefreshPositions();
	}
	public static void AddTeam(SubTeam inc_team)
	{
		CleanupList();
		
		RemoveTeam(inc_team.teamID);
		
		// A team whose IsJoinable is negative is removed and not re-added.
		if(inc_team.IsJoinable() < 0) {return;}
		
		GameObject ob = new GameObject("listteam" + inc_team.teamID);
		ob.Localize(thisScript.transform);
		
		teams[inc_team.teamID] = ob.AddComponent<UIPlayerListItem>();
		
		teams[inc_team.teamID].SetTeam(inc_team);
		
		int pos = 0;
		
		// The new team is placed after the furthest-down team row with a lower ID,
		// skipping past that team's players.
		foreach(KeyValuePair<int, UIPlayerListItem> item in teams)
		{
			// With team 1 at 0 holding 2 players and team 2 at 3 holding 1 player, adding team 5
			// gives pos 3, then 5. The pos <= check makes the result the same in either iteration
			// order.
			if(item.Key < inc_team.teamID && pos <= item.Value.pos)
			{
				pos = item.Value.pos + 1;
				if(MasterPlayers.GetTeam(item.Key) != null)
				{
					pos += MasterPlayers.GetTeam(item.Key).GetPlayerCount();
				}
			}
		}

		teams[inc_team.teamID].pos = pos;
		listItems.Insert(pos, teams[inc_team.teamID]);
		
		RefreshPositions();
	}
	public static void RemovePlayer(int inc_player_id)
	{
		if(players.ContainsKey(inc_player_id))
		{
			// A destroyed row only loses its dictionary entry, because there is no object to
			// remove.
			if(players[inc_player_id] != null)
			{
				listItems.Remove(players[inc_player_id]);
				Object.Destroy(players[inc_player_id].gameObject);
			}
			players.Remove(inc_player_id);
			RefreshPositions();
		}
	}
	public static void RemoveTeam(int inc_team_id)
	{
		if(teams.ContainsKey(inc_team_id))
		{
			if(teams[inc_team_id] != null)
			{
				listItems.Remove(teams[inc_team_id]);
				Object.Destroy(teams[inc_team_id].gameObject);
			}
			teams.Remove(inc_team_id);
			RefreshPositions();
		}
	}
	
	public static void RefreshPositions()
	{
		CleanupList();
		
		int i = -1;
		
		foreach(UIPlayerListItem item in listItems)
		{
			i += 1;
			item.pos = i;
			item.RefreshPosition();
		}
	}
	
	public static void ShiftListAt(int incPos)
	{
		CleanupList();
		foreach(KeyValuePair<int, UIPlayerListItem> item in players)
		{
			if(incPos > 0 && incPos <= item.Value.pos)
			{
				item.Value.SetPosition(item.Value.pos + 1);
			}
			else if(incPos < 0 && item.Value.pos > Mathf.Abs(incPos))
			{
				item.Value.SetPosition(item.Value.pos - 1);
			}
		}
		foreach(KeyValuePair<int, UIPlayerListItem> item in teams)
		{
			if(incPos > 0 && incPos <= item.Value.pos)
			{
				item.Value.SetPosition(item.Value.pos + 1);
			}
			else if(incPos < 0 && item.Value.pos > Mathf.Abs(incPos))
			{
				item.Value.SetPosition(item.Value.pos - 1);
			}
		}
	}
	
	public static void CleanupList()
	{
		// Keys are collected first because a dictionary cannot be changed while it is being
		// enumerated. Unity's null check also catches destroyed components.
		List<int> remList = new List<int>();
		foreach(KeyValuePair<int, UIPlayerListItem> item in players)
		{
			if(item.Value == null) {remList.Add(item.Key);}
		}
		foreach(int id in remList) {players.Remove(id);}
		
		remList = new List<int>();
		foreach(KeyValuePair<int, UIPlayerListItem> item in teams)
		{
			if(item.Value == null) {remList.Add(item.Key);}
		}
		foreach(int id in remList) {teams.Remove(id);}
		
		remList = new List<int>();
		int i = -1;
		foreach(UIPlayerListItem item in listItems)
		{
			i += 1;
			if(item == null) {remList.Add(i);}
		}
		// Indices are removed from highest to lowest so earlier removals do not shift the later
		// ones.
		remList.Reverse();
		foreach(int id in remList) {listItems.RemoveAt(id);}
	}
	
	public static void ClearList()
	{
		foreach(UIPlayerListItem item in listItems)
		{
			if(item == null) {continue;}
			Object.Destroy(item.gameObject);
		}
		foreach(KeyValuePair<int, UIPlayerListItem> item in players)
		{
			if(item.Value == null) {continue;}
			Object.Destroy(item.Value);
		}
		foreach(KeyValuePair<int, UIPlayerListItem> item in teams)
		{
			if(item.Value == null) {continue;}
			Object.Destroy(item.Value);
		}
		
		// The collections are replaced with new ones rather than cleared.
		listItems = new List<UIPlayerListItem>();
		
		players = new Dictionary<int, UIPlayerListItem>();
		teams = new Dictionary<int, UIPlayerListItem>();
	}
}
