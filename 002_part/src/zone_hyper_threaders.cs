/*
 * Builds and runs a seeded racing course. The course has two straights and four quarter-circle
 * turnarounds made of pillars, booster plates and checkpoints, all placed under one "areas" object
 * and tinted in the leading team's color. The server picks a seed in ServerCreateObstacles, builds
 * the course locally, then sends the same seed and round start time by RPC to the other peers.
 * OnNewPlayer sends them to each new player, so every peer's CreateObstacles builds the same
 * layout. Only the server adds checkpoint triggers. Their callbacks keep per-unit flags, award
 * laps, and report lead changes through a zone message that MessageHandler turns into SetLeadTeam.
 */
using System.Collections.Generic;
using UnityEngine;

public class zone_hyper_threaders:MonoBehaviour
{
	public GameObject[] straightPilModels;
	public GameObject[] thirdModels;
	public GameObject[] singlePilModels;
	public GameObject[] checkerModels;
	public GameObject[] obstacleObjects;
	public GameObject pillarWall;
	public GameObject boosterTrigger;
	public GameObject checkpointTrigger;
	public GameObject areasOb;
	[HideInInspector]
	public Transform areasTrans;
	[HideInInspector]
	public int straightLength;
	[HideInInspector]
	public MaterialColorTween matTween;

	[HideInInspector]
	public Material matA;
	[HideInInspector]
	public Material matB;

	/// <summary>
	/// Indices into obstacleObjects already used in this build. Both straights share the list, so
	/// CreateStraight prefers indices that haven't been placed yet.
	/// </summary>
	public List<int> obstaclesPlaced = new List<int> ();
	[HideInInspector]
	public int seedOrig = -1;
	[HideInInspector]
	public float mapScale = 1.0f;
	
	//flow related
	[HideInInspector]
	public int flowDirection = 1;
	[HideInInspector]
	public float flowStrength = 4.0f;
	
	//racing related
	[HideInInspector]
	public float roundScoreWin = 88.0f;
	[HideInInspector]
	public double roundStartTime = -1;
	[HideInInspector]
	public int roundLeadingTeam = -1;
	[HideInInspector]
	public Dictionary<int,int> check1status = new Dictionary<int,int>();
	[HideInInspector]
	public Dictionary<int,int> check2status = new Dictionary<int,int>();

	[HideInInspector]
	public SubZone subZone;
	[HideInInspector]
	public int roundCheckNextFrame = 0;
	[HideInInspector]
	public int roundPreparing = 0;
	/// <summary>
	/// Straight index that gets the checker pillar and, on the server, the checkpoint trigger. It
	/// is set once per build, so both straights put it at the same index.
	/// </summary>
	private int checkerPos = -1;
	/// <summary>
	/// Section being built: 1 and 2 for the straights, 3 to 6 for the turnarounds. CreateStraight
	/// reads it to choose which checkpoint flag a trigger sets.
	/// </summary>
	private int genSide;
	private zone_hyper_threaders thisScript;
	/// <summary>
	/// Sets the course constants before anything is built: with straightLength 41 a straight holds
	/// 40 pillars, 4 apart. matA stays a fixed green, while the MaterialColorTween drives matB's
	/// color; SetObMats puts both materials on every placed model.
	/// </summary>
	private void Awake ()
	{
		thisScript = this;
		subZone = this.gameObject.GetComponent<SubZone>();
		seedOrig = -1;

		mapScale = 1.25f;
		straightLength = 41;
		flowStrength = 8;
		
		matA = new Material(Shader.Find("Standard"));
		matB = new Material(Shader.Find("Standard"));
		matTween = this.gameObject.AddComponent<MaterialColorTween>();
		matTween.SetMaterial(matB);
		SetMatBColor(Color.white);
		matTween.autoplay = 1;
		matTween.tweenDuration = 2;

		matA.color = new Color(0.0522f,0.9822f,0.0522f,1.0f);
	}

