/*
 * Runs an airship capture mode. The server builds each round from a random seed and sends that
 * seed to every client, so all peers produce the same layout. Update then times how long one team
 * has held the control utility and sends console messages when control changes, when 20 seconds
 * remain, and when the round is won. A win by a team other than roundTeamID destroys the airship
 * on every peer. The winner becomes the new roundTeamID, and PrepareRound runs again after a
 * delay. The wind perimeter and the client-only scenery are built once in Start.
 */
using UnityEngine;

using System.Collections.Generic;

public class zone_airship : MonoBehaviour {
	public GameObject carrierFab;
	public GameObject carrierExploFab;
	public GameObject fangenFab;
	public GameObject fangenRFab;
	public GameObject[] cloudFabs;
	public GameObject windSphereFab;
	/// <summary>
	/// areasOb, areasTrans, mapScale and seedOrig are plain shared fields; seedOrig holds the last
	/// round seed so late joiners can be sent it.
	/// </summary>
	[HideInInspector] public GameObject areasOb;
	[HideInInspector] public Transform areasTrans;
	[HideInInspector] public GameObject sceneOb;
	[HideInInspector] public GameObject controlOb;
	[HideInInspector] public Utility controlUtil;
	/// <summary>
	/// Seconds the current controlTeam has held the control utility. After a win it is set to minus
	/// controlTimeToWin so the win check cannot fire again while the next round is pending.
	/// </summary>
	public double controlTime;
	/// <summary>
	/// Game time when the 20-second warning was sent, or 0 if it has not been sent for the current
	/// hold.
	/// </summary>
	public double controlTimeWarned;
	public int controlTeam = -1;
	[HideInInspector] public double controlTimeToWin = 64;
	[HideInInspector] public int seedOrig = -1;
	[HideInInspector] public float mapScale = 1;
	[HideInInspector] public int roundCheckNextFrame;
	public double roundStartTime = -1;
	/// <summary>
	/// 1 while PrepareRound runs, -1 while waiting for the delayed PrepareRound after a win, and 0
	/// otherwise; the control-tracking block in Update only runs at 0.
	/// </summary>
	public int roundPreparing = 0;
	/// <summary>
	/// Team that owns the airship for the round. ServerCreateObstacles raises it to at least 2, and
	/// it becomes the winner after each round.
	/// </summary>
	public int roundTeamID;
	[HideInInspector] public SubTeam roundTeam;
	
	public Material terrainMat;
	public Material teamMat;
	private string description = "Seize the enemy's airship by holding the generator shutoff button in the top control room. The team to control the button for 90 seconds wins the round. Low density atmosphere conditions reduce vessel friction and hull strength.";
	
