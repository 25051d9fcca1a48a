using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on a zone prefab beside its zone_* script: what the zone is (id, title, description, colour, team counts
/// it allows, -2 first meaning the zone makes its own teams) and the hooks its script sets for the core to call.
/// </summary>
public class SubZone : MonoBehaviour
{
	public string id = string.Empty;
	public string title = string.Empty;
	public string description = string.Empty;
	public Color color = Color.white;
	public int defaultTeams = 2;
	public List<int> teamsAllowed = new List<int>();

	public DelegateGameObject callbackNewPlayer;      // a player joined the server (their SubPlayer's object); server
	public DelegateObject callbackSpawnPlayer;        // a player on a team has no unit (their SubPlayer); server
	public DelegateGameObject callbackUtilSpawn;      // a utility was made (its object)
	public Dictionary<string, DelegateObject> callbackZoneTriggers = new Dictionary<string, DelegateObject>(); // by trigger id (UtilAAZoneTrigger)
	public DelegateString zoneMessageHandler;         // a message sent with MasterGame.SendZoneMessage
	public DelegateGameObject openZoneMenu;

	public Color GetColor()
	{
		return color;
	}

	// A zone without a menu of its own (bando, airship, dueling ring, hyper threaders, oragami) opens the team list.
	public void OpenZoneMenu()
	{
		if (openZoneMenu != null) { openZoneMenu(gameObject); }
		else { MenuTeam.Open(); }
	}

	public void OnUtilSpawn(GameObject inc_ob)
	{
		if (callbackUtilSpawn != null) { callbackUtilSpawn(inc_ob); }
	}

	/// <summary>
	/// The joinable team (id above 0) with the fewest players, not counting inc_player; the lowest id wins a
	/// tie. 0 (spectators) when there is none.
	/// </summary>
	public int GetAutoJoinTeam(SubPlayer inc_player = null)
	{
		int best = 0;
		int bestCount = int.MaxValue;
		foreach (SubTeam team in MasterPlayers.GetTeamsJoinable())
		{
			if (team.GetID() < 1) { continue; }
			int count = team.GetPlayerCount();
			if (inc_player != null && inc_player.teamID == team.GetID()) { count--; }
			if (count < bestCount) { best = team.GetID(); bestCount = count; }
		}
		return best;
	}
}
