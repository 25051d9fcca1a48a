/*
 * Tints a ParticleSystem's start color with a team or player color. Start looks up the owner's
 * Unit through Utility.ownerOb, defaults particleOb to this object and particleSys to its
 * ParticleSystem, and then calls SetModelPlayerColor. SetOwner only updates playerID and does not
 * recolor.
 */
using UnityEngine;

[System.Serializable]
public class ParticlePlayerColoring : MonoBehaviour
{

	public GameObject particleOb ;
	public ParticleSystem particleSys ;
	public Unit unitScript ;
	public int useTeam ;
	public Vector3 colorAdjustment ;
	public float alphaAdjustment ;
	
	public int playerID ;
	
	public int materialElementNo ; // -1 = default material, material.color
								// or use >= 0 for a renderer with material array[#], .material.color
								// ie for a singular model in a container

	public ParticlePlayerColoring()
	{
		useTeam = 1;
	}

	void Start ()
	{
		if (GetComponent (typeof(Utility))
			&& (GetComponent (typeof(Utility)) as Utility).ownerOb != null)
		{
			unitScript = (GetComponent (typeof(Utility)) as Utility).ownerOb.transform.GetComponent (typeof(Unit)) as Unit; 
			playerID = unitScript.GetPlayerID ();
		}
		
		// Do some optimization for the Inspector called aObjects.
		if (!particleOb)
			particleOb = gameObject ;
		if (!particleSys)
			particleSys = particleOb.GetComponent (typeof(ParticleSystem)) as ParticleSystem; // check the gameobject for particleemitter
		SetModelPlayerColor ();
	}
	
	public void SetOwner (GameObject inc_owner)
	{
		Unit ownerunitScript = inc_owner.GetComponent (typeof(Unit)) as Unit;
		
		if (ownerunitScript != null)
		
		playerID = ownerunitScript.GetPlayerID ();
		
	}
	
	/// <summary>
	/// Returns 0 without a particle system and 1 after coloring.
	/// </summary>
	public int SetModelPlayerColor ()
	{
		if (! particleSys)
			return 0 ;
		
		int whichID = playerID;

		if (whichID == null) 
			whichID = MasterPlayers.GetMyID ();	
			
		SubTeam team ;
		// Team mode starts from team -1. It prefers the owning Unit's team, then the team of the
		// player with whichID, and keeps the fallback when neither is found.
		if (useTeam == 1)
		{
			team = MasterPlayers.GetTeam (-1) ;
			if (unitScript != null)
			{
				team = unitScript.GetTeam();
			} else {
				SubPlayer abcPlayer ;
				abcPlayer = MasterPlayers.GetPlayer (whichID) ;
				if (abcPlayer)
				{
					SubTeam playerteam = abcPlayer.GetTeam();
					if (playerteam != null)
						team = playerteam ;
				}
			}
			// The sum is stored back into colorAdjustment, so each call adds the color on top of
			// the previous result.
			if (team)
				colorAdjustment = (colorAdjustment + team.color) ;
		} else {
		                           
			// Outside team mode, the player's own color is used directly.
			colorAdjustment = (colorAdjustment + MasterPlayers.GetPlayer (whichID).color) ;
		}       
		// Alpha is the current start alpha plus alphaAdjustment, for example 1 + (-0.3) = 0.7, and
		// it likewise compounds on repeated calls.
		particleSys.startColor = new Color ((colorAdjustment.x), (colorAdjustment.y), (colorAdjustment.z),(particleSys.startColor.a + alphaAdjustment)) ;

		return 1 ;
	}
}
