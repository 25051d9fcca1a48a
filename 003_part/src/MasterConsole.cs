/*
 * Runs the in-game chat console. Typed text goes through DraftMessage, which runs any matching
 * local slash command and, when connected, routes the text to the server's TransmitMessage. The
 * server turns it into a JSON parameter set (name tints, emote images, speaker position, sound)
 * and ServerSendMessage delivers it to one player or all of them. Every receiver stores the JSON
 * under the next recIndex and builds an on-screen row in CreateMessage, which can also play a
 * sound and place world text. Local Log output takes the same receive path without going over the
 * network.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MasterConsole : MonoBehaviour {
    /// <summary>
    /// Set in Awake; the last instance to wake owns these statics, which the static send and RPC
    /// paths depend on.
    /// </summary>
    public static NetworkView thisNetView;

    public static MasterConsole thisScript;

    public static Transform chatParent;
    
    /// <summary>
    /// Keys run 0, 1, 2… from recIndex, so ShowRecentMessages can walk back by index.
    /// </summary>
    public static Dictionary<int,string> messagesReceived         = new Dictionary<int,string>(); // key = index of message, value = dictionary params or json

    public static Dictionary<int,string> messagesTransmit         = new Dictionary<int,string>(); // key = index of message, value = normal text with commands

    /// <summary>
    /// Starts at -1 so the first pre-increment in RecieveMessage stores key 0.
    /// </summary>
    public static int recIndex = -1;

    public static int transmitIndex = -1;

    public static List<UIConsoleMessage> openMessages             = new List<UIConsoleMessage>();

    public static Dictionary<string,AudioClip> audioClips         = new Dictionary<string,AudioClip> ();

    /// <summary>
    /// Keys must be lowercase because DraftMessage lowercases the parsed name; each handler gets
    /// the whole typed line, slash included.
    /// </summary>
    public static Dictionary<string,DelegateString> slashCommandsLocal = new Dictionary<string,DelegateString> ();

    public static Dictionary<string,DelegateString> slashCommandsLocalHelp = new Dictionary<string,DelegateString> ();

    /// <summary>
    /// Emote code to the id that GetEmoteURL turns into an image address; filled by ParseEmotesCo.
    /// </summary>
    public static Dictionary<string,string> twitchEmoteDict       = new Dictionary<string,string> ();
    
    private void Awake () {
        thisScript = this;
        thisNetView = gameObject.GetComponent <NetworkView> ();
    }

    // The chat key ("Enter") opens the console line when no text field has the keys.
    private void Update () { if (MasterUI.disableInput == 0 && MenuConsole.menuFrame == null && cInput.GetKeyDown ("Enter")) MenuConsole.Open (); }

    /// <summary>
    /// "help" shares the "commands" delegate, so both print the list. The clip key "c" matches the
    /// "a"/"c" sound entry TransmitMessage puts on chat lines.
    /// </summary>
    private void Start () {
        audioClips["c"] = (AudioClip) Resources.Load ("sounds/ui/chat1");
        slashCommandsLocal ["commands"] = delegate (string inc_str) { CommandCommands (inc_str); };
        slashCommandsLocal ["help"] = slashCommandsLocal ["commands"];
        slashCommandsLocal ["keys"] = delegate (string inc_str) { MenuHelpKeys.Toggle (); };
        slashCommandsLocal ["spawn"] = delegate (string inc_str) { MenuSpawn.SetParamsConsole (inc_str); MenuSpawn.Open(); };
        slashCommandsLocal ["debug"] = delegate (string inc_str) { Log ("Log file enabled"); Debug.logger.logEnabled = true; };
        slashCommandsLocal ["debugoff"] = delegate (string inc_str) { Log ("Log file disabled"); Debug.logger.logEnabled = false; };
        slashCommandsLocal ["connection"] = delegate (string inc_str) { Log (MasterConnect.GetConnectionDetails ()); };
        slashCommandsLocal ["spec"] = delegate (string inc_str) {MasterPlayers.MakeTeamRequest (0);};
        slashCommandsLocal ["introscape"] = delegate (string inc_str) { IntroScape.Toggle();};
    }

    /// <summary>
    /// Runs the help handler registered for the command name that follows "/help ".
    /// </summary>
    /// <param name="command">Command.</param>
    public static void HelpCommand (string command) {
        // Parsing starts at index 6, past the six characters of "/help ". For "/help spawn now", i
        // reaches the space at 11 with count 6, so comm is "spawn".
        string comm = string.Empty;
        int count = 0;
        for (int i = 6; i < command.Length; i++) {
            count++;
            if (command[i] == ' ') {
                comm = command.Substring(6, count - 1);
                break;
            }
            else if (command.Length == i + 1) {
                // No space after the name: take the rest, e.g. "/help keys" yields "keys".
                comm = command.Substring (6, count);
                break;
            }
        }
        if (slashCommandsLocalHelp.ContainsKey (comm))
            slashCommandsLocalHelp [comm] (command);
        else
            Log ("couldnt find help command: " + comm);
    }

    /// <summary>
    /// Names are joined with commas and help entries follow as ",help name". Commands a, b plus
    /// help x give "a,b,,help x".
    /// </summary>
    public static void CommandCommands (string inc_command) {
        string commandString = string.Empty;
        foreach (KeyValuePair<string,DelegateString> kv in slashCommandsLocal)
        commandString += kv.Key + ",";
        foreach (KeyValuePair<string,DelegateString> kv in slashCommandsLocalHelp)
        commandString += ",help " + kv.Key;
        Log (commandString);
    }

    /// <summary>
    /// toUser above 0 shows the text in local chat only; 3 and 2 add a tint at offset 0. inc_ob
    /// must be non-null because ToString is called on it.
    /// </summary>
    public static void Log (object inc_ob, int toUser = 1, int toFile = 0) {
        string logString = inc_ob.ToString ();
        if (logString == string.Empty)
            logString = "blank log?";
        if (toUser > 0) {
            Dictionary<string,object> paramsDict = new Dictionary<string,object> () {
                {"i", MasterTime.realTime},
            };
            if (toUser == 3) // type 3 = warning, making it red in chat
                paramsDict ["c"] = new Dictionary<string,object> () {{"0", "ff5555"}};
            if (toUser == 2) // type 2 = error, making it green in chat
                paramsDict ["c"] = new Dictionary<string,object> () {{"0", "55ff55"}};
            paramsDict ["t"] = logString;
            // Goes through the dictionary overload, so the line is stored and shown like a
            // received network message.
            RecieveMessage (paramsDict);
            
        }
        // File logging happens when asked for or whenever isEditor is set, independent of toUser.
        if (toFile > 0 || MasterUI.isEditor > 0)
        Debug.Log (logString);
    }

    /// <summary>
    /// Runs a local slash command if the text is one, then sends the text on when we are playing online
    /// </summary>
    /// <param name="incMessageText">Inc message text.</param>
    public static void DraftMessage (string incMessageText) {
        // Keys are always contiguous from 0, so Count is the next free index.
        transmitIndex = messagesTransmit.Count;
        messagesTransmit[transmitIndex] = incMessageText;
        // A slash followed by a space is ordinary text, not a command.
        if (incMessageText.Length > 1 && incMessageText[0] == '/' && incMessageText[1] != ' ') {
            string comm = string.Empty;
            for (int i = 0; i < incMessageText.Length; i++) {
                if (incMessageText[i] == ' ') {
                    // "/Spawn x" hits the space at 6, giving Substring(1, 5) lowercased, "spawn";
                    // "/keys" ends at i=4, giving "keys".
                    comm = incMessageText.Substring (1, (i - 1)).ToLower ();
                    break;
                }
                else if (incMessageText.Length == i + 1) {
                    comm = incMessageText.Substring (1, i).ToLower ();
                    break;
                }
            }
            
            if (slashCommandsLocal.ContainsKey (comm))
            slashCommandsLocal [comm] (incMessageText);
            else
            Log ("could not find command: " + comm);
        }
        // Slash commands are still sent on; TransmitMessage drops them on the server, so they are
        // never broadcast.
        if (MasterConnect.isConnected) {
            if (!Network.isServer)
                thisNetView.RPC ("TransmitMessage", RPCMode.Server, incMessageText);
            else
                thisScript.TransmitMessage (incMessageText, MasterConnect.infohack);
        }
    }

    [RPC]
    public void TransmitMessage (string incMessageText, NetworkMessageInfo info) {
        // Sender id comes from parsing the text form of info.sender. The message is ignored unless
        // this is the server, the sender is known, and the text is non-empty.
        SubPlayer thisPlayer = MasterPlayers.GetPlayer (int.Parse (info.sender + string.Empty));
        if (!Network.isServer || thisPlayer == null || incMessageText.Length < 1)
        return;
        Dictionary<string,object> paramsDict = new Dictionary<string,object> ();
        Dictionary<string,object> colorDict = new Dictionary<string,object> ();
        Dictionary<string,object> imgDict = new Dictionary<string,object> ();
        Dictionary<string,object> playerDict = new Dictionary<string,object> ();
        Dictionary<string,object> colorCustomDict = new Dictionary<string,object> ();
        List<int> receiverIDs = new List<int> ();
        
        if (incMessageText.Length > 1 && incMessageText[0] == '/' && incMessageText[1] != ' ')
            return;
        // A leading apostrophe makes a team message: only the sender's team receives it and the
        // apostrophe is stripped.
        if (incMessageText[0] == '\'') {
            foreach (SubPlayer subp in MasterPlayers.GetPlayersListTeamReal(thisPlayer.teamID))
                receiverIDs.Add(subp.playerID);
            incMessageText = incMessageText.Remove (0, 1);
            paramsDict["t"] = thisPlayer.GetName () + "[team]: " + incMessageText;
            // Keys of colorCustomDict are character offsets in the text. For name "Bob",
            // "Bob[team]: hi" gets the team colour at 4 (the "t") and "0" at 8 (the "]").
            colorCustomDict[(thisPlayer.GetName().Length + 1).ToString()] = MaterialHelper.ColorToHex(thisPlayer.GetTeam().GetColor());
            colorCustomDict[(thisPlayer.GetName().Length + 1 + 4).ToString()] = "0";
        } else {
            paramsDict["t"] = thisPlayer.GetName() + ": " + incMessageText;
            // -2 tells ServerSendMessage to deliver to all connected players.
            receiverIDs.Add(-2);
        }
        // The name itself, offsets 0 up to the name length, is tinted with the team colour.
        colorCustomDict ["0"] = MaterialHelper.ColorToHex (thisPlayer.GetTeam ().GetColor ());
        colorCustomDict [thisPlayer.GetName ().Length.ToString ()] = "0";
        playerDict["0"] = new Dictionary<string,object> () {
            {"id", thisPlayer.GetID()}, 
            {"c", thisPlayer.GetName().Length},
        };
        // A trailing space is added so the last word is also ended by a space; it is removed again
        // after the scan.
        string imgURLTest = (string)(paramsDict["t"]) + " ";
        // Holds the position of the previous space, so each word runs from imgIndexLast + 1 up to
        // i.
        int imgIndexLast = -1;
        for (int i = 0; i < imgURLTest.Length; i++) {
            if (imgURLTest [i] == ' ') {
                string testSubstring = imgURLTest.Substring(imgIndexLast + 1, i - imgIndexLast - 1);
                if (twitchEmoteDict.ContainsKey(testSubstring)) {
                    imgDict[((imgIndexLast + 1)).ToString ()] = new Dictionary<string,object>() {{"url", GetEmoteURL(testSubstring)}};
                    // A matched word is replaced by two spaces where the image sits. In "Bob:
                    // Kappa hi " the word at 5–9 becomes spaces at 5 and 6, and the scan resumes
                    // from 6.
                    imgURLTest = imgURLTest.Substring (0, imgIndexLast + 1) + "  " + imgURLTest.Substring (i, imgURLTest.Length - i);
                    colorCustomDict[((imgIndexLast + 1)).ToString ()] = new Dictionary<string, object> () {{"tip", testSubstring}, {"c", 2}};
                    i = imgIndexLast + 2;
                }
                imgIndexLast = i;
            }
        }
        paramsDict["t"] = imgURLTest.Remove(imgURLTest.Length - 1, 1);
        
        // Position is only attached to lines under 100 characters with a live primary unit;
        // receivers use it for floating world text.
        if (thisPlayer.GetPrimaryUnit () != null && incMessageText.Length < 100)
        {
            Vector3 posReadOut = thisPlayer.GetPrimaryUnit().transform.position + new Vector3(0, 0, 1.62f);
            paramsDict["pos"] = new Dictionary<string,object> () {
                {"x", posReadOut.x},
                {"z", posReadOut.z}
            };
        }

        // Sound entry: clip key "c" at volume 0.4, read back in CreateMessage.
        paramsDict["a"] = new Dictionary<string,object>() {
            {"c", "c"},
            {"v", 0.4}
        };
        if (imgDict.Count > 0)
            paramsDict["img"] = imgDict;
        if (colorCustomDict.Count > 0)
            paramsDict["tip"] = colorCustomDict;
        paramsDict["c"] = colorDict;
        if (playerDict.Count > 0)
            paramsDict["p"] = playerDict;
        paramsDict["i"] = MasterTime.realTime;
        if (receiverIDs.Count > 0) {
            // The same JSON is serialized once for each receiver id.
            foreach (int i in receiverIDs)
                ServerSendMessage (MiniJSON.Json.Serialize(paramsDict), i);
        }
    }

    public static void ServerSendMessage (Dictionary<string,object> inc_params, int inc_player = -2) {
        ServerSendMessage (MasterConnect.DictToJson (inc_params), inc_player);
    }

    /// <summary>
    /// -2 sends an RPC to each connected player and also shows the line locally. An id above 0 goes
    /// to that player alone; id 0 skips the RPC and is only shown locally.
    /// </summary>
    public static void ServerSendMessage (string inc_json, int inc_player = -2) {
        if (inc_player == -2) {
            foreach (SubPlayer i in MasterPlayers.GetPlayersConnected())
                thisNetView.RPC ("RecieveMessage", i.netPlayer, inc_json);
        } else {
            SubPlayer thisPlayer = MasterPlayers.GetPlayer (inc_player);
            if (thisPlayer != null && inc_player > 0)
            thisNetView.RPC ("RecieveMessage", thisPlayer.netPlayer, inc_json);
        }
        if (inc_player == -2 || inc_player == 0)
        thisScript.RecieveMessage (inc_json, MasterConnect.infohack);
    }

    [RPC]
    public void RecieveMessage (string incMessageJson, NetworkMessageInfo info) {
        // Pre-increment keeps keys contiguous; Dictionary.Add would throw if a key were reused.
        recIndex++;
        messagesReceived.Add (recIndex, incMessageJson);
        CreateMessage (incMessageJson);
    }

    public static void RecieveMessage (Dictionary<string,object> inc_params) {
        recIndex++;
        string jsonDummy = MasterConnect.DictToJson (inc_params);
        messagesReceived.Add(recIndex, jsonDummy); // saved as unparsed json
        CreateMessage (jsonDummy);
    }

    /// <summary>
    /// Each new row pushes every other open row up by its own height. The server's sender position
    /// is then turned into world text only when the line has text and the point is on screen.
    /// </summary>
    public static void CreateMessage (string inc_json) {
        GameObject messageObject = new GameObject ("ConsoleMsg");
        messageObject.Localize (MasterUI.consoleTrans);
        UIConsoleMessage messageContainer = messageObject.AddComponent <UIConsoleMessage> ();
        Dictionary<string,object> paramsDict = MasterConnect.JsonToDict (inc_json);
        messageContainer.SetParams (paramsDict);
        paramsDict ["rt"] = messageContainer.textSet;
        messageContainer.json = inc_json;
        foreach (UIConsoleMessage i in openMessages) {
            if (i != messageContainer)
            {
                i.ypos += messageContainer.height;
                i.RefreshPosition ();
            }
        }
        if (paramsDict.ContainsKey ("a") && paramsDict["a"] is Dictionary<string,object>) {
            Dictionary<string,object> aDict = (Dictionary<string,object>) paramsDict["a"];
            if (aDict.ContainsKey ("c") && aDict["c"] is string) {
                string cString = (string) aDict["c"];
                if (audioClips.ContainsKey (cString) && audioClips [cString] != null) {
                    double thisVolume = 0.45;
                    // Without a double "v", the volume stays at 0.45.
                    if (aDict.ContainsKey ("v") && aDict["v"] is double)
                    thisVolume = (double) aDict["v"];
                    MasterAudio.Play (audioClips [cString], (float) thisVolume, 1, 130);
                }
            }
        }
        if (paramsDict.ContainsKey("pos") && paramsDict["pos"] is Dictionary<string,object> && messageContainer.textSet != string.Empty) {
            Dictionary<string,object> posDict = (Dictionary<string,object>) paramsDict["pos"];
            if (posDict.ContainsKey("x") && posDict["x"] is double && posDict.ContainsKey("z") && posDict["z"] is double) {
                // Height is taken from the camera's base level, since only x and z are
                // transmitted.
                Vector3 vecReadin = new Vector3 ((float) (double) posDict["x"], FlatCamera.passive.GetBaseY(), (float) (double) posDict ["z"]);
                paramsDict["posvec"] = vecReadin;
                if (Viewer.IsPositionOnScreen(vecReadin) > 0)
                    UIWorldText.Create (paramsDict);
            }
        }
    }

    public static void ShowRecentMessages () {
        // Starts above the highest open row (largest ypos + height).
        int yPos = 0;
        foreach (UIConsoleMessage i in openMessages) {
            int thisColPos = i.ypos + i.height;
            if (thisColPos > yPos)
            yPos = thisColPos;
        }
        // Walks back from the newest stored message not already open. With recIndex 10 and 3 open
        // rows it starts at 7; it stops above key 0, at a missing key, once rows pass 20 units, or
        // at a message over 31 seconds from now.
        for (int i = recIndex - openMessages.Count; i > 0; i--) {
            if (messagesReceived.ContainsKey (i) == false || yPos > 20)
                break;
            GameObject messageObject = new GameObject ("ConsoleMsg" + i);
            messageObject.Localize (MasterUI.consoleTrans);
            UIConsoleMessage messageContainer = messageObject.AddComponent<UIConsoleMessage> ();
            Dictionary<string,object> paramsDict = MasterConnect.JsonToDict (messagesReceived[i]);
            if (Mathf.Abs ((float)MasterTime.realTime - MaterialHelper.ParseFloat (paramsDict["i"])) > 31) // messages that are older than 30 seconds wont recieve
                break;
            messageContainer.ypos = yPos;
            messageContainer.SetParams (paramsDict);
            messageContainer.json = messagesReceived [i];
            // Lifetime -2 is the marker HideRecentMessages looks for.
            messageContainer.lifetime = -2; // very negative lifetimes wont remove
            yPos = messageContainer.ypos + messageContainer.height;
        }
    }

    public static void HideRecentMessages () {
        // Iterates a copy so removals that change openMessages do not disturb the loop.
        List<UIConsoleMessage> newOpenList = new List<UIConsoleMessage> (openMessages);
        foreach (UIConsoleMessage i in newOpenList) {
            if (i.lifetime == -2)
            i.Remove();
        }
    }

    public static float GetRowHeight () {
        return 20;
    }

    public static float GetWidth () {
        // Never wider than 600, or the UI width if that is smaller.
        return Mathf.Min (600, MasterUI.GetUIWidth ());
    }

    public static string GetEmoteURL (string inc_code) {
        if (twitchEmoteDict.ContainsKey (inc_code))
            return "https://static-cdn.jtvnw.net/emoticons/v1/" + twitchEmoteDict [inc_code] + "/1.0";
        return string.Empty;
    }

    public static void ParseEmotes (string inc_channel = "") {
        // Needs Awake to have set thisScript to host the coroutine; otherwise nothing is fetched.
        if (!thisScript)
            return;
        thisScript.StartCoroutine (ParseEmotesCo (inc_channel));
    }

    public static IEnumerator ParseEmotesCo (string inc_channel) {
        WWW emoteW = new WWW (MasterLogin.urlEmotes);
        yield return emoteW;
        // Only a body starting with '{' is parsed. Each entry maps an emote code to an object
        // whose "id" is stored; the channel argument only appears in the error text.
        if (emoteW.text.Length > 0 && emoteW.text[0] == '{') {
            Dictionary<string,object> parsedJSON = MasterConnect.JsonToDict (emoteW.text);
            foreach (KeyValuePair <string,object> parsePair in parsedJSON) {
                Dictionary<string,object> parseDic = (Dictionary<string,object>) parsePair.Value;
                twitchEmoteDict[parsePair.Key] = MaterialHelper.ParseString(parseDic["id"]);
            }
        } else
        Log ("error parsing twitch emotes channel:" + inc_channel);
    }
}