	/// <summary>
	/// Hooks the SubZone callbacks before the server's PrepareRound so that the spawn callback
	/// exists when the first round is built. Clients set no spawn callback.
	/// </summary>
	public void Start ()
	{
		subZone.zoneMessageHandler = delegate (string inc_string) {
			this.MessageHandler(inc_string);
		};

		subZone.callbackNewPlayer = delegate (GameObject inc_ob) {
			SubPlayer new_player = inc_ob.GetComponent<SubPlayer>();
			this.OnNewPlayer(new_player);
		};

		Viewer.SetSpectateMode (1);
		if (Network.isServer)
		{
			subZone.callbackSpawnPlayer = delegate (object inc_ob) {
				SubPlayer player = (SubPlayer)inc_ob;
				// Example with straightLength 41 and flowDirection 1: x falls in -102.5..102.5 and
				// z in -28..10. With flowDirection -1 the z range is mirrored to -10..28.
				Vector3 sp = new Vector3(Random.Range(-straightLength*2.5f,straightLength*2.5f),10,0+(Random.Range(-28f,10f)*flowDirection));
				sp = UnitMovement.GetWarpableDestination(sp,player.teamID,6,1.5f);
				float faceAngle = -90;
				// Units spawned more than 15 from the center in z face 90 instead of -90.
				if (Mathf.Abs(sp.z) > 15)	{ faceAngle = 90; }
				MasterUnits.CreateUnitPrimary(player.playerID,sp,(faceAngle));
			};
			PrepareRound();
		}
	}
	public void OnUnitSpawn(GameObject incOb)
	{
		UnitMovement umov = incOb.GetComponent<UnitMovement>();
		// Every spawned unit gets friction modifier 0.9, on clients as well as on the server.
		umov.ApplyFrictionModifier(0.9f);

		if (Network.isServer)
		{
			Unit unitScript = incOb.GetComponent<Unit>();
			if (unitScript != null && unitScript.IsPrimary() == 1)
			{
				// Primary units start with both checkpoint flags cleared. The checkpoint callbacks
				// read these dictionaries through the indexer, which throws for a missing key, so
				// the entries must exist before a unit touches a trigger.
				check1status[unitScript.GetID()] = 0;
				check2status[unitScript.GetID()] = 0;
			}
		}
	}

	public void MessageHandler (string inc_string)
	{
		// Expects a JSON object whose "act" names the action. Only "SetLeadTeam" with a "tid" is
		// handled; other actions are ignored without a log.
		Dictionary<string,object> mesg = MasterConnect.JsonToDict (inc_string);

		if (!mesg.ContainsKey ("act"))
		{
			MasterConsole.Log ( "unable to handle zone message"+inc_string);
			return;
		}
		
		if ((string)mesg["act"] == "SetLeadTeam" && mesg.ContainsKey ("tid"))
		{
			int setTeamID = (int)mesg["tid"];
			this.SetLeadTeam(setTeamID);
			return;
		}
	}
	public void PrepareRound ()
	{
		// roundPreparing blocks a nested call while a round is being rebuilt.
		if (roundPreparing > 0) { return; }
		roundPreparing = 1;
		roundStartTime = MasterTime.gameTime;
		MasterUnits.ClearUnits ();
		MasterUtils.ClearUtils ();
		ServerCreateObstacles (-1); // -1 = random gen
		roundPreparing = 0;
	}
	
	public void OnNewPlayer(SubPlayer player)
	{
		// Sends the current seed and start time only to the joining player, who then rebuilds the
		// same layout.
		this.gameObject.GetComponent<NetworkView>().RPC("CreateObstacles",player.netPlayer,seedOrig,(float)roundStartTime);
	}
	
	public void OnPlayerTeamSet(int inc_playID)
	{
	}

	public void ServerCreateObstacles (int inc_seed = -1)
	{
		// Random.Range with int bounds leaves out the upper bound, so a generated seed is
		// 0..99998.
		if (inc_seed == -1) { inc_seed = Random.Range(0,99999); }
		MasterUnits.Clear ();
		MasterUtils.Clear ();
		// Builds locally first, then sends the same call to every other peer.
		CreateObstacles(inc_seed, (float)roundStartTime);
		this.gameObject.GetComponent<NetworkView>().RPC("CreateObstacles",RPCMode.Others,inc_seed, (float)roundStartTime);
	}
	
