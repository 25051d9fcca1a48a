using UnityEngine;

[System.Serializable]
public class modelplayercoloring : MonoBehaviour
{
	
	public GameObject modelOb ; 
	public MeshRenderer modelMeshRenderer ;  
	public Unit unitScript ; 
	
	public int useSpecular ;
	
	// use this to increase red decrease blue for enemies, just im case i want to use it
	public Vector3 colorAdjustment ;
	
	public int useTeam ; // 1 = team color 0 = player 2 = losing to player
	
	private int team ;
	
	public int playerID ;
	
	
	public int materialElementNo ; // -1 = default material, material.color
								// or use >= 0 for a renderer with material array[#], .material.color
								// ie for a singular model in a container

    public modelplayercoloring() {
        useTeam = 1;
        // A playerID of -1 means unset, and Start falls back to the local player. A
        // materialElementNo of -1 colours the main material.
        team = -2;
        playerID = -1;
        materialElementNo = -1;
    }

	/// <summary>
	/// Renderer lookup happens in Awake, so it is ready when others call SetModelPlayerColor early.
	/// </summary>
	void Awake ()
	{
		// Do some optimization for the Inspector called aObjects.
		if (! modelOb)
			modelOb = gameObject ;
		if (! modelMeshRenderer)
				modelMeshRenderer = modelOb.GetComponent (typeof(MeshRenderer)) as MeshRenderer; // check the gameobject for particleemitter
	}

	void Start ()
	{
		// Searches for the owning Unit in order: Utility owner, then parent, then grandparent.
		if (GetComponent (typeof(Utility))
			&& !unitScript
			&& (GetComponent (typeof(Utility)) as Utility).ownerOb != null)
			unitScript = (GetComponent (typeof(Utility)) as Utility).ownerOb.GetComponent (typeof(Unit)) as Unit; 
	
		if (! unitScript
		    && transform.parent != null)
		    unitScript = transform.parent.GetComponent (typeof(Unit)) as Unit ;
				
		if (! unitScript
			&& transform.parent != null
			&& transform.parent.parent != null)
		unitScript = transform.parent.parent.GetComponent (typeof(Unit)) as Unit ;
		
		if (unitScript != null)
			playerID = unitScript.GetPlayerID ();
		
		if (playerID < 0)
		{
			playerID = MasterPlayers.GetMyID () ;
		}
		SetModelPlayerColor () ;
	}

	public void SetModelPlayerColor ()
	{
		SubPlayer myPlayer = MasterPlayers.GetPlayer (playerID) ;
		
		// Stays black if no team or player is found.
		Vector3 newColor = new Vector3 () ;
		
		SubTeam myTeam ;
		if (useTeam == 1)
		{
			myTeam = null ;
			if (unitScript != null)
			{
				myTeam = unitScript.GetTeam() ;
			} else {
				if (myPlayer != null)
					myTeam = myPlayer.GetTeam() ;
			}
			if (myTeam != null)
				newColor = (colorAdjustment + myTeam.color) ;
		} else {
			if (myPlayer)
				newColor = (colorAdjustment + myPlayer.color) ;
		}
		Color newc = new Color (newColor.x, newColor.y, newColor.z, 1) ;
		
		// create new material here, (which i dont quite get, something about changing its data, not the actual thing)
		if (materialElementNo == -1) // set the colors of all the materials
		{
			// Copies the material on every call, so each recolour leaves a new instance behind.
			modelMeshRenderer.material = new Material (modelMeshRenderer.material) ;
			modelMeshRenderer.material.color = newc ;
		} else { // set a specific material
			// With useSpecular set, the main material is tinted even when an index is given.
			if( useSpecular != 0 )
			{
				modelMeshRenderer.material = new Material (modelMeshRenderer.material) ;
				modelMeshRenderer.material.SetColor ("_SpecColor", newc) ;
			}
			else	// set a specific material	
			{
				// materials returns a copy of the array, so assigning into it does not reach the
				// renderer.
				modelMeshRenderer.materials[materialElementNo] = new Material (modelMeshRenderer.materials[materialElementNo]) ;
				modelMeshRenderer.materials[materialElementNo].color = newc ;
			}
		}
		
	}
	
	/// <summary>
	/// Arguments are ignored. Both methods only refresh the colour in team mode.
	/// </summary>
	public void SetTeam (int inc_team)
	{
		if (useTeam == 1)
			SetModelPlayerColor () ;
	}
	public void OnTeamSet (int inc_team)
	{
		if (useTeam == 1)
			SetModelPlayerColor () ;
	}
}
