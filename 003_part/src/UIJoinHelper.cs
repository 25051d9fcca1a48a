/*
 * A team-join button that asks for an automatic team when clicked and hides itself once the player
 * has a team, is disconnected or runs as a dedicated server. Show and Hide use static references
 * set in Awake, so they need Awake to have run first.
 */
using UnityEngine;

public class UIJoinHelper : MonoBehaviour {

	private static UIJoinHelper instance;

	public static GameObject button;

	public static UITooltipHover hover;
	public static MeshRenderer rend;

	public double prevBlink;

	// Use this for initialization
	void Awake () {
		instance = this;
		button = gameObject;
		hover = GetComponent<UITooltipHover>();
		rend = GetComponent<MeshRenderer>();
	}

	public void Start(){

		hover.callbackClick =  inc_ob=> {
			MasterPlayers.MakeTeamRequestAuto();
		};
	}


	private static DelegateObject pq;
	
	// Update is called once per frame
	void Update () {

		// Once hidden, the object is inactive and Update stops, so only Show brings the button
		// back.
		if(MasterPlayers.GetMyTeamID() > 0 || !MasterConnect.isConnected || MasterConnect.IsDedicatedServer()){
			Hide();
		}

	}

	public static void Hide(){
		button.SetActive(false);
	}

	public static void Show(){
		// The key name comes from the "TeamMenu" input binding each time Show is called.
		hover.text = "Click to join a team.\nPress ("+MasterSettings.GetNiceKeystroke(cInput.GetText("TeamMenu"))+") for Team Menu.";
		button.SetActive(true);
	}

}
