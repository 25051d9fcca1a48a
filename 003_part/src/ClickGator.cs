/*
 * Passes each UI pointer click on this object to the delegate, with the configured object.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class ClickGator : MonoBehaviour, IPointerClickHandler {

	public ClickDelegate del;
	public GameObject delOb;
	
	public void OnPointerClick(PointerEventData data){
		del(delOb);
	}
}
