/*
 * Runs one arena zone. On the server it scans paths, builds a seeded obstacle carrier that every
 * client rebuilds through the CreateObstacles RPC, places each new player's primary unit at a
 * random spot, and replaces a fixed set of pickups in waves of game time. On clients that render,
 * it adds fog that follows the viewer and a randomized terrain plane, and it opens the zone menu.
 * SubZone links these parts: Awake registers the menu and new-player callbacks on it, and Start
 * registers the spawn callback on the server. seedOrig, roundStartTime and roundTeamID hold what a
 * joining player needs to rebuild the same obstacles.
 */
using UnityEngine;
using System.Collections.Generic;

public class zone_atrium : MonoBehaviour
{
	public GameObject carrierFab;
	
	public GameObject fogfab;
	[HideInInspector]
	public GameObject fogob;
	
	[HideInInspector]
	public GameObject areasOb;
	[HideInInspector]
	public Transform areasTrans; 
	
	public Dictionary<int, Vector3> spawnPositions = new Dictionary<int, Vector3>();
	
	[HideInInspector]
	public int roundCheckNextFrame;

	/// <summary>
	/// Set to 1 while PrepareRound runs, so a second call made during that run returns at once; it
	/// is reset to 0 at the end.
	/// </summary>
	[HideInInspector]
	public int roundPreparing;
	/// <summary>
	/// Team ID sent with every obstacle RPC; ServerCreateObstacles raises any value below 2 to 2.
	/// </summary>
	[HideInInspector]
	public int roundTeamID;
	[HideInInspector]
	public SubTeam roundTeam;
	/// <summary>
	/// Stays -1 until a round is prepared; the RPCs send it as a float.
	/// </summary>
	[HideInInspector]
	public double roundStartTime = -1;
	/// <summary>
	/// Seed of the last obstacle build, kept so OnNewPlayer can send that same seed to a joining
	/// player; -1 until ServerCreateObstacles runs.
	/// </summary>
	[HideInInspector]
	public int seedOrig = -1;
	[HideInInspector]
	public double spawnDuration = 5;
	
	/// <summary>
	/// Game time of the last pickup wave; 0 at start, so the first wave appears once gameTime
	/// passes powerupFrequency.
	/// </summary>
	private double powerupPreviousSpawn = 0;
	/// <summary>
	/// Wave counter cycling 0..3; it picks which fixed pickups a wave forces.
	/// </summary>
	private int powerupRoundSpawns = 0;
	public Dictionary<int,Vector3> powerupPositions = new Dictionary<int,Vector3>();
	private double powerupFrequency = 15;
	
	/// <summary>
	/// Pickups from earlier waves, destroyed silently before each new wave spawns.
	/// </summary>
	private List<Utility> powerupsSpawned = new List<Utility>();
	
	[HideInInspector]
	public SubZone subZone;
	
	public Material terrainMat;
	public Material teamMat;
	
	[HideInInspector]
	public UIMenuFrame menuFrame;
	
	/// <summary>
	/// teamMat is created here so CreateObstacles, which may arrive as an RPC, always has a
	/// material to color.
	/// </summary>
	public void Awake () 
	{
		subZone = gameObject.GetComponent<SubZone>();
		subZone.openZoneMenu = delegate(GameObject inc_ob) { OpenZoneMenu(); };
		
		// Replaces any material assigned in the inspector.
		teamMat = new Material(Shader.Find ("Standard"));
		subZone.callbackNewPlayer = delegate(GameObject inc_ob) { OnNewPlayer( inc_ob.GetComponent<SubPlayer> () ); };
	}
	
	public void Start () 
	{
		// The spawn callback places each primary unit at x in [-43, 43], y 10, z in [-5, 15].
		if ( Network.isServer)
		{	
			InitServer();
			// Passing -1 lets ServerCreateObstacles pick a seed from 0 to 9998.
			ServerCreateObstacles( -1 );
			subZone.callbackSpawnPlayer = delegate(object inc_ob) { 
				SubPlayer subPlayer = (SubPlayer)inc_ob;
				Vector3 unitPos = new Vector3( Random.Range (-43f, 43f), 10, Random.Range ( -5f, 15f ) );
				MasterUnits.CreateUnitPrimary ( subPlayer.playerID, unitPos, 0 );
			};
		}	
		
		
		
		InitScenery();
		OpenZoneMenu();
	}

