/*
 * Relays OnTeamSet and SetTeam to each listed object via SendMessage. Null entries are skipped,
 * and so are objects with no matching method.
 */
using UnityEngine;

public class MessageForwarder : MonoBehaviour {

	public GameObject[] objectsToReceive = new GameObject[0];

	public void OnTeamSet(int inc_team){
		foreach(GameObject trob in objectsToReceive){
			if(trob != null)
				trob.SendMessage("OnTeamSet", inc_team, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void SetTeam(int inc_team){
		foreach(GameObject trob in objectsToReceive){
			if(trob != null)
				trob.SendMessage("SetTeam", inc_team, SendMessageOptions.DontRequireReceiver);
		}
	}
}
