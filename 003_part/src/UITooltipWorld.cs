/*
 * Shows a hover tooltip for an object: entering the pointer opens a frame, leaving or clicking may
 * close it, and optional callbacks run on click, enter and exit. A static field holds the last
 * opened frame, so opening any tooltip first closes the one shown before. Open places the frame at
 * the top centre of the UI, at the mouse, or at the object's world position projected to the
 * screen, depending on relativeTo. While the frame exists, Update pushes text changes to it and
 * keeps its startTime current as long as the pointer stays over the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class UITooltipWorld : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{	
	public UITooltipFrame tooltipFrame;
	public static UITooltipFrame staticFrame;
	public string text = string.Empty;
	private string textPrev = string.Empty;
	public int disabled;
	public int relativeTo = -1;
	public Vector3 relativePos = new Vector3 (0f, 0f, 0f);
	public int pointed;
	public int clicked;
	public int closeOnClick = 1;
	public DelegateGameObject callbackClick;
	public DelegateGameObject callbackEnter;
	public DelegateGameObject callbackPointerExit;
	public double minDuration = 0.62;
	public double timePrevOpen = -1;
	void Update ()
	{
		if (tooltipFrame != null) {
			if (textPrev != text) {
				tooltipFrame.SetText (text);
				textPrev = text;
			}
			// Each frame the pointer is over the object, startTime is moved to the current game
			// time.
			if (pointed != 0) {
                tooltipFrame.startTime = MasterTime.gameTime;
			}
		}
	}
	public void Open ()
	{
		if (disabled > 0) {
			return;
		}
        // An unset value of -1 becomes 0, so the frame goes to the top centre.
        if (relativeTo == -1) {
            relativeTo = 0;
        }
		if (staticFrame != null) {
			staticFrame.Close ();
		}
		if (tooltipFrame != null) {			
			tooltipFrame.Close ();			
		}
		// The old frames are closed before this, so only one frame stays open.
		tooltipFrame = UITooltipFrame.CreateFrame (string.Empty);
		tooltipFrame.textAnchor = TextAnchor.UpperCenter;
		tooltipFrame.SetText (text);
		Vector3 loc = Input.mousePosition + relativePos;
		if (relativeTo == 0) {
			// Horizontally centred and placed so the frame's top edge meets the UI's top edge.
			tooltipFrame.coord = new Vector3 (MasterUI.GetUIWidth () / 2f - tooltipFrame.width / 2f,
								MasterUI.GetUIHeight () - tooltipFrame.height,
								0);
		} else if (relativeTo == 2) {//if relative to mouse
			tooltipFrame.coord = loc;
		} else {
			// Any other value uses the object's world position plus the offset, converted to
			// screen space by the main camera.
			loc = transform.position + relativePos;
			tooltipFrame.coord = MasterCamera.mainCamera.WorldToScreenPoint (loc);
		}
		staticFrame = tooltipFrame;
		timePrevOpen = MasterTime.gameTime;
		textPrev = text;
	}
    public void OnPointerClick(PointerEventData data)
	{
		if (data.button != PointerEventData.InputButton.Left) {
			return;
		}
		if (disabled > 0 || MasterUI.disableInput > 0) {
			return;
		}
		if (closeOnClick == 1 && tooltipFrame != null) {
			tooltipFrame.Close ();					
		}
		if (callbackClick != null) {
			callbackClick (gameObject);
		}
	}
    public void OnPointerEnter(PointerEventData data)
	{
		// The frame opens only when mouseStillTime is under 3.
		if (disabled < 1 && MasterUI.mouseStillTime < 3) {
			if (callbackEnter != null) { 
				callbackEnter (gameObject);
				
			}
			pointed = 1;
			Open ();			
		}
	}
    public void OnPointerExit(PointerEventData data)
	{
			pointed = 0;
        if (callbackPointerExit != null) { 
		    callbackPointerExit (gameObject);

        }
        if (tooltipFrame != null) {
            // With timePrevOpen 10 and minDuration 0.62, leaving closes the frame only after game
            // time 10.62; an earlier exit leaves it open.
            if (MasterTime.gameTime > minDuration + timePrevOpen) {
                tooltipFrame.Close();
            }
        }
	}
	/// <summary>
	/// Stores the argument as the disabled level, but only a value of exactly 1 closes an open
	/// frame; 0 re-enables.
	/// </summary>
	public void Disable (int inc_int = 1)
	{
		disabled = inc_int;
		if (inc_int == 1 && tooltipFrame != null) {
			tooltipFrame.Close ();			
		}
	}
}					