	[RPC]
	public void CreateObstacles(int inc_seed, float inc_start_time)
	{
		roundStartTime = (double)inc_start_time;
		SetLeadTeam (-1);
		obstaclesPlaced = new List<int>();
		seedOrig = inc_seed;
		// Seeding here makes the checkerPos roll below the same on every peer that has the same
		// seed.
		Random.seed = seedOrig;

		// Example: seed 4242 is even, so flowDirection is -1, and boosters, obstacles and the
		// areas offset are mirrored.
		if (seedOrig%2 == 0) { flowDirection = -1; } else { flowDirection = 1; }

		if (areasOb != null)
		{
			// Destroys the previous course so that a rebuild replaces it instead of stacking on
			// it.
			Destroy(areasOb);
		}
		
		areasOb = new GameObject("areas");
		areasTrans = areasOb.transform;
		areasTrans.parent = this.transform;
		// Lifts the course 10 up and moves it 10 against the flow, then turns it -90 about Y. All
		// section positions below are in this scaled local space.
		areasTrans.localPosition = new Vector3(0,10,-10.0f*flowDirection);
		areasTrans.localScale = Vector3.one * mapScale;
		areasTrans.localRotation = Trans.QuatY(-90);

		checkerPos = UnityEngine.Random.Range(1,straightLength);
		// Example: a roll of 23 snaps to 20. Rolls 1 to 3 snap to 0 and are then replaced by
		// straightLength-4, which is 37.
		checkerPos = checkerPos - (checkerPos%4); // snap to 4
		if (checkerPos < 1) { checkerPos = straightLength-4; }

	
		// straight, right
		genSide = 1;
		// Each section reseeds from seedOrig-genSide, so its random picks don't depend on how many
		// draws the earlier sections made.
		UnityEngine.Random.seed = seedOrig-genSide;
		GameObject straightRight = CreateStraight();
		straightRight.name = "straightRight";
		straightRight.transform.parent = areasTrans;
		straightRight.Localize ();
		// A straight's pillars span local z 4 to 160, so an offset of -82 centers the right
		// straight. The left one sits at +82 and is turned 180, so it runs the opposite way.
		straightRight.transform.localPosition = new Vector3(6*2,0,-straightLength*2);

		// straight, left
		genSide = 2;
		UnityEngine.Random.seed = seedOrig-genSide;
		GameObject straightLeft = CreateStraight();
		straightLeft.name = "straightLeft";
		straightLeft.transform.parent = areasTrans;
		straightLeft.Localize ();
		straightLeft.transform.localPosition = new Vector3(-6*2,0,straightLength*2);
		straightLeft.transform.localRotation = Trans.QuatY(180);

		// turnaround, top right
		genSide = 3;
		UnityEngine.Random.seed = seedOrig-genSide;
		GameObject turnaroundTop = CreateTurnaround();
		turnaroundTop.name = "turnaroundTop";
		turnaroundTop.transform.parent = areasTrans;
		turnaroundTop.Localize();
		// Each turnaround is a 90 degree arc. The four differ only in their corner position (x ±2,
		// z ±82) and Y rotation.
		turnaroundTop.transform.localPosition = new Vector3(2,0,straightLength*2);

		// turnaround, top left
		genSide = 4;
		UnityEngine.Random.seed = seedOrig-genSide;
		GameObject turnaroundTopLeft = CreateTurnaround();
		turnaroundTopLeft.name = "turnaroundTopLeft";
		turnaroundTop.transform.parent = areasTrans;
		turnaroundTopLeft.Localize();
		turnaroundTopLeft.transform.localPosition = new Vector3(-2,0,straightLength*2);
		turnaroundTopLeft.transform.localRotation = Trans.QuatY(-90);

		// turnaround, bottom right
		genSide = 5;
		UnityEngine.Random.seed = seedOrig-genSide;
		GameObject turnaroundBottom = CreateTurnaround();
		turnaroundBottom.name = "turnaroundBottom";
		turnaroundBottom.transform.parent = areasTrans;
		turnaroundBottom.Localize();
		turnaroundBottom.transform.localPosition = new Vector3(2,0,-straightLength*2);
		turnaroundBottom.transform.localRotation = Trans.QuatY(90);

		// turnaround, bottom left
		genSide = 6;
		UnityEngine.Random.seed = seedOrig-genSide;
		GameObject turnaroundBottomLeft = CreateTurnaround();
		turnaroundBottomLeft.name = "turnaroundBottomLeft";
		turnaroundBottom.transform.parent = areasTrans;
		turnaroundBottomLeft.Localize();
		turnaroundBottomLeft.transform.localPosition = new Vector3(-2,0,-straightLength*2);
		turnaroundBottomLeft.transform.localRotation = Trans.QuatY(180);

		// extra pillars at corners
		Vector3[] corners = {new Vector3(2,0,straightLength*2), new Vector3(-2,0,straightLength*2), new Vector3(2,0,-straightLength*2), new Vector3(-2,0,-straightLength*2)};
		foreach (Vector3 corner in corners)
		{
			GameObject obj = Instantiate(singlePilModels[0]) as GameObject;
			obj.transform.parent = areasTrans.transform;
			obj.Localize();
			obj.transform.localPosition = corner;
			if (corner.z > 0) { obj.transform.localRotation = Trans.QuatY(-90); }
			else { obj.transform.localRotation = Trans.QuatY(90); }
			this.SetObMats(obj);
		}

		// Scenery is only visual and is skipped on a dedicated server. It keeps drawing from
		// Random where the last reseeded section stopped.
		if (!MasterConnect.IsDedicatedServer())
		{
			CreateScenery();
		}
	}
	/// <summary>
	/// Builds the arc at angles 0, 22.5, 45, 67.5 and 90. Each angle gets an outer wall at radius
	/// 20, plus a splice pillar and a booster plate at radius 10. Spacer pillars and extra walls go
	/// at the midpoints 11.25 to 78.75. The fifth midpoint, 101.25, is over 91 and is skipped, so
	/// there are four of each.
	/// </summary>
	public GameObject CreateTurnaround()
	{
		GameObject obsCent = new GameObject("obsCent");
		obsCent.transform.parent = areasTrans;
		
		var splicePillarIndex = UnityEngine.Random.Range(0,thirdModels.Length);
		var spacerPillarIndex =  UnityEngine.Random.Range(0,thirdModels.Length);
		// If both rolls match, the spacer falls back to index 0, so the two pillar types differ
		// unless the splice index is also 0.
		if (spacerPillarIndex == splicePillarIndex) { spacerPillarIndex = 0; }

		for (var a = 0; a < 5; a++)
		{
			var adeg = a*22.5f;

			var obj = Instantiate(pillarWall) as GameObject;
			obj.transform.parent = obsCent.transform;
			obj.Localize();
			obj.transform.localPosition = new Vector3(Mathf.Cos(adeg*Mathf.Deg2Rad)*20,0,Mathf.Sin(adeg*Mathf.Deg2Rad)*20);
			obj.transform.localRotation = Trans.QuatY(-adeg);

			var splicePillar = Instantiate(thirdModels[splicePillarIndex]) as GameObject;
			splicePillar.transform.parent = obsCent.transform;
			splicePillar.Localize();
			splicePillar.transform.localPosition = new Vector3(Mathf.Cos(adeg*Mathf.Deg2Rad)*10,0,Mathf.Sin(adeg*Mathf.Deg2Rad)*10);
			splicePillar.transform.localRotation = Trans.QuatY(-adeg);
			this.SetObMats(splicePillar);

			var boostplate = Instantiate(boosterTrigger) as GameObject;
			boostplate.transform.parent = obsCent.transform;
			boostplate.Localize();
			boostplate.transform.localPosition = new Vector3(Mathf.Cos(adeg*Mathf.Deg2Rad)*10,0,Mathf.Sin(adeg*Mathf.Deg2Rad)*10);
			boostplate.transform.localScale = new Vector3(8+5,2f,2*2f);
			var boostAngle = -adeg;
			// Against the flow the plate is turned a further 180, so its push is reversed.
			if (flowDirection == -1 ) { boostAngle -= 180; };
			boostplate.transform.localRotation = Trans.QuatY(boostAngle);
			var boostaffecter = boostplate.GetComponent<UtilAreaAffect>();
			// Turn boosters push 1.618 times harder than the straight booster: with flowStrength 8
			// that is about 12.94.
			boostaffecter.aePropulsion = flowStrength*1.618f;

			// The sign of affectAngle also flips with the flow direction.
			if (flowDirection == -1 ) { boostaffecter.affectAngle = 15.25f; }
			else { boostaffecter.affectAngle = -15.25f; }

			var adeg2 = adeg+11.25f;

			if (adeg2 > 91) {
				continue;
			}
			var spacerPillar = Instantiate(thirdModels[spacerPillarIndex]) as GameObject;
			spacerPillar.transform.parent = obsCent.transform;
			spacerPillar.Localize();
			this.SetObMats(spacerPillar);
			spacerPillar.transform.localPosition = new Vector3(Mathf.Cos(adeg2*Mathf.Deg2Rad)*10,0,Mathf.Sin(adeg2*Mathf.Deg2Rad)*10);
			spacerPillar.transform.localRotation = Trans.QuatY(-adeg2);

			var obj2 = Instantiate(pillarWall) as GameObject;
			obj2.transform.parent = obsCent.transform;
			obj2.Localize();
			obj2.transform.localPosition = new Vector3(Mathf.Cos(adeg2*Mathf.Deg2Rad)*20,0,Mathf.Sin(adeg2*Mathf.Deg2Rad)*20);
			obj2.transform.localRotation = Trans.QuatY(-adeg2);

		}
		return obsCent;
	}

 
	
