/*
 * Stores a team's name, ID, colour and score counters. PlayerCount scans MasterPlayers.playerTable
 * for entries with a matching teamID.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang;

[System.Serializable]
public class Team : MonoBehaviour
{
    public string teamName;
    public int teamID;
    public Vector3 color;
    public float scorePoints;
    public int scoreKills;
    public int scoreDeaths;
    public virtual void Start()
    {
    }
    public virtual int PlayerCount()
    {
        int count = 0;
        foreach (DictionaryEntry item in MasterPlayers.playerTable)
        {
            // If a value is not a SubPlayer, "as" gives null, and the teamID read on the next line
            // throws.
            var tmpPlayer = item.Value as SubPlayer;
            if (tmpPlayer.teamID == teamID)
            {
                count++;
            }
        }
        return count;
    }
    public virtual void CreditScoreKills(int incKills)
    {
        scoreKills += incKills;
        // Each call adds exactly one point, whatever incKills is.
        scorePoints += 1;
    }
    public virtual void CreditScoreDeaths(int incDeaths)
    {
        scoreDeaths += incDeaths;
    }
    public virtual void Main()
    {
    }
}
