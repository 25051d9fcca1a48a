/*
 * Tracks a unit's hull points and spreads hull state over the network. On the server, ApplyDamage
 * applies the "all" resistance, changes the hull through SetHull, credits the attacker and queues
 * per-player damage reports or glimpses. LateUpdate flushes those queues through
 * SendHullNotifications with a per-player throttle, and destroys the unit at zero hull. Clients
 * take hull values from UpdateHull and the notify RPCs, keeping only newer timestamps.
 * DamageNotify sums damage per team, and CreateNotifyText turns those sums into floating numbers
 * and clears them each LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitHull : MonoBehaviour
{
	public float hull = -1;
	public float maxHull = -1;
	public float maxHullMod = 0;	//maxHull + maxHullMod (0) = total hull
	public float notifyDamage;
	[HideInInspector]
	public List<FloatDelegateGameObjectFloatString> damageCallbacks = new List<FloatDelegateGameObjectFloatString>();

	public Dictionary<string,float> resistances = new Dictionary<string, float>(); //names correspond with utility types and unit classes will have various dictionaries

	public Color hullColor = new Color(0,1,1,1);
	/// <summary>
	/// Damage waiting to be shown as floating text, summed per attacking team id; a negative sum is
	/// healing.
	/// </summary>
	public Dictionary<int,float> notifyDamages = new Dictionary<int, float>();
	public Font notifyFont;
	/// <summary>
	/// Running angle in degrees, moved by notifyAngleDelta for each text created, so consecutive
	/// numbers fan out around the unit.
	/// </summary>
	private float lastNotifyAngle;
	public float notifyAngleDelta = -33;
	public float notifySizeThresh = 51;
	Dictionary<int,List<UnitHullApp>> sendApps = new Dictionary<int, List<UnitHullApp>>(); //send helm hulostatus,int is player id of target
	List<int> sendGlimpses = new List<int>();//send glimpsed hullstatus
	/// <summary>
	/// Last send time per recipient player, shared by damage reports and glimpses, so a player gets
	/// at most one of either per sendNotifyInterval.
	/// </summary>
	Dictionary<int,double> sendTimes = new Dictionary<int,double>();
	float sendHullDistSqr = 1937f; //comms...
	float sendNotifyInterval = 0.333333f;//comms..

	//hull effects:
	private float lastHull = -1;
	double playerSendPrev;
	double playerSendValue;
	double playerSendFreq = 0.101f;//comms
	double lastIncHullTimestamp;
	private float lastIncHull;

	public AudioClip warningAudioClip;//resource
	public AudioSource warningAudioSource;
	public double warningAudioMinDelay = 10;
	public float warningAudioThreshold = 14;
	public double warningAudioLastPlayed;

	NetworkView thisNetView;
	Unit unitScript;
	UnitStatBar unitStatBar;
	SubPlayer playerScript;

	public void Awake()
	{
		if (unitScript == null){
			unitScript = transform.GetComponent<Unit>();
		}

		if (unitStatBar == null){
			unitStatBar = transform.GetComponent<UnitStatBar>();
		}
	}//end awake

	// Use this for initialization
	public void Start ()
	{
		if (playerScript == null && unitScript != null){
			playerScript = unitScript.unitPlayer;
		}
		
		if (thisNetView == null){
			thisNetView = gameObject.GetComponent<NetworkView>();
		}	
		SetHull(GetMaxHull());
	}


	public void LateUpdate()
	{
		if (Network.isServer)
		{
			SendHullNotifications();
			if (hull <= 0){
				unitScript.DestroyMe("");
			}

		}else{
			// When no server update is newer than half a second, the client resets to the last
			// received hull every frame, dropping any damage it predicted itself.
			if (lastIncHullTimestamp < MasterTime.realTime-0.5){
				SetHull (lastIncHull);
			}
		}

		CreateNotifyText();


		// Warns only the controlling player, and only while the hull is under
		// warningAudioThreshold, falling and above zero: going from 16 to 12 triggers it, staying
		// at 12 does not.
		if (unitScript.IsControlledByMe() == 1 && warningAudioThreshold > hull && lastHull > hull && hull > 0)
		{
			PlayHullWarning();
		}
		// lastHull stays -1 until the first LateUpdate, so ApplyDamage does nothing before then.
		lastHull = hull;
	}

	public float ApplyDamage(float incDamage, Utility incUtilObScript){
		return ApplyDamage(incDamage, incUtilObScript.gameObject);
	}

	public float ApplyDamage(float incDamage, GameObject incUtilOb, string incType = "")
	{
		// Callbacks get the raw damage on every call, even zero damage or damage that is skipped
		// below.
		foreach (FloatDelegateGameObjectFloatString dmgCallback in damageCallbacks)
		{
			if (dmgCallback == null){
				continue;
			}
			dmgCallback(incUtilOb, incDamage, incType);
		}

		if (incDamage == 0 || maxHull == -1 || lastHull == -1){
			return 0;
		}

		// Healing is not reduced: 100 damage with an "all" resistance of 0.25 becomes 75.
		if (incDamage > 0){
			incDamage -= incDamage*GetResistance("all");
		}

		Utility utilScript = incUtilOb.GetComponent<Utility>();

		if (Network.isServer){
			//Track hp change
			float tempHp = hull;
			SetHull(hull - incDamage);
			tempHp -= hull;
			if (tempHp != 0){
				// A linked hull forwards the already reduced damage to the parent's ApplyDamage,
				// which runs its own callbacks and resistance.
				if (unitScript.parent > -1 && unitScript.parentLinkHull == 1){
					unitScript.GetParent().hullScript.ApplyDamage(incDamage,utilScript);
				}else{
					if (utilScript.playerScript != null && unitScript.GetTeamID() != utilScript.teamID){
						utilScript.playerScript.CreditScoreDamage(tempHp);
					}
					// Only real players on the attacker's or victim's team, who have a unit and
					// relevance to this one, are told.
					foreach(KeyValuePair<int,SubPlayer> pair in MasterPlayers.player_dict){
						SubPlayer pObScript = pair.Value;
						if (pObScript.isVirtual > 0){
							continue;
						}
						if(utilScript.teamID != pObScript.teamID && unitScript.GetTeamID() != pObScript.teamID){
							continue;
						}
						if (pObScript.unitScript == null){
							continue;
						}
						//check relevancy for targeted
						if (unitScript.GetPlayerRelevancy(pObScript) < 1) {
							continue;
						}

						//create apps
						if (pObScript.playerID == utilScript.GetPlayerID() || pObScript.playerID == unitScript.GetControllerPlayerID()){
							if (!sendApps.ContainsKey(pObScript.playerID)){
								sendApps[pObScript.playerID] = new List<UnitHullApp>();
							}
							UnitHullApp tempHullApp = new UnitHullApp();
							tempHullApp.hullApp = -tempHp;
							tempHullApp.teamID = utilScript.teamID;
							tempHullApp.playerID = utilScript.GetPlayerID();
							sendApps[pObScript.playerID].Add(tempHullApp);
						}else{
							// A player can be queued more than once; every copy is dropped once a
							// glimpse goes out.
							sendGlimpses.Add(pObScript.playerID);
						}
					}
				}
				// Only the first killing blow is recorded as destroyer.
				if (hull <= 0 && unitScript.destroyer == null){
					unitScript.SetDestroyer(utilScript.gameObject);
					unitScript.DestroyMe("");
				}
			}
		}else{
			//client
			if (unitScript.GetController() == MasterUnits.GetMyUnitID())
			{
				SetHull(hull - incDamage);
			}

		}
		return incDamage;
	}

	public void Death()
	{
		unitScript.DestroyMe("");
	}//end death

	public void Destroying()
	{
		if (warningAudioSource){warningAudioSource.Stop();}
		SendHullNotifications();
		CreateNotifyText();
	}

	public void SendHullNotifications() //server should have accurate values
	{
		if (!Network.isServer){return;}
		List<int> sentPlayers = new List<int>();
		// Players sent anything within the last sendNotifyInterval are skipped and keep their
		// queue for a later call.
		double msgballTimer = MasterTime.realTime-sendNotifyInterval;

		foreach (KeyValuePair<int,List<UnitHullApp>> appArrayKvp in sendApps)
		{
			if (sendTimes.ContainsKey(appArrayKvp.Key) && sendTimes[appArrayKvp.Key] > msgballTimer){
				continue;
			}
			// Reports merge per attacking team back into positive damage: hits of 10 and 5 from
			// team 2, queued as -10 and -5, go out as one 15.
			Dictionary<int,UnitHullApp> tempHullApps = new Dictionary<int, UnitHullApp>(); //key is teamID
			foreach (UnitHullApp incHullApp in appArrayKvp.Value)
			{
				if (!tempHullApps.ContainsKey(incHullApp.teamID)){
					tempHullApps[incHullApp.teamID] = new UnitHullApp();
				}
				tempHullApps[incHullApp.teamID].hullApp += -incHullApp.hullApp;
			}

			foreach (KeyValuePair<int,UnitHullApp> tempHullAppKvp in tempHullApps){
				//check for host player
				if (appArrayKvp.Key == MasterPlayers.myID){
					DamageNotify(tempHullAppKvp.Key,tempHullAppKvp.Value.hullApp,hull,MasterConnect.infohack);
				}else{
					SubPlayer tempPlayerScript = MasterPlayers.GetPlayer(appArrayKvp.Key);
					if (tempPlayerScript == null){continue;}
					MasterUnits.ServerSendDamageNotify(unitScript.GetID(), tempPlayerScript, tempHullAppKvp.Key, tempHullAppKvp.Value.hullApp,hull);
				}
			}
			sentPlayers.Add(appArrayKvp.Key);
			sendTimes[appArrayKvp.Key] = MasterTime.realTime;
		}

		foreach (int dcPlayID in sentPlayers){
			sendApps.Remove(dcPlayID);
		}

		foreach (int glimpsePlayID in sendGlimpses)
		{
			// A player sent a report in this call is skipped here, since its send time was just
			// set.
			if (sendTimes.ContainsKey(glimpsePlayID) && sendTimes[glimpsePlayID] > msgballTimer){
				continue;
			}

			if (glimpsePlayID == MasterPlayers.myID){
				StatBarGlimpse(hull,MasterConnect.infohack);
			}else{
				SubPlayer tempPlayerScript = MasterPlayers.GetPlayer(glimpsePlayID);
				if (tempPlayerScript == null){continue;}
				MasterUnits.ServerSendHullGlimpse(unitScript.GetID(), tempPlayerScript, hull);
			}
			sentPlayers.Add(glimpsePlayID);
			sendTimes[glimpsePlayID] = MasterTime.realTime;
		}
		sendGlimpses.RemoveAll(glimpseID => sentPlayers.Contains(glimpseID));
		//send to players who didnt take damage, if controlling player...

		if (unitScript.GetControllerPlayer().isVirtual == 0 && hull != playerSendValue && playerSendPrev+playerSendFreq < MasterTime.realTime && unitScript.GetControllerPlayer().playerID != MasterPlayers.GetMyID())
		{
			// The controlling player, unless virtual or the host, gets a full update for a changed
			// hull at most once per playerSendFreq seconds.
			playerSendValue = hull;
			playerSendPrev = MasterTime.realTime;
			MasterUnits.ServerHullUpdate(unitScript.unitID, unitScript.GetControllerPlayer());
		}

		// Every 66 updates, offset by birthFrame to spread units over frames (birthFrame 10 fires
		// at updates 56, 122 and so on), relevant players not reached in this call get a full
		// update, and stale send times are dropped.
		if ((MasterTime.updates+unitScript.birthFrame)%66 == 0){
			foreach (SubPlayer aPlayerScript in MasterPlayers.GetPlayersConnected()){
				if (sentPlayers.IndexOf(aPlayerScript.playerID) != -1){continue;}
				if (unitScript.GetPlayerRelevancy(aPlayerScript) < 1){continue;}
				MasterUnits.ServerHullUpdate(unitScript.unitID, aPlayerScript);
			}

			List<int> removePlayers = new List<int>();
			foreach (KeyValuePair<int,double> curPlayTime in sendTimes){
				if (curPlayTime.Value < msgballTimer){
					removePlayers.Add(curPlayTime.Key);
				}
			}

			foreach (int remPlayID in removePlayers){
				sendTimes.Remove(remPlayID);
			}
		}
	}//end hull notifications

	[RPC]
	public void UpdateHull(float inchull, float incMaxHull, double inc_time)
	{
		// Older timestamps are ignored so late RPCs cannot roll the hull back; max hull is set
		// first so SetHull clamps against it.
		if (inc_time > lastIncHullTimestamp)
		{
			SetClientMaxHull(incMaxHull);
			SetHull(inchull);
			lastIncHullTimestamp = inc_time;
			lastIncHull = inchull;
		}
	}//end update hull

	[RPC]
	public void StatBarGlimpse(float incHull, NetworkMessageInfo info)
	{
		if (unitStatBar != null){unitStatBar.DamageNotice();}
		if (!Network.isServer){
			UpdateHull(incHull, GetMaxHull(), info.timestamp);
		}
	}//end notify

	[RPC]
	public void DamageNotify(int incTeamID, float incDamage, float incHull, NetworkMessageInfo info)
	{
		if (unitStatBar != null){unitStatBar.DamageNotice();}
		if (!Network.isServer){
			UpdateHull(incHull, GetMaxHull(), info.timestamp);
		}
		notifyDamage += incDamage;
		if (MasterSettings.damageNotificationsEnabled)
		{
			if (notifyDamages.ContainsKey(incTeamID))
			{
				notifyDamages[incTeamID] += incDamage;
			}
			else
			{
				notifyDamages[incTeamID] = incDamage;
			}
		}
		// Inactive objects get no LateUpdate, so the text is made at once.
		if (!gameObject.active) CreateNotifyText();
	}//end damage notify




	public float GetHull(){
		return hull;
	}

	public void SetHull(float inc_hull){
		hull = inc_hull;

		if (Network.isServer){
			//set enteringunits unithull if my hp is less + server
			if (unitScript.entered_units.Count > 0 && unitScript.enteredLinkHull == 1){
				foreach (KeyValuePair<int,GameObject> curEnteredUnit in unitScript.entered_units){
					GameObject tempEnteredUnit = curEnteredUnit.Value;
					if (tempEnteredUnit != null && tempEnteredUnit){
						UnitHull tempEnteredUnitHullScript = tempEnteredUnit.GetComponent<UnitHull>();
						if (tempEnteredUnitHullScript.GetHullPercent() > GetHullPercent())
						{
							tempEnteredUnitHullScript.SetHullPercent(GetHullPercent());
						}
					}
				}
			}


			//set childrens unithull to my hp percent + server
			if (unitScript.children.Count > 0 && unitScript.childrenLinkHull == 1){
				foreach (KeyValuePair<int,GameObject> curChildUnit in unitScript.children){
					GameObject tempChildUnit = curChildUnit.Value;
					if (tempChildUnit != null){
						tempChildUnit.GetComponent<UnitHull>().SetHullPercent(GetHullPercent());
					}
				}
			}
		}

		if (hull > GetMaxHull()){
			hull = GetMaxHull();
		}
	}

	public float GetHullPercent(){
		return (hull/GetMaxHull());
	}

	public void SetHullPercent(float inc_perc){
		SetHull(inc_perc * GetMaxHull());
	}

	/// <summary>
	/// Clients use maxHull alone, which SetClientMaxHull sets from server updates.
	/// </summary>
	public float GetMaxHull(){ //maxhull + maxhullmods (server only)
		if (Network.isServer){
			return (maxHull + maxHullMod);
		}else{
			return (maxHull);
		}
	}

	public void SetMaxHull(float inc_max){ //maxhull(shipmax)
		maxHull = inc_max;
	}

	public void SetClientMaxHull(float inc_max){ //this is only used by unit hull update
		if (Network.isServer){return;}//doesnt do anything for server, breaks resistances if it does
		maxHull = inc_max;
	}

	public void PlayHullWarning(){
		if (warningAudioClip == null || warningAudioMinDelay + warningAudioLastPlayed > MasterTime.localTime){
			return;
		}
		warningAudioLastPlayed = MasterTime.gameTime;
		warningAudioSource = MasterAudio.PlayAt(warningAudioClip, transform.position, 0.19f, Random.Range(1.01f, 1.03f),126);
	}


	public void CreateNotifyText(){
		if (MasterSettings.damageNotificationsEnabled){
			foreach (KeyValuePair<int,float> tempNotify in notifyDamages){
				SubTeam tempTeam = MasterPlayers.GetTeam(tempNotify.Key);
				GameObject tempNotifyOb = new GameObject("DamageNotify Un:" + unitScript.GetID());
				Transform tempNotifyT = tempNotifyOb.transform;

				MeshRenderer tempMr = tempNotifyOb.AddComponent<MeshRenderer>();
				TextMesh tempTm = tempNotifyOb.AddComponent<TextMesh>();

				lastNotifyAngle += notifyAngleDelta;
				// C# % keeps the sign, so for negative angles dlta alternates between 0 and -1 per
				// turn, and -1 turns shift by half a step to fall between the last turn's spots:
				// -33 gives floor(-0.09) % 2 = -1 and is drawn at -49.5 degrees, while -363 gives
				// -2 % 2 = 0.
				int dlta = ((int)Mathf.Floor(lastNotifyAngle/360))%2;
				float temEulY = lastNotifyAngle;
				if (dlta == -1)
				{
					temEulY += (notifyAngleDelta/2);
				}
				temEulY *= 0.017453292f;
				tempNotifyT.position = transform.position + new Vector3(1.618f*unitScript.colliderRadius*Mathf.Cos(temEulY),0,1.618f*unitScript.colliderRadius*Mathf.Sin(temEulY));

				Quaternion tempRot = tempNotifyT.rotation;
				tempRot.eulerAngles = new Vector3(90,Viewer.GetYRot(),0);
				tempNotifyT.rotation = tempRot;

				tempNotifyT.parent = MasterGame.effectsTrans;

				// Healing shows with "+"; damage shows with "-" only to the unit's controller.
				tempTm.text = Mathf.Abs(Mathf.Round(tempNotify.Value)) + "";
				if (tempNotify.Value < 0)
				{
					tempTm.text = "+" + tempTm.text;
				}
				else if (MasterUnits.GetMyUnitID() == unitScript.GetController()){
					tempTm.text = "-" + tempTm.text;
				}
				tempTm.font = notifyFont;
				Material tempMat = tempMr.material;
				tempMr.material = notifyFont.material;
				tempMr.material.color = new Color(tempTeam.color.x,tempTeam.color.y,tempTeam.color.z,0.777f);
				// Scaled by the ratio of world to UI camera size to keep its screen size, doubled
				// above notifySizeThresh and again above twice it: with 51, a value of 60 draws at
				// 2x and 120 at 4x.
				float tempTheScale = 0.49995f*MasterUI.UIScale*MasterCamera.mainCamera.orthographicSize/MasterCamera.uiCamera.orthographicSize;
				if (notifySizeThresh < tempNotify.Value){
					tempTheScale *= 2;
					if (notifySizeThresh * 2 < tempNotify.Value){
						tempTheScale *= 2;
					}
				}
				tempNotifyT.localScale = new Vector3(tempTheScale,tempTheScale,1);
				tempNotifyT.position = MasterCamera.mainCamera.ScreenToWorldPoint(MasterCamera.mainCamera.WorldToScreenPoint(tempNotifyT.position));
				Destroy(tempNotifyOb,3.7f);
			}
		}
		// Cleared even with notifications off, so sums never carry over.
		notifyDamage = 0;
		notifyDamages.Clear();
	}//end create notify



	public void GenHullColor(){
	}

	public Color GetHullColor()
	{
		// Other players see the unit colour, while the controller sees a gradient: at 75% hull red
		// is 0.5 with full green, and at 25% green is 0.5 with full red.
		if (unitScript.GetControllerPlayerID() != MasterPlayers.myID){
			return (unitScript.GetColor());
		}

		Color tempRetHullColor = new Color();
		float hullPercent = GetHullPercent();
		if (hullPercent >= 0.5f){
			tempRetHullColor.r = 1f*(1-hullPercent)*2;
			tempRetHullColor.g = 1;
			tempRetHullColor.b = 0.37f;
		}else{
			tempRetHullColor.g = 1f*(hullPercent)*2;
			tempRetHullColor.r = 1;
		}
		
		return tempRetHullColor;
	}

	public void ApplyMaxHullMod(float inc_mod)
	{
		// The percent is read before the mod changes. Above 99% the hull refills to the new
		// maximum; otherwise it keeps its value, so on the server 50 of 100 plus 20 stays 50 of
		// 120.
		float hullperc = GetHullPercent();
		maxHullMod += inc_mod;

		if (hullperc > 0.99f){
			SetHull(GetMaxHull());
		}
	}

	public void AddResistance(string inc_type, float inc_val)
	{
		// Adds to an existing value, while SetResistance overwrites and missing types read as
		// zero; only "all" is read in this class.
		if (resistances.ContainsKey(inc_type))
		{
			resistances[inc_type] += inc_val;
		}
		else
		{
			resistances[inc_type] = inc_val;
		}
	}

	public void SetResistance(string inc_type, float inc_val)
	{
		resistances[inc_type] = inc_val;
	}

	public float GetResistance(string inc_type)
	{
		if (resistances.ContainsKey(inc_type))
		{
			return resistances[inc_type];
		}
		return 0;
	}

}