	/// <summary>
	/// Lays pillars at local z 4, 8, ... up to 4*(straightLength-1), with random obstacles and the
	/// checker pillar at checkerPos. It then adds two side walls and one booster that covers the
	/// whole length.
	/// </summary>
	public GameObject CreateStraight()
	{
		GameObject obsCent = new GameObject("obsCent");
		obsCent.transform.parent = areasTrans;
		var randPillarIndex = 0;
		
		for (var z = 1; z < straightLength; z++)
		{
			// randomized obstacles
			if ((z-1)%(4*3) == 0 && z > 6 && z < straightLength-6 )
			{
				var challengeIndex = Random.Range(0,obstacleObjects.Length);
				// Walks forward from the random index, wrapping at the end, to the first index not
				// yet placed. If every index is placed, it ends back at the start index, which is
				// used again.
				for (int t = 0; t < obstacleObjects.Length; t++)
				{
					if (!obstaclesPlaced.Contains(challengeIndex)) {
						t = 100000;
						break; // done
					}
					challengeIndex+=1; if (challengeIndex >= obstacleObjects.Length) { challengeIndex = 0; }
				}
				obstaclesPlaced.Add(challengeIndex); // add choice to placed list
				var obstacleObject = Instantiate(obstacleObjects[challengeIndex]) as GameObject;
				obstacleObject.transform.parent = obsCent.transform;
				obstacleObject.Localize();
				this.SetObMats(obstacleObject);
				obstacleObject.transform.localPosition = new Vector3(0,0,z*4);
				if (flowDirection == -1) {obstacleObject.transform.localRotation = Trans.QuatY(180);}
			}
			// The pillar model is rolled again at z 1, 5, 9 and so on, so pillars come in runs of
			// four of the same model.
			if ((z-1)%(4) == 0 )
			{
				randPillarIndex = Random.Range(0,straightPilModels.Length);
			}

			var pillarModel = straightPilModels[randPillarIndex];

			if (z == checkerPos)
			{
				pillarModel = checkerModels[0];
				// Checkpoint triggers are created only on the server, where laps are scored.
				if (Network.isServer)
				{
					var checkTrigger = Instantiate(checkpointTrigger) as GameObject;
					checkTrigger.transform.parent = obsCent.transform;
					checkTrigger.Localize();
					checkTrigger.transform.localPosition = new Vector3(0,0,z*4);
					checkTrigger.transform.localScale = new Vector3(9+5,2,2*2);
					CollisionDelegator checkDelegator = checkTrigger.GetComponent<CollisionDelegator>();
					
					// genSide is read once, when the trigger is made, to choose the callback. The
					// callback itself reads only the two dictionaries.
					if (genSide == 1)
					{
						// A touch while both flags are 1 awards a lap and clears the other
						// checkpoint's flag; then this checkpoint's flag is set. Trace: side 1
						// sets check1. Side 2 finds check2 at 0, so no lap, and sets it. Side 1
						// then finds both at 1, clears check2 and awards a lap, so side 2 must be
						// passed again before the next lap.
						DelegateGameObject checkDelegate = delegate (GameObject inc_col_ob) {
							Unit gotUnit =  inc_col_ob.GetComponent<Unit>();
							if (gotUnit == null) { return; }
							if (gotUnit.IsPrimary() != 1) { return; }
							if (check1status[gotUnit.GetID()] == 1 && check2status[gotUnit.GetID()] == 1)
							{
								check2status[gotUnit.GetID()] = 0;
								AwardLapUnit(gotUnit);
							}
							check1status[gotUnit.GetID()] = 1;
						};
						checkDelegator.callback = checkDelegate;
					}
					else {
						// Mirror of the side 1 callback: on a lap it clears check1, and every
						// touch sets check2.
						DelegateGameObject checkDelegate = delegate (GameObject inc_col_ob) {
							Unit gotUnit =  inc_col_ob.GetComponent<Unit>();
							if (gotUnit == null) { return; }
							if (gotUnit.IsPrimary() != 1) { return; }
							if (check1status[gotUnit.GetID()] == 1 && check2status[gotUnit.GetID()] == 1)
							{
								check1status[gotUnit.GetID()] = 0;
								AwardLapUnit(gotUnit);
							}
							check2status[gotUnit.GetID()] = 1;
						};
						checkDelegator.callback = checkDelegate;
					}
				}
			}
			
			var obj = Instantiate(pillarModel) as GameObject;
			obj.transform.parent = obsCent.transform;
			obj.Localize();
			this.SetObMats(obj);
			obj.transform.localPosition = new Vector3(0,0,z*4);
		}
		
		// straight side walls
		var sideWallLeft = Instantiate(pillarWall) as GameObject;
		sideWallLeft.transform.parent = obsCent.transform;
		sideWallLeft.Localize();
		// Side walls sit at x ±10, centered at z 82, and are stretched to 1+straightLength (42)
		// along z.
		sideWallLeft.transform.localPosition = new Vector3(-10,0,straightLength*2);
		sideWallLeft.transform.localScale = new Vector3(1,1,1+straightLength);
		var sideWallRight = Instantiate(pillarWall) as GameObject;
		sideWallRight.transform.parent = obsCent.transform;
		sideWallRight.Localize();
		sideWallRight.transform.localPosition = new Vector3(10,0,straightLength*2);
		sideWallRight.transform.localScale = new Vector3(1,1,1+straightLength);
		var boostplate = Instantiate(boosterTrigger) as GameObject;
		boostplate.transform.parent = obsCent.transform;
		boostplate.Localize();
		boostplate.transform.localPosition = new Vector3(0,0,straightLength*2);
		// The booster's depth is straightLength*4, which is 164, covering the pillar span centered
		// at 82.
		boostplate.transform.localScale = new Vector3(9+5,2f,straightLength*2f*2);
		if (flowDirection == -1 ) { boostplate.transform.localRotation = Trans.QuatY(180); }
		var boostaffecter = boostplate.GetComponent<UtilAreaAffect>();
		boostaffecter.aePropulsion = flowStrength;
		var areaPartSystems = boostplate.GetComponentsInChildren<ParticleSystem>();
		foreach (var partSystem in areaPartSystems)
		{
			// Particle emission grows with length: 8*41 gives 328.
			partSystem.emissionRate = 8*straightLength;
		}

		return obsCent;
	}
	/// <summary>
	/// Adds decorative pillars under a threaders_bg object below the course. There is a central
	/// row, two banks of four rows at x ±32 to ±44, one wide base block, and four stacked blocks
	/// past each end. Only two random model indices are drawn, so the scenery uses at most two
	/// models.
	/// </summary>
	public void CreateScenery()
	{
		var bgHang = new GameObject("threaders_bg");
		bgHang.Localize(areasTrans);

		var randIndex = Random.Range(0,straightPilModels.Length);
		var randIndex2 = Random.Range(0,straightPilModels.Length);

		// z takes the values -41, -25, -9, 7, 23 and 39, giving six large pillars placed at z*2.
		for (int z = -straightLength; z < straightLength; z+=16)
		{
			var tIndex = randIndex;
			if (randIndex == 0 || randIndex == 4) { tIndex = 1; } // trim off the nubs

			var obj = Instantiate(straightPilModels[tIndex]) as GameObject;
			obj.Localize(bgHang);
			obj.transform.localPosition = new Vector3(0,-16*1,z*2);
			obj.transform.localScale = new Vector3(4,4,4);
			this.SetObMats(obj);
		}

		// Eleven z steps from -41 to 39, each placing four pillars on each side, 88 in all.
		for (int z = -straightLength; z < straightLength; z+=8)
		{
			for (int n = 0; n < 4; n++)
			{
				var obj = Instantiate(straightPilModels[randIndex2]) as GameObject;
				obj.Localize(bgHang);
				obj.transform.localPosition = new Vector3(32+(n*4),-16*3,z*2);
				obj.transform.localScale = new Vector3(1,1,1);
				obj.transform.localRotation = Trans.QuatY(90);
				this.SetObMats(obj);
			}
			for (int n = 0; n < 4; n++)
			{
				var obj = Instantiate(straightPilModels[randIndex2]) as GameObject;
				obj.Localize(bgHang);
				obj.transform.localPosition = new Vector3(-32-(n*4),-16*3,z*2);
				obj.transform.localScale = new Vector3(1,1,1);
				obj.transform.localRotation = Trans.QuatY(90);
				this.SetObMats(obj);
			}
		}


		// Runs once, with z 0, placing a single base block at (0,-72,12).
		for (int z = 0; z < 1; z+=2)
		{
			var bodObj = Instantiate(straightPilModels[randIndex]) as GameObject;
			bodObj.Localize(bgHang);
			bodObj.transform.localPosition = new Vector3(z*64,-72,12);
			bodObj.transform.localScale = new Vector3(12,1,12);
			bodObj.transform.localRotation = Trans.QuatEul(00,90,00);
			this.SetObMats(bodObj);
		}
		
		for (int z = 0; z < 4; z+=1)
		{
			var bodObj = Instantiate(straightPilModels[randIndex2]) as GameObject;
			bodObj.Localize(bgHang);
			// Blocks start 2.5 straight lengths out (102.5) and step 16 further outward. The other
			// end mirrors this in z, one level lower.
			bodObj.transform.localPosition = new Vector3(0,-16*4,straightLength*2.5f+z*16);
			bodObj.transform.localScale = new Vector3(4,2,4);
			bodObj.transform.localRotation = Trans.QuatEul(00,00,00);
			this.SetObMats(bodObj);
		}

		
		for (int z = 0; z < 4; z+=1)
		{
			var bodObj = Instantiate(straightPilModels[randIndex]) as GameObject;
			bodObj.Localize(bgHang);
			bodObj.transform.localPosition = new Vector3(0,-16*5,-(straightLength*2.5f+z*16));
			bodObj.transform.localScale = new Vector3(4,2,4);
			bodObj.transform.localRotation = Trans.QuatEul(00,00,00);
			this.SetObMats(bodObj);
		}
	}

