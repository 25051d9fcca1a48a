/*
 * A chat log used through static members. Start stores the instance and this transform, and loads
 * the message prefab and chat sound from Resources. DrawMessage only works after that. It moves
 * existing messages up, adds a new label showing the sender's name in their team colour, and plays
 * the chat sound at the "Viewer" object.
 */
using UnityEngine;

[System.Serializable]
public class UIMessageList : MonoBehaviour
{
    public static float ChatVolume = 0.99f;
    
    public static GameObject messagePrefab;
    public static Transform thisTrans;
    public static UIMessageList thisScript;
    public static AudioClip ChatAudio;
    public string debugVar;
    public virtual void Start()
    {
        thisScript = this;
        messagePrefab = (GameObject)Resources.Load("1prefabs/ui/messaging/Message");
        ChatAudio = (AudioClip)Resources.Load("sounds/ui/chat1");
        thisTrans = transform;
    }
    public virtual void Update()
    {

    }
    public static void DrawMessage(int incStartFrame, string incMessageText, int incPlayerNo)
    {
        for (var b = 0; b < thisTrans.childCount; b++)
        {
            // Every existing message moves 1.6 world units up, so the new one takes the bottom
            // slot.
            thisTrans.GetChild(b).transform.Translate(new Vector3(0, 1.6f, 0), Space.World);
        }
        var tempMess = (GameObject)Object.Instantiate(messagePrefab, thisTrans.position, thisTrans.rotation);
        tempMess.transform.parent = thisTrans;
        // Scale is reset to 1 after parenting, so the message is not resized by the parent's
        // scale.
        tempMess.transform.localScale = new Vector3(1, 1, 1);
        var tempLabel = (UILabel)tempMess.transform.Find("Label").GetComponent(typeof(UILabel));
        
        // A missing or non-SubPlayer entry gives null, and the next line then throws.
        var tPlayer = MasterPlayers.playerTable[incPlayerNo] as  SubPlayer;

        string teamColor = MaterialHelper.ColorToHex(new Color(tPlayer.teamScript.color.x, tPlayer.teamScript.color.y, tPlayer.teamScript.color.z, 1));

        // Produces, for example, "[ff0000]Name[-]: hello": a colour tag around the name only, with
        // [-] ending it.
        tempLabel.text = "[" + teamColor + "]" + tPlayer.playerName + "[-]: " + incMessageText;

        
        // The outline uses the player's own colour, darkened by 0.1 per channel.
        tempLabel.effectColor = new Color(tPlayer.color.x - 0.1f, tPlayer.color.y - 0.1f, tPlayer.color.z - 0.1f, 0.8f);

        AudioSource.PlayClipAtPoint(ChatAudio, GameObject.Find("Viewer").transform.position, ChatVolume);
    }
    public virtual void Main()
    {
    }
}