	public void Update () 
	{ 
		if ( Network.isServer ) 
		{
			// A new wave starts when gameTime exceeds the last wave time plus powerupFrequency.
			if ( MasterTime.gameTime > powerupPreviousSpawn + powerupFrequency ) 
			{
				foreach ( Utility powerup in powerupsSpawned ) 
				{
					if ( powerup != null ) 
					{
						powerup.DestroyMe("silent");
					}
				}
				
				// Each roll below overwrites the one before, so the last successful roll wins. If
				// both the 1-in-8 gnat_kit roll and the 1-in-25 pearl roll hit, pearl is used; if
				// none hit, mine stays.
				string spawnWeapon = "mine";
				if ( Random.Range (0, 8) == 1 ) { spawnWeapon = "longbow_8"; }
				
				if ( Random.Range (0, 12) == 1 ) { spawnWeapon = "aramid_liner"; }
				if ( Random.Range (0, 8) == 1 ) { spawnWeapon = "gnat_kit";  }
				if ( Random.Range (0, 9) == 1 ) { spawnWeapon = "fission_charger";  }
				
				if ( Random.Range (0, 24) == 1 ) { spawnWeapon = "sting_6";  }
				if ( Random.Range (0, 25) == 1 ) { spawnWeapon = "pearl";  }
				if ( Random.Range (0, 18) == 1 ) { spawnWeapon = "bar_sph";  }
				
				// On wave 2 of each cycle the two side pickups are forced to patch_cube, whatever
				// the rolls gave.
				if ( powerupRoundSpawns == 2 ) { spawnWeapon = "patch_cube";  }
				
				// The two side pickups mirror each other at x = ±38, and their type is passed
				// inside a JSON string.
				Transform util1 = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, new Vector3(38, 10, -32.5f), 0, Vector3.zero, "{\"PickType\":\"" + spawnWeapon + "\"}" );
				Transform util2 = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, new Vector3(-38, 10, -32.5f), 0, Vector3.zero, "{\"PickType\":\"" + spawnWeapon + "\"}" );
				powerupsSpawned.Add ( util1.GetComponent<Utility>() );
				powerupsSpawned.Add ( util2.GetComponent<Utility>() );
				
				spawnWeapon = "patch_cell";
				// The center pickup at z = 6 only rolls on waves 0 and 2; waves 1 and 3 always
				// give patch_cube.
				if( powerupRoundSpawns == 0 || powerupRoundSpawns == 2 ) //cells
				{
					if ( Random.Range (0, 3) == 1 ) { spawnWeapon = "fission_charger";  }
					if ( Random.Range (0, 8) == 1 ) { spawnWeapon = "bar_tac";  }
					if ( Random.Range (0, 16) == 1 ) { spawnWeapon = "aramid_liner";  }
					if ( Random.Range (0, 12) == 1 ) { spawnWeapon = "patch_synth"; }
					if ( Random.Range (0, 19) == 1 ) { spawnWeapon = "alloy_plating"; }
				}
				else // cube
				{ spawnWeapon = "patch_cube"; }
				
				Transform util3 = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, new Vector3(0, 10, 6), 0, Vector3.zero, spawnWeapon );
				powerupsSpawned.Add ( util3.GetComponent<Utility>() );
				