	/// <summary>
	/// Replaces the first two material slots of every child MeshRenderer with matA and matB.
	/// Because all models share these two instances, a change to matB's color recolors the whole
	/// course at once. sharedMaterials returns a copy, so the edited array has to be assigned back.
	/// </summary>
	public void SetObMats (GameObject inc_ob)
	{
		var meshObs = inc_ob.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRend in meshObs)
		{
			var rendMats = meshRend.sharedMaterials;
			if (rendMats.Length > 0) { rendMats[0] = matA; }
			if (rendMats.Length > 1) { rendMats[1] = matB; }
			meshRend.sharedMaterials = rendMats;
		}
	}
	
	/// <summary>
	/// Credits one point to the player and one to their team, sends a message to that player only,
	/// then checks the lead again.
	/// </summary>
	public void AwardLapUnit(Unit gotUnit)
	{
		gotUnit.GetPlayer ().CreditScorePoints (1);
		gotUnit.GetTeam ().CreditScorePoints (1);

		Dictionary<string,object> yourMessage  = new Dictionary<string,object>()
		{
			{"i",MasterTime.realTime},
			{"t","You have completed a lap."},
		};
		
		MasterConsole.ServerSendMessage (yourMessage,gotUnit.playerID);
		
		this.CheckLeadTeam ();
	}
	/// <summary>
	/// Picks the joinable team with the highest point score; the strict &gt; keeps the first team
	/// on a tie. Only a change from roundLeadingTeam sends the zone message and the announcement.
	/// </summary>
	public void CheckLeadTeam ()
	{
		float checkMax = -1;
		SubTeam maxSubTeam = null;
		foreach (SubTeam team in MasterPlayers.GetTeamsJoinable ())
		{
			if (team.GetScore ("point") > checkMax)
			{
				checkMax = team.GetScore ("point");
				maxSubTeam = team;
			}
		}
		
		if (maxSubTeam.GetID() != roundLeadingTeam)
		{
			// The zone message comes back through MessageHandler, which calls SetLeadTeam on each
			// receiver to update roundLeadingTeam and the color.
			MasterGame.SendZoneMessage ("{\"act\":\"SetLeadTeam\",\"tid\":"+maxSubTeam.GetID()+"}");	
			Dictionary<string,object> yourMessage;
			// The "c" map assigns the team color hex to character index 0 and the value "0" to the
			// index equal to the team name's length.
			yourMessage = new Dictionary<string,object>()
			{
				{"i",MasterTime.realTime},
				{"t",maxSubTeam.GetName()+" has taken the lead with "+checkMax+" laps."},
				{"c",new Dictionary<string,object>(){
					{"0",MaterialHelper.ColorToHex(maxSubTeam.GetColor())}, {maxSubTeam.GetName().Length.ToString(),"0"},
				}}
			};
			MasterConsole.ServerSendMessage(yourMessage,-2);
		}
	}
	
	public void SetLeadTeam (int inc_team_id)
	{
		SubTeam subTeam = MasterPlayers.GetTeam(inc_team_id);
		// An unknown team ID is ignored, so the leader and the color stay as they were.
		if (subTeam != null)
		{
			roundLeadingTeam = inc_team_id;
			this.SetMatBColor(subTeam.GetColor());
		}
	}

	public void SetMatBColor (Color inc_color)
	{
		// Builds the four-color tween cycle from the team color: 23.62% and 61.82% of the way from
		// black to it, the color itself, then 61.82% of the way from white. Example for red
		// (1,0,0): (0.236,0,0), (0.618,0,0), red, (1,0.382,0.382).
		var col80 = Color.Lerp(Color.black,inc_color,0.2362f);
		var col62 = Color.Lerp(Color.black,inc_color,0.6182f);
		var col38 = Color.Lerp(Color.white,inc_color,0.6182f);
		matTween.colors = new Color[]{col80,col62,inc_color,col38};
	}
}
