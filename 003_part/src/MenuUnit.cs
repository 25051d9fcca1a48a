/*
 * Opens an information frame for an object that carries a Unit component, showing the unit's
 * tooltip text as title, its team name in the team colour, a Class Details button when the unit
 * has a class, and a close button. A null object or one without a Unit opens nothing.
 */
using UnityEngine;

public class MenuUnit : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	public static void Open(GameObject inc_ob=null){
		if (inc_ob == null) {
			return;
		}
		Unit gotUnit = inc_ob.GetComponent<Unit> ();
		if (gotUnit == null) {
			return;
		}
		// The frame name includes the object's name, so each unit gets its own named frame.
		UIMenuFrame menuFrame = UIMenuFrame.CreateFrame ("MenuUnit"+inc_ob.name, 1);
		menuFrame.gridWidth = menuFrame.gridWidth;
		menuFrame.gridHeight = menuFrame.gridHeight;
		menuFrame.gameObject.AddComponent<MenuUtil> ();

		// Title
		UIMenuItem theTitle = menuFrame.CreateMenuItem (0);
		theTitle.SetSelected (-2);
		theTitle.createBg = 0;
		theTitle.SetText (gotUnit.GetTooltipText());
		theTitle.gridHeight = 1;
		menuFrame.AddItemBottom (theTitle);

		UIMenuItem theInfo = menuFrame.CreateMenuItem (0);
		theInfo.SetSelected (-2);
		theInfo.createBg = 0;
		theInfo.SetTextAnchor(TextAnchor.MiddleLeft);
		theInfo.SetText ("Team: "+gotUnit.GetTeam().GetName());
		theInfo.SetTextColor (gotUnit.GetTeam().GetColor());
		menuFrame.AddItemBottom (theInfo);

		if (gotUnit.GetClass () != null) {

			UIMenuItem theClass = menuFrame.CreateMenuItem (1);
			theClass.SetText ("Class Details");
			theClass.callbackPress = delegate(object inc_str) {
				// Class details open with the unit's own team ID.
				MenuClass.OpenClass (gotUnit.GetClass (), gotUnit.teamID, null);
			};
		}

		UIMenuItem theClose = menuFrame.CreateMenuItem (0);
		theClose.SetText ("Close Menu");
		theClose.callbackPress = delegate(object inc_str) {
			menuFrame.Close();
		};
		theClose.SetTextColor (MenuMain.colorClose);
		menuFrame.AddItemBottom (theClose);
	}
}
