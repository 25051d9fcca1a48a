/*
 * Runs a team ball game. The server builds a ring-shaped arena from a random seed, spawns a ball
 * unit in the middle, and awards a point when the ball comes close enough to a team's goal.
 * CreateObstacles is the shared builder: the server calls it through ServerCreateObstacles and
 * relays the same seed, start time and team count to other machines by RPC, and late joiners get
 * them through OnNewPlayer. Team-indexed arrays and dictionaries use team IDs from 2 upward, so
 * slots 0 and 1 stay empty. Each frame the server checks the ball against the goals and relays
 * which team last damaged it; when the ball is destroyed, a callback on it spawns a new one after
 * the preparation delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class zone_bando : MonoBehaviour
{
	/// <summary>
	/// Seed of the last arena build; -1 until CreateObstacles runs, and passed on to late joiners.
	/// </summary>
	[HideInInspector]	public int seedOrig = -1;
	[HideInInspector]	public float mapScale = 1.0f;

	public GameObject areasOb;
	public Transform areasTrans;

	[HideInInspector]	public MaterialColorTween matTween;
	[HideInInspector]	public Color bandoColor;
	[HideInInspector]	public Material matA, matB;
	[HideInInspector]	public GameObject octoOb;
	    
	public GameObject queueParent;
	public int roundNo;
	public List<GameObject> timerObs;
	[HideInInspector]	public GameObject timerPrepOb, timerPrepTeamOb;
	[HideInInspector]	public int roundCheckNextFrame, roundPreparing, roundTeams;
	/// <summary>
	/// Per-team materials and their colour tweens, keyed by team ID (2 upward) and filled by
	/// CreateObstacles; SetTeamMats and ExecuteBando look them up and need the key to exist.
	/// </summary>
	[HideInInspector] public Dictionary<int,MaterialColorTween> teamMatTweens = new Dictionary<int, MaterialColorTween>();
	[HideInInspector] public Dictionary<int, Material> teamMats = new Dictionary<int, Material>();
	public Dictionary<int, int> teamQueue = new Dictionary<int, int>();

	/// <summary>
	/// Seconds; roundPrepDuration is also the delay before a destroyed ball is respawned.
	/// </summary>
	public float roundDuration = 64.0f, roundPrepDuration = 11.0f;
	[HideInInspector] public double roundStartTime = -1.0;
	
	/// <summary>
	/// bandoTeam is the team of the last utility that damaged the ball and is reset to 1 on each
	/// spawn; bandoTeamSent is the last value relayed to other machines, so a relay happens only on
	/// change.
	/// </summary>
	public int bandoTeam = -1, bandoTeamSent = -1;
	/// <summary>
	/// Minimum game-time gap in seconds between team relays, about three per second.
	/// </summary>
	public double bandoTeamSendPrev = 0.0, bandoTeamSendFreq = 0.33333;
	/// <summary>
	/// Indexed by team ID with length 2+roundTeams; goal poses are in the arena's local space at
	/// height 10.
	/// </summary>
	public Vector3[] roundGoalPoses;
	public float[] roundGoalAngles;
	public GameObject[] roundGoals;
	GameObject roundBall;
	public float roundTimeRemain;
	/// <summary>
	/// Recomputed on each build from the team count; also bounds the spawn jitter.
	/// </summary>
	public float courtRadius = 1.0f;
	/// <summary>
	/// Per-team point halfway between the centre and that team's goal, at height 0.
	/// </summary>
	public Dictionary<int,Vector3> powerupPositions = new Dictionary<int, Vector3>();

	public GameObject[] spawnPillars = new GameObject[0];
	public GameObject[] spawnHollowWalls = new GameObject[0];
	public GameObject[] spawnCornerTris = new GameObject[0];

	SubZone subZone;
	zone_bando thisScript;

	/// <summary>
	/// Awake runs before Start, so the materials and the tween exist when Start configures them.
	/// </summary>
	void Awake(){
		matA = new Material(Shader.Find("Standard"));
		matB = new Material(Shader.Find("Standard"));
		matTween = gameObject.AddComponent<MaterialColorTween>();
		seedOrig = -1;
		mapScale = 1.0f;

		roundPrepDuration = 11.0f;
		
		subZone = gameObject.GetComponent<SubZone>();
		// Each joining player is routed to OnNewPlayer, which sends them the current arena
		// parameters.
		subZone.callbackNewPlayer = delegate(GameObject inc_ob) {
			OnNewPlayer(inc_ob.GetComponent<SubPlayer>());
		};
	}
	
	void Start () {
		// CreateObstacles parents the arena under thisScript.transform, so it relies on this
		// assignment having run.
		thisScript = this;
		seedOrig = -1;
		mapScale = 1.0f;
		matTween.SetMaterial(matB);
		// Starts the matB tween from a mid grey; SetMatBColor builds the four-colour cycle.
		SetMatBColor(new Color(0.3822f,0.3822f,0.3822f,1.0f));
		matTween.autoplay = 1;
		matTween.tweenDuration = 2.0;
		
		bandoColor = new Color(0.8f,0.3371f,0.0100f,1.0f );
		// Halfway between a dark brown and the orange bandoColor.
		matA.color = Color.Lerp(new Color(0.37f,0.28f,0.15f),bandoColor,0.5f);
		matA.SetColor( "_EmissionColor", new Color(0.24f,0.211f,0.16f,1.0f) );
		matA.EnableKeyword("_EMISSION");
		
		// With the default 64 s duration this is -57.6.
		roundStartTime = roundDuration * -0.9f;
		
		Viewer.SetSpectateMode(1);
		
		// Only the server builds the first round; clients wait for the CreateObstacles RPC.
		if (Network.isServer){
			PrepareRound();
		}
		
		// Spawns each player near their own goal at half the goal pose, jittered by up to
		// courtRadius/5 on x and z, dropped in at height 10 and turned 180 degrees from the goal
		// angle. Example: with two teams, courtRadius is 55 and team 2's goal is at (-38.5,10,0),
		// so the spawn lands around (-19.25,10,0) within ±11.
		subZone.callbackSpawnPlayer = delegate(object inc_ob) {
			SubPlayer subPlayer = (SubPlayer)inc_ob;
			Vector3 targ = roundGoalPoses[subPlayer.teamID] / 2.0f;
			targ = new Vector3( targ.x + (Random.Range(-courtRadius,courtRadius)/5.0f), 10.0f, targ.z + (Random.Range(-courtRadius,courtRadius)/5.0f) );
			MasterUnits.CreateUnitPrimary(subPlayer.playerID, targ, roundGoalAngles[subPlayer.teamID] + 180.0f );
		};
	}
	
	public void OnMapLoaded(){
		// Defines the ball's unit class: a large, bouncy, low-friction sphere with a very high
		// hull and 0.99 resistance to all damage types, plus a repulse wave utility.
		UnitClass bandoUnit = MasterUnits.CreateUnitClass("bando_bomb");
		bandoUnit.SetName("Bando");
		bandoUnit.SetModelID("bando_ball");
		bandoUnit.colliderRadius = 2.9f;
		// Height equals the diameter, 5.8.
		bandoUnit.colliderHeight = bandoUnit.colliderRadius*2;
		bandoUnit.mass = 0.9f;
		bandoUnit.friction *= 0.38f;
		bandoUnit.bounceRatio = 0.99f;
		bandoUnit.maxHull = 999999;
		bandoUnit.wallUnit = 1;
		bandoUnit.wallUtil = 1;
		bandoUnit.statbarRadius = -2.0f;
		bandoUnit.AddUtil( "repulse_wave", "" );
		bandoUnit.resistances["all"] = 0.99f;
	}
	
	void Update () {
		// Goal checks and team relays run only on the server, and only while a ball exists.
		if (Network.isServer && roundBall != null){
			CheckForGoal();
			CheckBandoTeamSend();
		}
	}
	
	/// <summary>
	/// Compares the ball's position with every goal pose. Within a squared distance of 2.63 (about
	/// 1.62 units) it plays the goal effect here and on all other machines, destroys the ball,
	/// scores the team and drops a "bfg" utility at the ball's last position with its velocity.
	/// </summary>
	public  void CheckForGoal(){
		if (Network.isClient || roundBall == null || !roundBall.activeSelf)
			return;

		Vector3 bandoPos = roundBall.transform.position;

		for (int i = 2; i < (2+roundTeams); i++){
			Vector3 roundGoalOffset = (bandoPos-roundGoalPoses[i]);
			if (roundGoalOffset.sqrMagnitude < 2.63f){
				Unit bandoUnit = roundBall.GetComponent<Unit>();
				
				// Position and velocity are read before DestroyMe so the utility can be spawned
				// where the ball was.
				Vector3 lastPosition = bandoUnit.GetPosition();
				Vector3 lastVelocity = bandoUnit.GetVelocity();
				
				ExecuteBando(bandoUnit.GetID(),i);
				// The ball ID is sent because receivers look the ball up by ID in ExecuteBando.
				GetComponent<NetworkView>().RPC( "ExecuteBando", RPCMode.Others, new object[] {bandoUnit.GetID(),i} );

				// Destroying the ball fires the ObjectDelegator added in ServerSpawnBando, which
				// schedules the next ball.
				bandoUnit.DestroyMe("");

				SubTeam winTeam = MasterPlayers.GetTeam(i);
				winTeam.CreditScorePoints(1.0f);
				// The "c" entry maps key 0 to the team colour as hex, and a key equal to the team
				// name's length to "0".
				MasterConsole.ServerSendMessage(new Dictionary<string, object>(){
					{"i", MasterTime.realTime},
					{"t", winTeam.GetName()+" have scored a goal!"},
					{"c",new Dictionary<string, object>(){
						{0.ToString(), MaterialHelper.ColorToHex(winTeam.GetColor())},
						{winTeam.GetName().Length.ToString(), "0"}
					}}
				},-2);
				
				// Owned by bandoTeam, the last team to damage the ball, which need not be the
				// scoring team i.
				Transform bomb = MasterUtils.CreateUtil("bfg", bandoTeam, -1, -1, lastPosition, 0.0f, lastVelocity);
			}
		}
	}
	
	public void CheckBandoTeamSend(){
		Unit bandoUnit = roundBall.GetComponent<Unit>();

		// Relays only when the team changed and more than bandoTeamSendFreq seconds have passed
		// since the last relay; a change inside that window stays pending and is sent on a later
		// frame.
		if (bandoTeam != bandoTeamSent && MasterTime.gameTime > bandoTeamSendPrev + bandoTeamSendFreq) {
			GetComponent<NetworkView>().RPC( "BandoTeamSend", RPCMode.Others, new object[] {bandoTeam} );
			bandoTeamSent = bandoTeam;
			bandoTeamSendPrev = MasterTime.gameTime;
		}
	}
	
	/// <summary>
	/// Runs on receivers, and locally from BandoDamageCallBack, to tell the ball's model which team
	/// it belongs to; the model may have no receiver for the message.
	/// </summary>
	[RPC]
	public void BandoTeamSend(int inc_team){
		// Reads roundBall, which clients set in OnUnitSpawn.
		Unit bandoUnit = roundBall.GetComponent<Unit>();
		
		if (bandoUnit != null && bandoUnit.GetModelOb() != null)
			bandoUnit.GetModelOb().SendMessage( "SetTeam", inc_team, SendMessageOptions.DontRequireReceiver );
	}
	
	/// <summary>
	/// Goal effect: two lightning bolts run from points 5 units on opposite sides of the goal to
	/// where the ball is. Then, 0.1 s later, bolts run from around the goal to up to ten debris
	/// colliders within 3 units of that spot. Team IDs below 2 have no goal and are ignored, as is
	/// an unknown unit ID.
	/// </summary>
	[RPC]
	public void ExecuteBando(int inc_unit_id, int inc_team_goal){
		Unit bandoUnit = MasterUnits.GetUnit(inc_unit_id);
		if (bandoUnit == null || inc_team_goal < 2)
			return;

		Vector3 bandoPos = bandoUnit.transform.position;
		int lightBolts = 2;
		GameObject goalOb = roundGoals[inc_team_goal];
		float goalYRot = goalOb.transform.eulerAngles.y;
		for (int i = 0; i < lightBolts; i++){
			// With two bolts the origins are 180 degrees apart, starting at the goal's own yaw.
			float yRot = goalYRot + (i*(360.0f/lightBolts));
			GameObject boltOb = new GameObject("bolt"+i);
			boltOb.transform.parent = MasterGame.effectsTrans;
			boltOb.transform.position = new Vector3( goalOb.transform.position.x + Mathf.Cos(yRot*Mathf.Deg2Rad)*5.0f, goalOb.transform.position.y , goalOb.transform.position.z + Mathf.Sin(yRot*Mathf.Deg2Rad)*5.0f );
			MeshGenLightning meshLightning = boltOb.AddComponent<MeshGenLightning>(); 
			meshLightning.destPos = bandoPos;
			meshLightning.arcWidth = 0.518f;
			meshLightning.arcMax = 10;
			meshLightning.arcWidthDelta = -0.125f;
			boltOb.GetComponent<MeshRenderer>().material = teamMats[inc_team_goal];
			SetMaterialColor.SetObjectEmissionColor(boltOb, MasterPlayers.GetTeam(inc_team_goal).GetColor() );
			DelegateGameObject del = delegate(GameObject inc_ob) {
				Destroy(inc_ob);
			};
			// Each first-wave bolt is removed after 2 seconds.
			ObjectDelegator.DelegateDelay(del, 2.0f,boltOb);
		}
		// The delayed delegate below captures this variable, so it sees 5 when it runs, capping
		// debris bolts at 10 and stepping their origins 72 degrees apart.
		lightBolts = 5;
		ObjectDelegator.DelegateDelay(delegate(GameObject inc_ob) {
			// bandoPos was copied before the delay, so the search centres on where the ball was,
			// even though the server has destroyed the ball by then.
			Collider[] overlaps = Physics.OverlapSphere(bandoPos,3.0f,MasterGame.GetLayerMask("debris"));
			int ind = 0;
			foreach (Collider col in overlaps){
				ind++;
				// ind counts from 1, so colliders 1 to 10 get bolts and the rest are skipped.
				if (ind > lightBolts*2)
					continue;
				
				float yRot = ((720.0f/lightBolts)*ind)%2 + goalYRot + (ind*(360.0f/lightBolts));
				GameObject boltOb = new GameObject("boltdeb"+ind);
				boltOb.transform.parent = MasterGame.effectsTrans;
				boltOb.transform.position = new Vector3( goalOb.transform.position.x + Mathf.Cos(yRot*Mathf.Deg2Rad)*5.0f, goalOb.transform.position.y , goalOb.transform.position.z + Mathf.Sin(yRot*Mathf.Deg2Rad)*5.0f );
				MeshGenLightning meshLightning = boltOb.AddComponent<MeshGenLightning>(); 
				// Targets the debris transform rather than a fixed point.
				meshLightning.destTrans = col.transform;
				meshLightning.arcWidth = 0.518f;
				meshLightning.arcLengthMax = 1.6f;
				meshLightning.arcMax = 15;
				meshLightning.arcWidthDelta = -0.1f;
				meshLightning.arcTolerance = 0.525f;
				boltOb.GetComponent<MeshRenderer>().material = teamMats[inc_team_goal];
				SetMaterialColor.SetObjectEmissionColor( boltOb, MasterPlayers.GetTeam(inc_team_goal).GetColor() );
				DelegateGameObject del = delegate(GameObject inc_lbob) {
					Destroy(inc_lbob);
				};
				// Debris bolts live for a random 2.62 to 3.6 seconds.
				ObjectDelegator.DelegateDelay(del, Random.Range(2.62f,3.6f),boltOb);
		   }
	   },0.1f);
	}
	
	/// <summary>
	/// Sends only the joining player the current seed, start time and team count, so they rebuild
	/// the same arena.
	/// </summary>
	public void OnNewPlayer(SubPlayer player){
		GetComponent<NetworkView>().RPC( "CreateObstacles", player.netPlayer, new object[] {seedOrig,(float)roundStartTime,roundTeams} );
	}
	
	public void OnUnitSpawn(GameObject incOb){
		Unit gotUnit = incOb.GetComponent<Unit>();

		// Primary units get a 0.5 resistance to all damage types.
		if (gotUnit != null && gotUnit.IsPrimary() == 1) {
			UnitHull gotHull = incOb.GetComponent<UnitHull>();
			gotHull.AddResistance("all",  0.5f);
		}

		// Ball arrival. On clients this is how roundBall gets set, since only the server stores it
		// at creation. The ball rises from 35 units below over 5 seconds while its scale values
		// step from -0.99 to 0, and it is held kinematic until the delegate below releases it.
		if (gotUnit != null && gotUnit.GetClassID() == "bando_bomb")
		{
			if (!MasterConnect.isServer)
				roundBall = incOb;

			TransTween bandoTrans = incOb.AddComponent<TransTween>();
			bandoTrans.tweenDuration = 5.0f;
			bandoTrans.updateOn = 2;
			bandoTrans.autoplay = 0;
			bandoTrans.synced = 0;
			bandoTrans.tweenStartAfter = 0.0f;
			bandoTrans.tweenLocal = -1;
			bandoTrans.positions = new Vector3[]{new Vector3(0,-35,0),new Vector3(0,-20,0),new Vector3(0,-10,0),new Vector3(0,0,0),new Vector3(0,10,0)};
			bandoTrans.scales = new Vector3[]{
				new Vector3(-0.99f,-0.99f,-0.99f),
				new Vector3(-0.7f,-0.7f,-0.7f),
				new Vector3(-0.6f,-0.6f,-0.6f),
				new Vector3(-0.5f,-0.5f,-0.5f),
				new Vector3(0,0,0)
			};

			gotUnit.EnableKinematic();
			// Five seconds matches the tween; afterwards physics takes over, and height and scale
			// are pinned to their final values of 10 and one.
			ObjectDelegator.DelegateDelay( delegate(GameObject inc_gob) {
				gotUnit.DisableKinematic();
				gotUnit.transform.position = new Vector3(gotUnit.transform.position.x,10,gotUnit.transform.position.z);
				gotUnit.transform.localScale = Vector3.one;
			}, 5.0f);
		}

	}
	
	public void OnUnitDestroy(GameObject inc_ob){
		roundCheckNextFrame = 1;
		Unit destroyedUnit = inc_ob.GetComponent<Unit>();
	}
	
	
	
	/// <summary>
	/// Server round start. A guard stops re-entry; then the start time is reset, units and
	/// utilities are cleared, and the arena is rebuilt and shared. Pathing is rescanned last so it
	/// sees the new geometry.
	/// </summary>
	public void PrepareRound(){
		if (roundPreparing > 0)
			return;
		roundPreparing = 1;

		roundStartTime = MasterTime.gameTime;
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		ServerCreateObstacles();
		
		MasterGame.PathScan();
		
		roundPreparing = 0;
	}
	
	// Called only by master client
	public void ServerCreateObstacles(int inc_seed = -1){
		// Integer Random.Range excludes the maximum, so seeds run from 0 to 99998.
		if (inc_seed == -1)
			inc_seed = Random.Range( 0, 99999 );

		roundTeams = MasterPlayers.GetNumTeams();
		// Builds locally first, then sends the same arguments so every other machine builds an
		// identical layout.
		CreateObstacles(inc_seed,(float)roundStartTime,roundTeams);
		GetComponent<NetworkView>().RPC( "CreateObstacles", RPCMode.Others, new object[]{inc_seed,(float)roundStartTime,roundTeams} );
	}
	
	/// <summary>
	/// Rebuilds the whole arena from the seed and team count on every machine. Example: 4 teams
	/// give courtRadius 55 and 20 wall segments; 3 teams give 35+15+10 = 60 and 15 segments. Ends
	/// by asking for a ball, which only the server creates.
	/// </summary>
	[RPC]
	public void CreateObstacles(int inc_seed, float inc_start_time, int inc_roundTeams){
		roundStartTime = inc_start_time;
		roundTeams = inc_roundTeams;

		Viewer.SetSpectateMode(1);
		
		seedOrig = inc_seed;
		// Seeding Unity's global generator makes random draws after this point match on every
		// machine that uses the same seed.
		Random.seed = seedOrig;
		
		// Fewer than four teams get 10 extra units of radius.
		courtRadius = 35 + (roundTeams*5);
		if (roundTeams < 4)
			courtRadius += 10;

		// Five wall segments per team.
		int teamSegs = (roundTeams*5);
		
		// Destroying the old root removes the previous arena before the new one is built.
		if (areasOb != null)
			Destroy(areasOb);
		
		areasOb = new GameObject("areas");
		areasTrans = areasOb.transform;
		// Raised 10 units and scaled by mapScale; goal poses and powerup positions are in this
		// local space.
		areasTrans.parent = thisScript.transform;
		areasTrans.localPosition = new Vector3(0,10,0);
		areasTrans.localScale = Vector3.one * mapScale;
		
		GameObject shortOfTorOb = new GameObject("undertor");										shortOfTorOb.transform.parent = areasTrans;					Trans.Localize(shortOfTorOb);
		// Turned half a segment, matching the 180/teamSegs offset used for the walls.
		shortOfTorOb.transform.localRotation = Trans.QuatY( 180.0f / teamSegs );					shortOfTorOb.transform.localPosition = new Vector3(0,-5.5f,0);
		MeshGenTorus shortMeshTor = shortOfTorOb.AddComponent<MeshGenTorus>();							
		shortMeshTor.bands = teamSegs; 																shortMeshTor.bandFaces = 10; shortMeshTor.submeshes = 1;
		shortMeshTor.insideOut = 1;																	shortMeshTor.bandRotDelta = 0;
		shortMeshTor.bandWidth = courtRadius/2; 													shortMeshTor.radius = 2.0f + courtRadius/2;
		shortMeshTor.InitComponents();																SetObMats(areasOb);

		octoOb = new GameObject("perimeter");														octoOb.transform.parent = areasTrans; 						Trans.Localize(octoOb);
		octoOb.transform.localPosition = new Vector3(0,4,0);
		MeshGenTorus meshTor = octoOb.AddComponent<MeshGenTorus>();									meshTor.bands = teamSegs;													meshTor.bandFaces = 5; 				meshTor.bandWidth = 5;																												meshTor.radius = courtRadius;												meshTor.InitComponents();									SetObMats(octoOb);

		GameObject pedOb = new GameObject("pedastal");												pedOb.transform.parent = areasTrans;						Trans.Localize(pedOb);
		pedOb.transform.localScale = new Vector3(4,1,4);											pedOb.transform.localPosition = new Vector3(0,-22,0);		pedOb.transform.localRotation = Trans.QuatY( 360.0f / (roundTeams*roundTeams) );
		// The torus component sits on the arena root but renders into pedOb's renderer and filter.
		// It uses three bands per team, or two once there are more than three teams. pedOb then
		// serves as the template for the stacked copies and the pillars.
		MeshGenTorus pedTor = areasOb.AddComponent<MeshGenTorus>();									pedTor.bands = 3*roundTeams; if (roundTeams > 3) pedTor.bands = 2*roundTeams;pedTor.thisMeshRend = pedOb.AddComponent<MeshRenderer>();	   pedTor.thisMeshFilt = pedOb.AddComponent<MeshFilter>();											pedTor.bandFaces = 5; 				pedTor.bandRotDelta = -25;	pedTor.bandWidth = 0.62f;	pedTor.radius = 2.62f;		pedTor.submeshes = 2;		pedTor.alternateFaces = 1;										pedTor.generateOnStart = 0; 		pedTor.InitComponents();	pedTor.GenerateMesh();		SetObMats(pedOb);
		// Eight copies stacked downward, with scale from 1 to 3.1 in steps of 0.3 and height from
		// -5 to -22.5.
		for (int ws = 0; ws < 8; ws++) {																																												GameObject newPedOb = (GameObject)Object.Instantiate(pedOb);				newPedOb.transform.parent = areasOb.transform;				newPedOb.transform.localScale = new Vector3(1+(0.3f*ws),1,1+(0.3f*ws));			newPedOb.transform.localPosition = new Vector3(0,-5+(-2.5f*ws),0);	newPedOb.transform.localRotation = Trans.QuatY(0);		}

		// The midpoint of two unit vectors half a segment apart has length cos(90/teamSegs), so
		// wallLen is courtRadius times that. Example: 20 segments and radius 55 give cos 4.5° ≈
		// 0.9969 and wallLen ≈ 54.83, which becomes about 54.68 after subtracting 3/20.
		float wallLen = Vector3.Lerp(new Vector3(Mathf.Cos((180.0f / (float)teamSegs)*Mathf.Deg2Rad),0,Mathf.Sin((180.0f / (float)teamSegs)*Mathf.Deg2Rad)),Vector3.right,0.5f).magnitude*courtRadius;
		float wallScale = wallLen / courtRadius;
		wallLen += ( -3.0f/teamSegs );
		// One box-collider wall per segment, centred at i*360/teamSegs plus half a segment and
		// scaled to about 1.9 band widths by 15 by courtRadius.
		for (int i = 0; i < teamSegs; i++) {
			float yRot = i*(360.0f/(float)teamSegs) + (180.0f / (float)teamSegs);
			GameObject subOb = new GameObject("wall_"+i);				subOb.transform.parent = thisScript.areasTrans;						subOb.transform.localPosition = new Vector3(Mathf.Cos(yRot*Mathf.Deg2Rad),0,Mathf.Sin(yRot*Mathf.Deg2Rad)) * (wallLen); subOb.transform.localRotation = Trans.QuatY(-yRot);		subOb.transform.localScale = new Vector3(meshTor.bandWidth*1.9f*wallScale, 15.0f, 1.0f*courtRadius);	
			subOb.AddComponent<BoxCollider>();														subOb.AddComponent<Wall>();
		}

		// Sized 2+roundTeams so team IDs index directly.
		roundGoalAngles = new float[2+roundTeams];
		roundGoalPoses = new Vector3[2+roundTeams];
		roundGoals = new GameObject[2+roundTeams];
		
		int teamInd = -1;

		// Template goal ring. Its mesh is generated once and cloned four times per team, and the
		// template is hidden after the loop.
		GameObject goalOb = new GameObject("_goalpost");		MeshGenTorus goalMTor = areasOb.AddComponent<MeshGenTorus>();									goalMTor.bands = 15; goalMTor.bandFaces = 5; goalMTor.bandRotDelta = 10.0f; goalMTor.bandWidth = 1.0f;	goalMTor.radius = 5.0f;		goalMTor.submeshes = 2;		goalMTor.alternateFaces = 5;											goalMTor.alternateBands = 1;	goalMTor.thisMeshRend = goalOb.AddComponent<MeshRenderer>();	   goalMTor.thisMeshFilt = goalOb.AddComponent<MeshFilter>();
		goalMTor.generateOnStart = 0; 		goalMTor.InitComponents();																																																				goalMTor.GenerateMesh();		goalOb.transform.parent = areasTrans;					goalOb.transform.localPosition = new Vector3(0,-5,0);
		
		for (int i = 2; i < (2+roundTeams); i++)
		{
			teamInd++;
			Color teamColor = MasterPlayers.GetTeam(i).GetColor();
			
			teamMats[i] = new Material(Shader.Find("Standard"));
			teamMatTweens[i] = gameObject.AddComponent<MaterialColorTween>();
			teamMatTweens[i].tweenDuration = 5.0;
			teamMatTweens[i].SetMaterial(teamMats[i]);
			teamMatTweens[i].colors = new Color[]{ Color.Lerp(Color.black,teamColor,0.2362f), Color.Lerp(Color.black,teamColor,0.6182f), teamColor, Color.Lerp(Color.black,teamColor,0.6182f) };
			
			// Goals are spread evenly; with two teams they are turned -90 degrees so they sit at
			// -90 and 90.
			float teamAngle = teamInd*(360.0f/roundTeams);

			if (roundTeams == 2) teamAngle+=-90.0f;
			
			roundGoalAngles[i] = teamAngle;
			// Goals sit at 0.7 of the court radius, using sin for x and cos for z.
			roundGoalPoses[i] = new Vector3(Mathf.Sin(teamAngle*Mathf.Deg2Rad)*courtRadius*0.7f, 10, Mathf.Cos(teamAngle*Mathf.Deg2Rad)*courtRadius*0.7f);
			
			GameObject newGoalOb = (GameObject)Object.Instantiate(goalOb);
			SetTeamMats( newGoalOb, i );
			roundGoals[i] = newGoalOb;
			newGoalOb.transform.parent = thisScript.areasTrans;
			newGoalOb.transform.localPosition = roundGoalPoses[i] + new Vector3(0,-5,0);
			newGoalOb.transform.localRotation = Trans.QuatY(teamAngle+90.0f);
			newGoalOb.transform.localScale = new Vector3(1, 0.618f, 1);

			// The extra clones stack smaller rings lower under the goal; only the first is kept in
			// roundGoals for ExecuteBando.
			GameObject newGoalOb2 = (GameObject)Object.Instantiate(goalOb);
			SetTeamMats( newGoalOb2, i );
			newGoalOb2.transform.parent = thisScript.areasTrans;
			newGoalOb2.transform.localPosition = roundGoalPoses[i] + new Vector3(0,-16,0);
			newGoalOb2.transform.localRotation = Trans.QuatY(teamAngle+270.0f);
			newGoalOb2.transform.localScale = new Vector3(0.62f, 0.218f, 0.62f);


			GameObject newGoalOb3 = (GameObject)Object.Instantiate(goalOb);
			SetTeamMats( newGoalOb3, i );
			newGoalOb3.transform.parent = thisScript.areasTrans;
			newGoalOb3.transform.localPosition = roundGoalPoses[i] + new Vector3(0,-24,0);
			newGoalOb3.transform.localRotation = Trans.QuatY(teamAngle+90.0f);
			newGoalOb3.transform.localScale = new Vector3(0.38f, 0.218f, 0.38f);

			GameObject newGoalOb4 = (GameObject)Object.Instantiate(goalOb);
			SetTeamMats( newGoalOb4, i );
			newGoalOb4.transform.parent = thisScript.areasTrans;
			newGoalOb4.transform.localPosition = roundGoalPoses[i] + new Vector3(0,-24,0);
			newGoalOb4.transform.localRotation = Trans.QuatY(teamAngle+270.0f);
			newGoalOb4.transform.localScale = new Vector3(0.19f, 4.218f, 0.19f);
			

			GameObject powerupSector = new GameObject(i+"_powerup_");
			// Radius of the team's powerup sphere, for example 3.25 with four teams.
			float powerupTeamWidth = 2.25f + (roundTeams*0.25f);
			powerupSector.transform.parent = thisScript.areasTrans;
			powerupPositions[i] = new Vector3(roundGoalPoses[i].x*0.5f, 0f, roundGoalPoses[i].z*0.5f);
			powerupSector.transform.localPosition = powerupPositions[i];
			powerupSector.transform.localRotation = Trans.QuatY(teamAngle);
			powerupSector.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			SphereCollider teamCollide = powerupSector.AddComponent<SphereCollider>();
			teamCollide.radius = powerupTeamWidth;
			Wall powerupWall = powerupSector.AddComponent<Wall>();
			powerupWall.affUnit = 2;
			powerupWall.affUtil = 2;
			powerupWall.team = i;

			// Eleven pedestal copies every 8 units from -40 to 40 relative to the powerup point,
			// then four thin ones from 56 to 80.
			for (int ps = -5; ps < 6; ps++) {
				GameObject subOb = (GameObject)Object.Instantiate(pedOb);
				subOb.transform.parent = areasOb.transform;
				subOb.transform.localScale = new Vector3(powerupTeamWidth/2.8f,0.5f,powerupTeamWidth/2.8f);
				subOb.transform.localPosition = powerupPositions[i]+ new Vector3(0,ps*8.0f,0);
				subOb.transform.localRotation = Trans.QuatY(teamAngle);
				SetTeamMats(subOb,i);
			}
			for (int ps = 7; ps < 11; ps++) {
				GameObject subOb = (GameObject)Object.Instantiate(pedOb);
				subOb.transform.parent = areasOb.transform;
				subOb.transform.localScale = new Vector3(0.14f,0.2f,0.14f);
				subOb.transform.localPosition = powerupPositions[i]+ new Vector3(0,ps*8.0f,0);
				subOb.transform.localRotation = Trans.QuatY(teamAngle);
				SetTeamMats(subOb,i);
			}

			// Decorative ring below the court, between the goal and the centre, spun by a
			// 125-second tween through 120-degree steps.
			GameObject spinny = new GameObject(i+"_decor");								spinny.transform.parent = areasTrans;			spinny.transform.localPosition = new Vector3(Mathf.Sin(teamAngle*Mathf.Deg2Rad)*courtRadius*0.618f, -courtRadius*0.7f, Mathf.Cos(teamAngle*Mathf.Deg2Rad)*courtRadius*0.618f);			spinny.transform.localRotation = Trans.QuatEul(new Vector3(90,90+teamAngle,0));			spinny.transform.localScale = new Vector3(1, 1, 0.5f);
			GameObject decorOb = new GameObject(i+"_decor");								Trans.Localize(decorOb, spinny);					MeshGenTorus torusMesh2 = decorOb.AddComponent<MeshGenTorus>();											torusMesh2.bands = 15; torusMesh2.bandFaces = 10;torusMesh2.bandWidth = 10;				torusMesh2.radius = courtRadius/2;						torusMesh2.submeshes = 2;	torusMesh2.bandRot = 18.0f;			torusMesh2.alternateFaces = 1;							torusMesh2.InitComponents();
			SetTeamMats(decorOb,i);
			TransTween torusTween = decorOb.AddComponent<TransTween>();					torusTween.tweenDuration = 125.0f;				torusTween.updateOn = 1;					torusTween.autoplay = 1;								torusTween.rotations = new Vector3[]{new Vector3(0,0,0),new Vector3(0,120,0),new Vector3(0,120*2,0)};
		}

		// Hides the template goal so only the team clones show.
		goalMTor.thisMeshFilt.gameObject.SetActive(false);

		ServerSpawnBando();
    }


	/// <summary>
	/// Server only. Spawns the ball at the origin, resets bandoTeam and wires two hooks. The
	/// destroy callback calls ServerSpawnBando again after roundPrepDuration, and the damage
	/// callback records the attacking team and passes the damage through unchanged.
	/// </summary>
	public void ServerSpawnBando(){
		if (Network.isServer){
			bandoTeam = 1; 
			roundBall = MasterUnits.CreateUnit( 1, -1, "bando_bomb", Vector3.zero);

			Unit bandoUnit = roundBall.GetComponent<Unit>();

			DelegateGameObject callbackKill2 = delegate(GameObject inc_asob) {
				Unit ausUnit = inc_asob.GetComponent<Unit>();
				DelegateGameObject del = delegate(GameObject inc_ob) {
					ServerSpawnBando();
				};
				ObjectDelegator.DelegateDelay(del, roundPrepDuration);
			};
			ObjectDelegator delObj = roundBall.AddComponent<ObjectDelegator>();												delObj.callback = callbackKill2;				delObj.invokeOnDestroy = 2;
			bandoUnit.hullScript.damageCallbacks.Add( delegate(GameObject incUtilOb, float incDamage, string incType) { BandoDamageCallBack(incUtilOb, incDamage, incType); return incDamage; } );
		}
	}
	
	/// <summary>
	/// Needs the damage source to carry a Utility. When its team differs from the stored one, the
	/// new team is stored and applied to the local model; CheckBandoTeamSend relays it to other
	/// machines later.
	/// </summary>
	public void BandoDamageCallBack(GameObject incUtilOb, float incDamage, string incType){
		Utility gotUtil = incUtilOb.GetComponent<Utility>();
		Unit bandoUnit = roundBall.GetComponent<Unit>();
		if (bandoUnit != null && bandoTeam != gotUtil.GetTeamID()){
			bandoTeam = gotUtil.GetTeamID();
			BandoTeamSend(bandoTeam);
		}
	}
	
	/// <summary>
	/// Overwrites the first two material slots of every renderer under the object with matA and
	/// matB, leaving any further slots as they were.
	/// </summary>
	public void SetObMats(GameObject inc_ob){
		MeshRenderer[] subOblist = inc_ob.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer subOb in subOblist){
			Material[] tMat = subOb.sharedMaterials;
			if (tMat.Length > 0) { tMat[0] = matA; } if (tMat.Length > 1) { tMat[1] = matB; }
			subOb.sharedMaterials = tMat;
		}
	}
	
	/// <summary>
	/// Same pattern, with the team material in slot 0 and matA in slot 1; teamMats must already
	/// hold the team.
	/// </summary>
	public void SetTeamMats(GameObject inc_ob, int inc_team){
		MeshRenderer[] subOblist = inc_ob.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer subOb in subOblist){
			Material[] tMat = subOb.sharedMaterials;
			if (tMat.Length > 0) tMat[0] = teamMats[inc_team]; if (tMat.Length > 1) tMat[1] = matA;
			subOb.sharedMaterials = tMat;
		}
	}
	
	/// <summary>
	/// Four-step cycle for the autoplaying matB tween: 31.82% and 61.82% of the colour from black,
	/// the colour itself, then the colour with 38.18% white mixed in.
	/// </summary>
	public void SetMatBColor(Color inc_color){
		matTween.colors = new Color[]{ Color.Lerp(Color.black,inc_color,0.3182f), Color.Lerp(Color.black,inc_color,0.6182f), inc_color, Color.Lerp(Color.white,inc_color,0.6182f) };
	}
}