	public static UIMenuFrame menuFrame;
	public static SubZone subZone;
	public static zone_airship thisScript;
	/// <summary>
	/// Kept apart from UnityEngine.Random so server-only draws do not shift the seeded sequence
	/// that clients repeat.
	/// </summary>
	private static System.Random delayRandom = new System.Random();
  private void Awake() {
		thisScript = this;
		subZone = gameObject.GetComponent<SubZone>();
		teamMat = new Material(Shader.Find("Standard"));
		
		// The callbacks are set in Awake, so SubZone can call them before Start runs.
		subZone.callbackNewPlayer = delegate(GameObject inc_ob) {
			OnNewPlayer(inc_ob.GetComponent<SubPlayer>());
		};
		subZone.callbackSpawnPlayer = delegate(object inc_ob) {
			SubPlayer player_script = (SubPlayer)inc_ob;
			// Players normally spawn in the band z from -106 to -48; members of the team holding
			// control spawn at z from 64 to 128 instead.
			Vector3 player_pos = new Vector3(Random.Range(-44f,44f), 10, Random.Range(-106f,-48f));
			if (player_script.teamID == controlTeam) {
				player_pos.z = Random.Range(64f,128f);
			}
			MasterUnits.CreateUnitPrimary(player_script.playerID, player_pos, 0f);
		};
	}
	private void Start() {
		controlTimeToWin = 64;
		seedOrig = -1;
		mapScale = 1;
		// Viewer.SetSpectateMode(1) is called on every peer; only the server scans paths and
		// starts the first round.
		Viewer.SetSpectateMode(1);

		if (Network.isServer) {
			MasterGame.PathScan();
			
			PrepareRound();
		}
		
		// The perimeter is built on every peer, but scenery is skipped on a pure server inside
		// InitScenery.
		CreatePerimeter();
		InitScenery();
	}
	public void Update() {
		if (Network.isServer) {
			// Ownership only changes after the current holder has accumulated more than 0.25
			// seconds. A flip within that window just keeps adding time to the old holder.
			if (controlUtil != null && roundPreparing == 0) {
				if (controlTeam != controlUtil.GetTeamID() && controlTime > 0.25) {
					controlTime = 0;
					controlTimeWarned = 0;
					controlTeam = controlUtil.GetTeamID();

					SubTeam controlTeamScript = MasterPlayers.GetTeam(controlTeam);
					// The "c" map is keyed by character offset in "t". For example, for the team
					// name "Red", offset "0" maps to the team colour hex and offset "3" maps to
					// "0".
					Dictionary<string, object> message_dict = new Dictionary<string, object>(){
						{"i", MasterTime.realTime},
						{"t", controlTeamScript.GetName() + " seized the control room interface."},
						{"c", new Dictionary<string, object>(){
							{"0", MaterialHelper.ColorToHex(controlTeamScript.GetColor())},
							{controlTeamScript.GetName().Length.ToString(), "0"}
						}}
					};
					// Teams 0 and below seize silently; warnings and wins below additionally
					// require a team above 1.
					if (controlTeam > 0) {
						MasterConsole.ServerSendMessage(message_dict);
					}
				} else {
					controlTime += Time.deltaTime;
				}
			}
			// With controlTimeToWin 64 this fires once at 44 seconds of holding, because
			// controlTimeWarned is non-zero until the next change of holder.
			if (controlTeam > 1 && controlTimeWarned == 0 && controlTime > (controlTimeToWin-20)) {
				controlTimeWarned = MasterTime.gameTime;
				Dictionary<string, object> message_dict = new Dictionary<string, object>(){
					{"i", MasterTime.realTime}
				};
				SubTeam controlTeamScript = MasterPlayers.GetTeam(controlTeam);
				if (roundTeamID != controlTeam) {
					message_dict["t"] = controlTeamScript.GetName() + " will detonate the airship in 20 seconds.";
				} else {
					message_dict["t"] = controlTeamScript.GetName() + " will secure the airship in 20 seconds.";
				}
				message_dict["c"] = new Dictionary<string, object>();
				((Dictionary<string, object>)message_dict["c"])["0"] = MaterialHelper.ColorToHex(controlTeamScript.GetColor());
				((Dictionary<string, object>)message_dict["c"])[controlTeamScript.GetName().Length.ToString()] = "0";
				MasterConsole.ServerSendMessage(message_dict);
			}
			if (controlTeam > 1 && controlTime > controlTimeToWin) {
				Dictionary<string, object> message_dict = new Dictionary<string, object>(){
					{"i", MasterTime.realTime}
				};
				SubTeam controlTeamScript = MasterPlayers.GetTeam(controlTeam);
				// The holder scores whether it attacked or defended; only an attacking win
				// destroys the airship.
				controlTeamScript.CreditScorePoints(1);
				if (roundTeamID != controlTeam) {
					message_dict["t"] = controlTeamScript.GetName() + " demolished the airship!";
					ServerDestroyAirship();
				} else {
					message_dict["t"] = controlTeamScript.GetName() + " defended the airship.";
				}
				message_dict["c"] = new Dictionary<string, object>();
				((Dictionary<string, object>)message_dict["c"])["0"] = MaterialHelper.ColorToHex(controlTeamScript.GetColor());
				((Dictionary<string, object>)message_dict["c"])[controlTeamScript.GetName().Length.ToString()] = "0";
				MasterConsole.ServerSendMessage(message_dict);
				
				// The winner owns the airship in the next round, so the same team scoring again
				// counts as a defence.
				roundTeamID = controlTeam;
				controlTime = -controlTimeToWin;
				DelegateGameObject del_ob = delegate(GameObject inc_ob) {
					PrepareRound();
				};
				roundPreparing = -1;
				// With controlTimeToWin 64, the next round starts 32 seconds later. PrepareRound's
				// guard only rejects roundPreparing above 0, so the -1 set here does not block it.
				ObjectDelegator.DelegateDelay(del_ob, ((float)controlTimeToWin/2f));
			}
		}
	}
	public void OnUnitDestroy(GameObject inc_ob) {
		if (MasterConnect.isServer) {
			Unit unit_script = inc_ob.GetComponent<Unit>();
			// A token is awarded only on an official connection, for a primary unit destroyed by a
			// known player on another team.
			if ((MasterConnect.connectOfficial == 1) && (unit_script.IsPrimary()>0) && (unit_script.GetDestroyerTeamID() != unit_script.teamID) && unit_script.GetDestroyerPlayerID() > -1) {				
				MasterLogin.AwardToken(unit_script.GetDestroyerPlayerID(), "alpha", 1, unit_script.GetPosition());
			}
		}
	}
	public void OnUnitSpawn(GameObject incOb) {
		Unit unit_script = incOb.GetComponent<Unit>();
		// Applied to each unit as it spawns: a negative resistance on all damage types, plus
		// friction and thrust modifiers.
		unit_script.hullScript.AddResistance("all", (float)-1.62);
		unit_script.movementScript.ApplyFrictionModifier(0.1937f);
		unit_script.movementScript.ApplyThrustModifier(0.5f);
	}
	public void OnNewPlayer(SubPlayer inc_player) {
		if (!Network.isServer)
			return;
		// Sends only the joining player the current seed, start time and owning team, so that
		// player rebuilds the same layout.
		gameObject.GetComponent<NetworkView>().RPC("CreateObstacles", inc_player.netPlayer, new object[]{seedOrig, (float)roundStartTime, roundTeamID, "0"});
	}
	public void PrepareRound() {
		// Runs on the server only; the roundPreparing check stops a second call while one is in
		// progress.
		if (!Network.isServer || roundPreparing > 0)
			return;
		roundPreparing = 1;
		roundStartTime = MasterTime.gameTime;
		controlTime = 0;
		controlTimeWarned = 0;
		// Clearing units and utilities first means the new round starts with no leftovers from the
		// previous one.
		MasterUnits.ClearUnits();
		MasterUtils.ClearUtils();
		
		ServerCreateObstacles(-1);
		roundPreparing = 0;
		
		Dictionary<string, object> message_dict = new Dictionary<string, object>(){
			{"i", MasterTime.realTime},
			{"t", "A new round has started. Capture the northern control room!"}
		};
		MasterConsole.ServerSendMessage(message_dict);
	}
	public void ServerCreateObstacles(int inc_seed=-1) {
		// Random.Range with ints excludes the maximum, so seeds run from 0 to 9998.
		if (inc_seed == -1) { inc_seed = Random.Range(0,9999); }
		seedOrig = inc_seed;
		if (roundTeamID < 2) { roundTeamID = 2; }
		// Builds locally first, then sends the same arguments to all other peers.
		CreateObstacles(inc_seed, (float)roundStartTime, roundTeamID, "0");
		gameObject.GetComponent<NetworkView>().RPC("CreateObstacles", RPCMode.Others, new object[]{inc_seed, (float)roundStartTime, roundTeamID, "0"});
	}
	[RPC] public void CreateObstacles(int inc_seed, float inc_start_time, int inc_team, string carrierRemainList) {
		roundStartTime = inc_start_time;
		// Reseeding Unity's generator makes every peer draw the same sequence below, so cloud
		// placement matches as long as the calls happen in the same order.
		Random.seed = inc_seed;
		
		roundTeam = MasterPlayers.GetTeam(inc_team);
		if (roundTeam != null) {
			// teamMat is one shared material, so setting its colour recolours every object
			// SetObMats assigned it to.
			teamMat.color = roundTeam.GetColor();
		}
		// Any previous airship is removed before the new one is registered under the same name.
		NetOb.DestroyNetOb("airship_spawn");
		
		GameObject carrierOb = Object.Instantiate(carrierFab) as GameObject;
		NetOb.SetNetOb("airship_spawn", carrierOb);
		
		carrierOb.transform.parent = this.transform;
		Trans.Localize(carrierOb);
		
		SetObMats(carrierOb);
		
		// controlUtil, which Update polls, is refreshed here for the new round.
		controlOb = NetOb.GetNetOb("control_flag");
		controlUtil = controlOb.GetComponent<Utility>();
		controlTime = 0;		

		// Four generator positions are used on the right side; the second loop mirrors them across
		// x, giving eight in total.
		Vector3[] fangenPositions = new Vector3[] { 
			new Vector3(67,10,85), 
			new Vector3(75,10,0), 
			new Vector3(66.6f,10,-85), 
			new Vector3(25.5f,10,-130) 
		};
		foreach (Vector3 fanVector in fangenPositions) {
			GameObject fangenRight = Object.Instantiate(fangenRFab) as GameObject;
			fangenRight.transform.parent = carrierOb.transform;
			fangenRight.transform.position = fanVector;
			fangenRight.transform.rotation = Trans.QuatY(-90);
			SetObMats(fangenRight);
		}
		foreach (Vector3 fanVector in fangenPositions) {
			GameObject fangenLeft = Object.Instantiate(fangenFab) as GameObject;
			fangenLeft.transform.parent = carrierOb.transform;
			fangenLeft.transform.position = new Vector3(-fanVector.x,fanVector.y,fanVector.z);
			fangenLeft.transform.rotation = Trans.QuatY(-90);
			SetObMats(fangenLeft);
		}


		// With ringSize 1, r takes -1 and 1 and q takes -5, -3, -1, 1, 3 and 5. That gives 12
		// holes near x plus or minus 128 and z from about -180 to 180, each with four clouds.
		int ringSize = 1;
		for (int r=-ringSize; r<=ringSize; r+=2) {
			for (int q=-(ringSize+4); q<=ringSize+4; q+=2) {
				Vector3 hole_pos = new Vector3(r*128+Random.Range(-40f,40f),10,q*32+Random.Range(-20f,20f));
				for (int c=0; c<4; c++) {
					GameObject cloudOb = Object.Instantiate(cloudFabs[Random.Range(0, cloudFabs.Length)]) as GameObject;
					cloudOb.name = "hide cloud " + r + "-" + q;
					Transform cloudTrans = cloudOb.transform;
					cloudTrans.parent = carrierOb.transform;
					cloudTrans.position = hole_pos + new Vector3(Random.Range(-1.2f,1.2f),Random.Range(-0.25f,0.5f),Random.Range(-1.2f,1.2f));
						Quaternion cloud_rot = Quaternion.identity;
						cloud_rot.eulerAngles = new Vector3(0,Random.Range(0f,360f),0);
					cloudTrans.rotation = cloud_rot;
					cloudTrans.localScale = new Vector3(Random.Range(1.2f,2.2f),Random.Range(0.62f,1.1f),Random.Range(1.2f,2.2f));
					cloudTrans.localRotation = Trans.QuatY(Random.Range(-180f, 180f));
				}
				
				// Utility
				if (Network.isServer) {
					GameObject powerupOb = new GameObject("powerup" + r + "-" + q);
					powerupOb.transform.position = hole_pos;
					powerupOb.transform.parent = carrierOb.transform;
					MapUtilSpawner powerupScript = powerupOb.AddComponent<MapUtilSpawner>();
					// Each hole on the server also gets a pickup spawner every 64 seconds. The
					// list holds eleven entries, with patch_cube and mine appearing twice each.
					powerupScript.spawnFrequency = 64;
					// The first spawn is delayed by one of 8, 16, 24, 32, 40 or 48 seconds;
					// Next excludes the upper bound 7, and a separate generator keeps Unity's
					// seeded sequence the same as on clients.
					powerupScript.delayFirstSpawn = 8 * delayRandom.Next(1, 7);
					powerupScript.utilParams.Add("fission_charger");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("longbow_8");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_cube");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("vortex");		powerupScript.utilLabels.Add("util_pickup");		
					powerupScript.utilParams.Add("mine");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_cell");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_cube");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_synth");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("mine");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("booster");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("zyna_bomb");		powerupScript.utilLabels.Add("util_pickup");
				}
			}
		}
		
