/*
 * Holds one team's name, id, colour, typed score table, unit ID list and join settings. Players
 * are not stored here; they are found by scanning the MasterPlayers tables for a matching teamID.
 * Scores are keyed by type string, and only "point" changes reach the UI list item. On the server,
 * crediting points also sends the new team total to the other peers.
 */
using UnityEngine;
using System.Collections.Generic;

public class SubTeam : MonoBehaviour {

	public string teamName;
	public int teamID;
	
	public Dictionary<string, float> scores = new Dictionary<string, float>();
	//score types: point/kill/death/...
	
	public Vector3 color;
	public List<int> units = new List<int>();
	
	public UIPlayerListItem uiPlayerListItem;
	
	public string password = string.Empty;
	public int allowJoin = 1;

	void Awake () {
		ClearScore();
	}

	public int PlayerCount () {
		return GetPlayerCount();
	}

	public int GetPlayerCount () {
		int count = 0;
		// Counts from playerTable, while GetPlayers scans player_dict.
		foreach (System.Collections.DictionaryEntry entry in MasterPlayers.playerTable) {
			SubPlayer refPlayer = (SubPlayer)entry.Value;
			if (refPlayer.teamID == teamID) {
				count++;
			}
		}
		return count;
	}
	
	public List<SubPlayer> GetPlayers () {
		
		List<SubPlayer> playersReturn = new List<SubPlayer>();
		
		foreach (KeyValuePair<int, SubPlayer> entry in MasterPlayers.player_dict) {
			if (entry.Value.teamID == teamID) {
				playersReturn.Add(entry.Value);
			}
		}
		return playersReturn;
	}
	
	public float GetScore (string incType="point") {

		// A score type never set reads as 0 rather than throwing.
		if (scores.ContainsKey (incType)) {
			return scores[incType];
		}
		return 0;
	}

	public void SetScore (string incType="", float incScore=0) {
		// The indexer adds the key or overwrites it.
		scores[incType] = incScore;
		
		//update teamlist item on clientside the interface score
		if (incType == "point" && uiPlayerListItem != null) {
			uiPlayerListItem.SetScore (incScore);
		}
		
		
	}
	
	public void CreditScore (string incType="", float incAmount=0) {
		
		// An unknown type starts from zero, so crediting 2 to a new "assist" stores 2.
		if (scores.ContainsKey (incType)) {
			SetScore (incType, scores[incType] + incAmount);
		}
		else {
			SetScore (incType, incAmount);
		}
	}

	public void CreditScorePoints (float incPoints) {
		CreditScore ("point", incPoints);
		
		//update all players with team score
		if (Network.isServer) {
			// Sends the full total rather than the increment, so clients overwrite their value.
			MasterPlayers.thisNetView.RPC ("SetTeamScore", RPCMode.Others, teamID, string.Empty, scores["point"]);
		}

	}

	public void CreditScoreKills (int incKills) {
		// Relies on ClearScore having seeded "kill"; += on a missing key throws
		// KeyNotFoundException.
		scores["kill"] += incKills;
	}
	
	public void CreditScoreDeaths (int incDeaths) {
		scores["death"] += incDeaths;
	}

	public void ClearScore () {
		// Replaces the whole table, so any custom score types are dropped.
		scores = new Dictionary<string, float>() {{"point", 0}, {"kill", 0}, {"death", 0}};
	}

	public Color GetColor () {
		// The Vector3 holds RGB; alpha is fixed at 1.
		return new Color (color.x, color.y, color.z, 1);
	}

	public int GetID () {
		return teamID;
	}

	public string GetName () {
		return teamName;
	}
	
	public int GetUnitCount () {
		return units.Count;
	}

	public int GetUnitCountClass (string inc_class) {
		
		int count=0;
		int flaggedForCleanup = 0;
		foreach (int unitID in units) {
			Unit incUnit = MasterUnits.GetUnit(unitID);
			if (incUnit == null) {
				//unit was found to be null
				flaggedForCleanup = 1;
			}
			else {
				//check class
				if (incUnit.GetClassID() == inc_class) {
					count++;
				}
			}
		}

		
		
		// Purging waits until the loop ends, because removing from units during foreach would
		// throw.
		if (flaggedForCleanup == 1) {
			PurgeUnitList();
		}

		
		return count;
	}
	
	
	public void PurgeUnitList () {
		
		Debug.Log ("purging team units " + teamID);
		
		// IDs are gathered first and removed in a second pass for the same reason.
		List<int> bufferUnitArray = new List<int>();
		foreach (int unitID in units) {
			if (MasterUnits.GetUnit(unitID) == null) {
				bufferUnitArray.Add(unitID);
			}
		}
		
		foreach (int removeID in bufferUnitArray) {
			//remove from unit list
			units.Remove(removeID);
		}

	}
	
	public int IsJoinable () {
		return allowJoin;
	}
	
	public void OpenMenu () {
		
		MenuTeam.OpenTeam (this);
	}

	/// <summary>
	/// Destroys the team's UI row along with the team.
	/// </summary>
	public void OnDestroy () {
		if (uiPlayerListItem != null) {
			Destroy (uiPlayerListItem.gameObject);
		}
	}
}
