/*
 * Colors this object's material with the local player's color or that player's team color. Awake
 * gives the MeshRenderer fresh material copies and keeps the final one in uiMaterial. Start
 * registers with MasterUI.AddUIListener and applies the color, and OnTeamSet reapplies it. It
 * requires a MeshRenderer on the same object.
 */
using UnityEngine;

[System.Serializable]
public class SetShaderColorToMyColor : MonoBehaviour
{	
	public float colorAlpha;
	public float colorBrightness;
	
	Material uiMaterial;
	
	public Vector3 myColorVec;
	
	public int useTeamColor ; // 1 = team color 0 = player 2 = losing to player
	public int disableOnApp;
	
	public int useSpecular ;

    public SetShaderColorToMyColor() {
        colorAlpha = 0.9f;
        colorBrightness = 1.0f;
        myColorVec = new Vector3 (1, 1, 1);
        useTeamColor = 1;
        disableOnApp = 1;
    }

	void Awake ()
	{
		if (! uiMaterial)
		{
			//first material is actually material 0
			uiMaterial = (transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).materials[0] ;	
			
			// other option is to actually fully create a new material
			uiMaterial = (transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).material ;	
			(transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).materials[0]  = new Material (uiMaterial) ;	
			(transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).material = new Material (uiMaterial) ;	
			
			// Of these two reads, the last wins: uiMaterial ends as the renderer's material after
			// the copies above.
			uiMaterial = (transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).materials[0] ;	
					
			uiMaterial = (transform.GetComponent(typeof(MeshRenderer)) as MeshRenderer).material ;	
			if (! uiMaterial)
				Debug.Log ("wasnt able to set uimaterial awake") ;	
		}
	}

	void Start ()
	{
		MasterUI.AddUIListener (gameObject) ; // this item wants to hear about friend color changes
		SetupColor () ;
	}
	
	void Update ()
	{
	}
	
	/// <summary>
	/// The team number passed in is not used; the color is recomputed from MasterPlayers.
	/// </summary>
	public void OnTeamSet (int inc_int)
	{
	
		SetupColor () ;
	}
	
	public void SetupColor ()
	{
	
		// useTeamColor 0 takes the player color, and any nonzero value, including 2, takes the
		// team color.
		if (useTeamColor == 0)
		{
			if (MasterPlayers.GetPlayer (MasterPlayers.myID))
			{
				SubPlayer abcPlayer = MasterPlayers.GetPlayer (MasterPlayers.myID) ;
				myColorVec = new Vector3 (abcPlayer.color.x, abcPlayer.color.y,abcPlayer.color.z) ;
			}
		}
		
		if (useTeamColor != 0)
		{
			// If the lookup fails, myColorVec keeps its previous value, which starts as white.
			if (MasterPlayers.GetTeam(MasterPlayers.myTeam))
			{
				SubTeam abcTeam = MasterPlayers.GetTeam(MasterPlayers.myTeam) ;
				myColorVec = new Vector3 (abcTeam.color.x, abcTeam.color.y, abcTeam.color.z) ;
			}
		} 
		if (uiMaterial)
		{
			if( useSpecular != 0 )
			{
				// Example: team color (0.2, 0.4, 1) at brightness 1 and alpha 0.9 gives (0.2, 0.4,
				// 1, 0.9).
				uiMaterial.SetColor ("_SpecColor", new Color (myColorVec.x * colorBrightness, myColorVec.y * colorBrightness, myColorVec.z * colorBrightness, colorAlpha)) ;
			}
			else	
			{
				uiMaterial.color = new Color (myColorVec.x * colorBrightness, myColorVec.y * colorBrightness, myColorVec.z * colorBrightness, colorAlpha) ;
			}
		} else {
			Debug.Log ("ui material not set") ;
		}
	}
}