		if (Network.isServer) {
			// Six mirrored inner positions get faster spawners, every 32 seconds, with a shorter
			// list.
			Vector3[] towerHoles = new Vector3[] { 
				new Vector3(18,10,-30),
				new Vector3(-18,10,-30),
				new Vector3(25.5f,10,-117),
				new Vector3(-25.5f,10,-117),
				new Vector3(37.5f,10,133),
				new Vector3(-37.5f,10,133)
			};
			foreach (Vector3 hole_pos in towerHoles) {
				GameObject powerupOb = new GameObject("powerupinner");
				powerupOb.transform.position = hole_pos;
				powerupOb.transform.parent = carrierOb.transform;
				MapUtilSpawner powerupScript = powerupOb.AddComponent<MapUtilSpawner>();
				powerupScript.spawnFrequency = 32;
					powerupScript.utilParams.Add("fission_battery");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_cube");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("mine");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_cell");		powerupScript.utilLabels.Add("util_pickup");
					powerupScript.utilParams.Add("patch_cube");		powerupScript.utilLabels.Add("util_pickup");
			}
		}
	}
	/// <summary>
	/// Destroys the airship locally first, then on all other peers.
	/// </summary>
	public void ServerDestroyAirship() {
		DestroyAirship(string.Empty);
		gameObject.GetComponent<NetworkView>().RPC("DestroyAirship", RPCMode.Others, new object[]{string.Empty} );
	}
	[RPC]
	public void DestroyAirship(string inc_mode) {
		GameObject carrierOb = NetOb.GetNetOb("airship_spawn");
		// Returns quietly if no airship is registered.
		if (carrierOb == null) {
			return;
		}
		// Lets scripts on the carrier react before it is destroyed.
		carrierOb.SendMessage("Destroying", inc_mode);
		Destroy(carrierOb);
	}

	public void CreatePerimeter() {
		float perimDist = 430f;
		// Sixteen pivots, each turned 22.5 degrees further, carry a wind sphere 430 units out
		// along local negative x, forming a full ring.
		for (int i=0; i<16; i++) {
			GameObject perimOb = new GameObject("perim"+i);
			perimOb.Localize(this.transform);
			perimOb.transform.localRotation = Trans.QuatY(22.5f*i);
			GameObject windOb = Object.Instantiate(windSphereFab) as GameObject;
			windOb.Localize(perimOb);
			windOb.transform.localPosition = new Vector3(-perimDist,10,0);
			windOb.transform.localScale = new Vector3(16,16,16);
		}
	}
	public void InitScenery() {
		// Scenery is visual only and is skipped on a pure server.
		if (MasterConnect.IsPureServer() > 0)
			return;
		
		sceneOb = new GameObject("scenery");
		sceneOb.transform.parent = this.transform;
		
		int sceneMultiple = 3;
		
		// Without an assigned material, a dull one tinted with the zone colour is used.
		if (terrainMat == null) {
			terrainMat = MaterialHelper.CreateMaterialDull();
			terrainMat.color = subZone.color;
		}
		// Terrain geology
		for (int c=-2;c<=2;c++) {
			// A 5 by 5 grid of planes spaced 255 apart; each plane is about 275 to 285 wide, so
			// neighbours overlap.
			for (int q=-2;q<=2;q++) {
				GameObject planeOb = new GameObject("terrain_plane");
				planeOb.transform.parent = sceneOb.transform;
				planeOb.transform.position = new Vector3(c*(256-1),-275,q*(256-1));
				MeshGenPlaneHex planeScript = planeOb.AddComponent<MeshGenPlaneHex>();
				planeScript.widthSegments = 10;
				planeScript.width = Random.Range(285f,275f);
				planeScript.lengthSegments = 10;
				planeScript.length = Random.Range(285f,275f);
				planeScript.randomRadius = 0.5f;
				planeScript.randomAxisRatio = new Vector3(1,4,1);
				
				// Each plane gets its own material copied from terrainMat, so changing one plane
				// does not affect the others.
				planeOb.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
				planeOb.GetComponent<MeshRenderer>().material.CopyPropertiesFromMaterial(terrainMat);
				planeOb.GetComponent<MeshRenderer>().material.color = terrainMat.color;
				// Emission is the terrain colour blended 80 percent toward black.
				SetMaterialColor.SetObjectEmissionColor(planeOb, Color.Lerp(terrainMat.color,Color.black,0.8f), 0);
			}
		}
		
		// Outer Clouds
		for (int c=-sceneMultiple;c<=sceneMultiple;c++) {
			for (int q=-sceneMultiple;q<=sceneMultiple;q++) {
				// Forty-nine clusters on a 60-unit grid. In C# the remainder c%2 keeps the sign,
				// so column -1 shifts z by -60 and column 1 by +60.
				GameObject cloudOb = GenerateCloudAt(new Vector3(c*60+Random.Range(-10f,10f),Random.Range(-24f,-255f),q*60+(c%2)*60+Random.Range(-10f,10f)));
			}
		}

		// Top Clouds
		for (int c=-(sceneMultiple-1);c<=(sceneMultiple-1);c++) {
			for (int q=-(sceneMultiple-1);q<=(sceneMultiple-1);q++) {
				// A 5 by 5 grid of groups above the play area, with four rock pieces in each.
				Vector3 top_pos = new Vector3(c*64+Random.Range(-20f,20f),Random.Range(40f,65f),q*90+(c%2)*48+Random.Range(-20f,20f));
				for (int i=0; i<4; i++) {
					GameObject cloudOb = Object.Instantiate(cloudFabs[Random.Range(0, cloudFabs.Length)]) as GameObject;
					cloudOb.name = "top rocks " + c + "-" + q;
					Transform cloudTrans = cloudOb.transform;
					cloudTrans.parent = sceneOb.transform;
					cloudTrans.position = top_pos + new Vector3(Random.Range(-1f,1f),Random.Range(-0.25f,0.5f),Random.Range(-1f,1f));
						Quaternion cloud_rot = Quaternion.identity;
						cloud_rot.eulerAngles = new Vector3(0,Random.Range(0f,360f),0);
					cloudTrans.rotation = cloud_rot;
					cloudTrans.localScale = new Vector3(Random.Range(0.62f,1.6f),Random.Range(0.62f,0.8f),Random.Range(0.62f,1.6f));
					cloudTrans.localRotation = Trans.QuatY(Random.Range(-190f, 190f));
				}
			}
		}
		
		// Wind Perimeter
		float perimDist = 350f;
		for (int i=0; i<32; i+=1) {
			// Thirty-two clusters at 11.25-degree steps form a ring of radius 350.
			float perimRads = (11.25f*i)*Mathf.Deg2Rad;
			GameObject clusterOb = GenerateCloudAt(new Vector3(perimDist*Mathf.Cos(perimRads),8,perimDist*Mathf.Sin(perimRads)));
			clusterOb.transform.localScale = new Vector3(Random.Range(8f,7f),Random.Range(5f,3f),Random.Range(8f,7f));
		}
	}
	/// <summary>
	/// Requires sceneOb, which InitScenery creates before its first call. Each cluster holds eight
	/// pieces, and the whole cluster is scaled by 1 to 4.
	/// </summary>
	public GameObject GenerateCloudAt(Vector3 inc_pos) {
		GameObject clusterOb = new GameObject("cloud"+Random.seed);
		clusterOb.transform.parent = sceneOb.transform;
		clusterOb.transform.position = inc_pos;
		for (int i=0; i<8; i++) {
			GameObject cloudOb = Object.Instantiate(cloudFabs[Random.Range(0, cloudFabs.Length)]) as GameObject;
			cloudOb.name = "cloudie";
			Transform cloudTrans = cloudOb.transform;
			cloudTrans.parent = clusterOb.transform;
			cloudTrans.localPosition = new Vector3(Random.Range(-5f,4.25f),Random.Range(-1f,0.55f),Random.Range(-5f,4.25f));
			// Per-axis scale is multiplied by one shared factor from 1 to 2.
			cloudTrans.localScale = new Vector3(Random.Range(1f,2.25f),Random.Range(1f,1.25f),Random.Range(1f,2.25f)) * Random.Range(1f,2f);
				Quaternion cloud_rot = Quaternion.identity;
			cloudTrans.localRotation = Trans.QuatEul(new Vector3(Random.Range(-180f,180f),Random.Range(0f,360f),Random.Range(-180f,180f)));
		}
		clusterOb.transform.localScale = Vector3.one * Random.Range(1f,4f);
		return clusterOb;
	}
	public void SetObMats(GameObject inc_ob) {
		// Covers the object and all its children.
		MeshRenderer[] allMeshRenders = inc_ob.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer eachMeshRender in allMeshRenders) {
			Material[] sharedMats = eachMeshRender.sharedMaterials;
			// Only renderers with at least two material slots are changed; slot 1 becomes the team
			// material.
			if (sharedMats.Length > 1) {
				sharedMats[1] = teamMat;
			}
			// sharedMaterials returns a copy of the array, so the edited array must be assigned
			// back.
			eachMeshRender.sharedMaterials = sharedMats;
		}
	}
}
