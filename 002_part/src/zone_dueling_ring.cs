/*
 * Runs a server-authoritative dueling arena in which two queued teams fight rounds and a seeded
 * generator builds the same obstacle layout on every peer. teamQueue maps queue positions to team
 * IDs: position 0 is the champion, 1 the challenger and the rest wait. On the server, Update calls
 * CheckRoundStatus when the round clock runs out or an event flags it. CheckRoundStatus scores the
 * round, reorders the queue and calls PrepareRound, which schedules a cleanup with new obstacles
 * halfway through the preparation time and a unit spawn at its end. CreateObstacles rebuilds
 * areasOb, which also parents the queue cubes and timer texts, so those are recreated after it
 * each time.
 */
using UnityEngine;
using System.Collections.Generic;

public class zone_dueling_ring : MonoBehaviour {
private zone_dueling_ring thisScript;
private SubZone subZone;
/// <summary>
/// areasOb is destroyed and rebuilt by every CreateObstacles call and is scaled by mapScale, so the
/// local offsets of its children are in unscaled arena units.
/// </summary>
public GameObject areasOb; public Transform areasTrans;
/// <summary>
/// matTween cycles matB's colour through the four colours that SetMatBColor sets.
/// </summary>
[HideInInspector] public MaterialColorTween matTween;
/// <summary>
/// matA fills the first material slot of arena meshes and matB the second, so recolouring these two
/// instances recolours every mesh that uses them.
/// </summary>
[HideInInspector] public Material matA; [HideInInspector] public Material matB;
[HideInInspector] public GameObject octoOb;
/// <summary>
/// A seedOrig of -1 means no layout has been generated yet, and OnPlayerTeamSet checks for it;
/// mapScale multiplies the arena geometry and spawn positions.
/// </summary>
[HideInInspector] public int seedOrig = -1; [HideInInspector] public float mapScale = 2;
public GameObject[] spawnPillars = new GameObject[0];
public GameObject[] spawnHollowWalls = new GameObject[0];
public GameObject[] spawnCornerTris = new GameObject[0];
/// <summary>
/// The key is the queue position and the value is the team ID. GetQueueString and MoveTeamToEnd
/// index by 0..Count-1, so the keys must stay contiguous from 0.
/// </summary>
public Dictionary<int, int> teamQueue = new Dictionary<int, int>();
public GameObject queueParent;

/// <summary>
/// roundStartTime is the game time when the fighting phase starts; PrepareRound sets it
/// roundPrepDuration seconds into the future.
/// </summary>
public int roundNo; [HideInInspector] public double roundStartTime = -1;
[HideInInspector] public string roundTimerText = string.Empty; [HideInInspector] public string roundTimerTextPrev = "-";
[HideInInspector] public List<GameObject> timerObs;
[HideInInspector] public GameObject timerPrepOb; [HideInInspector] public GameObject timerPrepTeamOb;
[HideInInspector] public string roundTimerPrepTextPrev = string.Empty;
[HideInInspector] public string roundTimerPrepTextTimePrev = string.Empty;
/// <summary>
/// Events set this to 1 so the server's next Update runs CheckRoundStatus once before clearing it.
/// </summary>
[HideInInspector] public int roundCheckNextFrame = 0;
/// <summary>
/// roundPreparing is set to 1 by PrepareRound and cleared by the delayed spawn, and while it is set
/// CheckRoundStatus cannot start another round.
/// </summary>
[HideInInspector] public int roundPreparing = 0;
/// <summary>
/// Worked values: right after PrepareRound this is 88 + 12 = 100, it passes 88 when fighting
/// starts, and it goes negative once the round overruns.
/// </summary>
public float roundTimeRemain;
/// <summary>
/// 10 * 8 + 8 gives 88 seconds of fighting.
/// </summary>
public float roundDuration = 10 * 8 + 8;
public float roundPrepDuration = 12;



/// <summary>
/// The zone object must have a child named "octogon" and a SubZone component, or these lookups
/// fail.
/// </summary>
void Awake () {
octoOb = transform.Find("octogon").gameObject;
matA = new Material(Shader.Find("Standard")); matB = new Material(Shader.Find("Standard"));
matTween = gameObject.AddComponent<MaterialColorTween>();
// SubZone hands over the joining player's GameObject, and OnNewPlayer receives its SubPlayer.
subZone = GetComponent<SubZone>(); subZone.callbackNewPlayer = delegate (GameObject inc_ob) { OnNewPlayer(inc_ob.GetComponent<SubPlayer>()); };
}

void Start () {
thisScript = this;
seedOrig = -1;
mapScale = 2;


// matB starts white and autoplays its tween with a duration of 2 seconds.
matTween.SetMaterial(matB); SetMatBColor(Color.white);
matTween.autoplay = 1; matTween.tweenDuration = 2;

matA.color = new Color(0.3822f, 0.3822f, 0.3822f, 1);

// The octagon grows with mapScale only on x and y: with mapScale 2 those axes become 2.9725, and z
// stays at 3.
octoOb.transform.localScale = new Vector3(1.48625f * mapScale, 1.48625f * mapScale, 3);
SetObMats(octoOb);


//round timing vars
roundStartTime = roundDuration * -0.9f;
//spectate mode 1, overview
Viewer.SetSpectateMode(1);

}



/// <summary>
/// Every peer computes the clock from its own roundStartTime, which the RPCs keep in step with the
/// server.
/// </summary>
void Update () {
roundTimeRemain = (float)(roundStartTime + roundDuration - MasterTime.gameTime);

//round logic
if (Network.isServer) {
// While the time is negative, the check repeats every frame until PrepareRound moves
// roundStartTime forward; CheckRoundStatus returns early while teams are missing or a round is
// already preparing.
if (0 > roundTimeRemain || roundCheckNextFrame > 0) {
roundCheckNextFrame = 0;
CheckRoundStatus();
}
}

// The text shows the ceiling of the remaining time until it falls more than roundPrepDuration
// below zero. For example, 87.3 seconds shows "88"; during preparation, values above 88 such as
// 95.2 show "96".
if (roundTimeRemain >= (0 - roundPrepDuration)) {
roundTimerText = Mathf.Ceil(roundTimeRemain).ToString();
}
else {
roundTimerText = "warmup";
}

// The text meshes are rebuilt only when the string changes, and SetTimerText records the new value
// as roundTimerTextPrev.
if (roundTimerText != roundTimerTextPrev) { SetTimerText(roundTimerText); }
// SetTimerPrepText runs every frame because it does its own change detection.
SetTimerPrepText();
}




//round stuff
public void OnNewPlayer (SubPlayer player) {
//send player obstacle seed, and round start time, and current queue, from server
GetComponent<NetworkView>().RPC("CreateObstacles", player.netPlayer, seedOrig, (float)roundStartTime);
// The queue is sent after the obstacle RPC, so the client's queue cubes are rebuilt inside the
// areasOb that CreateObstacles has just recreated.
GetComponent<NetworkView>().RPC("ReceiveTeamQueue", player.netPlayer, GetQueueString(), (float)roundStartTime);
}

//respawn dead players
public void OnUnitDestroy (GameObject inc_ob) {
// The destroyed object is assumed to carry a Unit component.
Unit unitScript = inc_ob.GetComponent<Unit>();

//camera to overview
if (unitScript.IsControlledByMe() > 0) {
// When the local player's unit dies, that client's camera switches to spectate mode 2.
Viewer.SetSpectateMode(2);
}

//server stuff
if (MasterConnect.isServer) {
//recheck round status on next udpate
roundCheckNextFrame = 1;
//connect alphatokens
if (MasterConnect.connectOfficial == 1 && unitScript.IsPrimary() > 0 && unitScript.GetDestroyerTeamID() != unitScript.teamID && unitScript.GetDestroyerPlayerID() > -1) {
// One "alpha" token goes to the destroyer only on an official connection, only for a primary unit
// and only when a valid player from another team destroyed it.
MasterLogin.AwardToken(unitScript.GetDestroyerPlayerID(), "alpha", 1, unitScript.GetPosition());
}
}

}

/// <summary>
/// Only the server acts here; clients learn the queue result through later RPCs.
/// </summary>
public void OnPlayerTeamSet (int inc_playID) {
if (Network.isServer) {
//with a new player join team, recheck round status on next update
roundCheckNextFrame = 1;

//organize queue
QueueCleanup();


//if new player joined team 1, and we have team 0, and team 1... start!
SubPlayer tempPlayer = MasterPlayers.GetPlayer(inc_playID);

// A player joining a team with ID above 0 while a champion is queued but no challenger exists gets
// a unit straight away, without waiting for a round.
if (tempPlayer.GetTeamID() > 0 && teamQueue.ContainsKey(0) && !teamQueue.ContainsKey(1)) {
// Set on the server only; clients keep their own text.
roundTimerText = "join";

//if no obstacles, regenerate them
if (seedOrig == -1 || MasterUnits.GetUnitsPrimary().Count < 1) {
// The layout is regenerated with a fresh random seed if none exists yet or no primary unit is left
// in play.
ServerCreateObstacles(-1);
}

//spawn player
Vector3 pos = new Vector3(0, 0, -8 * mapScale);
// The unit spawns on the challenger's side at z = -8 * mapScale (-16 with mapScale 2), facing 0.
GameObject tempOb = MasterUnits.CreateUnitPrimary(tempPlayer.playerID, pos, 0);

}
}
}





//round order and queue stuff
public void MoveTeamToEnd (int inc_team_id) {
// Team IDs below 1 are ignored, so they can never enter the queue through this method.
if (inc_team_id < 1) { return; }
// orig_key stays -1 when the team is not queued, and the method then appends the team instead of
// moving it.
int orig_key = -1;

//find inc_team_id in queue
if (teamQueue.ContainsValue(inc_team_id)) {
foreach (KeyValuePair<int, int> t in teamQueue) {
if (t.Value == inc_team_id) { orig_key = t.Key; }

}
}

//add inc_team_id if doesnt exist
if (orig_key == -1) {
// Appending at key Count keeps the keys contiguous: {0:5, 1:3} plus team 7 becomes {0:5, 1:3,
// 2:7}.
teamQueue[teamQueue.Count] = inc_team_id;
return;
}

//shift down everything after inc_team_id
for (int i = orig_key; i < teamQueue.Count - 1; i++) {
teamQueue[i] = teamQueue[i + 1];
}

//shift team ID to end
teamQueue[teamQueue.Count - 1] = inc_team_id;

}

/// <summary>
/// The team is moved to the last key and that key is dropped, so the remaining keys stay
/// contiguous. For a team ID of 1 or more that is not queued, the method appends it and removes it
/// again.
/// </summary>
public void RemoveTeamFromQueue (int inc_team_id) {
//shift to end
MoveTeamToEnd(inc_team_id);
//destroy it
teamQueue.Remove (teamQueue.Count - 1);
}



/// <summary>
/// Cleanup runs on every peer, but only the server broadcasts the queue.
/// </summary>
public void SendTeamQueue() {
QueueCleanup();
//send willingly to all members
if (!Network.isServer) {
return;
}
// The start time travels with the queue, so clients switch to the new round clock together with
// the new order.
GetComponent<NetworkView>().RPC("ReceiveTeamQueue", RPCMode.Others, GetQueueString(), (float)roundStartTime);

// The server rebuilds its own prep text, whose colour depends on the challenger.
CreateTimerPrepObs();
}

/// <summary>
/// Produces team IDs in queue order, such as "5,3,7", and an empty string for an empty queue.
/// </summary>
public string GetQueueString() {
string outString = string.Empty;

for (int i =0; i < teamQueue.Count; i++) {
if (i != 0) { outString += ","; }
outString += teamQueue[i].ToString();
}

return outString;
}



/// <summary>
/// The received queue replaces the local one completely, and the start time is also taken from the
/// server.
/// </summary>
[RPC] public void ReceiveTeamQueue (string inc_queue, float startTime) {
roundStartTime = startTime;

teamQueue = new Dictionary<int, int>();
// Splitting an empty string yields one empty entry; it fails to parse, stays -1 and is skipped,
// which leaves the queue empty.
string[] queueParams = inc_queue.Split(',');
for (int i = 0; i < queueParams.Length; i++) {
//find team
int parsePeekTeamID = -1;
int.TryParse(queueParams[i], out parsePeekTeamID);
//if valid, add team to queued teams
if (parsePeekTeamID > 0) {
// Each kept entry keeps its position in the string as its key.
teamQueue[i] = parsePeekTeamID;
}
}

CreateTimerPrepObs();
CreateQueueCubes();
}

/// <summary>
/// The server calls this before it reads the queue, so entries point to teams that exist and have
/// players.
/// </summary>
public void QueueCleanup () {
// Teams are collected first and removed afterwards because a Dictionary cannot be changed while it
// is being enumerated.
Dictionary<int, int> removeTeams = new Dictionary<int, int>();

//clear empty teams from queue
foreach (KeyValuePair<int, int> t in teamQueue) {
SubTeam team = MasterPlayers.GetTeam(t.Value);
// A team is dropped when it no longer exists or has no players.
if (team == null || team.GetPlayerCount() < 1) { removeTeams[t.Key] = t.Value; }
}
foreach (KeyValuePair<int, int> t in removeTeams) {
RemoveTeamFromQueue(t.Value);
}

//add teams not in queue to queue
foreach (KeyValuePair<int, SubTeam> t in MasterPlayers.team_dict) {
// Only team IDs above 1 with at least one player are appended, so teams 0 and 1 are never added
// here.
if (t.Key > 1 && !teamQueue.ContainsValue(t.Key) && t.Value.GetPlayerCount() > 0) {
MoveTeamToEnd(t.Key);
}
}

}


/// <summary>
/// The four corner timer texts are rebuilt and parented to areasOb, so this must run after
/// CreateObstacles has created it.
/// </summary>
public void CreateTimerObs() {
foreach (GameObject ob in timerObs) {
Destroy(ob);
}
timerObs = new List<GameObject>();

// The texts sit at the four diagonal corners (±11, 8, ±11) in areasOb local units.
Vector3[] textPoses = new Vector3[] { new Vector3(-11, 8, 11), new Vector3(-11, 8, -11), new Vector3(11, 8, 11), new Vector3(11, 8, -11) };
Quaternion[] textRots = new Quaternion[] { Trans.QuatEul(new Vector3(0, 0, 45)), Trans.QuatEul(new Vector3(0, 0, -45)), Trans.QuatEul(new Vector3(0, 0, -45)), Trans.QuatEul(new Vector3(0, 0, 45)) };

int side = 0;
foreach (Vector3 t in textPoses) {
MasterUI.FlyingTextDefaults();
GameObject textOb = FlyingText.GetObject(string.Empty, matA, matB, 1f, 0.618f, 5);
textOb.transform.parent = areasOb.transform;
Trans.Localize(textOb);
textOb.transform.localPosition = t;
// The texts are laid flat by the 90° x rotation, then turned ±45° about z.
textOb.transform.localRotation = Trans.QuatEul(new Vector3(90, 0, 0)) * textRots[side];

timerObs.Add(textOb);
side += 1;
}

// The current text is reapplied so the new objects show it immediately.
SetTimerText(roundTimerText);
}

/// <summary>
/// The countdown uses the challenger's colour when a challenger is queued, and matB otherwise.
/// </summary>
public void CreateTimerPrepObs() {
Material prepMat;
if (teamQueue.ContainsKey(1)) {
prepMat = new Material(Shader.Find("Standard")); prepMat.color = MasterPlayers.GetTeam(teamQueue[1]).GetColor();
}
else {
prepMat = matB;
}

// The old countdown and team-name texts are destroyed before new ones replace them.
Destroy(timerPrepOb);
timerPrepOb = FlyingText.GetObject(string.Empty, prepMat, prepMat, 8f, 2f, 5);
timerPrepOb.transform.parent = transform;
Trans.Localize(timerPrepOb);
timerPrepOb.transform.localPosition = new Vector3(0, 48, -2);
// The rotation follows the viewer's y rotation only at the moment of creation.
timerPrepOb.transform.localRotation = Trans.QuatEul(new Vector3(90, Viewer.GetYRot(), 0));

Destroy(timerPrepTeamOb);
timerPrepTeamOb = FlyingText.GetObject(string.Empty, matA, matB, 2f, 1f, 5);
timerPrepTeamOb.transform.parent = transform;
Trans.Localize(timerPrepTeamOb);
timerPrepTeamOb.transform.localPosition = new Vector3(0, 44, 6);
timerPrepTeamOb.transform.localRotation = Trans.QuatEul(new Vector3(90, Viewer.GetYRot(), 0));

}

/// <summary>
/// The text is recorded before the update, so Update can skip unchanged text.
/// </summary>
public void SetTimerText(string inc_string) {
roundTimerTextPrev = inc_string;
MasterUI.FlyingTextDefaults();
MasterUI.FlyingTextCenter();
foreach (GameObject ob in timerObs) {
FlyingText.UpdateObject(ob, inc_string);
}
}

public void SetTimerPrepText () {
// Nothing happens until CreateTimerPrepObs has created the objects.
if (timerPrepOb == null) { return; }

string refreshPrep = string.Empty;
string refreshPrepTime = string.Empty;

if (roundTimeRemain > roundDuration + 0.1f) {
refreshPrepTime = ((int)Mathf.Ceil(roundTimeRemain - roundDuration)).ToString();

if (teamQueue.ContainsKey(1)) {
SubTeam tempTeam = MasterPlayers.GetTeam(teamQueue[1]);
// Position 0 is assumed to be queued whenever position 1 is.
SubTeam tempTeam2 = MasterPlayers.GetTeam(teamQueue[0]);

//team names
refreshPrep = tempTeam2.GetName() + "\nvs\n" + tempTeam.GetName() + "\n" + refreshPrep;

}
}
else {
// Outside preparation both strings are cleared, which empties the texts once.
refreshPrep = string.Empty; refreshPrepTime = string.Empty;
}

// The text meshes are rebuilt only when either string differs from the previous frame.
if (roundTimerPrepTextPrev != refreshPrep || roundTimerPrepTextTimePrev != refreshPrepTime) {
MasterUI.FlyingTextDefaults ();
MasterUI.FlyingTextCenter ();
FlyingText.UpdateObject(timerPrepOb, refreshPrepTime);
FlyingText.UpdateObject(timerPrepTeamOb, refreshPrep);

//nice scale pulse to current time
if (refreshPrepTime == "1") { timerPrepOb.transform.localScale = new Vector3(1.618f, 1.618f, 8f); }
if (refreshPrepTime == "2") { timerPrepOb.transform.localScale = new Vector3(1.382f, 1.382f, 4f); }
if (refreshPrepTime == "3") { timerPrepOb.transform.localScale = new Vector3(1.150f, 1.150f, 2f); }
}

roundTimerPrepTextPrev = refreshPrep;
roundTimerPrepTextTimePrev=refreshPrepTime;
}

/// <summary>
/// The queue markers and team rosters are rebuilt under areasOb, so this needs a current areasOb.
/// </summary>
public void CreateQueueCubes() {
//clear obs
Destroy(queueParent);
queueParent = new GameObject("queueParent");
//create cubes
queueParent.transform.parent = areasOb.transform;
Trans.Localize(queueParent.transform);
// queueOrder starts at -1 and rises once per entry in enumeration order; its value is the default
// label.
int queueOrder = -1;
foreach (KeyValuePair<int, int> t in teamQueue) {
SubTeam team = MasterPlayers.GetTeam(t.Value);
GameObject tempOb = (GameObject)Instantiate(MasterUnits.GetModelFab("cube"));
tempOb.transform.parent = queueParent.transform;
Trans.Localize(tempOb.transform);
tempOb.transform.localScale = new Vector3(0.5f, 4, 0.5f);
// Markers line up along x = 15 with z = 4 - key: the champion is at z 4, the challenger at 3 and
// position 5 at -1.
tempOb.transform.localPosition = new Vector3(15, 1, 4 - t.Key);
// The team ID goes to any OnTeamSet handler on the prefab, and a missing receiver is not an error.
tempOb.SendMessage ("OnTeamSet", t.Value, SendMessageOptions.DontRequireReceiver);
Material tempMat = new Material(Shader.Find("Standard")); tempMat.color = team.GetColor();
GameObject textOb;

string tempString = queueOrder.ToString();
if (t.Key == 0) {
// The champion marker is raised by 1, and the challenger's below by 0.5; both move 0.5 along z.
tempOb.transform.localPosition = tempOb.transform.localPosition + new Vector3(0, 1, 0.5f);
tempString = tempString = "CHAMPION";
}
if (t.Key == 1) {
tempOb.transform.localPosition = tempOb.transform.localPosition + new Vector3(0, 0.5f, 0.5f);
tempString = tempString = "CHALLENGER";
}
if (t.Key == 2) {
tempString = tempString = "1 NEXT";
}


MasterUI.FlyingTextDefaults();
tempString = tempString.Replace("0", "CHALLENGER");
tempString = tempString.Replace("1", "1 NEXT");
textOb = FlyingText.GetObjects(tempString, tempMat, tempMat, 1.2f, 0.618f, 4);
textOb.transform.parent = tempOb.transform;
textOb.transform.localPosition = Vector3.zero; textOb.transform.localScale = Vector3.one; textOb.transform.localRotation = Trans.QuatEul(new Vector3(90, 0, 0));
// The label's local position is set last, at (1, 0.5, 0.666) relative to its marker.
textOb.transform.localPosition = new Vector3(1f, 0.5f, 0.666f);

queueOrder++;
}




//team queue text
if (teamQueue.ContainsKey(0)) {
SubTeam tempTeam = MasterPlayers.GetTeam(teamQueue[0]);
string tempString = string.Empty;
foreach (SubPlayer temp in tempTeam.GetPlayers()) {
tempString = tempString + temp.GetName() + "\n";
}

MasterUI.FlyingTextDefaults();
FlyingText.defaultLineSpacing = 1.1f;
FlyingText.anchor = TextAnchor.LowerCenter;
Material tempMat = new Material(Shader.Find("Standard")); tempMat.color = tempTeam.GetColor();
GameObject textOb = FlyingText.GetObjects (tempString, tempMat, tempMat, 1.2f, 0.618f, 4);
textOb.transform.parent = queueParent.transform;
Trans.Localize(textOb);
// Dividing by mapScale cancels the mapScale scale of areasOb, so the roster text keeps unit size
// in the world.
textOb.transform.localScale = new Vector3(1,1,1) / mapScale;
textOb.transform.localRotation = Trans.QuatEul(new Vector3(90, 0, 0));
textOb.transform.localPosition = new Vector3(0, 2, 14);
}

// The challenger's roster mirrors the champion's, anchored at the top, at z -14.
if (teamQueue.ContainsKey(1)) {
SubTeam tempTeam = MasterPlayers.GetTeam(teamQueue[1]);
string tempString = string.Empty;
foreach (SubPlayer temp in tempTeam.GetPlayers()) {
tempString = tempString + temp.GetName() + "\n";
}

MasterUI.FlyingTextDefaults();
FlyingText.defaultLineSpacing = 1.1f;
FlyingText.anchor = TextAnchor.UpperCenter;
Material tempMat = new Material(Shader.Find("Standard")); tempMat.color = tempTeam.GetColor();
GameObject textOb = FlyingText.GetObjects (tempString, tempMat, tempMat, 1.2f, 0.618f, 4);
textOb.transform.parent = queueParent.transform;
Trans.Localize(textOb);
textOb.transform.localScale = new Vector3(1,1,1) / mapScale;
textOb.transform.localRotation = Trans.QuatEul(new Vector3(90, 0, 0));
textOb.transform.localPosition = new Vector3(0, 2, -14);
}

}

/// <summary>
/// The Wall, Rigidbody and BoxCollider components of the object and all its children are destroyed,
/// so background copies of obstacle prefabs only render; Unity performs these destroys at the end
/// of the frame.
/// </summary>
public void RemoveWallComponents (GameObject inc_ob) {
Wall[] obTemp = inc_ob.GetComponentsInChildren<Wall>(); foreach (Wall temp in obTemp) { Destroy(temp); }
Rigidbody[] rbTemp = inc_ob.GetComponentsInChildren<Rigidbody>(); foreach (Rigidbody temp in rbTemp) { Destroy(temp); }
BoxCollider[] colTemp = inc_ob.GetComponentsInChildren<BoxCollider>(); foreach (BoxCollider temp in colTemp) { Destroy(temp); }
}

/// <summary>
/// The mesh gets matA in its first slot and matB in its second. The array is edited and assigned
/// back because sharedMaterials returns an array that must be set again to take effect.
/// </summary>
public void SetObMats (GameObject inc_ob) {
MeshRenderer[] meshRenTemps = inc_ob.GetComponentsInChildren<MeshRenderer>();

foreach (MeshRenderer temp in meshRenTemps) {
Material[] origMats = temp.sharedMaterials;
if (origMats.Length > 0) {
origMats[0] = matA;
}
if (origMats.Length > 1) {
origMats[1] = matB;
}

temp.sharedMaterials = origMats;
}
}

/// <summary>
/// Both slots get the grey matA, so background pieces do not follow matB's tween.
/// </summary>
public void SetObMatsBG (GameObject inc_ob) {
MeshRenderer[] meshRenTemps = inc_ob.GetComponentsInChildren<MeshRenderer>();

foreach (MeshRenderer temp in meshRenTemps) {
Material[] origMats = temp.sharedMaterials;
if (origMats.Length > 0) {
origMats[0] = matA;
}
if (origMats.Length > 1) {
origMats[1] = matA;
}

temp.sharedMaterials = origMats;
}
}

public void SetMatBColor (Color inc_color) {
// For red the four colours are (0.2362,0,0), (0.6182,0,0), (1,0,0) and the lighter
// (1,0.3818,0.3818).
matTween.colors = new Color[] { Color.Lerp(Color.black, inc_color, 0.2362f), Color.Lerp(Color.black, inc_color, 0.6182f), inc_color, Color.Lerp(Color.white, inc_color, 0.6182f) };
}

/// <summary>
/// Server only. A round ends when either side has no primary units or time runs out, and each
/// result reorders the queue.
/// </summary>
public void CheckRoundStatus () {
//clear empty teams from queue
QueueCleanup();

//shouldnt happen, since we clean it up properly on player join
if (!teamQueue.ContainsKey(0)) {
// The text is set to "join" and the method returns when no champion is queued.
roundTimerText = "join"; return;
}

//need two players to start
if (!teamQueue.ContainsKey(1)) {
roundTimerText = "join 2"; return;
};

//if we have two teams queued
SubTeam tempTeam = MasterPlayers.GetTeam(teamQueue[0]);

//team1 - team count primary units
int team1Count = 0;
// The team's unit IDs are resolved, and only units whose IsPrimary() returns 1 are counted.
foreach (int t in tempTeam.units) {
if (MasterUnits.GetUnit(t).IsPrimary() == 1) { team1Count++; }
}

SubTeam tempTeam2 = MasterPlayers.GetTeam(teamQueue[1]);
//team2 - team count primary units
int team2Count = 0;
foreach (int t in tempTeam2.units) {
if (MasterUnits.GetUnit(t).IsPrimary() == 1) { team2Count++; }
}

//if we want a new round, and not already preparing another
if (roundPreparing < 1) {

// This branch runs only when no round is preparing and either side has no primary units left or
// the fighting time has ended.
if (team2Count == 0 || team1Count == 0 || MasterTime.gameTime > (roundStartTime + roundDuration)) {

Dictionary<string, object> msgDic = new Dictionary<string, object>() {
{"i", MasterTime.realTime}
};


//server report winner
int winID = -1;

// Team counts decide the winner. With {0:A, 1:B, 2:C}, a win for B moves A to the end ({0:B, 1:C,
// 2:A}), and a win for A moves B ({0:A, 1:C, 2:B}).
if (team2Count > team1Count) {
winID = 1;
tempTeam2.CreditScorePoints(1f);
MoveTeamToEnd(tempTeam.GetID());
msgDic["t"] = tempTeam2.GetName() + " have won the round as the challenging team.";
// In the message's "c" map, each key is a character index in the text and each value a colour, hex
// or "0". Here the team colour starts at 0 and "0" starts where the name ends.
msgDic["c"] = new Dictionary<string, object> {
{ "0", MaterialHelper.ColorToHex(tempTeam2.GetColor()) },
{tempTeam2.GetName().Length.ToString(), "0"},
};
}
else
if (team2Count < team1Count) {
winID = 0;
tempTeam.CreditScorePoints(1f);
MoveTeamToEnd(tempTeam2.GetID());
msgDic["t"] = tempTeam.GetName() + " have won the round and remain champions.";
msgDic["c"] = new Dictionary<string, object> {
{ "0", MaterialHelper.ColorToHex(tempTeam.GetColor()) },
{tempTeam.GetName().Length.ToString(), "0"}
};
}

//round timed out
if (winID == -1) {
// Equal counts, including both zero, reach this branch and rotate the champion out exactly as if
// the challenger had won, but nobody scores.
MoveTeamToEnd(tempTeam.GetID());
msgDic["t"] = "Round timeout.";
}

MasterConsole.ServerSendMessage(msgDic, -2);

//prepare next round
PrepareRound();
}
}
}

/// <summary>
/// The guard lets only one preparation run at a time, and the delegates below clear it later.
/// </summary>
public void PrepareRound() {
//clear empty teams from queue
QueueCleanup();

//let it be known
if (roundPreparing > 0) { return; }
// The flag blocks CheckRoundStatus until delCreate runs roundPrepDuration seconds later.
roundPreparing = 1;

//increment round
roundNo++;

//set round time
roundStartTime = MasterTime.gameTime + roundPrepDuration;

//server tells clients duh
SendTeamQueue();

//delayed kill everything
DelegateGameObject delCleanup = delegate (GameObject inc_ob) {
// Halfway through preparation (6 seconds with a prep time of 12), all units and utils are cleared
// and the server broadcasts a new random layout together with roundStartTime.
MasterUnits.ClearUnits();
MasterUtils.ClearUtils();
ServerCreateObstacles();

//zone neccessary, create units
if (!teamQueue.ContainsKey(1)) { return; }

SubTeam tempTeam = MasterPlayers.GetTeam(teamQueue[0]); if (tempTeam == null) { return; }

SubTeam tempTeam2 = MasterPlayers.GetTeam(teamQueue[1]); if (tempTeam2 == null) { return; }

Dictionary<string, object> msgDic = new Dictionary<string, object>() {
{"i", MasterTime.realTime}
};

msgDic["t"] = tempTeam.GetName() + " vs " + tempTeam2.GetName() + ". (seed:" + seedOrig + ")";
// The 4 counts the characters of " vs ". For "Red" and "Blue" the colour keys are 0, 3, 7 and 11,
// so "Blue" spans characters 7 to 10.
int styleChangeIndex = tempTeam.GetName().Length + 4;
msgDic["c"] = new Dictionary<string, object> {
{ "0", MaterialHelper.ColorToHex(tempTeam.GetColor()) },
{tempTeam.GetName().Length.ToString(), "0"},
{styleChangeIndex.ToString(), MaterialHelper.ColorToHex(tempTeam2.GetColor())},
{(styleChangeIndex + tempTeam2.GetName().Length).ToString(), "0"}
};

MasterConsole.ServerSendMessage(msgDic, -2);
};
// The cleanup runs at half the preparation time, and the spawn below at the full time, which
// matches the new roundStartTime.
ObjectDelegator.DelegateDelay(delCleanup, roundPrepDuration / 2f);

//actually spawn units
DelegateGameObject delCreate = delegate (GameObject inc_ob) {
// The flag is cleared first, so an early return below does not keep new rounds from being prepared.
roundPreparing = 0;

//zone neccessary, create units
if (!teamQueue.ContainsKey(0)) { return; }

//spawn player 1
SubTeam tempTeam = MasterPlayers.GetTeam(teamQueue[0]); if (tempTeam == null) { return; }

// length is 12 with mapScale 2, and the first spawn starts at x = -6.
float length = 6 * mapScale;
SubPlayer[] tempPlayers = tempTeam.GetPlayers().ToArray();
// The champion's spacing is 24 / count with mapScale 2, so two players stand at x = -6 and x = 6,
// on the z = +16 side, facing 180.
float tempDist = length * mapScale / tempPlayers.Length; int tempCount = 0;
foreach (SubPlayer t in tempPlayers) {
Vector3 tempPos = new Vector3(-length/2 + tempDist * tempCount, 0, 8 * mapScale);
//one player
if (tempPlayers.Length < 2) {
tempPos.x = 0;
}
GameObject tempOb = MasterUnits.CreateUnitPrimary (t.playerID, tempPos, 180);
tempCount++;

// Spawned units start with zero energy.
UnitEnergy tempEnergy = tempOb.GetComponent<UnitEnergy>(); if (tempEnergy != null) { tempEnergy.SetEnergy(0); }

}

//zone neccessary, create units
if (!teamQueue.ContainsKey(1)) { return; }

//spawn player 2
SubTeam tempTeam2 = MasterPlayers.GetTeam(teamQueue[1]); if (tempTeam2 == null) { return; }
SubPlayer[] tempPlayers2 = tempTeam2.GetPlayers().ToArray();
// The challenger's spacing is 12 / count, so two players stand at x = -6 and x = 0, at z = -16,
// facing 0.
float tempDist2 = length / tempPlayers2.Length; tempCount = 0;
foreach (SubPlayer t in tempPlayers2) {
Vector3 tempPos = new Vector3(-length/2 + tempDist2 * tempCount, 0, -8 * mapScale);
//one player
if (tempPlayers2.Length < 2) {
tempPos.x = 0;
}
GameObject tempOb = MasterUnits.CreateUnitPrimary (t.playerID, tempPos, 0);
tempCount++;

UnitEnergy tempEnergy = tempOb.GetComponent<UnitEnergy>(); if (tempEnergy != null) { tempEnergy.SetEnergy(0); }

}
};

//later create units
ObjectDelegator.DelegateDelay (delCreate, roundPrepDuration);
}


/// <summary>
/// A value of -1 picks a seed from 0 to 99998, because the int Range excludes its upper bound. The
/// same seed and start time are then applied locally and sent to every other peer.
/// </summary>
public void ServerCreateObstacles (int inc_seed = -1) {
//random seed
if (inc_seed == -1) { inc_seed = UnityEngine.Random.Range(0, 99999); }
//create locally
CreateObstacles(inc_seed, (float)roundStartTime);
//create on all clients (setting seedOrig)
GetComponent<NetworkView>().RPC("CreateObstacles", RPCMode.Others, inc_seed, (float)roundStartTime);
}

/// <summary>
/// Runs on every peer with the same seed, and since all randomness below comes from it, every peer
/// builds an identical layout.
/// </summary>
[RPC] public void CreateObstacles (int inc_seed, float inc_start_time) {
roundStartTime = inc_start_time;

if (IntroScape.introScape == null) {
// Without the intro, the camera switches to overview mode aimed at the octagon.
Viewer.SetSpectateMode(1); Viewer.SetTarget(octoOb.transform);
}

if (teamQueue.ContainsKey (0)) {
// matB's tween takes the champion's colour when a champion is queued.
SetMatBColor(MasterPlayers.GetTeam(teamQueue[0]).GetColor());
}

seedOrig = inc_seed;
// Seeding the global Random generator makes every following Random call deterministic.
UnityEngine.Random.seed = seedOrig;

//clear areaObs
if (areasOb != null) { Destroy (areasOb); }
// The new container sits 10 units above the zone and is scaled by mapScale, so an offset of 8
// below becomes 16 world units with mapScale 2.
areasOb = new GameObject("areas");
areasTrans = areasOb.transform;
areasTrans.parent = this.transform;
areasTrans.localPosition = new Vector3(0, 10, 0);
areasTrans.localScale = Vector3.one * mapScale;

//wall text cubes
CreateQueueCubes();
CreateTimerObs();

//random octagon angle
octoOb.transform.localRotation = Trans.QuatEul (270, 0, 0);
// Range(0, 2) returns 0 or 1, so half of all seeds turn the octagon 22.5° about z.
if (UnityEngine.Random.Range(0, 2) == 1) {
octoOb.transform.localRotation = Trans.QuatEul(270, 0, 22.5f);
}

//center obstacle
UnityEngine.Random.seed = seedOrig - 1;
GameObject tempOb = CreateCenterObstacle(); tempOb.name = "obsCenter";
tempOb.transform.parent = areasTrans;
tempOb.transform.localPosition = Vector3.zero;
tempOb.transform.localRotation = Quaternion.identity;
tempOb.transform.localScale = Vector3.one;
//left and right are mirrored
float sideOffset = 8;

//left side
UnityEngine.Random.seed = seedOrig - 2;
GameObject tempOb2 = CreateSideObstacle(); tempOb2.name = "obsLeft";
tempOb2.transform.parent = areasTrans;
tempOb2.transform.localPosition = new Vector3(-sideOffset, 0, 0);
tempOb2.transform.localScale = Vector3.one;
tempOb2.transform.localRotation = Quaternion.identity;
//right side
GameObject tempOb3 = (GameObject)Instantiate(tempOb2);
tempOb3.name = "obsRight";
tempOb3.transform.parent = areasTrans;
Quaternion tempQB = tempOb2.transform.localRotation;
tempQB.eulerAngles = new Vector3(tempQB.eulerAngles.x, tempQB.eulerAngles.y + 180, tempQB.eulerAngles.z);
tempOb3.transform.localRotation = tempQB;
tempOb3.transform.localPosition = -tempOb2.transform.localPosition;
tempOb3.transform.localScale = Vector3.one;

//front side
UnityEngine.Random.seed = seedOrig - 3;
GameObject tempOb4 = new GameObject("obsTop");
tempOb4.transform.parent = areasTrans;
tempOb4.transform.localPosition = new Vector3(0, 0, sideOffset);
tempOb4.transform.localScale = Vector3.one;
//back side
GameObject tempOb5 = (GameObject)Instantiate(tempOb4);
tempOb5.name = "obsBot";
tempOb5.transform.parent = areasTrans;
Quaternion tempQO = tempOb4.transform.localRotation;
tempQO.eulerAngles = new Vector3(tempQO.eulerAngles.x, tempQO.eulerAngles.y + 180, tempQO.eulerAngles.z);
tempOb5.transform.localRotation = tempQO;
tempOb5.transform.localPosition = -tempOb4.transform.localPosition;
tempOb5.transform.localScale = Vector3.one;


//front left corner
UnityEngine.Random.seed = seedOrig - 4;
GameObject tempOb6 = CreateCornerObstacle(); tempOb6.name = "obsTLeft";
tempOb6.transform.parent = areasTrans;
tempOb6.transform.localPosition = new Vector3(-sideOffset, 0, sideOffset);
tempOb6.transform.localScale = Vector3.one;
tempOb6.transform.localRotation = Quaternion.identity;
//back right corner
GameObject tempOb7 = (GameObject)Instantiate(tempOb6);
tempOb7.name = "obsBRight";
tempOb7.transform.parent = areasTrans;
tempOb7.transform.localRotation = Trans.QuatAddY(tempOb6.transform.localRotation, 180);
tempOb7.transform.localPosition = -tempOb6.transform.localPosition;
tempOb7.transform.localScale = Vector3.one;


//front right corner
UnityEngine.Random.seed = seedOrig - 5;
GameObject tempOb8 = CreateCornerObstacle(); tempOb8.name = "obsTRight";
tempOb8.transform.parent = areasTrans;
tempOb8.transform.localPosition = new Vector3(sideOffset, 0, sideOffset);
tempOb8.transform.localScale = Vector3.one;
tempOb8.transform.localRotation = Trans.QuatY(90);
//back left corner
GameObject tempOb9 = (GameObject)Instantiate(tempOb8);
tempOb9.name = "obsBLeft";
tempOb9.transform.parent = areasTrans;
tempOb9.transform.localRotation = Trans.QuatAddY(tempOb8.transform.localRotation, 180);
tempOb9.transform.localPosition = -tempOb8.transform.localPosition;
tempOb9.transform.localScale = Vector3.one;



//SCENE BACKGROUND
GameObject sceneContainer = new GameObject("scene"); GameObject sceneOb = sceneContainer; Transform sceneTrans = sceneOb.transform; GameObjectExtension.Localize(sceneOb, areasTrans); if (UnityEngine.Random.Range(0, 4) == 1) {
// One seed in four turns the background 45° about y.
sceneTrans.localRotation = Trans.QuatY(45);
}

List<Vector3> axisVecs;

// One pillar prefab index is drawn per ring and shared by all its pieces.
axisVecs = new List<Vector3> () { new Vector3(1, 0, 1), new Vector3(-1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1) };
int pillarIndices = UnityEngine.Random.Range (0, spawnPillars.Length);
foreach (Vector3 t in axisVecs) {

// Twelve pillars, for i from -8 to 3, are stacked 8 apart from y -64 to 24, at 32 world units
// along each diagonal with mapScale 2. They are placed in world space and scaled from 0.992 to
// 1.003.
for (int i=-8; i < 4; i++) {
GameObject bgOb = CreatePillar (pillarIndices);
GameObjectExtension.Localize (bgOb, sceneTrans);
bgOb.transform.localScale = Vector3.one * (1 + i*0.001f);
bgOb.transform.position = (t * 16 * mapScale) + new Vector3 (0, i*8, 0);

//Remove components
RemoveWallComponents (bgOb);
}

// Two flat pads (4 × 0.5 × 4) lie at 16 and 32 world units along each diagonal at y -48, coloured
// all grey.
for (int i=1; i < 3; i++) {
GameObject bgOb = CreatePillar (pillarIndices);
GameObjectExtension.Localize (bgOb, sceneTrans);
bgOb.transform.localScale = new Vector3(4, 0.5f, 4);
bgOb.transform.position = (t * i * 8 * mapScale) + new Vector3 (0, -48, 0);

//Set colors
SetObMatsBG(bgOb);

//Remove components
RemoveWallComponents (bgOb);
}

}


axisVecs = new List<Vector3> () { new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(-1, 0, 0) };
pillarIndices = UnityEngine.Random.Range (0, spawnPillars.Length);
foreach (Vector3 t in axisVecs) {

// Six pillars, for i from -4 to 1, are stacked 16 apart from y -64 to 16, at 48 world units along
// each axis.
for (int i=-4; i < 2; i++) {
GameObject bgOb = CreatePillar (pillarIndices);
GameObjectExtension.Localize (bgOb, sceneTrans);
bgOb.transform.localScale = Vector3.one * (1 + i*0.001f);
bgOb.transform.position = (t * 24 * mapScale) + new Vector3 (0, i*16, 0);

//Remove components
RemoveWallComponents (bgOb);
}

// Eight pillars, for i from 1 to 8, form a line from 8 to 64 world units along each axis at y -48,
// scaled from 0.999 down to 0.992.
for (int i=1; i < 9; i++) {
GameObject bgOb = CreatePillar (pillarIndices);
GameObjectExtension.Localize (bgOb, sceneTrans);
bgOb.transform.localScale = new Vector3(1, 1, 1) * (1 - i*0.001f);
bgOb.transform.position = (t * i * 4 * mapScale) + new Vector3 (0, -48, 0);

//Set colors
SetObMatsBG(bgOb);

//Remove components
RemoveWallComponents (bgOb);
}

// Two large pads at 32 and 64 along each axis keep matB in their second slot, so they pulse with
// the tween.
for (int i=1; i < 3; i++) {
GameObject bgOb = CreatePillar (pillarIndices);
GameObjectExtension.Localize (bgOb, sceneTrans);
bgOb.transform.localScale = new Vector3(8, 0.5f, 8);
bgOb.transform.position = (t * i * 16 * mapScale) + new Vector3 (0, -64, 0);

//Set colors
SetObMats (bgOb);

//Remove components
RemoveWallComponents (bgOb);
}

}


//pillar planet
for (int i=0; i < 1; i++) {
// A single large pad sits below the world origin at y -64.
GameObject bgOb = CreatePillar (pillarIndices);
GameObjectExtension.Localize (bgOb, sceneTrans);
bgOb.transform.localScale = new Vector3(8, 0.5f, 8);
bgOb.transform.position = Vector3.zero + new Vector3 (0, -64, 0);

//Set colors
SetObMats (bgOb);

//Remove components
RemoveWallComponents (bgOb);
}





}


///////////////////////////////////////////////



public GameObject CreateCenterObstacle () {
int seedOrig = UnityEngine.Random.seed;

GameObject containerOb = new GameObject("obsCent"); containerOb.transform.parent = areasTrans;

// buildChance 0–3 (four in eight) builds CreateSwasPillars, 4–5 builds a gate wall, and 6–7 leaves
// the container empty.
int buildChance = UnityEngine.Random.Range(0, 8);

if (buildChance < 4) {
//center with swastika pillar? or four corners
int swasOffset = UnityEngine.Random.Range(-2, 3);
// The returned group replaces containerOb as the result.
containerOb = CreateSwasPillars (swasOffset);
// An offset of 0 is turned -45° one time in three.
if (swasOffset == 0 && UnityEngine.Random.Range (0, 3) == 1) {
containerOb.transform.localRotation = Trans.QuatY(-45);
}
else {
containerOb.transform.localRotation = Quaternion.identity;
}
}



//just one wall
if (buildChance > 3 && buildChance < 6) {
//rotation angle
int rotOps = UnityEngine.Random.Range(0, 1);
// The int Range(0, 1) excludes 1, so rotOps is 0 and the gate keeps a rotation of 0.
float rotFloat = 45 * rotOps;
GameObject tempOb = CreateGateWall();
tempOb.transform.parent = containerOb.transform;
Trans.Localize(tempOb.transform);
tempOb.transform.localRotation = Trans.QuatY(rotFloat);
}

return containerOb;
}

public GameObject CreateSideObstacle() {

//random seed for whole obstacle
int seedOrig = UnityEngine.Random.seed;

GameObject containerOb = new GameObject("obsSide");

//build chance
int buildChance = UnityEngine.Random.Range(0, 8);

//swastics, or single
if (buildChance == 0) {
//create swastikas, or single pillar, with chance to move it off -2 to 2
containerOb = CreateSwasPillars(UnityEngine.Random.Range(-2, 3)); containerOb.transform.localRotation = Quaternion.identity;
}

//gate
if (buildChance > 0 && buildChance < 4) {
// The gate angle is a multiple of 45, from 0 to 315 degrees.
int rotOps = UnityEngine.Random.Range(0, 8);
float rotFloat = 45 * rotOps;

GameObject tempOb = CreateGateWall();
tempOb.transform.parent = containerOb.transform;
Trans.Localize(tempOb.transform);
//center?
int centQuestion = UnityEngine.Random.Range(0, 4);
// Three times in four the gate turns in place; otherwise it stays unrotated and moves 3 units
// along x.
if (centQuestion > 0) {
tempOb.transform.localRotation = Trans.QuatY(rotFloat);
}
else {
//move over a bit
tempOb.transform.localPosition = new Vector3(3, 0, 0);
}
}

//modular winfg
if (buildChance > 3) {
GameObject tempOb = CreateWall();
tempOb.transform.parent = containerOb.transform;
Trans.Localize(tempOb.transform);

//set spinners
if (buildChance > 4) {
// Passing -1 makes SetObSpinner draw the direction, which consumes one more random value.
SetObSpinner (tempOb, -1);
}

}

return containerOb;
}


public GameObject CreateCornerObstacle() {
GameObject containerOb = new GameObject("obsCorner");

//build chance
int buildChance = UnityEngine.Random.Range(0, 8);

//build bigger corners
if (buildChance < 2) {
GameObject tempOb = CreateCornerTri();
tempOb.transform.parent = containerOb.transform;
tempOb.transform.localPosition = new Vector3(2, 0, -2);
tempOb.transform.localRotation = Trans.QuatY(180);
tempOb.transform.localScale = Vector3.one*2;
}

//build smaller corners
if (buildChance == 2) {
GameObject tempOb = CreateCornerTri();
tempOb.transform.parent = containerOb.transform;
tempOb.transform.localPosition = new Vector3(1, 0, -1);
tempOb.transform.localRotation = Trans.QuatY(180);
tempOb.transform.localScale = Vector3.one;
}

//build reverse smaller corners
if (buildChance == 3) {
GameObject tempOb = CreateCornerTri();
tempOb.transform.parent = containerOb.transform;
tempOb.transform.localPosition = new Vector3(2, 0, -2);
tempOb.transform.localRotation = Quaternion.identity;
tempOb.transform.localScale = Vector3.one;
}


//build pillas
if (buildChance == 4) {
GameObject tempOb = CreatePillar (-1);
tempOb.transform.parent = containerOb.transform;
tempOb.transform.localPosition = new Vector3(2, 0, -2);
tempOb.transform.localRotation = Trans.QuatY(0);
tempOb.transform.localScale = Vector3.one;
}

return containerOb;
}




/// <summary>
/// Shape 0 is two pillars at z ±2, shape 1 adds a centre pillar and shape 2 adds two more at x ±2;
/// only -1 draws the shape at random.
/// </summary>
public GameObject CreateWall(int inc_shape = -1) {
if (inc_shape == -1) {
inc_shape = UnityEngine.Random.Range(0, 3);
}

GameObject containerOb = new GameObject("obschild");

GameObject wallOb = CreatePillar (-1);
wallOb.transform.parent = containerOb.transform; Trans.Localize(wallOb.transform);
wallOb.transform.localPosition = new Vector3(0, 0, -2);

// Copies come from wallOb, so they share its prefab and materials.
GameObject wallOb2 = (GameObject)Instantiate(wallOb);
wallOb2.transform.parent = containerOb.transform;
Trans.Localize(wallOb2.transform);
wallOb2.transform.localPosition = new Vector3(0, 0, 2);

if (inc_shape > 0) {
GameObject boxOb = (GameObject)Instantiate(wallOb);
boxOb.transform.parent = containerOb.transform;
Trans.Localize(boxOb.transform);
// The 0.001 lift keeps the centre copy from occupying exactly the same place as the others.
boxOb.transform.localPosition = new Vector3(0, 0.001f, 0);

}

if (inc_shape > 1) {
GameObject horiOb = (GameObject)Instantiate(wallOb);
horiOb.transform.parent = containerOb.transform;
Trans.Localize(horiOb.transform);
horiOb.transform.localPosition = new Vector3(-2, 0, 0);
GameObject horiOb2 = (GameObject)Instantiate(wallOb);
horiOb2.transform.parent = containerOb.transform;
Trans.Localize(horiOb2.transform);
horiOb2.transform.localPosition = new Vector3(2, 0, 0);

}

return containerOb;
}

//gates
public GameObject CreateGateWall() {
GameObject containerOb = new GameObject("obschild");

//create hallow wall with trigger
GameObject wallOb = CreateHollowWall();
wallOb.transform.parent = containerOb.transform; Trans.Localize(wallOb.transform);


//create walls with triggers
GameObject boundOb = CreatePillar (-1);
boundOb.transform.parent = containerOb.transform; Trans.Localize(boundOb.transform);
boundOb.transform.localPosition = new Vector3(0, 0, -3);

GameObject boundOb2 = (GameObject)Instantiate(boundOb);
boundOb2.transform.parent = containerOb.transform;
Trans.Localize(boundOb2.transform);
boundOb2.transform.localPosition = new Vector3(0, 0, 3);

return containerOb;
}







public GameObject CreateSwasPillars (int inc_swasOffset = 0) {
//create 4 pillars with similar seed
GameObject topOb = new GameObject("swaspils");

//offset for half or whole pillars
float offsetFloat = 0;
// An offset of ±1 gives ±3 and ±2 gives ±1, while any other value, such as 0, gives 0.
if (inc_swasOffset == 1 || inc_swasOffset == -1) {
offsetFloat = 3 * inc_swasOffset;
}
if (inc_swasOffset == 2 || inc_swasOffset == -2) {
offsetFloat = 0.5f * inc_swasOffset;
}


float pillarOffset = 3;

//default random ones
GameObject spawnOb = spawnPillars[UnityEngine.Random.Range(0, spawnPillars.Length)];
Quaternion spawnQ = Quaternion.identity;

//reversed spacer rings
int opOps = UnityEngine.Random.Range(0, 2);
if (opOps == 1) {
}

// The four positions are 90° rotations of each other. An offset of 1 puts them at the corners (±3,
// ±3), and an offset of 2 gives (3,1), (-3,-1), (-1,3) and (1,-3).
Vector3[] vecs = { new Vector3(pillarOffset, 0, offsetFloat), new Vector3(-pillarOffset, 0, -offsetFloat), new Vector3(-offsetFloat, 0, pillarOffset), new Vector3(offsetFloat, 0, -pillarOffset) };

foreach (Vector3 t in vecs) {
GameObject tempOb = (GameObject)UnityEngine.Object.Instantiate (spawnOb, Vector3.zero, spawnQ);
tempOb.transform.parent = topOb.transform;
tempOb.transform.localPosition = t;
tempOb.transform.localScale = Vector3.one;

// The materials are assigned directly, following the same slot rule as SetObMats.
MeshRenderer[] mrTemps = tempOb.GetComponentsInChildren<MeshRenderer>();
foreach (MeshRenderer mrTemp in mrTemps) {
Material[] mats = mrTemp.sharedMaterials;
if (mats.Length > 0) {
mats[0] = matA;
}
if (mats.Length > 1) {
mats[1] = matB;
}
mrTemp.sharedMaterials = mats;
}

}

return topOb;
}


public GameObject CreateHollowWall (){
// spawnHollowWalls must not be empty, because Range(0, 0) returns 0 and the index would be out of
// range.
GameObject referenceOb = spawnHollowWalls[UnityEngine.Random.Range(0, spawnHollowWalls.Length)];
GameObject tempOb = (GameObject)Instantiate(referenceOb);
tempOb.name = "hollowwall";

SetObMats(tempOb);
return tempOb;
}

public GameObject CreatePillar (int inc_index = -1) {
// -1, or an index at or beyond the array length, picks a random prefab; spawnPillars must not be
// empty.
if (inc_index == -1 || inc_index >= spawnPillars.Length) {
inc_index = UnityEngine.Random.Range(0, spawnPillars.Length);
}
GameObject referenceOb = spawnPillars[inc_index];
GameObject tempOb = (GameObject)Instantiate(referenceOb);

SetObMats(tempOb);
return tempOb;
}

public GameObject CreateCornerTri () {
// spawnCornerTris must not be empty for this pick to succeed.
GameObject referenceOb = spawnCornerTris[UnityEngine.Random.Range(0, spawnCornerTris.Length)];
GameObject tempOb = (GameObject)Instantiate(referenceOb);

SetObMats(tempOb);
return tempOb;
}




//set spinner on pillar
public void SetObSpinner (GameObject incOb, int inc_dir = -1) {

//-1 random, 0 normal, 1 reversed
if (inc_dir == -1) {
// -1 draws the direction at random, 0 or 1.
inc_dir = UnityEngine.Random.Range(0, 2);
}

//create timeTween
TransTween tweener = (TransTween)incOb.AddComponent<TransTween>();
// One full cycle through the three angles lasts 8 * 2 = 16 seconds.
tweener.tweenDuration = 8 * 2;
tweener.updateOn = 2;
tweener.autoplay = 1;
if (Network.isServer) { tweener.screenOnly = 0; }

float rotFloat = 1;
if (inc_dir == 1) {
rotFloat = -1;
}

//add rotations
tweener.rotations = new Vector3[] { new Vector3 (0, 0, 0), new Vector3 (0, 120, 0) * rotFloat, new Vector3 (0, 240, 0) * rotFloat };
}




}
