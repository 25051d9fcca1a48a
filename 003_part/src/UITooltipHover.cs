using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows text in a UITooltipFrame while the pointer is over this UI object (a menu item, a readout, a list row), just
/// above its point relativePos (world units) on screen, and passes the pointer events on: callbackPointerEnter (before
/// the tooltip opens, so it can set the text), callbackPointerExit, callbackPress on pointer down and callbackClick
/// with the PointerEventData. A click closes the tooltip.
/// </summary>
public class UITooltipHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler {
	public string text = string.Empty;
	public TextAnchor textAnchor = TextAnchor.UpperLeft;
	public Vector3 relativePos = new Vector3(0f, 0f, 0f);
	public DelegateObject callbackClick;
	public DelegateGameObject callbackPress;
	public DelegateGameObject callbackPointerEnter;
	public DelegateGameObject callbackPointerExit;
	public UITooltipFrame tooltipFrame;
	private int pointed = 0;

	void Update() {
		if (tooltipFrame != null && pointed > 0) {
			// Kept open while pointed at, and the text follows changes.
			tooltipFrame.startTime = MasterTime.gameTime;
			if (tooltipFrame.text != text) {
				tooltipFrame.SetText(text);
			}
		}
	}

	void OnDisable() {
		pointed = 0;
		Close();
	}

	public void OnPointerEnter(PointerEventData data) {
		pointed = 1;
		if (callbackPointerEnter != null) {
			callbackPointerEnter(gameObject);
		}
		Open();
	}

	public void OnPointerExit(PointerEventData data) {
		pointed = 0;
		Close();
		if (callbackPointerExit != null) {
			callbackPointerExit(gameObject);
		}
	}

	public void OnPointerDown(PointerEventData data) {
		MasterUI.OverlayClick(this);
		if (callbackPress != null) {
			callbackPress(gameObject);
		}
	}

	public void OnPointerClick(PointerEventData data) {
		Close();
		if (callbackClick != null) {
			callbackClick(data);
		}
	}

	public void Open() {
		Close();
		if (text == string.Empty || MasterUI.UICam == null) { return; }
		tooltipFrame = UITooltipFrame.CreateFrame(string.Empty);
		tooltipFrame.textAnchor = textAnchor;
		tooltipFrame.SetText(text);
		tooltipFrame.coord = MasterUI.UICam.WorldToScreenPoint(transform.position + relativePos) / MasterUI.UIScale + new Vector3(0f, 12f, 0f);
	}

	public void Close() {
		if (tooltipFrame != null) {
			tooltipFrame.Close();
			tooltipFrame = null;
		}
	}
}
