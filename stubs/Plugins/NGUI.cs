// Stand-in for NGUI's UILabel, UISprite and UIButton: a label holds its text (shown on the text screen), a sprite is
// a plain widget, and a button passes a click on it on as NGUI's OnClick message to its object.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;

public class UILabel : MonoBehaviour, ITextShown
{
	public string text = string.Empty;
	public Color color = Color.white;
	public Color effectColor = Color.black;

	// Shown without NGUI's colour codes ([rrggbb] ... [-]).
	public string shownText { get { return Regex.Replace(text ?? string.Empty, @"\[([0-9a-fA-F]{6}|-)\]", string.Empty); } }
}

public class UISprite : MonoBehaviour
{
	public Color color = Color.white;
}

public class UIButton : MonoBehaviour, IPointerClickHandler
{
	public bool isHovered;

	public void OnPointerClick(PointerEventData eventData)
	{
		gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}

	// UIMenuSelect sends this to highlight the selected button.
	void OnHover(bool isOver) { isHovered = isOver; }
}