				// The far pickup at z = 32 is always ammo_freeze on wave 3; on other waves it
				// rolls, and a final 1-in-4 hit gives a JSON string for longbow_8 with a quantity
				// of 1.
				if ( powerupRoundSpawns == 3 )
				{
					spawnWeapon = "ammo_freeze";
					Transform util5 = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, new Vector3(0, 10, 32), 0, Vector3.zero, spawnWeapon );
					powerupsSpawned.Add ( util5.GetComponent<Utility>() );
				}
				else
				{
					spawnWeapon = "fission_charger";
					if ( Random.Range (0, 7) == 1 ) { spawnWeapon = "bar_tac"; }
					if ( Random.Range (0, 6) == 1 ) { spawnWeapon = "aramid_liner"; }
					if ( Random.Range (0, 11) == 1 ) {  spawnWeapon = "mexibeam"; }
					if ( Random.Range (0, 4) == 1 ) { spawnWeapon = "{\"PickType\":\"longbow_8\",\"Qty\":1}"; }
					Transform util5 = MasterUtils.CreateUtil("util_pickup", -1, -1, -1, new Vector3(0, 10, 32), 0, Vector3.zero, spawnWeapon );
					powerupsSpawned.Add ( util5.GetComponent<Utility>() );
				}
				
				
				// Four patch_cube utilities are created directly, not as util_pickup, at positions
				// mirrored in x.
				Transform util4 = MasterUtils.CreateUtil("patch_cube", -1, -1, -1, new Vector3(19, 10, -16.5f), 0 ); 
				Transform util7 = MasterUtils.CreateUtil("patch_cube", -1, -1, -1, new Vector3(-19, 10, -16.5f), 0 ); 
				powerupsSpawned.Add ( util4.GetComponent<Utility>() );
				powerupsSpawned.Add ( util7.GetComponent<Utility>() );
				
				Transform util8 = MasterUtils.CreateUtil("patch_cube", -1, -1, -1, new Vector3(35, 10, 25.5f), 0 ); 
				Transform util9 = MasterUtils.CreateUtil("patch_cube", -1, -1, -1, new Vector3(-35, 10, 25.5f), 0 ); 
				powerupsSpawned.Add ( util8.GetComponent<Utility>() );
				powerupsSpawned.Add ( util9.GetComponent<Utility>() );
				
				
				// After wave 3 the counter returns to 0, so with a frequency of 15 the pattern
				// repeats every 60 seconds of game time.
				powerupRoundSpawns++;
				if ( powerupRoundSpawns > 3 ) { powerupRoundSpawns = 0; }
				
				powerupPreviousSpawn = MasterTime.gameTime;
			}
		}
	}
	
	public void OnMapLoaded () { }
	
	/// <summary>
	/// On the server in official mode, destroying a primary unit gives one "alpha" token to the
	/// destroying player. This happens only if that player is on another team and has an ID above
	/// -1.
	/// </summary>
	public void OnUnitDestroy(GameObject inc_ob)
	{
		if (MasterConnect.isServer)
		{
			Unit gotUnit = inc_ob.GetComponent<Unit>();
			if ( MasterConnect.connectOfficial == 1 )
			{
				if ( gotUnit.IsPrimary() > 0 )
				{
					if ( gotUnit.GetDestroyerTeamID() != gotUnit.teamID && gotUnit.GetDestroyerPlayerID() > -1  )
					{
						MasterLogin.AwardToken( gotUnit.GetDestroyerPlayerID(), "alpha", 1, gotUnit.GetPosition() );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sends the stored seed, start time and team to this player alone, so its client rebuilds the
	/// same carrier that the others already have.
	/// </summary>
	public void OnNewPlayer(SubPlayer player)
	{
		if ( !Network.isServer )
		{
			return;
		}
		
		gameObject.GetComponent<NetworkView>().RPC("CreateObstacles", player.netPlayer, seedOrig, (float)roundStartTime, roundTeamID, "0" );
		return;
	}
	
	public void InitServer()
	{
		MasterGame.PathScan();
	}

	
	public void InitScenery()
	{
		// A pure server does not render, so it makes no fog or terrain.
		if ( MasterConnect.IsPureServer() > 0 ) { return; }
		
		fogob = Object.Instantiate ( fogfab );
		// Fog is parented to the viewer at local zero so it moves with the camera.
		fogob.transform.parent = Viewer.viewerTrans;
		fogob.transform.localPosition = Vector3.zero;
		
		GameObject sceneryGrp = new GameObject("scenery");
		sceneryGrp.transform.parent = transform;
		
		GameObject brokenPieceL = MasterUnits.GetModelFab("zynasteroid_l");
		GameObject brokenPieceM = MasterUnits.GetModelFab("zynasteroid_m");
		GameObject brokenPieceS = MasterUnits.GetModelFab("zynasteroid_s");
		
		// When no material is assigned, a dull one is made and tinted with the zone color.
		if ( terrainMat == null )
		{
			terrainMat = MaterialHelper.CreateMaterialDull();
			terrainMat.color = subZone.color;
		}
		
		GameObject terrainPlane = new GameObject ( "terrain_plane" );
		terrainPlane.transform.parent = sceneryGrp.transform;
		// The terrain plane sits 55 units down with a random yaw of ±30 degrees, and it is made by
		// the hex plane mesh generator with 10×10 segments.
		terrainPlane.transform.position = new Vector3( 0, -55, 0 );
		terrainPlane.transform.rotation = Trans.QuatY ( Random.Range(-30f, 30f) );
			
		MeshGenPlaneHex planeGenRef = terrainPlane.AddComponent<MeshGenPlaneHex>();
		planeGenRef.widthSegments = 10;
		planeGenRef.width = Random.Range(385f, 375f);
		planeGenRef.lengthSegments = 10;
		planeGenRef.length = Random.Range(385f, 375f);
		planeGenRef.randomRadius = 5;
		planeGenRef.randomAxisRatio = new Vector3(3.0f, 6.0f, 3.0f);
			
		// A new material is made each time, so darkening it 20-40% toward black leaves
		// terrainMat's own color unchanged.
		terrainPlane.GetComponent<MeshRenderer>().material = new Material ( Shader.Find ("Standard") );
		terrainPlane.GetComponent<MeshRenderer>().material.CopyPropertiesFromMaterial( terrainMat );
		terrainPlane.GetComponent<MeshRenderer>().material.color = Color.Lerp( terrainMat.color, Color.black, Random.Range(0.2f, 0.4f) );
	}
	
	public void PrepareRound () 
	{ 		
		// Only the server prepares rounds. roundStartTime is set first so the obstacle RPC carries
		// the new start time.
		if ( !Network.isServer || roundPreparing > 0 ) { return; }
		roundPreparing = 1;
		
		roundStartTime = MasterTime.gameTime;
		
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		// With no argument a new random seed is drawn, so each round gets a new layout after units
		// and utilities are cleared.
		ServerCreateObstacles();
		
		roundPreparing = 0;
	}
	
	/// <summary>
	/// Builds the carrier locally, then sends the same arguments to every other client. The path
	/// scan runs afterward so it includes the new obstacles.
	/// </summary>
	public void ServerCreateObstacles ( int inc_seed = -1)
	{
		if ( inc_seed == -1 ) { inc_seed = Random.Range (0,9999); }
		seedOrig = inc_seed;
		if ( roundTeamID < 2 ) { roundTeamID = 2; }
		
		CreateObstacles( inc_seed, (float)roundStartTime, roundTeamID, "0" );
		gameObject.GetComponent<NetworkView>().RPC( "CreateObstacles", RPCMode.Others, inc_seed, (float)roundStartTime, roundTeamID, "0" ); 
		
		MasterGame.PathScan();
	}
	
	[RPC]
	public void CreateObstacles ( int inc_seed, float inc_start_time, int inc_team, string inc_string1 )
	{
		roundStartTime = inc_start_time;
		// Seeding Unity's global random generator makes the random calls that follow give the same
		// sequence on every machine that gets the same seed.
		Random.seed = inc_seed;
		roundTeam = MasterPlayers.GetTeam ( inc_team );
		// If the team is not found, teamMat keeps its previous color.
		if ( roundTeam != null )
		{
			teamMat.color = roundTeam.GetColor();
		}
		// The carrier registered under "atria_placer" is destroyed before the new one is
		// registered, so repeated calls leave only one carrier.
		NetOb.DestroyNetOb ( "atria_placer" );
		GameObject newCarrier = Object.Instantiate ( carrierFab );
		NetOb.SetNetOb ( "atria_placer", newCarrier );
		Transform carrierTrans = newCarrier.transform;
		carrierTrans.parent = transform;
		Trans.Localize( newCarrier );
		
		SetObMats( newCarrier );
	}
	
	/// <summary>
	/// Puts the shared materials onto every child renderer. A slot whose name contains "team" gets
	/// teamMat, and a slot whose name contains "area" gets terrainMat; "team" is checked first.
	/// </summary>
	public void SetObMats( GameObject inc_ob )
	{
		MeshRenderer[] mrArray = inc_ob.GetComponentsInChildren<MeshRenderer>();
		foreach ( MeshRenderer mrOb in mrArray )
		{
			Material[] matArray = mrOb.materials;
			for ( int i = 0; i < matArray.Length; i++ )
			{
				if ( matArray[i].name.Contains("team") ) { matArray[i] = teamMat; }
				else if ( matArray[i].name.Contains("area") ) { matArray[i] = terrainMat; }
			}
			// Renderer.materials returns a copy, so the changed array has to be assigned back.
			mrOb.materials = matArray;
		}
	}
	
	public void OpenZoneMenu()
	{ 
		// Any open frame is closed first so that only one zone menu exists.
		if ( menuFrame != null )
		{
			menuFrame.Close ();
		}
		
		menuFrame = UIMenuFrame.CreateFrame( "MenuZoneAtria" );
		menuFrame.gridWidth += 100;
			
		UIMenuItem optionMain = menuFrame.CreateMenuItem();
		optionMain.SetSelected( -2 );
		optionMain.createBg = 0;
		optionMain.gridHeight = 1;
		optionMain.SetText ( subZone.title );
		optionMain.SetTextColor ( subZone.color );
		menuFrame.AddItemBottom( optionMain );
		
		UIMenuItem optionNote = menuFrame.CreateMenuItem();
		optionNote.SetSelected( -2 );
		optionNote.createBg = 0;
		optionNote.gridHeight = 2;
		menuFrame.AddItemBottom( optionNote );
		optionNote.SetText ( subZone.description );
		
		UIMenuItem subZoneNote = menuFrame.CreateMenuItem();
		subZoneNote.SetSelected( -2 );
		subZoneNote.createBg = 0;
		subZoneNote.gridHeight = 0.6f;
		menuFrame.AddItemBottom( subZoneNote );
		subZoneNote.SetText ( "Powerups:" );
		subZoneNote.SetTextColor ( MenuMain.colorClose );
		
		int iRow = 0;
		UIMenuItem lastOption = null;
		lastOption = optionNote;
		List<string> weaponList = new List<string>();
		
		weaponList.Add ( "aramid_liner" );
		weaponList.Add ( "fission_charger" );
		weaponList.Add ( "patch_synth" );
		
		weaponList.Add ( "ammo_freeze" );
		
		iRow = 0;
		// iRow alternates 0, 1. An item at 0 starts a new bottom row, and an item at 1 sits at x
		// 0.5 on that row's gridY. So aramid_liner and fission_charger fill row one, and
		// patch_synth and ammo_freeze fill row two.
		foreach ( string classString in weaponList )
		{
			Utility gotUtil = MasterUtils.GetUtilFab ( classString ).GetComponent<Utility>();
			UIMenuItem newOption = menuFrame.CreateMenuItem();
			
			newOption.gridHeight = 1;
			newOption.gridWidth = 0.5f;
			newOption.gridX = iRow * 0.5f;
			if ( iRow > 0 )
			{
				newOption.gridY = lastOption.gridY; 
				newOption.SetMenuFrame( menuFrame ); 
			}
			else 
			{ 
				lastOption = newOption; 
				menuFrame.AddItemBottom( newOption );
			}
			
			newOption.SetText ( gotUtil.title );
			newOption.SetTextAnchor ( TextAnchor.MiddleRight );
			newOption.callbackPress = delegate(object inc_str) { MenuUtil.Open ( gotUtil.gameObject, -2 ); };
			newOption.bgColors[0] = new Color( 0.1f, 0.1f, 0.1f, 0.0f );
			
			if ( gotUtil != null ) 
			{
				GameObject newIcon = gotUtil.GetIcon();
				newOption.AddContent ( newIcon );
				newIcon.transform.localPosition = newOption.GetLocalCenter() + new Vector3 ( -8.5f, 0, -1 );
				newIcon.transform.localScale = Vector3.one * 2.62f;
				newIcon.transform.localRotation = Trans.QuatEul ( 270, 0, 0 );
			}
			
			
			lastOption = newOption;
			iRow++;
			if ( iRow >= 2 ) { iRow = 0; }
		}
		
		SubTeam myTeam = MasterPlayers.GetMyTeam();
		// A player with no team, or a team ID below 1, sees colors from the zone's auto-join team
		// and gets a preselected Auto Join button.
		if ( myTeam == null || myTeam.GetID() < 1 )
		{
			myTeam = MasterPlayers.GetTeam(subZone.GetAutoJoinTeam());
			UIMenuItem autoTeam = menuFrame.CreateMenuItem();
			autoTeam.bgColors[0] = Color.Lerp ( myTeam.GetColor(), Color.grey, 0.38f );
			autoTeam.bgColors[1] = myTeam.GetColor();
			autoTeam.SetText ( "Auto Join" );
			autoTeam.callbackPress = delegate(object inc_str) { MasterPlayers.MakeTeamRequestAuto();  menuFrame.Close();};
			menuFrame.AddItemBottom ( autoTeam );
			menuFrame.SetSelectedItem( autoTeam, 1 );
		}
		// The team and class buttons share one row, each half width.
		UIMenuItem teamMenu = menuFrame.CreateMenuItem();
		teamMenu.gridWidth = 0.5f;
		teamMenu.SetText ( "Choose Team" );
		teamMenu.callbackPress = delegate(object inc_str) { MenuTeam.Open(); };
		menuFrame.AddItemBottom ( teamMenu );
		
		UnitClass myClass = MasterPlayers.GetMyClass();
		UIMenuItem classMenu = menuFrame.CreateMenuItem();
		classMenu.gridWidth = 0.5f;
		classMenu.gridX = 0.5f;
		classMenu.gridY = teamMenu.gridY;
		classMenu.SetText ( "Choose Submarine" );
		classMenu.SetTextColor ( Color.Lerp ( myTeam.GetColor(), Color.white, 0.38f ) );
		// The server opens the class menu with -2; clients open it with the zone's auto-join team.
		classMenu.callbackPress = delegate(object inc_str) { if ( MasterConnect.IsServer() ) { MenuClass.Open ( -2 ); } else { MenuClass.Open( subZone.GetAutoJoinTeam() ); } };
		classMenu.Refresh();
		if ( myClass != null && myClass.GetModelFab() != null )
		{
			GameObject previewOb = (GameObject)Instantiate ( myClass.GetModelFab() );
			// DontRequireReceiver means a model without a SetTeam handler causes no error.
			previewOb.SendMessage ( "SetTeam", MasterPlayers.GetMyTeamID(), SendMessageOptions.DontRequireReceiver );
			classMenu.AddContent ( previewOb );
			previewOb.transform.localPosition = classMenu.GetLocalCenter() + new Vector3 ( 0.05f * classMenu.GetWidth() - 2.4f, 0, -1 );
			previewOb.transform.localScale = Vector3.one;
			previewOb.transform.localRotation = Trans.QuatEul ( 270, 0, 0 );
		}
		
		UIMenuItem closeMenu = menuFrame.CreateMenuItem();
		closeMenu.SetText ( "Close Menu" );
		closeMenu.callbackPress = delegate(object inc_str) { menuFrame.Close();};
		closeMenu.SetTextColor ( MenuMain.colorClose );
		menuFrame.AddItemBottom ( closeMenu );
	}
}
