using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One item of a UIMenuFrame: its text in a TextMesh (rich text as given; wrapped at spaces to the item's width when
/// textOverflow is 0, left whole at 1, only its end shown at 2), a background plane in bgColors (0 resting, 1 pointed
/// at or the frame's selected item, 2 pressed), a trigger box taking the pointer, a tooltip and content objects.
/// gridX/gridWidth are in the frame's cells, gridY/gridHeight in its rows. Locally x runs right and y up from the item's
/// top left corner, 0.1 unit a UI pixel, negative z toward the camera (GetLocalCenter is the middle).
/// selected: -2 can be neither pressed nor selected, 0 plain, 1 selected, 2 selected and taking typed text.
/// </summary>
public class UIMenuItem : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
	public enum Type { TEXT = 0, BUTTON = 1 }

	public UIMenuFrame menuFrame;
	public float gridX = 0f;
	public float gridY = 0f;
	public float gridWidth = 1f;
	public float gridHeight = 1f;
	public int selected = 0;
	public int createBg = 1;
	public float bgPadding = 2f;
	public Color[] bgColors = new Color[3] {
		new Color(0.2f, 0.2f, 0.22f, 0.6f),
		new Color(0.34f, 0.34f, 0.38f, 0.8f),
		new Color(0.5f, 0.5f, 0.55f, 0.9f)
	};
	public TextAnchor textAnchor = TextAnchor.MiddleCenter;
	public int textOverflow = 0;
	/// <summary>Rows of the frame the wrapped text takes.</summary>
	public float textHeight = 0f;
	public string text = string.Empty;
	public UITooltipHover tooltip;
	public DelegateObject callbackPress;
	public DelegateObject callbackPointerExit;
	public IntDelegateGameObject callbackDownSelected;
	public IntDelegateGameObject callbackUpSelected;

	private TextMesh textMesh;
	private GameObject bgOb;
	private BoxCollider clickCollider;
	private int pointed = 0;
	private int pressed = 0;
	private float textWidth = -1f;

	void Awake() {
		gameObject.layer = MasterGame.GetLayer("ui");
		textMesh = MasterUI.NewTextMesh(gameObject, gameObject.name + "_text");
		clickCollider = gameObject.AddComponent<BoxCollider>();
		clickCollider.isTrigger = true;
	}

	void LateUpdate() {
		RefreshPosition();
	}

	void OnDestroy() {
		if (menuFrame != null) {
			menuFrame.items.Remove(this);
		}
	}

	public void OnPointerEnter(PointerEventData data) {
		pointed = 1;
		RefreshBg();
	}

	public void OnPointerExit(PointerEventData data) {
		pointed = 0;
		pressed = 0;
		RefreshBg();
		if (callbackPointerExit != null) {
			callbackPointerExit(data);
		}
	}

	public void OnPointerDown(PointerEventData data) {
		MasterUI.OverlayClick(this);
		// A press elsewhere takes the typing away from the focused field.
		if (UITextInput.focused != null && UITextInput.focused.gameObject != gameObject) {
			UITextInput.focused.Unfocus();
		}
		if (selected > -2) {
			pressed = 1;
			RefreshBg();
		}
	}

	public void OnPointerClick(PointerEventData data) {
		pressed = 0;
		RefreshBg();
		Press(data);
	}

	/// <summary>
	/// Calls callbackPress, unless the item can't be pressed (selected -2).
	/// </summary>
	public void Press(object inc_ob) {
		if (selected > -2 && callbackPress != null) {
			callbackPress(inc_ob);
		}
	}

	public void SetMenuFrame(UIMenuFrame inc_frame) {
		inc_frame.AddItem(this);
	}

	public void AddToBottom() {
		if (menuFrame != null) {
			menuFrame.AddItemBottom(this);
		}
	}

	/// <summary>
	/// 1 or 2 also makes this the frame's selected item.
	/// </summary>
	public void SetSelected(int inc_selected) {
		selected = inc_selected;
		if (selected > 0 && menuFrame != null && menuFrame.selectedItem != this) {
			menuFrame.SetSelectedItem(this);
		}
		RefreshBg();
	}

	public void SetText(string inc_text) {
		text = inc_text == null ? string.Empty : inc_text;
		ShowText();
	}

	public void SetTextColor(Color inc_color) {
		textMesh.color = inc_color;
	}

	public void SetTextAnchor(TextAnchor inc_anchor) {
		textAnchor = inc_anchor;
		RefreshPosition();
	}

	public void SetTooltip(string inc_text) {
		if (tooltip == null) {
			tooltip = gameObject.GetComponent<UITooltipHover>();
		}
		if (tooltip == null) {
			tooltip = gameObject.AddComponent<UITooltipHover>();
		}
		tooltip.text = inc_text;
	}

	/// <summary>
	/// Puts an object (an icon, a model) on the item; the caller then places it in the item's local space.
	/// </summary>
	public void AddContent(GameObject inc_ob) {
		inc_ob.Localize(gameObject);
		inc_ob.SetLayerChildren(gameObject.layer);
	}

	public float GetWidth() {
		return menuFrame != null ? gridWidth * menuFrame.gridWidth : 0f;
	}

	public float GetHeight() {
		return menuFrame != null ? gridHeight * menuFrame.gridHeight : 0f;
	}

	public Vector3 GetLocalCenter() {
		return new Vector3(GetWidth() * 0.05f, GetHeight() * -0.05f, 0f);
	}

	public void Refresh() {
		RefreshPosition();
		ShowText();
		RefreshBg();
		gameObject.SetLayerChildren(gameObject.layer);
	}

	/// <summary>
	/// Places the item in its frame and sizes its text, background and pointer box to its cell.
	/// </summary>
	public void RefreshPosition() {
		if (menuFrame == null) { return; }
		transform.localPosition = new Vector3(gridX * menuFrame.gridWidth * 0.1f, gridY * menuFrame.gridHeight * -0.1f, 0f);
		float width = GetWidth() * 0.1f;
		float height = GetHeight() * 0.1f;
		float pad = bgPadding * 0.1f;
		clickCollider.center = new Vector3(width / 2f, height / -2f, 0f);
		clickCollider.size = new Vector3(width, height, 1f);
		int col = (int)textAnchor % 3;
		int row = (int)textAnchor / 3;
		textMesh.anchor = textAnchor;
		textMesh.alignment = (TextAlignment)col;
		textMesh.transform.localPosition = new Vector3(
			col == 0 ? pad * 2f : col == 1 ? width / 2f : width - pad * 2f,
			row == 0 ? -pad : row == 1 ? height / -2f : pad - height,
			-0.2f);
		if (createBg > 0 && bgOb == null) {
			bgOb = MasterUI.NewBackground(gameObject, gameObject.name + "_bg");
			RefreshBg();
		} else if (createBg < 1 && bgOb != null) {
			Destroy(bgOb);
			bgOb = null;
		}
		if (bgOb != null) {
			bgOb.transform.localPosition = new Vector3(width / 2f, height / -2f, 0.2f);
			bgOb.transform.localScale = new Vector3(Mathf.Max(0f, width - pad * 2f), Mathf.Max(0f, height - pad * 2f), 1f);
		}
		if (GetWidth() != textWidth) {
			ShowText();
		}
	}

	public void RefreshBg() {
		if (bgOb == null) { return; }
		Color bgColor = bgColors[0];
		if (pressed > 0) {
			bgColor = bgColors[2];
		} else if (selected > -2 && (pointed > 0 || (menuFrame != null && menuFrame.selectedItem == this))) {
			bgColor = bgColors[1];
		}
		SetBgColor(bgColor);
	}

	public void SetBgColor(Color inc_color) {
		if (bgOb != null) {
			bgOb.GetComponent<MeshRenderer>().material.SetColor("_Color", inc_color);
		}
	}

	private void ShowText() {
		textWidth = GetWidth();
		int maxChars = (int)((textWidth - bgPadding * 4f) / (MasterUI.fontSize * 0.5f));
		int lines;
		int widest;
		string shown = text;
		if (textOverflow == 0) {
			shown = WrapText(text, maxChars, out lines, out widest);
		} else {
			WrapText(text, 0, out lines, out widest);
			if (textOverflow == 2 && maxChars > 0 && text.Length > maxChars && text.IndexOf('<') < 0) {
				shown = text.Substring(text.Length - maxChars);
			}
		}
		textHeight = menuFrame != null ? lines * (MasterUI.fontSize + 2f) / menuFrame.gridHeight : lines;
		if (textMesh.text != shown) {
			textMesh.text = shown;
		}
	}

	/// <summary>
	/// Breaks rich text at spaces so no line shows more than inc_max characters (0: no breaking); rich text tags take
	/// no room. Gives the number of lines and the most characters a line shows.
	/// </summary>
	public static string WrapText(string inc_text, int inc_max, out int lines, out int widest) {
		System.Text.StringBuilder builder = new System.Text.StringBuilder(inc_text);
		lines = 1;
		widest = 0;
		int count = 0;
		int space = -1;
		int countAtSpace = 0;
		bool inTag = false;
		for (int i = 0; i < builder.Length; i++) {
			char c = builder[i];
			if (c == '<') { inTag = true; }
			if (inTag) {
				if (c == '>') { inTag = false; }
				continue;
			}
			if (c == '\n') {
				lines++;
				count = 0;
				space = -1;
				continue;
			}
			if (c == ' ') {
				space = i;
				countAtSpace = count;
			}
			count++;
			if (inc_max > 0 && count > inc_max && space >= 0) {
				builder[space] = '\n';
				lines++;
				widest = Mathf.Max(widest, countAtSpace);
				count -= countAtSpace + 1;
				space = -1;
			}
			widest = Mathf.Max(widest, count);
		}
		return builder.ToString();
	}
}
